// Stand-in for the ERP host: localisation of the web controls' texts (the host ships the invariant texts only).
using System.Collections.Concurrent;

namespace PX.Web.Controls
{
    public static class Messages
    {
        private static readonly ConcurrentDictionary<string, string> Local = new ConcurrentDictionary<string, string>();

        /// <summary>A host may register translated texts; otherwise the message itself is its local text.</summary>
        public static void SetLocal(string message, string local) => Local[message] = local;

        public static string GetLocal(string message) =>
            message != null && Local.TryGetValue(message, out var local) ? local : message;
    }
}
