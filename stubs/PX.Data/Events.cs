// Stand-in for the ERP host: generic event classes (Events.X<...>), the graph's handler collections and registry.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PX.Data
{
    public class Events
    {
        public abstract class EventBase
        {
            internal PXCache _cache;
            internal EventArgs _args;
            internal void Init(PXCache cache, EventArgs args) { _cache = cache; _args = args; }
            public PXCache Cache => _cache;
        }

        public class FieldDefaulting<TField> : EventBase
        {
            public PXFieldDefaultingEventArgs Args => (PXFieldDefaultingEventArgs)_args;
            public object Row => Args.Row;
            public object NewValue { get => Args.NewValue; set => Args.NewValue = value; }
            public bool Cancel { get => Args.Cancel; set => Args.Cancel = value; }
        }
        public class FieldDefaulting<TTable, TField> : EventBase
        {
            public PXFieldDefaultingEventArgs Args => (PXFieldDefaultingEventArgs)_args;
            public TTable Row => (TTable)Args.Row;
            public object NewValue { get => Args.NewValue; set => Args.NewValue = value; }
            public bool Cancel { get => Args.Cancel; set => Args.Cancel = value; }
        }
        public class FieldUpdating<TField> : EventBase
        {
            public PXFieldUpdatingEventArgs Args => (PXFieldUpdatingEventArgs)_args;
            public object Row => Args.Row;
            public object NewValue { get => Args.NewValue; set => Args.NewValue = value; }
            public bool Cancel { get => Args.Cancel; set => Args.Cancel = value; }
        }
        public class FieldUpdating<TTable, TField> : EventBase
        {
            public PXFieldUpdatingEventArgs Args => (PXFieldUpdatingEventArgs)_args;
            public TTable Row => (TTable)Args.Row;
            public object NewValue { get => Args.NewValue; set => Args.NewValue = value; }
            public bool Cancel { get => Args.Cancel; set => Args.Cancel = value; }
        }
        public class FieldVerifying<TField> : EventBase
        {
            public PXFieldVerifyingEventArgs Args => (PXFieldVerifyingEventArgs)_args;
            public object Row => Args.Row;
            public object NewValue { get => Args.NewValue; set => Args.NewValue = value; }
            public bool Cancel { get => Args.Cancel; set => Args.Cancel = value; }
            public bool ExternalCall => Args.ExternalCall;
        }
        public class FieldVerifying<TTable, TField> : EventBase
        {
            public PXFieldVerifyingEventArgs Args => (PXFieldVerifyingEventArgs)_args;
            public TTable Row => (TTable)Args.Row;
            public object NewValue { get => Args.NewValue; set => Args.NewValue = value; }
            public bool Cancel { get => Args.Cancel; set => Args.Cancel = value; }
            public bool ExternalCall => Args.ExternalCall;
        }
        public class FieldUpdated<TField> : EventBase
        {
            public PXFieldUpdatedEventArgs Args => (PXFieldUpdatedEventArgs)_args;
            public object Row => Args.Row;
            public object OldValue => Args.OldValue;
            public object NewValue => Row == null ? null : Cache.GetValue(Row, Cache.FieldNameOf(typeof(TField)));
            public bool ExternalCall => Args.ExternalCall;
        }
        public class FieldUpdated<TTable, TField> : EventBase
        {
            public PXFieldUpdatedEventArgs Args => (PXFieldUpdatedEventArgs)_args;
            public TTable Row => (TTable)Args.Row;
            public object OldValue => Args.OldValue;
            public object NewValue => Args.Row == null ? null : Cache.GetValue(Args.Row, Cache.FieldNameOf(typeof(TField)));
            public bool ExternalCall => Args.ExternalCall;
        }
        public class FieldSelecting<TField> : EventBase
        {
            public PXFieldSelectingEventArgs Args => (PXFieldSelectingEventArgs)_args;
            public object Row => Args.Row;
            public object ReturnValue { get => Args.ReturnValue; set => Args.ReturnValue = value; }
            public object ReturnState { get => Args.ReturnState; set => Args.ReturnState = value; }
            public bool IsAltered { get => Args.IsAltered; set => Args.IsAltered = value; }
            public bool ExternalCall => Args.ExternalCall;
        }
        public class FieldSelecting<TTable, TField> : EventBase
        {
            public PXFieldSelectingEventArgs Args => (PXFieldSelectingEventArgs)_args;
            public TTable Row => (TTable)Args.Row;
            public object ReturnValue { get => Args.ReturnValue; set => Args.ReturnValue = value; }
            public object ReturnState { get => Args.ReturnState; set => Args.ReturnState = value; }
            public bool IsAltered { get => Args.IsAltered; set => Args.IsAltered = value; }
            public bool ExternalCall => Args.ExternalCall;
        }
        public class ExceptionHandling<TField> : EventBase
        {
            public PXExceptionHandlingEventArgs Args => (PXExceptionHandlingEventArgs)_args;
            public object Row => Args.Row;
            public object NewValue { get => Args.NewValue; set => Args.NewValue = value; }
            public Exception Exception => Args.Exception;
            public bool Cancel { get => Args.Cancel; set => Args.Cancel = value; }
        }
        public class RowSelecting<TTable> : EventBase
        {
            public PXRowSelectingEventArgs Args => (PXRowSelectingEventArgs)_args;
            public TTable Row => (TTable)Args.Row;
            public bool Cancel { get => Args.Cancel; set => Args.Cancel = value; }
            public bool IsReadOnly => Args.IsReadOnly;
        }
        public class RowSelected<TTable> : EventBase
        {
            public PXRowSelectedEventArgs Args => (PXRowSelectedEventArgs)_args;
            public TTable Row => (TTable)Args.Row;
        }
        public class RowInserting<TTable> : EventBase
        {
            public PXRowInsertingEventArgs Args => (PXRowInsertingEventArgs)_args;
            public TTable Row => (TTable)Args.Row;
            public bool Cancel { get => Args.Cancel; set => Args.Cancel = value; }
            public bool ExternalCall => Args.ExternalCall;
        }
        public class RowInserted<TTable> : EventBase
        {
            public PXRowInsertedEventArgs Args => (PXRowInsertedEventArgs)_args;
            public TTable Row => (TTable)Args.Row;
            public bool ExternalCall => Args.ExternalCall;
        }
        public class RowUpdating<TTable> : EventBase
        {
            public PXRowUpdatingEventArgs Args => (PXRowUpdatingEventArgs)_args;
            public TTable Row => (TTable)Args.Row;
            public TTable NewRow => (TTable)Args.NewRow;
            public bool Cancel { get => Args.Cancel; set => Args.Cancel = value; }
            public bool ExternalCall => Args.ExternalCall;
        }
        public class RowUpdated<TTable> : EventBase
        {
            public PXRowUpdatedEventArgs Args => (PXRowUpdatedEventArgs)_args;
            public TTable Row => (TTable)Args.Row;
            public TTable OldRow => (TTable)Args.OldRow;
            public bool ExternalCall => Args.ExternalCall;
        }
        public class RowDeleting<TTable> : EventBase
        {
            public PXRowDeletingEventArgs Args => (PXRowDeletingEventArgs)_args;
            public TTable Row => (TTable)Args.Row;
            public bool Cancel { get => Args.Cancel; set => Args.Cancel = value; }
            public bool ExternalCall => Args.ExternalCall;
        }
        public class RowDeleted<TTable> : EventBase
        {
            public PXRowDeletedEventArgs Args => (PXRowDeletedEventArgs)_args;
            public TTable Row => (TTable)Args.Row;
            public bool ExternalCall => Args.ExternalCall;
        }
        public class RowPersisting<TTable> : EventBase
        {
            public PXRowPersistingEventArgs Args => (PXRowPersistingEventArgs)_args;
            public TTable Row => (TTable)Args.Row;
            public PXDBOperation Operation => Args.Operation;
            public bool Cancel { get => Args.Cancel; set => Args.Cancel = value; }
        }
        public class RowPersisted<TTable> : EventBase
        {
            public PXRowPersistedEventArgs Args => (PXRowPersistedEventArgs)_args;
            public TTable Row => (TTable)Args.Row;
            public PXDBOperation Operation => Args.Operation;
            public PXTranStatus TranStatus => Args.TranStatus;
            public Exception Exception => Args.Exception;
        }
        public class CacheAttached<TField> : EventBase { }
    }

    public enum PXEventKind
    {
        FieldDefaulting, FieldUpdating, FieldVerifying, FieldUpdated, FieldSelecting, ExceptionHandling,
        RowSelecting, RowSelected, RowInserting, RowInserted, RowUpdating, RowUpdated, RowDeleting, RowDeleted,
        RowPersisting, RowPersisted, CacheAttached
    }

    /// <summary>The graph's event handlers: per (event, DAC, field) in the order they were added.</summary>
    public sealed class PXEventRegistry
    {
        internal sealed class Entry
        {
            public Delegate Original;
            public Action<PXCache, EventArgs> Plain;
            public Action<PXCache, EventArgs, Action<PXCache, EventArgs>> Wrap;
        }

        private readonly Dictionary<(PXEventKind, Type, string), List<Entry>> _handlers = new Dictionary<(PXEventKind, Type, string), List<Entry>>();
        public int Version { get; private set; }

        private static (PXEventKind, Type, string) Key(PXEventKind kind, Type dac, string field)
            => (kind, dac, field?.ToLowerInvariant() ?? "");

        internal void Add(PXEventKind kind, Type dac, string field, Entry entry)
        {
            var k = Key(kind, dac, field);
            if (!_handlers.TryGetValue(k, out var list)) _handlers[k] = list = new List<Entry>();
            list.Add(entry);
            Version++;
        }

        public void Add(PXEventKind kind, Type dac, string field, Delegate original, Action<PXCache, EventArgs> handler)
            => Add(kind, dac, field, new Entry { Original = original, Plain = handler });

        public void AddFirst(PXEventKind kind, Type dac, string field, Delegate original, Action<PXCache, EventArgs> handler)
        {
            var k = Key(kind, dac, field);
            if (!_handlers.TryGetValue(k, out var list)) _handlers[k] = list = new List<Entry>();
            list.Insert(0, new Entry { Original = original, Plain = handler });
            Version++;
        }

        public void AddWrapper(PXEventKind kind, Type dac, string field, Delegate original, Action<PXCache, EventArgs, Action<PXCache, EventArgs>> handler)
            => Add(kind, dac, field, new Entry { Original = original, Wrap = handler });

        public void Remove(PXEventKind kind, Type dac, string field, Delegate original)
        {
            if (_handlers.TryGetValue(Key(kind, dac, field), out var list))
            {
                var idx = list.FindLastIndex(e => Equals(e.Original, original));
                if (idx >= 0) { list.RemoveAt(idx); Version++; }
            }
        }

        public bool Has(PXEventKind kind, Type dac, string field)
            => _handlers.TryGetValue(Key(kind, dac, field), out var list) && list.Count > 0;

        /// <summary>Runs the handlers: each plain handler after the ones before it; a handler with a base delegate wraps them.</summary>
        public void Invoke(PXEventKind kind, Type dac, string field, PXCache cache, EventArgs args)
        {
            if (!_handlers.TryGetValue(Key(kind, dac, field), out var list) || list.Count == 0) return;
            var snapshot = list.ToArray();
            Action<PXCache, EventArgs> chain = null;
            foreach (var e in snapshot)
            {
                var prev = chain;
                if (e.Wrap != null)
                {
                    var w = e.Wrap;
                    var p = prev ?? ((c, a) => { });
                    chain = (c, a) => w(c, a, p);
                }
                else
                {
                    var h = e.Plain;
                    chain = prev == null ? h : (c, a) => { prev(c, a); h(c, a); };
                }
            }
            chain?.Invoke(cache, args);
        }
    }

    public abstract class PXEventsBase
    {
        internal readonly PXGraph _graph;
        internal readonly PXEventKind _kind;
        internal PXEventsBase(PXGraph graph, PXEventKind kind) { _graph = graph; _kind = kind; }
        internal static Type Dac(Type t) => PXCacheExtensionHelper.IsExtension(t) ? PXCacheExtensionHelper.BaseDac(t) : t;
        internal void AddField(Type dac, string field, Delegate h, Action<PXCache, EventArgs> a) => _graph.EventRegistry.Add(_kind, Dac(dac), field, h, a);
        internal void RemoveField(Type dac, string field, Delegate h) => _graph.EventRegistry.Remove(_kind, Dac(dac), field, h);
        internal void AddFieldT<TField>(Delegate h, Action<PXCache, EventArgs> a) => AddField(PXFieldRef.DacOf(typeof(TField)), PXFieldRef.NameOf(typeof(TField)), h, a);
        internal void RemoveFieldT<TField>(Delegate h) => RemoveField(PXFieldRef.DacOf(typeof(TField)), PXFieldRef.NameOf(typeof(TField)), h);
    }

    public sealed class PXFieldDefaultingEvents : PXEventsBase
    {
        internal PXFieldDefaultingEvents(PXGraph g) : base(g, PXEventKind.FieldDefaulting) { }
        public void AddHandler(Type table, string field, PXFieldDefaulting h) => AddField(table, field, h, (c, e) => h(c, (PXFieldDefaultingEventArgs)e));
        public void AddHandler<TField>(PXFieldDefaulting h) => AddFieldT<TField>(h, (c, e) => h(c, (PXFieldDefaultingEventArgs)e));
        public void RemoveHandler(Type table, string field, PXFieldDefaulting h) => RemoveField(table, field, h);
        public void RemoveHandler<TField>(PXFieldDefaulting h) => RemoveFieldT<TField>(h);
    }
    public sealed class PXFieldUpdatingEvents : PXEventsBase
    {
        internal PXFieldUpdatingEvents(PXGraph g) : base(g, PXEventKind.FieldUpdating) { }
        public void AddHandler(Type table, string field, PXFieldUpdating h) => AddField(table, field, h, (c, e) => h(c, (PXFieldUpdatingEventArgs)e));
        public void AddHandler<TField>(PXFieldUpdating h) => AddFieldT<TField>(h, (c, e) => h(c, (PXFieldUpdatingEventArgs)e));
        public void RemoveHandler(Type table, string field, PXFieldUpdating h) => RemoveField(table, field, h);
        public void RemoveHandler<TField>(PXFieldUpdating h) => RemoveFieldT<TField>(h);
    }
    public sealed class PXFieldVerifyingEvents : PXEventsBase
    {
        internal PXFieldVerifyingEvents(PXGraph g) : base(g, PXEventKind.FieldVerifying) { }
        public void AddHandler(Type table, string field, PXFieldVerifying h) => AddField(table, field, h, (c, e) => h(c, (PXFieldVerifyingEventArgs)e));
        public void AddHandler<TField>(PXFieldVerifying h) => AddFieldT<TField>(h, (c, e) => h(c, (PXFieldVerifyingEventArgs)e));
        public void RemoveHandler(Type table, string field, PXFieldVerifying h) => RemoveField(table, field, h);
        public void RemoveHandler<TField>(PXFieldVerifying h) => RemoveFieldT<TField>(h);
    }
    public sealed class PXFieldUpdatedEvents : PXEventsBase
    {
        internal PXFieldUpdatedEvents(PXGraph g) : base(g, PXEventKind.FieldUpdated) { }
        public void AddHandler(Type table, string field, PXFieldUpdated h) => AddField(table, field, h, (c, e) => h(c, (PXFieldUpdatedEventArgs)e));
        public void AddHandler<TField>(PXFieldUpdated h) => AddFieldT<TField>(h, (c, e) => h(c, (PXFieldUpdatedEventArgs)e));
        public void RemoveHandler(Type table, string field, PXFieldUpdated h) => RemoveField(table, field, h);
        public void RemoveHandler<TField>(PXFieldUpdated h) => RemoveFieldT<TField>(h);
    }
    public sealed class PXFieldSelectingEvents : PXEventsBase
    {
        internal PXFieldSelectingEvents(PXGraph g) : base(g, PXEventKind.FieldSelecting) { }
        public void AddHandler(Type table, string field, PXFieldSelecting h) => AddField(table, field, h, (c, e) => h(c, (PXFieldSelectingEventArgs)e));
        public void AddHandler<TField>(PXFieldSelecting h) => AddFieldT<TField>(h, (c, e) => h(c, (PXFieldSelectingEventArgs)e));
        public void RemoveHandler(Type table, string field, PXFieldSelecting h) => RemoveField(table, field, h);
        public void RemoveHandler<TField>(PXFieldSelecting h) => RemoveFieldT<TField>(h);
    }
    public sealed class PXExceptionHandlingEvents : PXEventsBase
    {
        internal PXExceptionHandlingEvents(PXGraph g) : base(g, PXEventKind.ExceptionHandling) { }
        public void AddHandler(Type table, string field, PXExceptionHandling h) => AddField(table, field, h, (c, e) => h(c, (PXExceptionHandlingEventArgs)e));
        public void AddHandler<TField>(PXExceptionHandling h) => AddFieldT<TField>(h, (c, e) => h(c, (PXExceptionHandlingEventArgs)e));
        public void RemoveHandler(Type table, string field, PXExceptionHandling h) => RemoveField(table, field, h);
        public void RemoveHandler<TField>(PXExceptionHandling h) => RemoveFieldT<TField>(h);
    }

    public abstract class PXRowEventsBase<TDelegate> : PXEventsBase where TDelegate : Delegate
    {
        internal PXRowEventsBase(PXGraph g, PXEventKind k) : base(g, k) { }
        internal abstract Action<PXCache, EventArgs> Adapt(TDelegate h);
        public void AddHandler<TTable>(TDelegate h) => AddField(typeof(TTable), null, h, Adapt(h));
        public void AddHandler(Type table, TDelegate h) => AddField(table, null, h, Adapt(h));
        public void RemoveHandler<TTable>(TDelegate h) => RemoveField(typeof(TTable), null, h);
        public void RemoveHandler(Type table, TDelegate h) => RemoveField(table, null, h);
    }
    public sealed class PXRowSelectingEvents : PXRowEventsBase<PXRowSelecting>
    { internal PXRowSelectingEvents(PXGraph g) : base(g, PXEventKind.RowSelecting) { } internal override Action<PXCache, EventArgs> Adapt(PXRowSelecting h) => (c, e) => h(c, (PXRowSelectingEventArgs)e); }
    public sealed class PXRowSelectedEvents : PXRowEventsBase<PXRowSelected>
    { internal PXRowSelectedEvents(PXGraph g) : base(g, PXEventKind.RowSelected) { } internal override Action<PXCache, EventArgs> Adapt(PXRowSelected h) => (c, e) => h(c, (PXRowSelectedEventArgs)e); }
    public sealed class PXRowInsertingEvents : PXRowEventsBase<PXRowInserting>
    { internal PXRowInsertingEvents(PXGraph g) : base(g, PXEventKind.RowInserting) { } internal override Action<PXCache, EventArgs> Adapt(PXRowInserting h) => (c, e) => h(c, (PXRowInsertingEventArgs)e); }
    public sealed class PXRowInsertedEvents : PXRowEventsBase<PXRowInserted>
    { internal PXRowInsertedEvents(PXGraph g) : base(g, PXEventKind.RowInserted) { } internal override Action<PXCache, EventArgs> Adapt(PXRowInserted h) => (c, e) => h(c, (PXRowInsertedEventArgs)e); }
    public sealed class PXRowUpdatingEvents : PXRowEventsBase<PXRowUpdating>
    { internal PXRowUpdatingEvents(PXGraph g) : base(g, PXEventKind.RowUpdating) { } internal override Action<PXCache, EventArgs> Adapt(PXRowUpdating h) => (c, e) => h(c, (PXRowUpdatingEventArgs)e); }
    public sealed class PXRowUpdatedEvents : PXRowEventsBase<PXRowUpdated>
    { internal PXRowUpdatedEvents(PXGraph g) : base(g, PXEventKind.RowUpdated) { } internal override Action<PXCache, EventArgs> Adapt(PXRowUpdated h) => (c, e) => h(c, (PXRowUpdatedEventArgs)e); }
    public sealed class PXRowDeletingEvents : PXRowEventsBase<PXRowDeleting>
    { internal PXRowDeletingEvents(PXGraph g) : base(g, PXEventKind.RowDeleting) { } internal override Action<PXCache, EventArgs> Adapt(PXRowDeleting h) => (c, e) => h(c, (PXRowDeletingEventArgs)e); }
    public sealed class PXRowDeletedEvents : PXRowEventsBase<PXRowDeleted>
    { internal PXRowDeletedEvents(PXGraph g) : base(g, PXEventKind.RowDeleted) { } internal override Action<PXCache, EventArgs> Adapt(PXRowDeleted h) => (c, e) => h(c, (PXRowDeletedEventArgs)e); }
    public sealed class PXRowPersistingEvents : PXRowEventsBase<PXRowPersisting>
    { internal PXRowPersistingEvents(PXGraph g) : base(g, PXEventKind.RowPersisting) { } internal override Action<PXCache, EventArgs> Adapt(PXRowPersisting h) => (c, e) => h(c, (PXRowPersistingEventArgs)e); }
    public sealed class PXRowPersistedEvents : PXRowEventsBase<PXRowPersisted>
    { internal PXRowPersistedEvents(PXGraph g) : base(g, PXEventKind.RowPersisted) { } internal override Action<PXCache, EventArgs> Adapt(PXRowPersisted h) => (c, e) => h(c, (PXRowPersistedEventArgs)e); }

    /// <summary>Field classes (nested lower-case BQL classes) → DAC type and property name.</summary>
    public static class PXFieldRef
    {
        public static Type DacOf(Type field)
        {
            var t = field.DeclaringType;
            if (t == null) return null;
            if (PXCacheExtensionHelper.IsExtension(t)) return PXCacheExtensionHelper.BaseDac(t);
            return t;
        }

        public static string NameOf(Type field)
        {
            var n = field.Name;
            int tick = n.IndexOf('`');
            if (tick >= 0) n = n.Substring(0, tick);
            return n.Length == 0 ? n : char.ToUpperInvariant(n[0]) + n.Substring(1);
        }
    }
}
