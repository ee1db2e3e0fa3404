// Stand-in for the ERP host: the customization (publish-time) plugin base.
using System.Collections.Generic;

namespace Customization
{
    public abstract class CustomizationPlugin
    {
        private readonly List<string> _log = new List<string>();
        /// <summary>Messages the plugin wrote while publishing.</summary>
        public IReadOnlyList<string> Log => _log;
        public virtual void UpdateDatabase() { }
        public virtual void OnPublished() { }
        public void WriteLog(string message) => _log.Add(message);
    }
}
