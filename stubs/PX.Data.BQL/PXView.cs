// Stand-in for the ERP host: PXView, a query bound to a graph (runs the in-memory evaluator or the view delegate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace PX.Data
{
    public class PXView
    {
        public delegate void InitializePanel(PXGraph graph, string viewName);

        private bool _inHandler;

        public PXView(PXGraph graph, bool isReadOnly, BqlCommand select)
        {
            Graph = graph;
            IsReadOnly = isReadOnly;
            BqlSelect = select;
        }

        public PXView(PXGraph graph, bool isReadOnly, BqlCommand select, Delegate handler)
            : this(graph, isReadOnly, select)
        {
            BqlDelegate = handler;
        }

        public PXGraph Graph { get; }
        public bool IsReadOnly { get; }
        public BqlCommand BqlSelect { get; set; }
        public Delegate BqlDelegate { get; set; }
        public virtual PXCache Cache => Graph.Caches[GetItemType()];
        public virtual Type GetItemType() => BqlSelect.GetFirstTable();

        // the view's UI rights; setting one also sets the cache's (what the screen shows), code may still write
        private bool _allowSelect = true, _allowInsert = true, _allowUpdate = true, _allowDelete = true;
        public bool AllowSelect { get => _allowSelect; set { _allowSelect = value; Cache.AllowSelect = value; } }
        public bool AllowInsert { get => _allowInsert; set { _allowInsert = value; Cache.AllowInsert = value; } }
        public bool AllowUpdate { get => _allowUpdate; set { _allowUpdate = value; Cache.AllowUpdate = value; } }
        public bool AllowDelete { get => _allowDelete; set { _allowDelete = value; Cache.AllowDelete = value; } }

        /// <summary>The answer the code gets from Ask/AskExt (set it to answer a dialog).</summary>
        public WebDialogResult Answer { get; set; }

        public List<object> SelectMulti(params object[] parameters) => SelectMultiBound(null, parameters);

        public virtual List<object> SelectMultiBound(object[] currents, params object[] parameters)
        {
            if (BqlDelegate != null && !_inHandler)
                return InvokeDelegate(parameters);
            return BqlSelect.Evaluate(Graph, currents, parameters ?? new object[0]);
        }

        public object SelectSingle(params object[] parameters) => SelectSingleBound(null, parameters);

        public object SelectSingleBound(object[] currents, params object[] parameters)
            => SelectMultiBound(currents, parameters).FirstOrDefault();

        public List<object> SelectWindowed(object[] currents, int startRow, int totalRows, params object[] parameters)
            => SelectMultiBound(currents, parameters).Skip(Math.Max(0, startRow)).Take(totalRows > 0 ? totalRows : int.MaxValue).ToList();

        private List<object> InvokeDelegate(object[] parameters)
        {
            _inHandler = true;
            try
            {
                var ps = BqlDelegate.Method.GetParameters();
                var args = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++)
                    args[i] = parameters != null && i < parameters.Length ? parameters[i] : null;
                object result;
                try { result = BqlDelegate.DynamicInvoke(args); }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
                // as in the framework, a yielded row whose key is in the view's cache comes back as the cached instance
                var list = new List<object>();
                var itemType = GetItemType();
                PXCache cache = null;
                if (result is IEnumerable en)
                    foreach (var item in en)
                    {
                        if (item == null) continue;
                        if (!(item is PXResult) && itemType.IsInstanceOfType(item))
                        {
                            cache = cache ?? Cache;
                            list.Add(cache.Locate(item) ?? item);
                        }
                        else list.Add(item);
                    }
                return list;
            }
            finally { _inHandler = false; }
        }

        public WebDialogResult Ask(string message, MessageButtons buttons) => Ask(null, null, message, buttons, MessageIcon.None);
        public WebDialogResult Ask(string header, string message, MessageButtons buttons) => Ask(null, header, message, buttons, MessageIcon.None);
        public WebDialogResult Ask(string header, string message, MessageButtons buttons, MessageIcon icon) => Ask(null, header, message, buttons, icon);
        public WebDialogResult Ask(object row, string header, string message, MessageButtons buttons, MessageIcon icon)
        {
            if (Answer != WebDialogResult.None) return Answer;
            throw new PXDialogRequiredException(message);
        }

        public WebDialogResult AskExt() => AskExt(null, false);
        public WebDialogResult AskExt(bool refreshRequired) => AskExt(null, refreshRequired);
        public WebDialogResult AskExt(InitializePanel initializeHandler, bool refreshRequired)
        {
            if (Answer != WebDialogResult.None) return Answer;
            initializeHandler?.Invoke(Graph, null);
            throw new PXDialogRequiredException("A dialog must be answered.");
        }

        public void ClearDialog() => Answer = WebDialogResult.None;
        /// <summary>
        /// RequestRefresh does nothing in this stub, unlike Acumatica, where it marks the view so
        /// the screen reloads its data.
        /// </summary>
        public void RequestRefresh() { }
        /// <summary>
        /// Clear does nothing in this stub, unlike Acumatica, where it drops the view's stored
        /// query results so the next select reads them again.
        /// </summary>
        public void Clear() { }
    }
}
