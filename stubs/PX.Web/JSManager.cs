// Stand-in for the ERP host: the page's script manager (client script blocks and script modules from assembly resources).
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;

namespace PX.Web.UI
{
    public interface IScriptRenderer
    {
        void RegisterClientScriptBlock(Type type, string key, string script, bool addScriptTags);
    }

    /// <summary>One per page (kept in Page.Items). Modules are script files embedded in an assembly, written into the page once each.</summary>
    public class JSManager : IScriptRenderer
    {
        private static readonly object ItemKey = typeof(JSManager);
        private readonly Page page;
        private readonly HashSet<string> modules = new HashSet<string>();

        protected JSManager(Page page) { this.page = page; }

        public static JSManager Get(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (!(page.Items[ItemKey] is JSManager manager))
                page.Items[ItemKey] = manager = new JSManager(page);
            return manager;
        }

        public static IScriptRenderer GetRenderer(Page page) => Get(page);

        public void RegisterClientScriptBlock(Type type, string key, string script, bool addScriptTags) =>
            page.ClientScript.RegisterClientScriptBlock(type, key, script, addScriptTags);

        /// <summary>Writes the script resource <paramref name="resourceName"/> of key's assembly into the page.</summary>
        public void RegisterModule(Type key, string resourceName)
        {
            if (!modules.Add(key.FullName + "|" + resourceName)) return;
            string script = ReadResource(key.Assembly, resourceName)
                ?? AssemblyResources.Read(resourceName)
                ?? throw new InvalidOperationException($"Script resource '{resourceName}' not found in {key.Assembly.GetName().Name}.");
            page.ClientScript.RegisterClientScriptBlock(key, resourceName, script, true);
        }

        /// <summary>Registers a script given as text (the host's own modules).</summary>
        public void RegisterModuleScript(Type key, string name, string script)
        {
            if (!modules.Add(key.FullName + "|" + name)) return;
            page.ClientScript.RegisterClientScriptBlock(key, name, script, true);
        }

        internal static string ReadResource(System.Reflection.Assembly assembly, string resourceName)
        {
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null) return null;
                using (var reader = new StreamReader(stream)) return reader.ReadToEnd();
            }
        }
    }
}
