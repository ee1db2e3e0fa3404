// Stand-in for the ERP host: an editor box whose button opens a pop-up panel loaded from a merged .ascx resource.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PX.Web.UI;

namespace PX.Web.Controls
{
    /// <summary>
    /// Renders a text box (its Value posts back) and, with ActiveButton, a button opening the panel.
    /// The panel is the user control ~/Resources/*.{PanelName}.ascx merged into the website
    /// (ContainerBuilder.MergeAssemblyResourcesIntoWebsite); it is loaded on Init, added as a child and
    /// handed to AfterPanelLoad. The client object is `new window[ClientClassName](id, options)`, where
    /// options hold every [ScriptBrowsable] property, the value box, the button and the PopupPanel's client id.
    /// </summary>
    [ParseChildren(true)]
    [PersistChildren(false)]
    public abstract class PXResPanelEditor : WebControl, INamingContainer, IPostBackDataHandler
    {
        protected PXResPanelEditor() : base(HtmlTextWriterTag.Span) { }

        protected abstract string PanelName { get; }
        protected abstract string ClientClassName { get; }
        public virtual string PopupPanel => null;
        public virtual bool ActiveButton => false;

        [Bindable(true)]
        public virtual string Value { get => ViewState.GetProp("Value", string.Empty); set => ViewState.SetProp("Value", value, string.Empty); }

        /// <summary>The loaded panel (null until Init).</summary>
        public Control Panel { get; private set; }

        public string PanelVirtualPath
        {
            get
            {
                string resource = AssemblyResources.Find("." + PanelName + ".ascx");
                if (resource == null)
                    throw new InvalidOperationException($"The panel '{PanelName}.ascx' is not merged into the website (MergeAssemblyResourcesIntoWebsite).");
                return AssemblyResources.VirtualPath(resource);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.RegisterRequiresPostBack(this);
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            var panel = Page.LoadControl(PanelVirtualPath);
            panel.ID = "pnl";
            Controls.Add(panel);
            Panel = panel;
            AfterPanelLoad(panel);
        }

        protected virtual void AfterPanelLoad(Control panel) { }

        protected virtual void RegisterScriptModules(JSManager jsManager)
        {
            jsManager.RegisterModuleScript(typeof(PXResPanelEditor), "px.base", BaseScript);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            var js = JSManager.Get(Page);
            RegisterScriptModules(js);
            Page.ClientScript.RegisterStartupScript(GetType(), ClientID,
                $"new window['{ClientClassName}']('{ClientID}', {OptionsJson()});", true);
        }

        private string OptionsJson()
        {
            var sb = new StringBuilder("{");
            void Add(string name, object value)
            {
                if (sb.Length > 1) sb.Append(',');
                sb.Append(HttpUtility.JavaScriptStringEncode(name, true)).Append(':');
                if (value is bool b) sb.Append(b ? "true" : "false");
                else sb.Append(HttpUtility.JavaScriptStringEncode(value?.ToString() ?? string.Empty, true));
            }
            Add("valueId", ClientID + "_value");
            Add("buttonId", ActiveButton ? ClientID + "_button" : string.Empty);
            Add("panelId", PopupPanel == null ? string.Empty : (Panel?.FindControl(PopupPanel)?.ClientID ?? string.Empty));
            foreach (var p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                         .Where(p => p.GetCustomAttribute<ScriptBrowsableAttribute>(true) != null && p.CanRead)
                         .OrderBy(p => p.Name))
                Add(p.Name, p.GetValue(this, null));
            return sb.Append('}').ToString();
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            string css = CssClass;
            CssClass = string.IsNullOrEmpty(css) ? "px-editor" : "px-editor " + css;
            try { base.AddAttributesToRender(writer); }
            finally { CssClass = css; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_value");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Value);
            if (!Width.IsEmpty) writer.AddStyleAttribute(HtmlTextWriterStyle.Width, Width.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
            if (ActiveButton)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_button");
                writer.RenderBeginTag(HtmlTextWriterTag.Button);
                writer.Write("&hellip;");
                writer.RenderEndTag();
            }
            base.RenderContents(writer);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // the width goes to the value box, not to the span
            var width = Width;
            Width = Unit.Empty;
            base.Render(writer);
            Width = width;
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null || posted == Value) return false;
            Value = posted;
            return true;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent() { }

        /// <summary>
        /// The host's client base: px.callBack(panelElement, command, done) posts the form with ASP.NET's
        /// __CALLBACKID/__CALLBACKPARAM and hands the callback's result text to done(result, error);
        /// px.show/px.hide open and close a pop-up panel; px.find(root, id) finds a control by its server ID.
        /// </summary>
        private const string BaseScript = @"
window.px = window.px || {};
px.find = function (root, id) { return root ? root.querySelector('[data-id=""' + id + '""]') : null; };
px.show = function (panel) { if (panel) { panel.style.display = 'block'; } };
px.hide = function (panel) { if (panel) { panel.style.display = 'none'; } };
px.onCallBack = function () { };
px.onCallBackError = function () { };
px.callBack = function (panel, command, done) {
  var form = document.forms[0];
  var parts = [];
  for (var i = 0; i < form.elements.length; i++) {
    var el = form.elements[i];
    if (!el.name || el.disabled || el.name === '__EVENTTARGET' || el.name === '__EVENTARGUMENT') continue;
    if ((el.type === 'checkbox' || el.type === 'radio') && !el.checked) continue;
    parts.push(encodeURIComponent(el.name) + '=' + encodeURIComponent(el.value));
  }
  parts.push('__CALLBACKID=' + encodeURIComponent(panel.getAttribute('data-callback')));
  parts.push('__CALLBACKPARAM=' + encodeURIComponent(command));
  var xhr = new XMLHttpRequest();
  xhr.open('POST', form.action || window.location.href, true);
  xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
  xhr.onreadystatechange = function () {
    if (xhr.readyState !== 4) return;
    var text = xhr.responseText || '';
    if (xhr.status !== 200) { done(null, 'HTTP ' + xhr.status); return; }
    if (text.charAt(0) === 'e') { done(null, text.substring(1)); return; }
    var m = /^(\d+)\|/.exec(text); // ASP.NET's answer: <length>|<event validation><result>
    if (m) { text = text.substring(m[0].length + parseInt(m[1], 10)); }
    done(text, null);
  };
  xhr.send(parts.join('&'));
};
";
    }
}
