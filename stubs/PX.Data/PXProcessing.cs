// Stand-in for the ERP host: processing views (Process / Process All over the selected rows) and per-row results.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PX.Data
{
    /// <summary>
    /// Processing views collect rows, either those whose bool field (named "Selected" unless
    /// SetSelected changes it) is true, or every row the view returns. They then run the process
    /// delegate inside PXLongOperation.StartOperation while a per-run Context is installed as
    /// PXProcessing.Current, and they record one message per row index. The static SetError,
    /// SetWarning, SetInfo and SetProcessed calls write into that context. When no run is active
    /// they write into a detached context instead, to which SetCurrentItem appends items it has not
    /// seen before. After the run, messages are paired with their rows, published as Results and
    /// LastResults, and raised on the selected field. A captured failure is then rethrown;
    /// otherwise any error row raises PXOperationCompletedWithErrorException.
    /// </summary>
    public delegate void ProcessListDelegate<Table>(List<Table> list);
    public delegate void ProcessItemDelegate<Table>(Table item);

    /// <summary>What processing recorded for one row.</summary>
    public class PXProcessingMessage
    {
        public PXProcessingMessage(PXErrorLevel level, string message, bool processed) { ErrorLevel = level; Message = message; Processed = processed; }
        public PXErrorLevel ErrorLevel { get; }
        public string Message { get; }
        public bool Processed { get; }
        public bool IsError => ErrorLevel == PXErrorLevel.Error || ErrorLevel == PXErrorLevel.RowError;
        public override string ToString() => $"{ErrorLevel}: {Message}";
    }

    /// <summary>The running process: its rows, the current row and the results recorded so far.</summary>
    public static class PXProcessing
    {
        internal sealed class Context
        {
            public IList Items;
            public int CurrentIndex = -1;
            public readonly Dictionary<int, PXProcessingMessage> Results = new Dictionary<int, PXProcessingMessage>();
        }

        private static Context _context;   // process-wide: an async process may continue on another thread
        internal static Context Current { get => _context; set => _context = value; }
        private static Context _detached = new Context { Items = new List<object>() };

        /// <summary>
        /// Messages by row index of the running (or last) process. When process code runs outside a
        /// Process/Process All action (e.g. a test calls a graph's static Process(list) directly), the
        /// SetError/SetWarning/SetInfo calls are kept here by index.
        /// </summary>
        public static IReadOnlyDictionary<int, PXProcessingMessage> Messages => (_context ?? _detached).Results;
        public static void ResetMessages() { _detached = new Context { Items = new List<object>() }; LastResults = new List<KeyValuePair<object, PXProcessingMessage>>(); }

        /// <summary>Results of the last process run: row → message.</summary>
        public static IReadOnlyList<KeyValuePair<object, PXProcessingMessage>> LastResults { get; internal set; } = new List<KeyValuePair<object, PXProcessingMessage>>();

        public static PXProcessingMessage GetItemMessage(object item)
            => LastResults.Where(kv => ReferenceEquals(kv.Key, item)).Select(kv => kv.Value).FirstOrDefault();

        internal static void Record(int index, PXErrorLevel level, string message, bool processed)
        {
            var c = _context ?? _detached;
            if (index < 0) return;
            if (!processed && c.Results.TryGetValue(index, out var prev) && prev.IsError && !(level == PXErrorLevel.Error || level == PXErrorLevel.RowError)) return;
            c.Results[index] = new PXProcessingMessage(level, message, processed);
        }

        internal static int IndexOf(object item)
        {
            var c = _context ?? _detached;
            if (c.Items == null) return -1;
            for (int i = 0; i < c.Items.Count; i++) if (ReferenceEquals(c.Items[i], item)) return i;
            for (int i = 0; i < c.Items.Count; i++) if (Equals(c.Items[i], item)) return i;
            return -1;
        }

        internal static int CurrentIndex => (_context ?? _detached).CurrentIndex;

        public static void SetCurrentItem(object item)
        {
            var c = _context ?? _detached;
            var i = IndexOf(item);
            if (i < 0 && c == _detached) { c.Items.Add(item); i = c.Items.Count - 1; }
            c.CurrentIndex = i;
        }
        public static void SetError(int index, string message) => Record(index, PXErrorLevel.RowError, message, false);
        public static void SetError(int index, Exception e) => Record(index, PXErrorLevel.RowError, e?.Message, false);
        public static void SetError(string message) => Record(CurrentIndex, PXErrorLevel.RowError, message, false);
        public static void SetError(Exception e) => Record(CurrentIndex, PXErrorLevel.RowError, e?.Message, false);
        public static void SetWarning(int index, string message) => Record(index, PXErrorLevel.RowWarning, message, true);
        public static void SetWarning(string message) => Record(CurrentIndex, PXErrorLevel.RowWarning, message, true);
        public static void SetInfo(int index, string message) => Record(index, PXErrorLevel.RowInfo, message, true);
        public static void SetInfo(string message) => Record(CurrentIndex, PXErrorLevel.RowInfo, message, true);
        public static void SetProcessed() => Record(CurrentIndex, PXErrorLevel.Undefined, null, true);
        public static void SetProcessed(int index) => Record(index, PXErrorLevel.Undefined, null, true);
    }

    public abstract class PXProcessingBase<Table> : PXSelectBase<Table> where Table : class, IBqlTable, new()
    {
        protected Delegate _ProcessDelegate;
        protected string _SelectedField = "Selected";
        public PXAction ProcessAction { get; }
        public PXAction ProcessAllAction { get; }
        public IReadOnlyList<KeyValuePair<object, PXProcessingMessage>> Results { get; private set; } = new List<KeyValuePair<object, PXProcessingMessage>>();

        protected PXProcessingBase(PXGraph graph) : this(graph, null) { }

        protected PXProcessingBase(PXGraph graph, Delegate handler)
        {
            var cmd = BqlCommand.CreateInstance(CommandType);
            View = handler == null ? new PXView(graph, false, cmd) : new PXView(graph, false, cmd, handler);
            ProcessAction = new PXNamedAction<Table>(graph, "Process", a => { Process(false); return a.Get(); });
            ProcessAllAction = new PXNamedAction<Table>(graph, "ProcessAll", a => { Process(true); return a.Get(); });
        }

        protected virtual Type CommandType => typeof(Select<>).MakeGenericType(typeof(Table));

        public virtual void SetProcessDelegate(ProcessListDelegate<Table> handler) => _ProcessDelegate = handler;
        public virtual void SetProcessDelegate(ProcessItemDelegate<Table> handler) => _ProcessDelegate = handler;
        public virtual void SetProcessDelegate<TGraph>(Action<TGraph, Table> handler) where TGraph : PXGraph, new()
            => _ProcessDelegate = new ProcessItemDelegate<Table>(item => handler(PXGraph.CreateInstance<TGraph>(), item));
        public void SetSelected<Field>() => _SelectedField = PXFieldRef.NameOf(typeof(Field));
        public void SetProcessCaption(string caption) => ProcessAction.SetCaption(caption);
        public void SetProcessAllCaption(string caption) => ProcessAllAction.SetCaption(caption);
        public void SetProcessEnabled(bool enabled) => ProcessAction.SetEnabled(enabled);
        public void SetProcessAllEnabled(bool enabled) => ProcessAllAction.SetEnabled(enabled);
        public void SetProcessVisible(bool visible) => ProcessAction.SetVisible(visible);
        public void SetProcessAllVisible(bool visible) => ProcessAllAction.SetVisible(visible);
        /// <summary>
        /// This stub ignores the tooltip text, both here and in SetProcessAllTooltip; the
        /// platform's processing view applies it to the Process or Process All button.
        /// </summary>
        public void SetProcessTooltip(string tooltip) { }
        public void SetProcessAllTooltip(string tooltip) { }
        public void SetParametersDelegate(Func<List<Table>, bool> handler) { _Parameters = handler; }
        private Func<List<Table>, bool> _Parameters;

        /// <summary>The rows Process would work on (the selected ones) or Process All (all the view returns).</summary>
        public virtual List<Table> GetRowsToProcess(bool all)
        {
            var rows = new List<Table>();
            foreach (var o in View.SelectMulti())
            {
                var r = PXDefaultAttribute.UnwrapResult(o, typeof(Table)) as Table;
                if (r == null) continue;
                r = Cache.Locate(r) as Table ?? r;
                if (!all && !(Cache.GetValue(r, _SelectedField) is bool b && b)) continue;
                rows.Add(r);
            }
            return rows;
        }

        /// <summary>Runs the process delegate over the rows; records each row's result; throws when a row failed.</summary>
        public virtual void Process(bool all)
        {
            var rows = GetRowsToProcess(all);
            if (_Parameters != null && !_Parameters(rows)) return;
            if (_ProcessDelegate == null) throw new PXException("The processing delegate is not set.");
            var ctx = new PXProcessing.Context { Items = rows };
            var saved = PXProcessing.Current;
            PXProcessing.Current = ctx;
            Exception failure = null;
            try
            {
                PXLongOperation.StartOperation(View.Graph, () =>
                {
                    if (_ProcessDelegate is ProcessListDelegate<Table> list) list(rows);
                    else if (_ProcessDelegate is ProcessItemDelegate<Table> item)
                        for (int i = 0; i < rows.Count; i++)
                        {
                            ctx.CurrentIndex = i;
                            try { item(rows[i]); if (!ctx.Results.ContainsKey(i)) PXProcessing.SetProcessed(i); }
                            catch (Exception e) { PXProcessing.SetError(i, e.Message); }
                        }
                    else _ProcessDelegate.DynamicInvoke(rows);
                });
            }
            catch (Exception e)
            {
                failure = e;
                for (int i = 0; i < rows.Count; i++) if (!ctx.Results.ContainsKey(i)) ctx.Results[i] = new PXProcessingMessage(PXErrorLevel.RowError, e.Message, false);
            }
            finally
            {
                PXProcessing.Current = saved;
                var results = new List<KeyValuePair<object, PXProcessingMessage>>();
                for (int i = 0; i < rows.Count; i++)
                    results.Add(new KeyValuePair<object, PXProcessingMessage>(rows[i], ctx.Results.TryGetValue(i, out var m) ? m : new PXProcessingMessage(PXErrorLevel.Undefined, null, true)));
                Results = results;
                PXProcessing.LastResults = results;
                foreach (var kv in results)
                    if (kv.Value.Message != null)
                    {
                        Cache.RaiseExceptionHandling(_SelectedField, kv.Key, true, new PXSetPropertyException(kv.Value.Message, kv.Value.ErrorLevel));
                        Cache.UIState(kv.Key, _SelectedField).FromProcessing = true;
                    }
            }
            if (failure != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
            if (ctx.Results.Values.Any(m => m.IsError))
                throw new PXOperationCompletedWithErrorException("At least one item has not been processed.");
        }

        public PXProcessingMessage GetItemMessage(Table row)
            => Results.Where(kv => ReferenceEquals(kv.Key, row)).Select(kv => kv.Value).FirstOrDefault();
    }

    public class PXProcessing<Table> : PXProcessingBase<Table> where Table : class, IBqlTable, new()
    {
        public PXProcessing(PXGraph graph) : base(graph) { }
        public PXProcessing(PXGraph graph, Delegate handler) : base(graph, handler) { }

        public static void SetCurrentItem(object item) => PXProcessing.SetCurrentItem(item);
        public static void SetError(int index, string message) => PXProcessing.SetError(index, message);
        public static void SetError(int index, Exception e) => PXProcessing.SetError(index, e);
        public static void SetError(string message) => PXProcessing.SetError(message);
        public static void SetError(Exception e) => PXProcessing.SetError(e);
        public static void SetWarning(int index, string message) => PXProcessing.SetWarning(index, message);
        public static void SetWarning(string message) => PXProcessing.SetWarning(message);
        public static void SetInfo(int index, string message) => PXProcessing.SetInfo(index, message);
        public static void SetInfo(string message) => PXProcessing.SetInfo(message);
        public static void SetProcessed() => PXProcessing.SetProcessed();
    }

    public class PXProcessing<Table, Where> : PXProcessing<Table> where Table : class, IBqlTable, new()
    {
        public PXProcessing(PXGraph graph) : base(graph) { }
        public PXProcessing(PXGraph graph, Delegate handler) : base(graph, handler) { }
        protected override Type CommandType => typeof(Select<,>).MakeGenericType(typeof(Table), typeof(Where));
    }

    public class PXFilteredProcessing<Table, FilterTable> : PXProcessing<Table>
        where Table : class, IBqlTable, new() where FilterTable : class, IBqlTable, new()
    {
        public PXFilteredProcessing(PXGraph graph) : base(graph) { EnsureFilter(graph); }
        public PXFilteredProcessing(PXGraph graph, Delegate handler) : base(graph, handler) { EnsureFilter(graph); }
        private static void EnsureFilter(PXGraph graph) { var _ = graph.Caches[typeof(FilterTable)]; }
        public FilterTable Filter => View.Graph.Caches[typeof(FilterTable)].Current as FilterTable;
    }

    public class PXFilteredProcessing<Table, FilterTable, Where> : PXFilteredProcessing<Table, FilterTable>
        where Table : class, IBqlTable, new() where FilterTable : class, IBqlTable, new()
    {
        public PXFilteredProcessing(PXGraph graph) : base(graph) { }
        public PXFilteredProcessing(PXGraph graph, Delegate handler) : base(graph, handler) { }
        protected override Type CommandType => typeof(Select<,>).MakeGenericType(typeof(Table), typeof(Where));
    }
}
