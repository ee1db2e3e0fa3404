// Stand-in for the ERP host: actions (buttons) of a graph, the adapter they get, and the standard record actions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PX.Data
{
    public delegate IEnumerable PXButtonDelegate(PXAdapter adapter);

    public class ButtonMenu
    {
        public ButtonMenu(string command, string text, int imageIndex) { Command = command; Text = text; ImageIndex = imageIndex; }
        public string Command { get; }
        public string Text { get; set; }
        public int ImageIndex { get; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    public class PXAdapter
    {
        public PXAdapter(PXView view) { View = view; Graph = view?.Graph; }
        public PXAdapter(PXGraph graph, Type rowType) { Graph = graph; RowType = rowType; }
        public PXView View { get; }
        public PXGraph Graph { get; }
        public Type RowType { get; }
        public string Menu { get; set; }
        public bool MassProcess { get; set; }
        public bool ImportFlag { get; set; }
        public bool ExternalCall { get; set; }
        public int StartRow { get; set; }
        public int MaximumRows { get; set; }
        public int TotalRequired { get; set; }
        public string CommandName { get; set; }
        public object[] Parameters { get; set; } = new object[0];
        public object[] Searches { get; set; } = new object[0];
        public string[] SortColumns { get; set; } = new string[0];
        public bool[] Descendings { get; set; } = new bool[0];
        public Dictionary<string, object> Arguments { get; } = new Dictionary<string, object>();
        internal IEnumerable Rows { get; set; }

        /// <summary>The record(s) the action works on: the current row of the action's table.</summary>
        public virtual IEnumerable Get()
        {
            if (Rows != null) return Rows;
            var list = new List<object>();
            PXCache cache = null;
            if (View != null) { try { cache = View.Cache; } catch (Exception) { } }
            else if (Graph != null && RowType != null) cache = Graph.Caches[RowType];
            if (cache?.Current != null) list.Add(cache.Current);
            return list;
        }

        public IEnumerable<T> Get<T>() => Get().Cast<object>().Select(o => (T)PXDefaultAttribute.UnwrapResult(o, typeof(T))).Where(o => o != null);
    }

    public abstract class PXAction
    {
        protected PXAction(PXGraph graph, string name) { Graph = graph; Name = name; }
        protected PXAction(PXGraph graph) { Graph = graph; }

        public PXGraph Graph { get; internal set; }
        public string Name { get; internal set; }
        public string DisplayName { get; set; }
        internal Func<PXAdapter, IEnumerable> BoundHandler { get; set; }
        internal System.Reflection.MethodInfo HandlerMethod { get; set; }
        internal PXButtonAttribute ButtonAttribute { get; set; }
        private bool _enabled = true;
        private bool _visible = true;
        private readonly List<PXAction> _menu = new List<PXAction>();

        public virtual Type GetRowType() => null;
        public bool GetEnabled() => _enabled;
        public bool GetVisible() => _visible;
        public virtual void SetEnabled(bool enabled) => _enabled = enabled;
        public virtual void SetVisible(bool visible) => _visible = visible;
        public void SetCaption(string caption) => DisplayName = caption;
        public string GetCaption() => DisplayName ?? Name;
        /// <summary>
        /// Does nothing in this stub, unlike the framework, which sets the button's tooltip.
        /// </summary>
        public void SetTooltip(string tooltip) { }
        public bool Enabled => _enabled;
        public bool Visible => _visible;
        public IReadOnlyList<PXAction> MenuActions => _menu;
        public void AddMenuAction(PXAction action) { if (action != null && !_menu.Contains(action)) _menu.Add(action); }
        /// <summary>
        /// insertAfter and insertBefore are ignored in this stub, so the action is always appended
        /// at the end of the menu, unlike the framework, which places it next to the named action.
        /// </summary>
        public void AddMenuAction(PXAction action, string insertAfter, bool insertBefore) => AddMenuAction(action);
        /// <summary>
        /// Does nothing in this stub, unlike the framework, which replaces the button's drop-down
        /// menu items with the given ones.
        /// </summary>
        public void SetMenu(ButtonMenu[] menus) { }

        protected virtual PXAdapter CreateAdapter()
        {
            var t = GetRowType();
            return new PXAdapter(Graph, t);
        }

        public virtual IEnumerable Press(PXAdapter adapter)
        {
            var r = Run(adapter ?? CreateAdapter());
            var list = new List<object>();
            if (r != null) foreach (var o in r) list.Add(o);
            return list;
        }

        public virtual void Press()
        {
            Press(CreateAdapter());
        }

        protected abstract IEnumerable Run(PXAdapter adapter);
    }

    public class PXAction<TNode> : PXAction where TNode : class, IBqlTable, new()
    {
        public PXAction(PXGraph graph, string name) : base(graph, name) { }
        public PXAction(PXGraph graph, Delegate handler) : base(graph)
        {
            if (handler != null) { var m = handler.Method; var t = handler.Target; BoundHandler = a => m.GetParameters().Length == 1 ? (IEnumerable)PXGraphWiring.InvokeMethod(m, t, new object[] { a }) : (PXGraphWiring.InvokeMethod(m, t, new object[0]) as IEnumerable ?? a.Get()); }
        }
        public override Type GetRowType() => typeof(TNode);
        protected virtual IEnumerable Handler(PXAdapter adapter) => BoundHandler != null ? BoundHandler(adapter) : adapter.Get();
        protected override IEnumerable Run(PXAdapter adapter) => Handler(adapter);
    }

    public class PXNamedAction<TNode> : PXAction<TNode> where TNode : class, IBqlTable, new()
    {
        public PXNamedAction(PXGraph graph, string name, PXButtonDelegate handler) : base(graph, name)
        {
            BoundHandler = a => handler(a);
            graph.Actions[name] = this;
        }
        /// <summary>
        /// attrs are ignored in this stub, unlike the framework, which applies them to the button
        /// it creates.
        /// </summary>
        public PXNamedAction(PXGraph graph, string name, PXButtonDelegate handler, params PXEventSubscriberAttribute[] attrs) : this(graph, name, handler) { }
    }

    /// <summary>Save: persists the graph.</summary>
    public class PXSave<TNode> : PXAction<TNode> where TNode : class, IBqlTable, new()
    {
        public PXSave(PXGraph graph, string name) : base(graph, name) { }
        protected override IEnumerable Handler(PXAdapter adapter)
        {
            if (BoundHandler != null) return BoundHandler(adapter);
            Graph.Persist();
            return adapter.Get();
        }
    }

    /// <summary>Cancel: drops changes and re-reads the current primary record.</summary>
    public class PXCancel<TNode> : PXAction<TNode> where TNode : class, IBqlTable, new()
    {
        public PXCancel(PXGraph graph, string name) : base(graph, name) { }
        protected override IEnumerable Handler(PXAdapter adapter)
        {
            if (BoundHandler != null) return BoundHandler(adapter);
            var cache = Graph.Caches[typeof(TNode)];
            var cur = cache.Current;
            var keys = cur == null ? null : cache.KeyValues(cur);
            Graph.Clear();
            if (keys != null && keys.All(k => k != null))
                cache.Current = cache.RowsForSelect().FirstOrDefault(r => cache.KeyValues(r).Zip(keys, PXCache.ValuesEqual).All(x => x));
            return adapter.Get();
        }
    }

    public class PXInsert<TNode> : PXAction<TNode> where TNode : class, IBqlTable, new()
    {
        public PXInsert(PXGraph graph, string name) : base(graph, name) { }
        protected override IEnumerable Handler(PXAdapter adapter)
        {
            if (BoundHandler != null) return BoundHandler(adapter);
            Graph.Clear();
            Graph.Caches[typeof(TNode)].Insert();
            return adapter.Get();
        }
    }

    public class PXDelete<TNode> : PXAction<TNode> where TNode : class, IBqlTable, new()
    {
        public PXDelete(PXGraph graph, string name) : base(graph, name) { }
        protected override IEnumerable Handler(PXAdapter adapter)
        {
            if (BoundHandler != null) return BoundHandler(adapter);
            var cache = Graph.Caches[typeof(TNode)];
            if (cache.Current != null)
            {
                cache.Delete(cache.Current);
                Graph.Persist();
            }
            return adapter.Get();
        }
    }

    /// <summary>Record navigation over the primary table ordered by key.</summary>
    public abstract class PXNavigateAction<TNode> : PXAction<TNode> where TNode : class, IBqlTable, new()
    {
        protected PXNavigateAction(PXGraph graph, string name) : base(graph, name) { }
        protected abstract object Pick(List<object> ordered, int currentIndex);
        protected override IEnumerable Handler(PXAdapter adapter)
        {
            if (BoundHandler != null) return BoundHandler(adapter);
            var cache = Graph.Caches[typeof(TNode)];
            var rows = cache.RowsForSelect().ToList();
            rows = rows.OrderBy(r => string.Join("|", cache.KeyValues(r).Select(v => v is int i ? i.ToString("D10") : v?.ToString()))).ToList();
            var idx = cache.Current == null ? -1 : rows.IndexOf(cache.Current);
            var r2 = rows.Count == 0 ? null : Pick(rows, idx);
            if (r2 != null) cache.Current = r2;
            return adapter.Get();
        }
    }
    public class PXFirst<TNode> : PXNavigateAction<TNode> where TNode : class, IBqlTable, new()
    { public PXFirst(PXGraph graph, string name) : base(graph, name) { } protected override object Pick(List<object> o, int i) => o[0]; }
    public class PXLast<TNode> : PXNavigateAction<TNode> where TNode : class, IBqlTable, new()
    { public PXLast(PXGraph graph, string name) : base(graph, name) { } protected override object Pick(List<object> o, int i) => o[o.Count - 1]; }
    public class PXPrevious<TNode> : PXNavigateAction<TNode> where TNode : class, IBqlTable, new()
    { public PXPrevious(PXGraph graph, string name) : base(graph, name) { } protected override object Pick(List<object> o, int i) => i <= 0 ? o[o.Count - 1] : o[i - 1]; }
    public class PXNext<TNode> : PXNavigateAction<TNode> where TNode : class, IBqlTable, new()
    { public PXNext(PXGraph graph, string name) : base(graph, name) { } protected override object Pick(List<object> o, int i) => i < 0 || i >= o.Count - 1 ? o[0] : o[i + 1]; }

    /// <summary>Copy/paste of the primary record (the copy is kept in the user's shared session).</summary>
    public class PXCopyPasteAction<TNode> : PXAction<TNode> where TNode : class, IBqlTable, new()
    {
        protected ButtonMenu bmCopy = new ButtonMenu("Copy", "Copy", -1);
        protected ButtonMenu bmPaste = new ButtonMenu("Paste", "Paste", -1);
        protected ButtonMenu bmSaveTemplate = new ButtonMenu("SaveTemplate", "Save as Template...", -1);
        public PXCopyPasteAction(PXGraph graph, string name) : base(graph, name) { }
        /// <summary>
        /// Neither copies nor pastes in this stub, whichever of the three menu commands is chosen.
        /// It only returns the current record, unlike the framework's action, which carries out the
        /// chosen command.
        /// </summary>
        protected override IEnumerable Handler(PXAdapter adapter) => adapter.Get();
    }

    /// <summary>The dialog row of Change ID: the new key value.</summary>
    [PXVirtual]
    public class ChangeIDParam : IBqlTable
    {
        public abstract class cD : PX.Data.BQL.BqlString.Field<cD> { }
        [PXString(30, IsKey = true)]
        [PXUIField(DisplayName = "Specify New ID")]
        public virtual string CD { get; set; }
    }

    /// <summary>Change ID: renames the key field of the current primary record (answer the "ChangeIDDialog" view and set its CD).</summary>
    public class PXChangeID<TNode, TField> : PXAction<TNode> where TNode : class, IBqlTable, new()
    {
        public const string DialogViewName = "ChangeIDDialog";
        public PXChangeID(PXGraph graph, string name) : base(graph, name)
        {
            if (!graph.Views.ContainsKey(DialogViewName))
                graph.Views[DialogViewName] = new PXView(graph, false, BqlCommand.CreateInstance(typeof(Select<ChangeIDParam>)));
        }
        public bool IgnoreChangeIDEvent { get; set; }

        protected override IEnumerable Handler(PXAdapter adapter)
        {
            var cache = Graph.Caches[typeof(TNode)];
            var row = cache.Current;
            if (row == null) return adapter.Get();
            var dialog = Graph.Views[DialogViewName];
            var pcache = Graph.Caches[typeof(ChangeIDParam)];
            string cd = adapter.Arguments.TryGetValue("CD", out var a) ? a as string : null;
            if (cd == null)
            {
                if (pcache.Current == null) pcache.Insert();
                if (dialog.Answer != WebDialogResult.OK && dialog.Answer != WebDialogResult.Yes)
                    throw new PXDialogRequiredException(DialogViewName, "Change ID", "Specify New ID");
                cd = (pcache.Current as ChangeIDParam)?.CD;
            }
            if (string.IsNullOrEmpty(cd)) return adapter.Get();
            cache.SetValueExt(row, PXFieldRef.NameOf(typeof(TField)), cd);
            cache.RekeyRow(row);
            cache.MarkUpdated(row);
            dialog.Answer = WebDialogResult.None;
            return new List<object> { row };
        }
    }

    public class PXActionCollection : IEnumerable<PXAction>
    {
        private readonly PXGraph _graph;
        private readonly Dictionary<string, PXAction> _actions = new Dictionary<string, PXAction>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _order = new List<string>();
        internal PXActionCollection(PXGraph graph) { _graph = graph; }

        public PXAction this[string name]
        {
            get => name != null && _actions.TryGetValue(name, out var a) ? a : null;
            set
            {
                if (!_actions.ContainsKey(name)) _order.Add(name);
                _actions[name] = value;
            }
        }

        public void Add(string name, PXAction action) => this[name] = action;
        public bool Contains(string name) => _actions.ContainsKey(name);
        public bool Remove(string name) { _order.RemoveAll(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)); return _actions.Remove(name); }
        public int Count => _actions.Count;
        public IEnumerable<string> Keys => _order.ToList();
        public IEnumerable<PXAction> Values => _order.Select(n => _actions[n]).ToList();
        public IEnumerator<PXAction> GetEnumerator() => Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal PXGraph Graph => _graph;

        internal PXAction Find(Type actionGeneric, string fallbackName)
        {
            foreach (var a in Values)
                for (var t = a.GetType(); t != null; t = t.BaseType)
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == actionGeneric) return a;
            return this[fallbackName];
        }
    }

    public static class PXActionCollectionExtensions
    {
        public static void PressSave(this PXActionCollection actions)
        {
            var a = actions.Find(typeof(PXSave<>), "Save");
            if (a != null) a.Press(); else actions.Graph.Persist();
        }

        public static void PressCancel(this PXActionCollection actions)
        {
            var a = actions.Find(typeof(PXCancel<>), "Cancel");
            if (a != null) a.Press(); else actions.Graph.Clear();
        }

        public static void PressButton(this PXActionCollection actions, string name) => actions[name]?.Press();
    }
}
