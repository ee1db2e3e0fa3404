// Stand-in for the ERP host: UI attributes (field captions/state, selectors, lists) and data-only markers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PX.Data
{
    /// <summary>Per-row (or cache-wide) UI state of a field: what RowSelected handlers set and tests read.</summary>
    public sealed class PXUIState
    {
        public bool? Enabled;
        public bool? Visible;
        public bool? Required;
        public string DisplayName;
        public string Error;
        public PXErrorLevel ErrorLevel;
        public object ErrorValue;
        public string[] AllowedValues;
        public string[] AllowedLabels;
        public PXPersistingCheck? PersistingCheck;
        public bool FromVerifying;
        public bool FromProcessing;   // a process result shown on the row: does not stop a save
    }

    public class PXUIFieldAttribute : PXEventSubscriberAttribute, IPXFieldSelectingSubscriber, IPXExceptionHandlingSubscriber
    {
        public string DisplayName { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool Required { get; set; }
        public bool IsReadOnly { get; set; }
        public PXUIVisibility Visibility { get; set; } = PXUIVisibility.Visible;
        public PXCacheRights MapEnableRights { get; set; } = PXCacheRights.Update;
        public PXCacheRights MapViewRights { get; set; } = PXCacheRights.Select;
        public string FieldClass { get; set; }
        public string ErrorText { get; set; }
        public PXErrorHandling ErrorHandling { get; set; }
        public bool TabOrder { get; set; }

        public void FieldSelecting(PXCache sender, PXFieldSelectingEventArgs e)
        {
            if (!e.IsAltered) return;
            var state = e.ReturnState as PXFieldState ?? PXFieldState.CreateInstance(e.ReturnState ?? e.ReturnValue, null, null, null, null, null, null, null, _FieldName);
            state.DisplayName = DisplayName ?? _FieldName;
            state.Enabled = Enabled && !IsReadOnly;
            state.Visible = Visible;
            state.Visibility = Visibility;
            state.Required = Required;
            e.ReturnState = state;
        }

        public void ExceptionHandling(PXCache sender, PXExceptionHandlingEventArgs e) { e.Cancel = true; }

        // ----- statics (row == null: for every row of the cache)
        private static string N<Field>() => PXFieldRef.NameOf(typeof(Field));

        public static void SetEnabled<Field>(PXCache cache, object data, bool isEnabled) => SetEnabled(cache, data, N<Field>(), isEnabled);
        public static void SetEnabled<Field>(PXCache cache, bool isEnabled) => SetEnabled(cache, null, N<Field>(), isEnabled);
        public static void SetEnabled(PXCache cache, object data, string name, bool isEnabled)
        {
            if (data == null) { foreach (var a in cache.GetAttributes(name).OfType<PXUIFieldAttribute>()) a.Enabled = isEnabled; cache.UIState(null, name).Enabled = null; }
            else cache.UIState(data, name).Enabled = isEnabled;
        }
        public static void SetEnabled(PXCache cache, object data, bool isEnabled)
        {
            foreach (var f in cache.Fields.ToList()) SetEnabled(cache, data, f, isEnabled);
        }
        public static void SetEnabled(PXCache cache, string name, bool isEnabled) => SetEnabled(cache, null, name, isEnabled);

        public static void SetVisible<Field>(PXCache cache, object data, bool isVisible) => SetVisible(cache, data, N<Field>(), isVisible);
        public static void SetVisible<Field>(PXCache cache, bool isVisible) => SetVisible(cache, null, N<Field>(), isVisible);
        public static void SetVisible(PXCache cache, object data, string name, bool isVisible)
        {
            if (data == null) { foreach (var a in cache.GetAttributes(name).OfType<PXUIFieldAttribute>()) a.Visible = isVisible; cache.UIState(null, name).Visible = null; }
            else cache.UIState(data, name).Visible = isVisible;
        }
        public static void SetVisible(PXCache cache, string name, bool isVisible) => SetVisible(cache, null, name, isVisible);

        public static void SetVisibility<Field>(PXCache cache, object data, PXUIVisibility visibility)
        {
            // The data argument is ignored: the visibility changes on the cache-level attributes
            // for every row, not only for the given row.
            foreach (var a in cache.GetAttributes(N<Field>()).OfType<PXUIFieldAttribute>()) a.Visibility = visibility;
        }

        public static void SetRequired<Field>(PXCache cache, bool isRequired) => SetRequired(cache, N<Field>(), isRequired);
        public static void SetRequired(PXCache cache, string name, bool isRequired)
        {
            foreach (var a in cache.GetAttributes(name).OfType<PXUIFieldAttribute>()) a.Required = isRequired;
        }

        public static void SetReadOnly<Field>(PXCache cache, object data, bool isReadOnly) => SetEnabled(cache, data, N<Field>(), !isReadOnly);
        public static void SetReadOnly(PXCache cache, object data, bool isReadOnly) => SetEnabled(cache, data, !isReadOnly);

        public static void SetDisplayName<Field>(PXCache cache, string displayName) => SetDisplayName(cache, N<Field>(), displayName);
        public static void SetDisplayName(PXCache cache, string name, string displayName)
        {
            var attrs = cache.GetAttributes(name).OfType<PXUIFieldAttribute>().ToList();
            foreach (var a in attrs) a.DisplayName = displayName;
            cache.UIState(null, name).DisplayName = displayName;
        }

        public static string GetDisplayName<Field>(PXCache cache) => GetDisplayName(cache, N<Field>());
        public static string GetDisplayName(PXCache cache, string name)
        {
            var st = cache.UIStateIfAny(null, name);
            if (st?.DisplayName != null) return st.DisplayName;
            return cache.GetAttributes(name).OfType<PXUIFieldAttribute>().Select(a => a.DisplayName).FirstOrDefault(d => d != null);
        }

        public static void SetWarning<Field>(PXCache cache, object data, string warning) => SetWarning(cache, data, N<Field>(), warning);
        public static void SetWarning(PXCache cache, object data, string name, string warning)
            => cache.RaiseExceptionHandling(name, data, cache.GetValue(data, name), warning == null ? null : new PXSetPropertyException(warning, PXErrorLevel.Warning));

        public static void SetError<Field>(PXCache cache, object data, string error) => SetError(cache, data, N<Field>(), error);
        public static void SetError<Field>(PXCache cache, object data, string error, string errorValue) => SetError(cache, data, N<Field>(), error, errorValue);
        public static void SetError(PXCache cache, object data, string name, string error)
            => cache.RaiseExceptionHandling(name, data, cache.GetValue(data, name), error == null ? null : new PXSetPropertyException(error, PXErrorLevel.Error));
        public static void SetError(PXCache cache, object data, string name, string error, string errorValue)
            => cache.RaiseExceptionHandling(name, data, errorValue, error == null ? null : new PXSetPropertyException(error, PXErrorLevel.Error));

        public static string GetError<Field>(PXCache cache, object data) => GetError(cache, data, N<Field>());
        public static string GetError(PXCache cache, object data, string name) => cache.UIStateIfAny(data, name)?.Error;
        public static string GetErrorOnly<Field>(PXCache cache, object data)
        {
            var st = cache.UIStateIfAny(data, N<Field>());
            return st != null && (st.ErrorLevel == PXErrorLevel.Error || st.ErrorLevel == PXErrorLevel.RowError) ? st.Error : null;
        }
        public static string GetWarning<Field>(PXCache cache, object data)
        {
            var st = cache.UIStateIfAny(data, N<Field>());
            return st != null && (st.ErrorLevel == PXErrorLevel.Warning || st.ErrorLevel == PXErrorLevel.RowWarning) ? st.Error : null;
        }
        public static PXErrorLevel GetErrorLevel<Field>(PXCache cache, object data) => cache.UIStateIfAny(data, N<Field>())?.ErrorLevel ?? PXErrorLevel.Undefined;

        /// <summary>Field name → message recorded for the row, of the given levels (none = all).</summary>
        public static Dictionary<string, string> GetErrors(PXCache cache, object row, params PXErrorLevel[] levels)
        {
            var result = new Dictionary<string, string>();
            foreach (var kv in cache.UIStates(row))
                if (kv.Value.Error != null && (levels == null || levels.Length == 0 || levels.Contains(kv.Value.ErrorLevel)))
                    result[kv.Key] = kv.Value.Error;
            return result;
        }

        // ----- readers (the effective state of a field for a row)
        public static bool GetEnabled<Field>(PXCache cache, object data) => GetEnabled(cache, data, N<Field>());
        public static bool GetEnabled(PXCache cache, object data, string name)
        {
            var row = data == null ? null : cache.UIStateIfAny(data, name)?.Enabled;
            if (row != null) return row.Value;
            var a = cache.GetAttributes(name).OfType<PXUIFieldAttribute>().FirstOrDefault();
            return a == null || (a.Enabled && !a.IsReadOnly);
        }
        public static bool GetVisible<Field>(PXCache cache, object data) => GetVisible(cache, data, N<Field>());
        public static bool GetVisible(PXCache cache, object data, string name)
        {
            var row = data == null ? null : cache.UIStateIfAny(data, name)?.Visible;
            if (row != null) return row.Value;
            var a = cache.GetAttributes(name).OfType<PXUIFieldAttribute>().FirstOrDefault();
            return a == null || a.Visible;
        }
    }

    public enum PXErrorHandling { WhenVisible, Always, Never }

    // ---------------------------------------------------------------- selectors

    public class PXSelectorAttribute : PXEventSubscriberAttribute, IPXFieldSelectingSubscriber, IPXFieldUpdatingSubscriber
    {
        protected Type _Type;
        protected Type[] _FieldList;
        protected PXGraph _Graph;
        public PXSelectorAttribute(Type type) { _Type = type; }
        public PXSelectorAttribute(Type type, params Type[] fieldList) { _Type = type; _FieldList = fieldList; }
        public Type Type => _Type;
        public Type SubstituteKey { get; set; }
        public Type DescriptionField { get; set; }
        /// <summary>
        /// This stub never checks that a typed value exists among the selector's rows, whatever
        /// ValidateValue says, because it has no FieldVerifying handler; PXData's selector raises
        /// an error when the value cannot be found.
        /// </summary>
        public bool ValidateValue { get; set; } = true;
        public bool CacheGlobal { get; set; }
        public bool Filterable { get; set; }
        public bool DirtyRead { get; set; }
        public bool ValidComboRequired { get; set; }
        public PXSelectorMode SelectorMode { get; set; }
        public string[] Headers { get; set; }
        public Type[] FieldList => _FieldList;

        public override void CacheAttached(PXCache sender) { _Graph = sender.Graph; }

        /// <summary>The key field the selector searches by (Search's field or the field itself).</summary>
        public virtual Type SearchField
        {
            get
            {
                if (_Type == null) return null;
                if (PXDefaultAttribute.IsFieldClass(_Type)) return _Type;
                try { return BqlCommand.CreateInstance(_Type).SearchField; } catch (Exception) { return null; }
            }
        }

        /// <summary>Rows the selector offers (custom selectors override GetRecords()).</summary>
        internal virtual IEnumerable<object> Candidates(PXCache sender, object row)
        {
            var sf = SearchField;
            var gr = GetType().GetMethod("GetRecords", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (gr != null && typeof(IEnumerable).IsAssignableFrom(gr.ReturnType))
            {
                _Graph = _Graph ?? sender.Graph;
                var list = new List<object>();
                foreach (var o in (IEnumerable)gr.Invoke(this, null) ?? new object[0]) list.Add(PXDefaultAttribute.UnwrapResult(o, sf == null ? null : PXFieldRef.DacOf(sf)));
                return list;
            }
            if (sf == null || sender.Graph == null) return Enumerable.Empty<object>();
            return sender.Graph.Caches[PXFieldRef.DacOf(sf)].RowsForSelect();
        }

        public object FindRow(PXCache sender, object row, object keyValue, bool bySubstitute)
        {
            if (keyValue == null) return null;
            var sf = bySubstitute && SubstituteKey != null ? SubstituteKey : SearchField;
            if (sf == null) return null;
            var name = PXFieldRef.NameOf(sf);
            foreach (var r in Candidates(sender, row))
                if (PXCache.ValuesEqual(PXCache.GetRowValue(r, name), keyValue)) return r;
            return null;
        }

        public void FieldSelecting(PXCache sender, PXFieldSelectingEventArgs e)
        {
            if (SubstituteKey == null || e.ReturnValue == null || e.ReturnValue is PXFieldState) return;
            var r = FindRow(sender, e.Row, e.ReturnValue, false);
            if (r != null) e.ReturnValue = PXCache.GetRowValue(r, PXFieldRef.NameOf(SubstituteKey));
        }

        public void FieldUpdating(PXCache sender, PXFieldUpdatingEventArgs e)
        {
            if (SubstituteKey == null || !(e.NewValue is string s)) return;
            var prop = sender.GetFieldType(_FieldName);
            if (prop == null || prop == typeof(string)) return;
            var r = FindRow(sender, e.Row, s, true);
            if (r != null) e.NewValue = PXCache.GetRowValue(r, PXFieldRef.NameOf(SearchField));
        }

        /// <summary>The row the field's selector points to.</summary>
        public static object SelectRow(PXCache cache, object row, string field)
        {
            var value = cache.GetValue(row, field);
            if (value == null) return null;
            foreach (var a in cache.GetAttributes(field))
            {
                if (a is PXSelectorAttribute s) return s.FindRow(cache, row, value, false);
                var tp = a.GetType().GetProperty("Type", typeof(Type));
                if (tp != null && tp.GetValue(a) is Type st)
                    return new PXSelectorAttribute(st).FindRow(cache, row, value, false);
            }
            return null;
        }

        public static object Select<Field>(PXCache cache, object data) => SelectRow(cache, data, PXFieldRef.NameOf(typeof(Field)));
        public static object Select(PXCache cache, object data, string field) => SelectRow(cache, data, field);
        public static object Select<Field>(PXCache cache, object data, object value)
        {
            foreach (var s in cache.GetAttributes(PXFieldRef.NameOf(typeof(Field))).OfType<PXSelectorAttribute>())
                return s.FindRow(cache, data, value, false);
            return null;
        }
    }

    public enum PXSelectorMode { Undefined, DisplayMode, DisplayModeText, DisplayModeValue, TextMode, NoAutocomplete, MaskAutocomplete, TextModeReadonly, TextModeSearch }

    public class PXCustomSelectorAttribute : PXSelectorAttribute
    {
        public PXCustomSelectorAttribute(Type type) : base(type) { }
        public PXCustomSelectorAttribute(Type type, params Type[] fieldList) : base(type, fieldList) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class PXRestrictorAttribute : PXEventSubscriberAttribute
    {
        /// <summary>
        /// The Where condition and the message are only stored here and never checked against the
        /// selected row, whereas PXData's restrictor rejects a value that fails the condition and
        /// shows the formatted message.
        /// </summary>
        public PXRestrictorAttribute(Type where, string message, params Type[] pars) { Where = where; Message = message; MessageParameters = pars; }
        public Type Where { get; }
        public string Message { get; }
        public Type[] MessageParameters { get; }
        public bool ReplaceInherited { get; set; }
        public bool ShowWarning { get; set; }
    }

    public class PXStringListAttribute : PXEventSubscriberAttribute, IPXFieldSelectingSubscriber
    {
        protected string[] _AllowedValues;
        protected string[] _AllowedLabels;
        public PXStringListAttribute() { _AllowedValues = new string[0]; _AllowedLabels = new string[0]; }
        public PXStringListAttribute(string[] allowedValues, string[] allowedLabels) { _AllowedValues = allowedValues; _AllowedLabels = allowedLabels; }
        public PXStringListAttribute(Tuple<string, string>[] valuesToLabels) : this(valuesToLabels.Select(t => t.Item1).ToArray(), valuesToLabels.Select(t => t.Item2).ToArray()) { }
        public bool MultiSelect { get; set; }
        public bool ExclusiveValues { get; set; } = true;
        public string[] AllowedValues => _AllowedValues;
        public string[] AllowedLabels => _AllowedLabels;
        public Dictionary<string, string> ValueLabelDic
        {
            get { var d = new Dictionary<string, string>(); for (int i = 0; i < _AllowedValues.Length; i++) d[_AllowedValues[i]] = i < _AllowedLabels.Length ? _AllowedLabels[i] : _AllowedValues[i]; return d; }
        }

        public virtual void FieldSelecting(PXCache sender, PXFieldSelectingEventArgs e)
        {
            if (!e.IsAltered) return;
            var st = e.Row == null ? null : sender.UIStateIfAny(e.Row, _FieldName);
            var values = st?.AllowedValues ?? _AllowedValues;
            var labels = st?.AllowedLabels ?? _AllowedLabels;
            e.ReturnState = PXStringState.CreateInstance(e.ReturnState ?? e.ReturnValue, null, null, _FieldName, null, null, null, values, labels, ExclusiveValues);
        }

        public static void SetList<Field>(PXCache cache, object data, string[] allowedValues, string[] allowedLabels)
            => SetList(cache, data, PXFieldRef.NameOf(typeof(Field)), allowedValues, allowedLabels);
        public static void SetList(PXCache cache, object data, string field, string[] allowedValues, string[] allowedLabels)
        {
            if (data == null)
                foreach (var a in cache.GetAttributes(field).OfType<PXStringListAttribute>()) { a._AllowedValues = allowedValues; a._AllowedLabels = allowedLabels; }
            else { var st = cache.UIState(data, field); st.AllowedValues = allowedValues; st.AllowedLabels = allowedLabels; }
        }
        public static void AppendList<Field>(PXCache cache, object data, string[] allowedValues, string[] allowedLabels)
            => AppendList(cache, data, PXFieldRef.NameOf(typeof(Field)), allowedValues, allowedLabels);
        public static void AppendList(PXCache cache, object data, string field, string[] allowedValues, string[] allowedLabels)
        {
            var attr = cache.GetAttributes(field).OfType<PXStringListAttribute>().FirstOrDefault();
            var st = data == null ? null : cache.UIStateIfAny(data, field);
            var curV = (st?.AllowedValues ?? attr?._AllowedValues ?? new string[0]).ToList();
            var curL = (st?.AllowedLabels ?? attr?._AllowedLabels ?? new string[0]).ToList();
            for (int i = 0; i < allowedValues.Length; i++)
                if (!curV.Contains(allowedValues[i])) { curV.Add(allowedValues[i]); curL.Add(i < allowedLabels.Length ? allowedLabels[i] : allowedValues[i]); }
            SetList(cache, data, field, curV.ToArray(), curL.ToArray());
        }
        public static string[] GetValues(PXCache cache, object data, string field)
            => (data == null ? null : cache.UIStateIfAny(data, field)?.AllowedValues) ?? cache.GetAttributes(field).OfType<PXStringListAttribute>().FirstOrDefault()?._AllowedValues;
    }

    /// <summary>
    /// Only the values and labels are kept here; with no FieldSelecting handler, the field's state
    /// carries no list in this stub, while PXData returns an int state with these values and
    /// labels.
    /// </summary>
    public class PXIntListAttribute : PXEventSubscriberAttribute
    {
        protected int[] _AllowedValues;
        protected string[] _AllowedLabels;
        public PXIntListAttribute() { _AllowedValues = new int[0]; _AllowedLabels = new string[0]; }
        public PXIntListAttribute(int[] allowedValues, string[] allowedLabels) { _AllowedValues = allowedValues; _AllowedLabels = allowedLabels; }
        public int[] AllowedValues => _AllowedValues;
        public string[] AllowedLabels => _AllowedLabels;
    }

    /// <summary>A condition on the row (a Where&lt;&gt;) that must hold; checked on insert, select and/or persist.</summary>
    public class PXUIVerifyAttribute : PXEventSubscriberAttribute, IPXRowInsertedSubscriber, IPXRowSelectedSubscriber, IPXRowPersistingSubscriber
    {
        public PXUIVerifyAttribute(Type formula, PXErrorLevel level, string message, params Type[] args) { Formula = formula; Level = level; Message = message; Args = args; }
        public Type Formula { get; }
        public PXErrorLevel Level { get; }
        public string Message { get; }
        public Type[] Args { get; }
        public bool CheckOnInserted { get; set; } = true;
        public bool CheckOnRowSelected { get; set; } = true;
        public bool CheckOnVerify { get; set; } = true;
        public bool CheckOnRowPersisting { get; set; } = true;

        private bool Holds(PXCache sender, object row)
        {
            try
            {
                var cmd = BqlCommand.CreateInstance(typeof(Select<,>).MakeGenericType(sender.GetItemType(), Formula));
                return cmd.Meet(sender, row);
            }
            catch (Exception) { return true; }
        }

        private bool Check(PXCache sender, object row)
        {
            if (row == null) return true;
            bool ok = Holds(sender, row);
            var value = sender.GetValue(row, _FieldName);
            sender.RaiseExceptionHandling(_FieldName, row, value, ok ? null : new PXSetPropertyException(Message, Level));
            return ok;
        }

        public void RowInserted(PXCache sender, PXRowInsertedEventArgs e) { if (CheckOnInserted) Check(sender, e.Row); }
        public void RowSelected(PXCache sender, PXRowSelectedEventArgs e) { if (CheckOnRowSelected) Check(sender, e.Row); }
        public void RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            if (!CheckOnRowPersisting || (e.Operation != PXDBOperation.Insert && e.Operation != PXDBOperation.Update)) return;
            if (!Check(sender, e.Row) && (Level == PXErrorLevel.Error || Level == PXErrorLevel.RowError))
                throw new PXRowPersistingException(_FieldName, sender.GetValue(e.Row, _FieldName), Message);
        }
    }

    /// <summary>
    /// The foreign key is only stored in this stub; nothing checks for referencing rows when a row
    /// is deleted, which PXData does for keys it marks this way.
    /// </summary>
    public class PXForeignReferenceAttribute : PXEventSubscriberAttribute
    {
        public PXForeignReferenceAttribute(Type foreignKey) { ForeignKey = foreignKey; }
        public Type ForeignKey { get; }
    }

    /// <summary>
    /// The empty body means deleting a referenced row passes in this stub; in PXData this attribute
    /// makes the delete check for rows that still refer to it.
    /// </summary>
    public class PXReferentialIntegrityCheckAttribute : PXEventSubscriberAttribute { }
    public class PXFieldDescriptionAttribute : PXEventSubscriberAttribute { }
    public class PXDBChildIdentityAttribute : PXEventSubscriberAttribute { public PXDBChildIdentityAttribute(Type sourceField) { } }

    /// <summary>GLHistory-style accumulator: on insert, numeric fields add to the stored row with the same key.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PXAccumulatorAttribute : PXEventSubscriberAttribute
    {
        protected Type[] _Source;
        protected Type[] _Destination;
        public PXAccumulatorAttribute() { }
        public PXAccumulatorAttribute(Type[] source, Type[] destination) { _Source = source; _Destination = destination; }
        public bool SingleRecord { get; set; }
        protected virtual bool PrepareInsert(PXCache sender, object row, PXAccumulatorCollection columns) => true;
        internal bool RunPrepareInsert(PXCache sender, object row, PXAccumulatorCollection columns) => PrepareInsert(sender, row, columns);
        internal Type[] Source => _Source;
        internal Type[] Destination => _Destination;
    }

    public class PXAccumulatorCollection : Dictionary<string, object>
    {
        public readonly List<(string field, PXComp comp, object value, bool past)> Restrictions = new List<(string, PXComp, object, bool)>();
        public void RestrictPast<Field>(PXComp comparison, object value) => Restrictions.Add((PXFieldRef.NameOf(typeof(Field)), comparison, value, true));
        public void RestrictFuture<Field>(PXComp comparison, object value) => Restrictions.Add((PXFieldRef.NameOf(typeof(Field)), comparison, value, false));
        /// <summary>
        /// The behavior argument is ignored, so every column is kept as a plain replacement value;
        /// in PXData the behavior decides whether the value replaces, sums, takes the maximum or
        /// minimum, initializes or nulls out the stored column.
        /// </summary>
        public void Update<Field>(object value, PXDataFieldAssign.AssignBehavior behavior) { this[PXFieldRef.NameOf(typeof(Field))] = value; }
        public bool UpdateOnly { get; set; }
    }

    public class PXDataFieldAssign
    {
        public enum AssignBehavior { Replace, Summarize, Maximize, Minimize, Initialize, Nullout }
    }

    // ---------------------------------------------------------------- class / view / method markers

    [AttributeUsage(AttributeTargets.Class)] public class PXCacheNameAttribute : Attribute { public PXCacheNameAttribute(string name) { Name = name; } public string Name { get; } }
    [AttributeUsage(AttributeTargets.All)] public class PXHiddenAttribute : Attribute { public Type Target { get; set; } public Type[] ServiceVisible { get; set; } }
    [AttributeUsage(AttributeTargets.Class)] public class PXVirtualAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class PXBreakInheritanceAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class PXPrimaryGraphAttribute : Attribute
    {
        public PXPrimaryGraphAttribute(Type type) { GraphType = type; }
        /// <summary>
        /// Only the first graph type is kept and the filters are ignored, so a row never selects
        /// among several graphs here; PXData picks the graph whose filter the row meets.
        /// </summary>
        public PXPrimaryGraphAttribute(Type[] types, Type[] filters) { GraphType = types?.FirstOrDefault(); }
        public Type GraphType { get; }
    }
    [AttributeUsage(AttributeTargets.Class)] public class PXSubstituteAttribute : Attribute { public Type GraphType { get; set; } public Type ParentType { get; set; } }
    [AttributeUsage(AttributeTargets.Class)] public class PXProjectionAttribute : Attribute
    {
        public PXProjectionAttribute(Type select) { Select = select; }
        public PXProjectionAttribute(Type select, bool persistent) { Select = select; Persistent = persistent; }
        public Type Select { get; }
        public bool Persistent { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class)] public class PXTableAttribute : Attribute { public bool IsOptional { get; set; } }
    [AttributeUsage(AttributeTargets.Class)] public class PXEMailSourceAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class PXViewNameAttribute : Attribute { public PXViewNameAttribute(string name) { Name = name; } public string Name { get; } }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class PXFilterableAttribute : Attribute { public PXFilterableAttribute() { } public PXFilterableAttribute(params Type[] t) { } }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class PXCopyPasteHiddenViewAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class PXHiddenViewAttribute : Attribute { }

    /// <summary>Import scenario support (the import itself is not run by the stand-in).</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class PXImportAttribute : Attribute
    {
        public PXImportAttribute() { }
        public PXImportAttribute(Type primaryTable) { PrimaryTable = primaryTable; }
        public PXImportAttribute(Type primaryTable, IPXImportWizard importer) { PrimaryTable = primaryTable; }
        public Type PrimaryTable { get; }
        public interface IPXPrepareItems
        {
            bool PrepareImportRow(string viewName, IDictionary keys, IDictionary values);
            bool RowImporting(string viewName, object row);
            bool RowImported(string viewName, object row, object oldRow);
            void PrepareItems(string viewName, IEnumerable items);
        }
        public interface IPXProcess
        {
            void ImportDone(ImportMode.Value mode);
        }
        public class ImportMode
        {
            public enum Value { UpdateExisting, BypassExisting, InsertAllRecords }
        }

        /// <summary>
        /// Runs an import into a view as the import scenario does: per row, keys (the cache's key fields) and values
        /// go through IPXPrepareItems.PrepareImportRow / RowImporting; the row is inserted (or the existing one
        /// updated) with each value set by SetValueExt (virtual period columns reach their FieldUpdating handlers);
        /// then RowImported; at the end IPXProcess.ImportDone.
        /// </summary>
        public static void Import(PXGraph graph, string viewName, IEnumerable<IDictionary> rows, ImportMode.Value mode = ImportMode.Value.UpdateExisting)
        {
            var view = graph.Views[viewName];
            var cache = view.Cache;
            var prep = graph as IPXPrepareItems;
            var list = rows.ToList();
            prep?.PrepareItems(viewName, list);
            var keyNames = new HashSet<string>(cache.Keys, StringComparer.OrdinalIgnoreCase);
            foreach (var r in list)
            {
                var keys = new System.Collections.Specialized.OrderedDictionary(StringComparer.OrdinalIgnoreCase);
                var values = new System.Collections.Specialized.OrderedDictionary(StringComparer.OrdinalIgnoreCase);
                foreach (DictionaryEntry de in r)
                {
                    if (keyNames.Contains(de.Key.ToString())) keys[de.Key] = de.Value; else values[de.Key] = de.Value;
                }
                if (prep != null && !prep.PrepareImportRow(viewName, keys, values)) continue;
                object existing = null;
                if (keys.Count > 0 && keys.Count == keyNames.Count)
                {
                    var probe = cache.CreateInstance();
                    foreach (DictionaryEntry k in keys) cache.SetValue(probe, k.Key.ToString(), k.Value);
                    existing = cache.Locate(probe) ?? cache.RowsForSelect().FirstOrDefault(x => keyNames.All(n => PXCache.ValuesEqual(cache.GetValue(x, n), cache.GetValue(probe, n))));
                }
                if (prep != null && !prep.RowImporting(viewName, existing)) continue;
                object row;
                if (existing != null && mode != ImportMode.Value.InsertAllRecords)
                {
                    if (mode == ImportMode.Value.BypassExisting) continue;
                    row = existing;
                }
                else
                {
                    var inst = cache.CreateInstance();
                    foreach (DictionaryEntry k in keys) cache.SetValue(inst, k.Key.ToString(), k.Value);
                    row = cache.Insert(inst);
                    if (row == null) continue;
                }
                foreach (DictionaryEntry v in values)
                {
                    // cells come as text: converted to the type the field's state declares (as the import does)
                    var name = v.Key.ToString();
                    var value = v.Value;
                    if (value is string text && (cache.GetStateExt(row, name) as PXFieldState)?.DataType is Type dt && dt != typeof(string) && dt != typeof(object))
                        value = DacMeta.ConvertTo(text, dt);
                    cache.SetValueExt(row, name, value);
                }
                row = cache.Update(row) ?? row;
                prep?.RowImported(viewName, row, existing);
            }
            (graph as IPXProcess)?.ImportDone(mode);
        }
    }
    public interface IPXImportWizard { }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class PXMergeAttributesAttribute : Attribute { public MergeMethod Method { get; set; } = MergeMethod.Replace; }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    public class PXCustomizeBaseAttributeAttribute : Attribute
    {
        public PXCustomizeBaseAttributeAttribute(Type attributeType, string propertyName, object value) { AttributeType = attributeType; PropertyName = propertyName; Value = value; }
        public Type AttributeType { get; }
        public string PropertyName { get; }
        public object Value { get; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    public class PXRemoveBaseAttributeAttribute : Attribute
    {
        public PXRemoveBaseAttributeAttribute(Type attributeType) { AttributeType = attributeType; }
        public Type AttributeType { get; }
    }

    [AttributeUsage(AttributeTargets.Method)] public class PXOverrideAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)] public class InjectDependencyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class PXProtectedAccessAttribute : Attribute { }

    // ---------------------------------------------------------------- buttons
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Delegate)]
    public class PXButtonAttribute : Attribute
    {
        public bool CommitChanges { get; set; }
        public PXSpecialButtonType SpecialType { get; set; }
        public bool DisplayOnMainToolbar { get; set; } = true;
        public bool MenuAutoOpen { get; set; }
        public string ImageKey { get; set; }
        public string ImageUrl { get; set; }
        public string Tooltip { get; set; }
        public string Category { get; set; }
        public bool OnClosingPopup { get; set; }
        public bool BlockPage { get; set; }
        public bool ClosePopup { get; set; }
        public bool VisibleOnDataSource { get; set; } = true;
        public bool VisibleOnProcessingResults { get; set; }
        public bool IsLockedOnToolbar { get; set; }
    }
    public class PXLookupButtonAttribute : PXButtonAttribute { }
    public class PXProcessButtonAttribute : PXButtonAttribute { public PXProcessButtonAttribute() { } public PXProcessButtonAttribute(Type primaryView) { } }
    public class PXSaveButtonAttribute : PXButtonAttribute { public PXSaveButtonAttribute() { SpecialType = PXSpecialButtonType.Save; } }
    public class PXCancelButtonAttribute : PXButtonAttribute { public PXCancelButtonAttribute() { SpecialType = PXSpecialButtonType.Cancel; } }
    public class PXInsertButtonAttribute : PXButtonAttribute { }
    public class PXDeleteButtonAttribute : PXButtonAttribute { }
    public class PXFirstButtonAttribute : PXButtonAttribute { }
    public class PXPreviousButtonAttribute : PXButtonAttribute { }
    public class PXNextButtonAttribute : PXButtonAttribute { }
    public class PXLastButtonAttribute : PXButtonAttribute { }
    public class PXEntityAttribute : Attribute { }
}
