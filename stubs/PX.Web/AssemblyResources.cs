// Stand-in for the ERP host: merging an add-on assembly's embedded files (.ascx, .js, ...) into the website.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Hosting;
using Autofac;

namespace PX.Web.UI
{
    public static class ContainerBuilderExtensions
    {
        /// <summary>
        /// Makes every embedded resource of <paramref name="assembly"/> part of the website, under
        /// ~/Resources/{resource name} (e.g. ~/Resources/SolraRa.UserControls.GALVATECExpressionPanel.ascx).
        /// </summary>
        public static void MergeAssemblyResourcesIntoWebsite(this ContainerBuilder builder, Assembly assembly)
        {
            AssemblyResources.Merge(assembly);
        }
    }

    /// <summary>
    /// The website's merged resources. Inside a running web application each one is also written to the site's
    /// Resources folder (when missing or changed), where ASP.NET builds and serves it like any file of the site.
    /// </summary>
    public static class AssemblyResources
    {
        public const string Folder = "~/Resources/";
        private static readonly ConcurrentDictionary<string, Assembly> Merged = new ConcurrentDictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

        public static void Merge(Assembly assembly)
        {
            if (assembly == null) throw new ArgumentNullException(nameof(assembly));
            foreach (var name in assembly.GetManifestResourceNames())
                Merged[name] = assembly;
            if (HostingEnvironment.IsHosted)
                lock (Merged)
                    foreach (var name in assembly.GetManifestResourceNames())
                        WriteToSite(assembly, name);
        }

        private static void WriteToSite(Assembly assembly, string name)
        {
            string path = HostingEnvironment.MapPath(VirtualPath(name));
            byte[] content;
            using (var stream = assembly.GetManifestResourceStream(name))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                content = copy.ToArray();
            }
            if (File.Exists(path) && File.ReadAllBytes(path).SequenceEqual(content)) return;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
        }

        public static bool Contains(string resourceName) => resourceName != null && Merged.ContainsKey(resourceName);

        /// <summary>The merged resource whose name ends with <paramref name="suffix"/> (e.g. ".GALVATECExpressionPanel.ascx").</summary>
        public static string Find(string suffix) =>
            Merged.Keys.Where(k => k.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)).OrderBy(k => k.Length).FirstOrDefault();

        public static string VirtualPath(string resourceName) => Folder + resourceName;

        public static Stream Open(string resourceName) =>
            Merged.TryGetValue(resourceName, out var assembly) ? assembly.GetManifestResourceStream(resourceName) : null;

        public static string Read(string resourceName)
        {
            using (var stream = Open(resourceName))
            {
                if (stream == null) return null;
                using (var reader = new StreamReader(stream)) return reader.ReadToEnd();
            }
        }
    }
}
