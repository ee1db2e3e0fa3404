// Stand-in for the ERP host: the web controls of a screen (panels, tree, list, text edit, label, button, layout rule).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PX.Web.UI
{
    public class PXCallBackCommand
    {
        public PXCallBackCommand(string name, string argument) { Name = name; Argument = argument; }
        public string Name { get; }
        public string Argument { get; }
    }

    public class PXCallBackEventArgs : EventArgs
    {
        public PXCallBackEventArgs(PXCallBackCommand command) { Command = command; }
        public PXCallBackCommand Command { get; }
        public string Result { get; set; }
    }

    public delegate void PXCallBackEventHandler(object sender, PXCallBackEventArgs e);

    internal static class PXClient
    {
        /// <summary>Each control writes its server ID as data-id, so client scripts find it inside its panel.</summary>
        public static void AddDataId(HtmlTextWriter writer, Control control)
        {
            if (!string.IsNullOrEmpty(control.ID)) writer.AddAttribute("data-id", control.ID);
        }

        /// <summary>Renders the control's attributes with its own class name put before the CssClass.</summary>
        public static void AddAttributes(WebControl control, string className, Action render)
        {
            string css = control.CssClass;
            control.CssClass = string.IsNullOrEmpty(css) ? className : className + " " + css;
            try { render(); }
            finally { control.CssClass = css; }
        }
    }

    public class PXPanel : Panel
    {
        public string Caption { get => ViewState.GetProp("Caption", string.Empty); set => ViewState.SetProp("Caption", value, string.Empty); }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            PXClient.AddDataId(writer, this);
            base.AddAttributesToRender(writer);
        }
    }

    /// <summary>
    /// A pop-up panel, hidden until a client script shows it. It answers client callbacks (ASP.NET's
    /// __CALLBACKID/__CALLBACKPARAM request) by raising CallBack with the command "Name" or "Name|Argument";
    /// the handler's Result is the answer. LoadContent is raised when the panel's content has loaded.
    /// </summary>
    public class PXSmartPanel : PXPanel, ICallbackEventHandler
    {
        private string callbackResult;

        public event PXCallBackEventHandler CallBack;
        public event EventHandler LoadContent;

        /// <summary>
        /// Stored but never read: this stub does not repaint anything when the panel opens, unlike
        /// the host's PXSmartPanel, where AutoRepaint reloads the panel's content each time it is
        /// shown.
        /// </summary>
        public bool AutoRepaint { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadContent?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // registers ASP.NET's callback script for the page
            Page?.ClientScript.GetCallbackEventReference(this, "arg", "px.onCallBack", "ctx", "px.onCallBackError", true);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute("data-callback", UniqueID);
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            PXClient.AddAttributes(this, "px-smartpanel", () => base.AddAttributesToRender(writer));
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(Caption))
            {
                writer.AddAttribute("class", "px-caption");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(Caption);
                writer.RenderEndTag();
            }
            base.RenderContents(writer);
        }

        public string RaiseCallBack(string eventArgument)
        {
            string arg = eventArgument ?? string.Empty;
            int bar = arg.IndexOf('|');
            var args = new PXCallBackEventArgs(new PXCallBackCommand(bar < 0 ? arg : arg.Substring(0, bar), bar < 0 ? null : arg.Substring(bar + 1)));
            CallBack?.Invoke(this, args);
            return args.Result;
        }

        void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument) => callbackResult = RaiseCallBack(eventArgument);

        string ICallbackEventHandler.GetCallbackResult() => callbackResult ?? string.Empty;
    }

    /// <summary>A layout hint for the form's columns; it renders nothing.</summary>
    public class PXLayoutRule : WebControl
    {
        public bool StartColumn { get; set; }
        public bool StartRow { get; set; }
        public string LabelsWidth { get; set; }
        public string ControlSize { get; set; }
        public bool Merge { get; set; }
        /// <summary>
        /// The layout properties are kept but do nothing: this stub renders nothing and leaves its
        /// sibling controls where they are, unlike the host's PXLayoutRule, which arranges the
        /// form's fields into columns and rows using these settings.
        /// </summary>
        protected override void Render(HtmlTextWriter writer) { }
    }

    [ParseChildren(true)]
    public class PXTreeNode
    {
        public PXTreeNode() { }
        public PXTreeNode(string text, string value) { Text = text; Value = value; }
        public string Text { get; set; }
        public string Value { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public PXTreeNodeCollection ChildNodes { get; } = new PXTreeNodeCollection();
    }

    public class PXTreeNodeCollection : List<PXTreeNode>
    {
    }

    /// <summary>A tree of nodes (declared in markup under &lt;Nodes&gt;), rendered as nested lists; node values go to data-value.</summary>
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class PXTreeView : WebControl
    {
        public PXTreeView() : base(HtmlTextWriterTag.Div) { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public PXTreeNodeCollection Nodes { get; } = new PXTreeNodeCollection();

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            PXClient.AddDataId(writer, this);
            PXClient.AddAttributes(this, "px-tree", () => base.AddAttributesToRender(writer));
        }

        protected override void RenderContents(HtmlTextWriter writer) => RenderNodes(writer, Nodes);

        private static void RenderNodes(HtmlTextWriter writer, PXTreeNodeCollection nodes)
        {
            if (nodes.Count == 0) return;
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (var node in nodes)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                writer.AddAttribute("href", "#");
                writer.AddAttribute("class", "px-node");
                writer.AddAttribute("data-value", node.Value ?? string.Empty);
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(node.Text ?? string.Empty);
                writer.RenderEndTag();
                RenderNodes(writer, node.ChildNodes);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }

    /// <summary>A client-side list (filled by scripts); it posts nothing back.</summary>
    public class PXListBox : WebControl
    {
        public PXListBox() : base(HtmlTextWriterTag.Select) { }
        public int Rows { get; set; } = 12;

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            PXClient.AddDataId(writer, this);
            writer.AddAttribute(HtmlTextWriterAttribute.Size, Rows.ToString());
            base.AddAttributesToRender(writer);
        }
    }

    public class PXTextEdit : TextBox
    {
        [Bindable(true)]
        public object Value { get => Text; set => Text = value?.ToString() ?? string.Empty; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            PXClient.AddDataId(writer, this);
            base.AddAttributesToRender(writer);
        }
    }

    public class PXLabel : Label
    {
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            PXClient.AddDataId(writer, this);
            base.AddAttributesToRender(writer);
        }
    }

    /// <summary>A client button (type="button"); scripts give it its action.</summary>
    public class PXButton : WebControl
    {
        public PXButton() : base(HtmlTextWriterTag.Button) { }
        public string Text { get => ViewState.GetProp("Text", string.Empty); set => ViewState.SetProp("Text", value, string.Empty); }
        public string DialogResult { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            PXClient.AddDataId(writer, this);
            if (!string.IsNullOrEmpty(DialogResult)) writer.AddAttribute("data-result", DialogResult);
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer) => writer.WriteEncodedText(Text);
    }
}
