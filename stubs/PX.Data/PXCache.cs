// Stand-in for the ERP host: the cache of one DAC in a graph (rows, statuses, events, attribute effects, persist).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PX.Data
{
    /// <summary>
    /// Keeps the rows of one DAC type in memory, indexed both by key values and by object
    /// reference, with a list in insertion order whose removed entries are marked and compacted
    /// later. Insert, Update and Delete raise field events (defaulting, updating, verifying,
    /// updated) and row events through graph handlers and attribute subscribers, in an order that
    /// differs by event, then set entry statuses and bump QueryVersion. RowsForSelect merges rows
    /// from PXDatabase with the cache's inserted, updated and deleted rows. Persist writes rows
    /// through PXDatabase and queues them; Persisted then completes the queue or, when aborted,
    /// restores prior statuses and key and identity values. Field errors and enabled or visible
    /// flags are kept per row in a weak table keyed by the row.
    /// </summary>
    public abstract class PXCache
    {
        internal sealed class Entry
        {
            public object Row;
            public PXEntryStatus Status;
            public object Snapshot;     // values after the last insert/update/read (OldRow of the next update)
            public object Original;     // values as read from the database
            public RowKey Key;
            public object[] DbKey;      // key of the stored row (for updates/deletes)
            public object StoredRef;    // the stored row itself, for records without keys
            public bool Removed;
        }

        internal sealed class RowKey
        {
            public readonly object[] Values;
            public readonly object Ref;
            private readonly int _hash;
            public RowKey(object[] values) { Values = values; _hash = values.Aggregate(17, (h, v) => h * 31 + HashOf(v)); }
            public RowKey(object reference) { Ref = reference; _hash = RuntimeHelpers.GetHashCode(reference); }
            public override int GetHashCode() => _hash;
            public override bool Equals(object obj)
            {
                if (!(obj is RowKey o)) return false;
                if (Ref != null || o.Ref != null) return ReferenceEquals(Ref, o.Ref);
                if (o.Values.Length != Values.Length) return false;
                for (int i = 0; i < Values.Length; i++) if (!ValuesEqual(Values[i], o.Values[i])) return false;
                return true;
            }
        }

        private sealed class RefComparer : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        private sealed class Pending { public object Row; public PXDBOperation Op; public PXEntryStatus PrevStatus; public Dictionary<string, object> Before; public bool Skipped; }

        private readonly Dictionary<RowKey, Entry> _byKey = new Dictionary<RowKey, Entry>();
        private readonly Dictionary<object, Entry> _byRow = new Dictionary<object, Entry>(new RefComparer());
        private List<Entry> _list = new List<Entry>();
        private int _removed;
        private readonly List<Pending> _pending = new List<Pending>();
        private readonly Dictionary<string, List<PXEventSubscriberAttribute>> _attrs = new Dictionary<string, List<PXEventSubscriberAttribute>>(StringComparer.OrdinalIgnoreCase);
        private readonly List<PXEventSubscriberAttribute> _allAttrs = new List<PXEventSubscriberAttribute>();
        private readonly Dictionary<string, List<PXFormulaAttribute>> _formulaDeps = new Dictionary<string, List<PXFormulaAttribute>>(StringComparer.OrdinalIgnoreCase);
        private readonly ConditionalWeakTable<object, Dictionary<string, PXUIState>> _rowStates = new ConditionalWeakTable<object, Dictionary<string, PXUIState>>();
        private readonly Dictionary<string, PXUIState> _cacheStates = new Dictionary<string, PXUIState>(StringComparer.OrdinalIgnoreCase);
        private readonly Type[] _handlerTypes;
        private object _current;
        private bool _isDirty;

        internal DacMeta Meta { get; }
        public PXGraph Graph { get; }
        public List<string> Fields { get; }
        public List<string> Keys => Meta.Keys.Select(k => k.Name).ToList();
        public bool AllowInsert { get; set; } = true;
        public bool AllowUpdate { get; set; } = true;
        public bool AllowDelete { get; set; } = true;
        public bool AllowSelect { get; set; } = true;
        public bool AutoSave { get; set; }
        public bool DisableReadItem { get; set; }
        public int QueryVersion { get; private set; }
        public string DisplayName => (Meta.ClassAttributes.OfType<PXCacheNameAttribute>().FirstOrDefault()?.Name) ?? GetItemType().Name;

        protected PXCache(PXGraph graph, Type itemType)
        {
            Graph = graph;
            Meta = DacMeta.Get(itemType);
            Fields = Meta.Fields.Select(f => f.Name).ToList();
            _handlerTypes = DacMeta.InheritanceChain(itemType).ToArray();
            foreach (var f in Meta.Fields)
                _attrs[f.Name] = f.Attributes.Select(a => a.Clone(PXAttributeLevel.Cache)).ToList();
            graph?.ApplyCacheAttached(itemType, _attrs, Meta);
            foreach (var kv in _attrs)
                foreach (var a in kv.Value)
                {
                    a.FieldName = kv.Key;
                    a.BqlTable = itemType;
                    _allAttrs.Add(a);
                }
            foreach (var a in _allAttrs) a.CacheAttached(this);
            foreach (var fa in _allAttrs.OfType<PXFormulaAttribute>())
                foreach (var dep in fa.Dependencies())
                {
                    if (!_formulaDeps.TryGetValue(dep, out var l)) _formulaDeps[dep] = l = new List<PXFormulaAttribute>();
                    l.Add(fa);
                }
        }

        public abstract Type GetItemType();
        public Type BqlTable => GetItemType();

        // ------------------------------------------------------------ values

        public static bool ValuesEqual(object a, object b)
        {
            if (a == null || b == null) return a == null && b == null;
            if (a is string sa && b is string sb) return string.Equals(sa.TrimEnd(), sb.TrimEnd(), StringComparison.OrdinalIgnoreCase);
            if (a is byte[] ba && b is byte[] bb) return ba.SequenceEqual(bb);
            if (a.GetType() != b.GetType() && a is IConvertible && b is IConvertible && !(a is string) && !(b is string))
            {
                try { return Convert.ToDecimal(a) == Convert.ToDecimal(b); } catch (Exception) { }
            }
            return a.Equals(b);
        }

        private static int HashOf(object v)
        {
            if (v == null) return 0;
            if (v is string s) return StringComparer.OrdinalIgnoreCase.GetHashCode(s.TrimEnd());
            if (v is IConvertible && !(v is bool) && !(v is DateTime) && !(v is Guid))
            {
                try { return Convert.ToDecimal(v).GetHashCode(); } catch (Exception) { }
            }
            return v.GetHashCode();
        }

        public static object GetRowValue(object row, string fieldName)
        {
            if (row == null || fieldName == null) return null;
            var t = row.GetType();
            if (DacMeta.IsDac(t)) return DacMeta.Get(t).Field(fieldName)?.Get(row);
            var p = t.GetProperty(fieldName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            return p?.GetValue(row);
        }

        public static void SetRowValue(object row, string fieldName, object value)
        {
            if (row == null || fieldName == null) return;
            var t = row.GetType();
            if (DacMeta.IsDac(t)) { DacMeta.Get(t).Field(fieldName)?.Set(row, value); return; }
            var p = t.GetProperty(fieldName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            if (p != null && p.CanWrite) p.SetValue(row, DacMeta.ConvertTo(value, p.PropertyType));
        }

        public virtual object GetValue(object data, string fieldName)
        {
            data = Unwrap(data);
            if (data == null) return null;
            var f = Meta.Field(fieldName);
            if (f != null && f.Owner.IsInstanceOfType(data) | f.IsExtension) return f.Get(data);
            return GetRowValue(data, fieldName);
        }
        public object GetValue<Field>(object data) => GetValue(data, PXFieldRef.NameOf(typeof(Field)));

        public virtual void SetValue(object data, string fieldName, object value)
        {
            data = Unwrap(data);
            if (data == null) return;
            var f = Meta.Field(fieldName);
            if (f != null) f.Set(data, value); else SetRowValue(data, fieldName, value);
        }
        public void SetValue<Field>(object data, object value) => SetValue(data, PXFieldRef.NameOf(typeof(Field)), value);

        internal Type GetFieldType(string name) => Meta.Field(name)?.FieldType;
        internal string FieldNameOf(Type field) => PXFieldRef.NameOf(field);

        public object GetValueExt(object data, string fieldName)
        {
            var e = new PXFieldSelectingEventArgs(data, GetValue(data, fieldName), false, false);
            RaiseFieldSelectingImpl(fieldName, e);
            return e.ReturnState;
        }
        public object GetValueExt<Field>(object data) => GetValueExt(data, PXFieldRef.NameOf(typeof(Field)));

        public object GetStateExt(object data, string fieldName)
        {
            var e = new PXFieldSelectingEventArgs(data, GetValue(data, fieldName), true, false);
            RaiseFieldSelectingImpl(fieldName, e);
            var st = e.State ?? PXFieldState.CreateInstance(e.ReturnValue, GetFieldType(fieldName), null, null, null, null, null, null, fieldName);
            if (st.Name == null) st.Name = fieldName;
            ApplyUIState(data, fieldName, st);
            return st;
        }
        public object GetStateExt<Field>(object data) => GetStateExt(data, PXFieldRef.NameOf(typeof(Field)));

        private void ApplyUIState(object data, string fieldName, PXFieldState st)
        {
            var cs = UIStateIfAny(null, fieldName);
            if (cs?.DisplayName != null) st.DisplayName = cs.DisplayName;
            if (data == null) return;
            var rs = UIStateIfAny(data, fieldName);
            if (rs == null) return;
            if (rs.Enabled != null) st.Enabled = rs.Enabled.Value;
            if (rs.Visible != null) st.Visible = rs.Visible.Value;
            if (rs.Error != null) { st.Error = rs.Error; st.ErrorLevel = rs.ErrorLevel; }
            if (rs.AllowedValues != null && st is PXStringState ss) { ss.AllowedValues = rs.AllowedValues; ss.AllowedLabels = rs.AllowedLabels; }
        }

        public void SetValueExt(object data, string fieldName, object value)
        {
            if (data == null) return;
            var f = Meta.Field(fieldName);
            var old = GetValue(data, fieldName);
            if (!RaiseFieldUpdating(fieldName, data, ref value)) return;
            if (!VerifyValue(fieldName, data, ref value)) return;
            if (f != null) f.Set(data, value);
            RaiseFieldUpdated(fieldName, data, old);
        }
        public void SetValueExt<Field>(object data, object value) => SetValueExt(data, PXFieldRef.NameOf(typeof(Field)), value);

        public void SetDefaultExt(object data, string fieldName)
        {
            if (data == null) return;
            RaiseFieldDefaulting(fieldName, data, out var v);
            SetValueExt(data, fieldName, v);
        }
        public void SetDefaultExt<Field>(object data) => SetDefaultExt(data, PXFieldRef.NameOf(typeof(Field)));

        public object GetOriginal(object data)
        {
            var e = FindEntry(data);
            if (e?.Original != null) return e.Original;
            if (e == null || e.Status == PXEntryStatus.Inserted) return null;
            var stored = ReadStored(KeyValues(data));
            return stored == null ? null : CopyTo(stored, GetItemType());
        }

        // ------------------------------------------------------------ UI state and errors

        internal PXUIState UIState(object row, string field)
        {
            field = field ?? "";
            var dict = row == null ? _cacheStates : _rowStates.GetValue(row, _ => new Dictionary<string, PXUIState>(StringComparer.OrdinalIgnoreCase));
            if (!dict.TryGetValue(field, out var st)) dict[field] = st = new PXUIState();
            return st;
        }
        internal PXUIState UIStateIfAny(object row, string field)
        {
            field = field ?? "";
            Dictionary<string, PXUIState> dict = row == null ? _cacheStates : (_rowStates.TryGetValue(row, out var d) ? d : null);
            return dict != null && dict.TryGetValue(field, out var st) ? st : null;
        }
        internal IEnumerable<KeyValuePair<string, PXUIState>> UIStates(object row)
        {
            if (row != null && _rowStates.TryGetValue(row, out var d)) return d.ToList();
            return Enumerable.Empty<KeyValuePair<string, PXUIState>>();
        }
        internal PXPersistingCheck? GetPersistingCheck(object row, string field) => row == null ? null : UIStateIfAny(row, field)?.PersistingCheck;
        internal void SetPersistingCheck(object row, string field, PXPersistingCheck check) => UIState(row, field).PersistingCheck = check;

        /// <summary>Field states recorded on a working copy during Update move to the cached row.</summary>
        private void CopyStates(object from, object to)
        {
            if (!_rowStates.TryGetValue(from, out var d)) return;
            var target = _rowStates.GetValue(to, _ => new Dictionary<string, PXUIState>(StringComparer.OrdinalIgnoreCase));
            foreach (var kv in d)
            {
                if (!target.TryGetValue(kv.Key, out var t)) target[kv.Key] = t = new PXUIState();
                var s = kv.Value;
                if (s.Enabled != null) t.Enabled = s.Enabled;
                if (s.Visible != null) t.Visible = s.Visible;
                if (s.PersistingCheck != null) t.PersistingCheck = s.PersistingCheck;
                if (s.AllowedValues != null) { t.AllowedValues = s.AllowedValues; t.AllowedLabels = s.AllowedLabels; }
                t.Error = s.Error; t.ErrorLevel = s.ErrorLevel; t.ErrorValue = s.ErrorValue; t.FromVerifying = s.FromVerifying;
            }
        }

        private void CopyState(object newRow, object cached, string field)
        {
            // the rejected value is not applied: the working copy keeps the cached value
            var f = Meta.Field(field);
            f?.Set(newRow, f.Get(cached));
        }

        public bool RaiseExceptionHandling(string name, object row, object newValue, Exception exception)
        {
            var e = new PXExceptionHandlingEventArgs(row, newValue, exception);
            InvokeHandlers(PXEventKind.ExceptionHandling, name, e);
            bool handled = e.Cancel;
            if (row != null)
            {
                var st = UIState(row, name);
                st.FromProcessing = false;
                if (exception == null) { st.Error = null; st.ErrorLevel = PXErrorLevel.Undefined; st.ErrorValue = null; }
                else
                {
                    st.Error = exception.Message;
                    st.ErrorLevel = exception is PXSetPropertyException sp ? sp.ErrorLevel : PXErrorLevel.Error;
                    st.ErrorValue = newValue;
                }
            }
            if (exception == null) return false;
            if (!handled && GetAttributes(name).OfType<PXUIFieldAttribute>().Any()) handled = true;
            return !handled;
        }
        public bool RaiseExceptionHandling<Field>(object row, object newValue, Exception exception)
            => RaiseExceptionHandling(PXFieldRef.NameOf(typeof(Field)), row, newValue, exception);

        public void ClearFieldSpecificError<Field>(object row, string errorText) => ClearFieldSpecificError(PXFieldRef.NameOf(typeof(Field)), row, errorText);
        public void ClearFieldSpecificError(string name, object row, string errorText)
        {
            var st = row == null ? null : UIStateIfAny(row, name);
            if (st != null && st.Error != null && (errorText == null || st.Error == errorText)) { st.Error = null; st.ErrorLevel = PXErrorLevel.Undefined; }
        }
        /// <summary>
        /// The body is empty in this stub, so nothing is cleared, because attributes here exist
        /// only per cache (GetAttributes ignores the row); in Acumatica this call drops the
        /// row-level attribute copies.
        /// </summary>
        public void ClearItemAttributes() { }

        // ------------------------------------------------------------ attributes

        public IEnumerable<PXEventSubscriberAttribute> GetAttributes(string name)
            => name != null && _attrs.TryGetValue(name, out var l) ? l : Enumerable.Empty<PXEventSubscriberAttribute>();
        public IEnumerable<PXEventSubscriberAttribute> GetAttributes<Field>() => GetAttributes(PXFieldRef.NameOf(typeof(Field)));
        /// <summary>
        /// The row argument is ignored in this stub: the cache-level attribute list is returned, so
        /// a change made through it applies to every row. Acumatica returns the row's own attribute
        /// copies when a row is given.
        /// </summary>
        public IEnumerable<PXEventSubscriberAttribute> GetAttributes(object data, string name) => GetAttributes(name);
        public IEnumerable<PXEventSubscriberAttribute> GetAttributes<Field>(object data) => GetAttributes(PXFieldRef.NameOf(typeof(Field)));
        public IEnumerable<PXEventSubscriberAttribute> GetAttributesReadonly(string name) => GetAttributes(name);
        public IEnumerable<PXEventSubscriberAttribute> GetAttributesReadonly<Field>() => GetAttributes(PXFieldRef.NameOf(typeof(Field)));
        public IEnumerable<PXEventSubscriberAttribute> GetAttributesReadonly(object data, string name) => GetAttributes(name);
        public IEnumerable<PXEventSubscriberAttribute> GetAllAttributes() => _allAttrs;

        // ------------------------------------------------------------ events

        private bool HasHandlers(PXEventKind kind, string field)
        {
            if (Graph == null) return false;
            foreach (var t in _handlerTypes) if (Graph.EventRegistry.Has(kind, t, field)) return true;
            return false;
        }

        private void InvokeHandlers(PXEventKind kind, string field, EventArgs args)
        {
            if (Graph == null) return;
            foreach (var t in _handlerTypes) Graph.EventRegistry.Invoke(kind, t, field, this, args);
        }

        private IEnumerable<TI> FieldSubs<TI>(string field) where TI : class
        {
            if (field == null || !_attrs.TryGetValue(field, out var l)) yield break;
            foreach (var a in l.ToArray()) if (a is TI s) yield return s;
        }

        private IEnumerable<TI> RowSubs<TI>() where TI : class
        {
            foreach (var a in _allAttrs.ToArray()) if (a is TI s) yield return s;
        }

        public bool RaiseFieldDefaulting(string name, object data, out object newValue)
        {
            var e = new PXFieldDefaultingEventArgs(data);
            InvokeHandlers(PXEventKind.FieldDefaulting, name, e);
            if (!e.Cancel) foreach (var s in FieldSubs<IPXFieldDefaultingSubscriber>(name)) { s.FieldDefaulting(this, e); if (e.Cancel) break; }
            newValue = e.NewValue;
            return !e.Cancel;
        }
        public bool RaiseFieldDefaulting<Field>(object data, out object newValue) => RaiseFieldDefaulting(PXFieldRef.NameOf(typeof(Field)), data, out newValue);

        public bool RaiseFieldUpdating(string name, object data, ref object newValue)
        {
            var e = new PXFieldUpdatingEventArgs(data, newValue);
            InvokeHandlers(PXEventKind.FieldUpdating, name, e);
            if (!e.Cancel) foreach (var s in FieldSubs<IPXFieldUpdatingSubscriber>(name)) { s.FieldUpdating(this, e); if (e.Cancel) break; }
            newValue = e.NewValue;
            return true;
        }
        public bool RaiseFieldUpdating<Field>(object data, ref object newValue) => RaiseFieldUpdating(PXFieldRef.NameOf(typeof(Field)), data, ref newValue);

        public bool RaiseFieldVerifying(string name, object data, ref object newValue)
        {
            var e = new PXFieldVerifyingEventArgs(data, newValue, false);
            InvokeHandlers(PXEventKind.FieldVerifying, name, e);
            if (!e.Cancel) foreach (var s in FieldSubs<IPXFieldVerifyingSubscriber>(name)) { s.FieldVerifying(this, e); if (e.Cancel) break; }
            newValue = e.NewValue;
            return true;
        }
        public bool RaiseFieldVerifying<Field>(object data, ref object newValue) => RaiseFieldVerifying(PXFieldRef.NameOf(typeof(Field)), data, ref newValue);

        /// <summary>
        /// FieldVerifying with the framework's handling of PXSetPropertyException: the message is recorded on the field
        /// (ExceptionHandling); a warning keeps the value; an error rejects it (returns false) when the field has a
        /// PXUIField to show it, and is thrown otherwise.
        /// </summary>
        private bool VerifyValue(string name, object data, ref object value)
        {
            try
            {
                RaiseFieldVerifying(name, data, ref value);
                ClearFieldError(data, name);
                return true;
            }
            catch (PXSetPropertyException ex)
            {
                bool unhandled = RaiseExceptionHandling(name, data, value, ex);
                if (data != null) { var st = UIStateIfAny(data, name); if (st != null) st.FromVerifying = true; }
                if (ex.ErrorLevel == PXErrorLevel.Warning || ex.ErrorLevel == PXErrorLevel.RowWarning || ex.ErrorLevel == PXErrorLevel.RowInfo) return true;
                if (unhandled) throw;
                return false;
            }
        }

        /// <summary>An accepted new value clears the field's error (a process result stays); a handler may raise it again.</summary>
        private void ClearFieldError(object row, string name)
        {
            var st = row == null ? null : UIStateIfAny(row, name);
            if (st?.Error != null && !st.FromProcessing && (st.ErrorLevel == PXErrorLevel.Error || st.ErrorLevel == PXErrorLevel.Undefined))
            { st.Error = null; st.ErrorLevel = PXErrorLevel.Undefined; st.ErrorValue = null; st.FromVerifying = false; }
        }

        /// <summary>Error-level messages recorded on the row's fields (a row with any cannot be saved).</summary>
        internal List<string> RowErrors(object row)
        {
            var list = new List<string>();
            foreach (var kv in UIStates(row))
                if (kv.Value.Error != null && !kv.Value.FromProcessing && (kv.Value.ErrorLevel == PXErrorLevel.Error || kv.Value.ErrorLevel == PXErrorLevel.RowError))
                    list.Add(kv.Value.Error);
            return list;
        }

        public void RaiseFieldUpdated(string name, object data, object oldValue)
        {
            var e = new PXFieldUpdatedEventArgs(data, oldValue, false);
            foreach (var s in FieldSubs<IPXFieldUpdatedSubscriber>(name)) s.FieldUpdated(this, e);
            InvokeHandlers(PXEventKind.FieldUpdated, name, e);
            if (data != null && name != null && _formulaDeps.TryGetValue(name, out var deps))
                foreach (var f in deps.ToArray()) f.DependencyUpdated(this, data);
        }
        public void RaiseFieldUpdated<Field>(object item, object oldValue) => RaiseFieldUpdated(PXFieldRef.NameOf(typeof(Field)), item, oldValue);

        private void RaiseFieldSelectingImpl(string name, PXFieldSelectingEventArgs e)
        {
            var uis = new List<PXUIFieldAttribute>();
            foreach (var s in FieldSubs<IPXFieldSelectingSubscriber>(name))
            {
                if (s is PXUIFieldAttribute ui) { uis.Add(ui); continue; }
                s.FieldSelecting(this, e);
            }
            foreach (var ui in uis) ui.FieldSelecting(this, e);
            InvokeHandlers(PXEventKind.FieldSelecting, name, e);
        }

        public void RaiseFieldSelecting(string name, object data, ref object returnValue, bool forceState)
        {
            var e = new PXFieldSelectingEventArgs(data, returnValue, forceState, false);
            RaiseFieldSelectingImpl(name, e);
            returnValue = e.ReturnState;
        }
        public void RaiseFieldSelecting<Field>(object data, ref object returnValue, bool forceState) => RaiseFieldSelecting(PXFieldRef.NameOf(typeof(Field)), data, ref returnValue, forceState);

        public void RaiseRowSelected(object item)
        {
            var e = new PXRowSelectedEventArgs(item);
            foreach (var s in RowSubs<IPXRowSelectedSubscriber>()) s.RowSelected(this, e);
            InvokeHandlers(PXEventKind.RowSelected, null, e);
        }

        public bool RaiseRowSelecting(object item, bool isReadOnly = false)
        {
            var e = new PXRowSelectingEventArgs(item, isReadOnly);
            InvokeHandlers(PXEventKind.RowSelecting, null, e);
            if (!e.Cancel) foreach (var s in RowSubs<IPXRowSelectingSubscriber>()) s.RowSelecting(this, e);
            return !e.Cancel;
        }

        private bool RaiseRowInserting(object row)
        {
            var e = new PXRowInsertingEventArgs(row, false);
            InvokeHandlers(PXEventKind.RowInserting, null, e);
            if (!e.Cancel) foreach (var s in RowSubs<IPXRowInsertingSubscriber>()) { s.RowInserting(this, e); if (e.Cancel) break; }
            return !e.Cancel;
        }
        private void RaiseRowInserted(object row)
        {
            var e = new PXRowInsertedEventArgs(row, false);
            foreach (var s in RowSubs<IPXRowInsertedSubscriber>()) s.RowInserted(this, e);
            InvokeHandlers(PXEventKind.RowInserted, null, e);
        }
        private bool RaiseRowUpdating(object row, object newRow)
        {
            var e = new PXRowUpdatingEventArgs(row, newRow, false);
            InvokeHandlers(PXEventKind.RowUpdating, null, e);
            if (!e.Cancel) foreach (var s in RowSubs<IPXRowUpdatingSubscriber>()) { s.RowUpdating(this, e); if (e.Cancel) break; }
            return !e.Cancel;
        }
        private void RaiseRowUpdated(object row, object oldRow)
        {
            var e = new PXRowUpdatedEventArgs(row, oldRow, false);
            foreach (var s in RowSubs<IPXRowUpdatedSubscriber>()) s.RowUpdated(this, e);
            InvokeHandlers(PXEventKind.RowUpdated, null, e);
        }
        private bool RaiseRowDeleting(object row)
        {
            var e = new PXRowDeletingEventArgs(row, false);
            InvokeHandlers(PXEventKind.RowDeleting, null, e);
            if (!e.Cancel) foreach (var s in RowSubs<IPXRowDeletingSubscriber>()) { s.RowDeleting(this, e); if (e.Cancel) break; }
            return !e.Cancel;
        }
        private void RaiseRowDeleted(object row)
        {
            var e = new PXRowDeletedEventArgs(row, false);
            foreach (var s in RowSubs<IPXRowDeletedSubscriber>()) s.RowDeleted(this, e);
            InvokeHandlers(PXEventKind.RowDeleted, null, e);
        }
        private bool RaiseRowPersisting(object row, PXDBOperation op)
        {
            var e = new PXRowPersistingEventArgs(op, row);
            InvokeHandlers(PXEventKind.RowPersisting, null, e);
            if (!e.Cancel) foreach (var s in RowSubs<IPXRowPersistingSubscriber>()) { s.RowPersisting(this, e); if (e.Cancel) break; }
            return !e.Cancel;
        }
        private void RaiseRowPersistedImpl(object row, PXDBOperation op, PXTranStatus status, Exception ex)
        {
            var e = new PXRowPersistedEventArgs(row, op, status, ex);
            foreach (var s in RowSubs<IPXRowPersistedSubscriber>()) s.RowPersisted(this, e);
            InvokeHandlers(PXEventKind.RowPersisted, null, e);
        }
        public void RaiseRowPersisted(object row, PXDBOperation operation, PXTranStatus tranStatus, Exception exception) => RaiseRowPersistedImpl(row, operation, tranStatus, exception);

        // ------------------------------------------------------------ rows, keys, entries

        public virtual object CreateInstance() => Activator.CreateInstance(GetItemType());

        /// <summary>A query result (PXResult) given where a row is expected stands for its row of this cache's type.</summary>
        protected object Unwrap(object row)
        {
            if (row is PXResult pr) return pr[GetItemType()] ?? pr[0];
            return row;
        }

        internal object[] KeyValues(object row) => Meta.Keys.Select(k => GetValue(row, k.Name)).ToArray();

        internal RowKey KeyOf(object row) => Meta.Keys.Count == 0 ? new RowKey(row) : new RowKey(KeyValues(row));

        private Entry FindEntry(object row)
        {
            if (row == null) return null;
            if (_byRow.TryGetValue(row, out var e) && !e.Removed) return e;
            if (Meta.Keys.Count == 0)
            {
                // a record without keys: a copy of the cache's only row stands for that row
                Entry only = null;
                foreach (var x in _list)
                {
                    if (x.Removed || !x.Row.GetType().IsInstanceOfType(row) && !row.GetType().IsInstanceOfType(x.Row)) continue;
                    if (only != null) return null;
                    only = x;
                }
                return only;
            }
            return _byKey.TryGetValue(KeyOf(row), out e) && !e.Removed ? e : null;
        }

        private Entry AddEntry(object row, PXEntryStatus status)
        {
            var e = new Entry { Row = row, Status = status, Key = KeyOf(row) };
            _byKey[e.Key] = e;
            _byRow[row] = e;
            _list.Add(e);
            return e;
        }

        private void RemoveEntry(Entry e)
        {
            if (e.Removed) return;
            e.Removed = true;
            if (_byKey.TryGetValue(e.Key, out var k) && k == e) _byKey.Remove(e.Key);
            _byRow.Remove(e.Row);
            if (++_removed > 64 && _removed > _list.Count / 2) { _list = _list.Where(x => !x.Removed).ToList(); _removed = 0; }
        }

        private void Rekey(Entry e)
        {
            var nk = KeyOf(e.Row);
            if (nk.Equals(e.Key)) return;
            if (_byKey.TryGetValue(e.Key, out var k) && k == e) _byKey.Remove(e.Key);
            e.Key = nk;
            _byKey[nk] = e;
        }

        internal void RekeyRow(object row) { if (row != null && _byRow.TryGetValue(row, out var e) && !e.Removed) Rekey(e); }

        private IEnumerable<Entry> Live => _list.Where(e => !e.Removed);

        public static object CopyTo(object source, Type targetType)
        {
            if (source == null) return null;
            var target = Activator.CreateInstance(targetType);
            CopyValues(source, target);
            return target;
        }

        internal static void CopyValues(object source, object target)
        {
            var st = source.GetType();
            var tt = target.GetType();
            if (st == tt || tt.IsAssignableFrom(st))
            {
                foreach (var p in DacMeta.RwProps(tt)) p.SetValue(target, p.GetValue(source));
            }
            else
            {
                var sp = DacMeta.RwProps(st).ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
                foreach (var p in DacMeta.RwProps(tt))
                    if (sp.TryGetValue(p.Name, out var s) && p.PropertyType.IsAssignableFrom(s.PropertyType)) p.SetValue(target, s.GetValue(source));
            }
            DacExtensions.CopyAll(source, target);
        }

        /// <summary>What the database keeps of a row: its bound (PXDB*) fields only; unbound values are not saved.</summary>
        internal object StorageCopy(object row)
        {
            var copy = Activator.CreateInstance(row.GetType());
            foreach (var f in Meta.Fields)
                if (f.IsDB && (f.IsExtension || f.Owner.IsInstanceOfType(row))) f.Set(copy, ColumnValue(f, f.Get(row)));
            if (!Meta.Type.IsInstanceOfType(row) || row.GetType() != Meta.Type)
            {
                // a row of a derived type: keep its own bound fields too
                var rm = DacMeta.Get(row.GetType());
                foreach (var f in rm.Fields) if (f.IsDB && Meta.Field(f.Name) == null) f.Set(copy, f.Get(row));
            }
            return copy;
        }

        /// <summary>The bound fields whose value differs from the row as read (an update writes only those; null = all).</summary>
        private Dictionary<string, object> ChangedColumns(object row, object original)
        {
            if (original == null) return null;
            var d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in Meta.Fields)
            {
                if (!f.IsDB || !(f.IsExtension || f.Owner.IsInstanceOfType(row))) continue;
                var v = ColumnValue(f, f.Get(row));
                var o = f.IsExtension || f.Owner.IsInstanceOfType(original) ? f.Get(original) : GetRowValue(original, f.Name);
                if (!ValuesEqual(v, ColumnValue(f, o)) || (v is string vs && o is string os && vs != os)) d[f.Name] = v;
            }
            return d;
        }

        /// <summary>A decimal column keeps a fixed scale: the field's precision, at least 4 (6 when none is given).</summary>
        private object ColumnValue(DacField f, object v)
        {
            if (!(v is decimal d)) return v;
            int? prec = null;
            foreach (var a in GetAttributes(f.Name)) if (a is PXDBDecimalAttribute dd) prec = dd.Precision;
            return Math.Round(d, Math.Max(prec ?? 6, 4), MidpointRounding.AwayFromZero);
        }

        public virtual object CreateCopy(object item) { item = Unwrap(item); return item == null ? null : CopyTo(item, item.GetType()); }
        public virtual void RestoreCopy(object item, object copy) { if (item != null && copy != null) CopyValues(copy, item); }

        public Extension GetExtension<Extension>(object item) where Extension : PXCacheExtension => (Extension)DacExtensions.Get(item, typeof(Extension));

        private bool _loadingDefault;

        public object Current
        {
            get
            {
                if (_current != null && _byRow.TryGetValue(_current, out var e) && e.Removed) _current = null;
                if (_current == null && !_loadingDefault && Graph != null)
                {
                    foreach (var t in _handlerTypes)
                    {
                        if (!Graph.Defaults.TryGetValue(t, out var d) || d == null) continue;
                        _loadingDefault = true;
                        try { _current = d(); }
                        finally { _loadingDefault = false; }
                        break;
                    }
                }
                return _current;
            }
            set => _current = value;
        }

        public object Locate(object item) => FindEntry(Unwrap(item))?.Row;

        public PXEntryStatus GetStatus(object item) => FindEntry(Unwrap(item))?.Status ?? PXEntryStatus.Notchanged;

        public void SetStatus(object item, PXEntryStatus status)
        {
            item = Unwrap(item);
            if (item == null) return;
            var e = FindEntry(item);
            if (e == null) { e = AddEntry(item, status); e.Snapshot = CreateCopy(item); }
            else e.Status = status;
            if (status == PXEntryStatus.Inserted || status == PXEntryStatus.Updated || status == PXEntryStatus.Deleted) _isDirty = true;
        }

        public void MarkUpdated(object row)
        {
            row = Unwrap(row);
            var e = FindEntry(row);
            if (e == null) { SetStatus(row, PXEntryStatus.Updated); return; }
            if (e.Status == PXEntryStatus.Notchanged || e.Status == PXEntryStatus.Held) e.Status = PXEntryStatus.Updated;
            _isDirty = true;
        }

        /// <summary>The row collections are typed lists (List&lt;TNode&gt;), as code casts them to IEnumerable&lt;TNode&gt;.</summary>
        protected virtual IEnumerable TypedList(IEnumerable<object> rows) => rows.ToList();
        public IEnumerable Cached => TypedList(Live.Select(e => e.Row));
        public IEnumerable Inserted => TypedList(Live.Where(e => e.Status == PXEntryStatus.Inserted).Select(e => e.Row));
        public IEnumerable Updated => TypedList(Live.Where(e => e.Status == PXEntryStatus.Updated).Select(e => e.Row));
        public IEnumerable Deleted => TypedList(Live.Where(e => e.Status == PXEntryStatus.Deleted).Select(e => e.Row));
        public bool IsInsertedUpdatedDeleted => Live.Any(e => e.Status == PXEntryStatus.Inserted || e.Status == PXEntryStatus.Updated || e.Status == PXEntryStatus.Deleted);
        public bool IsDirty { get => Meta.IsStored && (_isDirty || IsInsertedUpdatedDeleted); set => _isDirty = value; }

        /// <summary>What a query over this DAC sees: stored rows (read into the cache once), plus inserted, minus deleted.</summary>
        public IEnumerable<object> RowsForSelect()
        {
            var result = new List<object>();
            var seen = new HashSet<Entry>();
            if (Meta.HasTable)
            {
                var type = GetItemType();
                foreach (var stored in PXDatabase.StoredRows(type).ToArray())
                {
                    if (!Meta.Type.IsInstanceOfType(stored) && !stored.GetType().IsAssignableFrom(Meta.Type) && DacMeta.TableOf(stored.GetType()) != Meta.TableType) continue;
                    Entry e = null;
                    if (Meta.Keys.Count > 0) _byKey.TryGetValue(new RowKey(Meta.Keys.Select(k => GetRowValue(stored, k.Name)).ToArray()), out e);
                    else e = _list.FirstOrDefault(x => !x.Removed && ReferenceEquals(x.StoredRef, stored));
                    if (e != null && !e.Removed)
                    {
                        seen.Add(e);
                        if (e.Status == PXEntryStatus.Deleted || e.Status == PXEntryStatus.InsertedDeleted) continue;
                        result.Add(e.Row);
                        continue;
                    }
                    var row = ReadRow(stored);
                    if (row != null) result.Add(row);
                }
            }
            foreach (var e in Live.ToList())
            {
                if (seen.Contains(e)) continue;
                if (e.Status == PXEntryStatus.Deleted || e.Status == PXEntryStatus.InsertedDeleted) continue;
                if (Meta.HasTable && e.Status == PXEntryStatus.Notchanged) continue;
                result.Add(e.Row);
            }
            return result;
        }

        /// <summary>Places a stored row into the cache (as this cache's own copy), raising RowSelecting.</summary>
        private object ReadRow(object stored)
        {
            var row = CopyTo(stored, GetItemType());
            if (!RaiseRowSelecting(row)) return null;
            var e = AddEntry(row, PXEntryStatus.Notchanged);
            e.Original = CopyTo(stored, GetItemType());
            if (Meta.Keys.Count == 0) e.StoredRef = stored;
            e.Snapshot = CreateCopy(row);
            e.DbKey = KeyValues(row);
            return row;
        }

        private object ReadStored(object[] key)
        {
            if (!Meta.HasTable || Meta.Keys.Count == 0 || key.Any(k => k == null)) return null;
            return PXDatabase.Find(GetItemType(), Meta.Keys.Select(k => k.Name).ToArray(), key);
        }

        // ------------------------------------------------------------ insert / update / delete

        public object Insert() => Insert(CreateInstance());

        public virtual object Insert(object item)
        {
            item = Unwrap(item);
            var row = CreateInstance();
            var fieldNames = new HashSet<string>(Meta.Fields.Select(f => f.Name), StringComparer.OrdinalIgnoreCase);
            if (item != null)
                foreach (var p in DacMeta.RwProps(row.GetType()))
                    if (!fieldNames.Contains(p.Name) && p.DeclaringType.IsInstanceOfType(item)) p.SetValue(row, p.GetValue(item));
            foreach (var f in Meta.Fields)
            {
                object v = item == null ? null : (f.IsExtension || f.Owner.IsInstanceOfType(item) ? f.Get(item) : GetRowValue(item, f.Name));
                if (v == null) RaiseFieldDefaulting(f.Name, row, out v);
                RaiseFieldUpdating(f.Name, row, ref v);
                if (VerifyValue(f.Name, row, ref v)) f.Set(row, v);
            }
            if (!RaiseRowInserting(row)) return null;
            var key = KeyOf(row);
            if (_byKey.TryGetValue(key, out var existing) && !existing.Removed)
            {
                if (existing.Status != PXEntryStatus.Deleted && existing.Status != PXEntryStatus.InsertedDeleted) return null;
                RemoveEntry(existing);
                var ne = AddEntry(row, existing.Status == PXEntryStatus.Deleted ? PXEntryStatus.Updated : PXEntryStatus.Inserted);
                ne.DbKey = existing.DbKey; ne.Original = existing.Original; ne.StoredRef = existing.StoredRef;
            }
            else
            {
                if (Meta.Keys.Count > 0 && ReadStored(key.Values) != null) return null;
                AddEntry(row, PXEntryStatus.Inserted);
            }
            _isDirty = true;
            Current = row;
            QueryVersion++;
            RaiseRowInserted(row);
            var en = FindEntry(row);
            if (en != null) en.Snapshot = CreateCopy(row);
            return row;
        }

        public virtual object Update(object item)
        {
            item = Unwrap(item);
            if (item == null) return null;
            var entry = FindEntry(item);
            if (entry == null && Meta.HasTable && Meta.Keys.Count == 0) { RowsForSelect(); entry = FindEntry(item); }
            if (entry == null)
            {
                var stored = ReadStored(KeyValues(item));
                if (stored == null) return Insert(item);
                ReadRow(stored);
                entry = FindEntry(item);
                if (entry == null) return null;
            }
            if (entry.Status == PXEntryStatus.Deleted || entry.Status == PXEntryStatus.InsertedDeleted) return null;
            var cached = entry.Row;
            bool same = ReferenceEquals(item, cached);
            var oldRow = same ? (entry.Snapshot ?? CreateCopy(cached)) : CreateCopy(cached);
            var newRow = same ? cached : CreateCopy(cached);
            var changed = new List<(string name, object old)>();
            if (!same)
            {
                var fieldNames = new HashSet<string>(Meta.Fields.Select(f => f.Name), StringComparer.OrdinalIgnoreCase);
                foreach (var p in DacMeta.RwProps(newRow.GetType()))
                    if (!fieldNames.Contains(p.Name) && p.DeclaringType.IsInstanceOfType(item)) p.SetValue(newRow, p.GetValue(item));
                var itemMeta = DacMeta.IsDac(item.GetType()) ? DacMeta.Get(item.GetType()) : null;
                foreach (var f in Meta.Fields)
                {
                    bool own = f.IsExtension || f.Owner.IsInstanceOfType(item);
                    if (!own && itemMeta?.Field(f.Name) == null) continue;   // a base-type row lacks the derived fields
                    var nv = own ? f.Get(item) : GetRowValue(item, f.Name);
                    var ov = f.Get(cached);
                    if (ValuesEqual(nv, ov) && (nv == null || nv.GetType() == ov?.GetType() || nv is string)) { if (!ReferenceEquals(nv, ov)) f.Set(newRow, nv); continue; }
                    RaiseFieldUpdating(f.Name, newRow, ref nv);
                    if (!VerifyValue(f.Name, newRow, ref nv)) { CopyState(newRow, cached, f.Name); continue; }
                    if (!same) ClearFieldError(cached, f.Name);
                    f.Set(newRow, nv);
                    if (!ValuesEqual(nv, ov)) changed.Add((f.Name, ov));
                }
            }
            if (!RaiseRowUpdating(cached, newRow)) return null;
            if (!same) CopyStates(newRow, cached);
            if (!same) CopyValues(newRow, cached);
            if (entry.Status == PXEntryStatus.Notchanged || entry.Status == PXEntryStatus.Held) entry.Status = PXEntryStatus.Updated;
            Rekey(entry);
            _isDirty = true;
            Current = cached;
            QueryVersion++;
            foreach (var c in changed) RaiseFieldUpdated(c.name, cached, c.old);
            RaiseRowUpdated(cached, oldRow);
            entry.Snapshot = CreateCopy(cached);
            return cached;
        }

        public virtual object Delete(object item)
        {
            item = Unwrap(item);
            if (item == null) return null;
            var entry = FindEntry(item);
            if (entry == null)
            {
                var stored = ReadStored(KeyValues(item));
                if (stored == null) return null;
                ReadRow(stored);
                entry = FindEntry(item);
                if (entry == null) return null;
            }
            if (entry.Status == PXEntryStatus.Deleted || entry.Status == PXEntryStatus.InsertedDeleted) return entry.Row;
            var row = entry.Row;
            if (!RaiseRowDeleting(row)) return null;
            var children = Graph?.FindChildren(this, row) ?? new List<(PXCache, object)>();
            entry.Status = entry.Status == PXEntryStatus.Inserted ? PXEntryStatus.InsertedDeleted : PXEntryStatus.Deleted;
            _isDirty = true;
            QueryVersion++;
            RaiseRowDeleted(row);
            if (ReferenceEquals(_current, row)) _current = null;
            foreach (var (cache, child) in children) cache.Delete(child);
            return row;
        }

        // ------------------------------------------------------------ persist

        public virtual int Persist(PXDBOperation operation)
        {
            PXEntryStatus status = operation == PXDBOperation.Insert ? PXEntryStatus.Inserted
                : operation == PXDBOperation.Update ? PXEntryStatus.Updated : PXEntryStatus.Deleted;
            var rows = Live.Where(e => e.Status == status).Select(e => e.Row).ToList();
            foreach (var r in rows) Persist(r, operation);
            return rows.Count;
        }

        public virtual void Persist(object row, PXDBOperation operation)
        {
            row = Unwrap(row);
            var entry = FindEntry(row);
            if (entry == null || !Meta.IsStored) return;
            row = entry.Row;
            var before = Meta.Fields.Where(f => f.IsKey || f.IsIdentity).ToDictionary(f => f.Name, f => f.Get(row), StringComparer.OrdinalIgnoreCase);
            var pending = new Pending { Row = row, Op = operation, PrevStatus = entry.Status, Before = before };
            bool go = RaiseRowPersisting(row, operation);
            if (operation != PXDBOperation.Delete && RowErrors(row).Count > 0)
                throw new PXOuterException(RowErrors(row), "{0} '{1}' record raised at least one error. Please review the errors.",
                    operation == PXDBOperation.Insert ? "Inserting" : "Updating", DisplayName);
            if (!go)
            {
                pending.Skipped = true;
            }
            else if (Meta.IsStored)
            {
                var table = Meta.TableType;
                if (operation == PXDBOperation.Insert)
                {
                    foreach (var f in Meta.Fields.Where(x => x.IsIdentity))
                    {
                        var v = f.Get(row);
                        if (v == null || Convert.ToInt64(v) <= 0) f.Set(row, PXDatabase.NextIdentity(table, f.Name));
                    }
                    var acc = Meta.ClassAttributes.OfType<PXAccumulatorAttribute>().FirstOrDefault();
                    if (acc != null) PersistAccumulated(acc, row);
                    else
                    {
                        var copy = StorageCopy(row);
                        PXDatabase.InsertRow(GetItemType(), Meta.Keys.Select(k => k.Name).ToArray(), copy);
                        if (Meta.Keys.Count == 0) entry.StoredRef = copy;
                    }
                    entry.DbKey = KeyValues(row);
                }
                else if (operation == PXDBOperation.Update)
                {
                    var changed = ChangedColumns(row, entry.Original);
                    if (Meta.Keys.Count == 0) entry.StoredRef = PXDatabase.UpdateKeyless(GetItemType(), entry.StoredRef, StorageCopy(row), changed);
                    else PXDatabase.UpdateRow(GetItemType(), Meta.Keys.Select(k => k.Name).ToArray(), entry.DbKey ?? KeyValues(row), StorageCopy(row), changed);
                    entry.DbKey = KeyValues(row);
                }
                else if (operation == PXDBOperation.Delete)
                {
                    if (Meta.Keys.Count == 0) PXDatabase.DeleteKeyless(GetItemType(), entry.StoredRef);
                    else PXDatabase.DeleteRow(GetItemType(), Meta.Keys.Select(k => k.Name).ToArray(), entry.DbKey ?? KeyValues(row));
                }
                foreach (var kv in before)
                {
                    var now = GetValue(row, kv.Key);
                    if (kv.Value != null && !ValuesEqual(kv.Value, now)) Graph?.RecordPersistedValue(table, kv.Key, kv.Value, now);
                }
            }
            RaiseRowPersisted(row, operation, PXTranStatus.Open, null);
            _pending.Add(pending);
            if (operation == PXDBOperation.Delete || entry.Status == PXEntryStatus.InsertedDeleted) RemoveEntry(entry);
            else
            {
                entry.Status = PXEntryStatus.Notchanged;
                entry.Original = CreateCopy(row);
                entry.Snapshot = CreateCopy(row);
                Rekey(entry);
            }
            QueryVersion++;
        }

        private void PersistAccumulated(PXAccumulatorAttribute acc, object row)
        {
            var columns = new PXAccumulatorCollection();
            if (!acc.RunPrepareInsert(this, row, columns)) return;
            var keys = Meta.Keys.Select(k => k.Name).ToArray();
            var existing = PXDatabase.Find(GetItemType(), keys, KeyValues(row));
            if (existing == null) { PXDatabase.InsertRow(GetItemType(), keys, StorageCopy(row)); return; }
            var merged = CopyTo(existing, existing.GetType());
            foreach (var f in Meta.Fields.Where(f => f.IsDB && !f.IsKey && !f.IsIdentity))
            {
                var nv = f.Get(row);
                if (nv is decimal d) f.Set(merged, ((f.Get(merged) as decimal?) ?? 0m) + d);
                else if (nv != null && !(f.FieldType == typeof(byte[]))) f.Set(merged, nv);
            }
            PXDatabase.UpdateRow(GetItemType(), keys, KeyValues(row), merged);
        }

        public virtual bool PersistInserted(object row) { Persist(row, PXDBOperation.Insert); return true; }
        public virtual bool PersistUpdated(object row) { Persist(row, PXDBOperation.Update); return true; }
        public virtual bool PersistDeleted(object row) { Persist(row, PXDBOperation.Delete); return true; }

        /// <summary>Ends a persist: RowPersisted with Completed (or Aborted, restoring statuses and temporary keys).</summary>
        public virtual void Persisted(bool isAborted)
        {
            var list = _pending.ToList();
            _pending.Clear();
            foreach (var p in list)
            {
                if (isAborted)
                {
                    foreach (var kv in p.Before) SetValue(p.Row, kv.Key, kv.Value);
                    var e = FindEntry(p.Row);
                    if (e == null) { e = AddEntry(p.Row, p.PrevStatus); }
                    else { e.Status = p.PrevStatus; Rekey(e); }
                }
                if (!p.Skipped) RaiseRowPersisted(p.Row, p.Op, isAborted ? PXTranStatus.Aborted : PXTranStatus.Completed, null);
            }
            if (!isAborted) _isDirty = false;
        }

        internal bool HasPending => _pending.Count > 0;

        public virtual void Clear()
        {
            _byKey.Clear();
            _byRow.Clear();
            _list.Clear();
            _removed = 0;
            _pending.Clear();
            _current = null;
            _isDirty = false;
            QueryVersion++;
        }

        public void ClearQueryCache() => QueryVersion++;
        public void ClearQueryCacheObsolete() => QueryVersion++;

        internal int NextTempIdentity() => Graph != null ? Graph.NextTempIdentity(Meta.TableType) : -1;

        public override string ToString() => $"PXCache<{GetItemType().Name}>";
    }

    public class PXCache<TNode> : PXCache where TNode : class, IBqlTable, new()
    {
        public PXCache(PXGraph graph) : base(graph, typeof(TNode)) { }
        public override Type GetItemType() => typeof(TNode);
        protected override IEnumerable TypedList(IEnumerable<object> rows) => rows.OfType<TNode>().ToList();
        public static TNode CreateCopy(TNode item) => item == null ? null : (TNode)CopyTo(item, item.GetType());
        public static Extension GetExtension<Extension>(TNode item) where Extension : PXCacheExtension => (Extension)DacExtensions.Get(item, typeof(Extension));
        public override object Insert(object item) => base.Insert(item);
        public override object Update(object item) => base.Update(item);
        public override object Delete(object item) => base.Delete(item);
    }
}
