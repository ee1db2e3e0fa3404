// Stand-in for the ERP host: field attributes (data types, defaults, identities, guids, line numbers, parents, formulas).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PX.Data
{
    public enum PXAttributeLevel { Type, Cache, Item }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public abstract class PXEventSubscriberAttribute : Attribute
    {
        protected string _FieldName;
        protected int _FieldOrdinal;
        protected Type _BqlTable;
        public string FieldName { get => _FieldName; set => _FieldName = value; }
        public int FieldOrdinal { get => _FieldOrdinal; set => _FieldOrdinal = value; }
        public Type BqlTable { get => _BqlTable; set => _BqlTable = value; }
        public virtual PXEventSubscriberAttribute Clone(PXAttributeLevel attributeLevel) => (PXEventSubscriberAttribute)MemberwiseClone();
        public virtual void CacheAttached(PXCache sender) { }
        internal virtual bool IsDBField => false;
        public override object TypeId => this;
    }

    /// <summary>An attribute made of several attributes (kept in _Attributes, plus the ones placed on the attribute class).</summary>
    public class PXAggregateAttribute : PXEventSubscriberAttribute
    {
        protected List<PXEventSubscriberAttribute> _Attributes = new List<PXEventSubscriberAttribute>();

        public PXAggregateAttribute()
        {
            foreach (var a in GetType().GetCustomAttributes(true).OfType<PXEventSubscriberAttribute>())
                _Attributes.Add(a);
        }

        public virtual void Initialize() { }
        public IEnumerable<PXEventSubscriberAttribute> GetAggregatedAttributes() => _Attributes.ToList();
        public TAttr GetAttribute<TAttr>() where TAttr : PXEventSubscriberAttribute => _Attributes.OfType<TAttr>().FirstOrDefault();
        internal override bool IsDBField => _Attributes.Any(a => a.IsDBField);
    }

    /// <summary>Base of the data-type attributes: key flag, value conversion, precision and the field state.</summary>
    public abstract class PXFieldTypeAttribute : PXEventSubscriberAttribute, IPXFieldUpdatingSubscriber, IPXFieldSelectingSubscriber
    {
        public bool IsKey { get; set; }
        protected int? _Precision;
        protected int _Length = -1;
        public virtual Type DataType => typeof(object);

        public virtual void FieldUpdating(PXCache sender, PXFieldUpdatingEventArgs e)
        {
            if (e.NewValue == null) return;
            var v = DacMeta.ConvertTo(e.NewValue, DataType);
            if (v is decimal d && _Precision != null) v = Math.Round(d, _Precision.Value, MidpointRounding.AwayFromZero);
            e.NewValue = v;
        }

        public virtual void FieldSelecting(PXCache sender, PXFieldSelectingEventArgs e)
        {
            if (!e.IsAltered) return;
            e.ReturnState = CreateState(sender, e);
        }

        protected virtual PXFieldState CreateState(PXCache sender, PXFieldSelectingEventArgs e)
            => PXFieldState.CreateInstance(e.ReturnState ?? e.ReturnValue, DataType, IsKey, null, null, _Precision, _Length > 0 ? _Length : (int?)null, null, _FieldName);
    }

    public abstract class PXDBFieldAttribute : PXFieldTypeAttribute
    {
        internal override bool IsDBField => true;
        public Type BqlField { get; set; }
        public string DatabaseFieldName { get; set; }
    }

    /// <summary>
    /// MinValue and MaxValue are stored but never checked in this stub. In PX.Data, a value outside
    /// the range is rejected.
    /// </summary>
    public class PXDBIntAttribute : PXDBFieldAttribute { public override Type DataType => typeof(int); public int MinValue { get; set; } = int.MinValue; public int MaxValue { get; set; } = int.MaxValue; }
    public class PXDBShortAttribute : PXDBFieldAttribute { public override Type DataType => typeof(short); public short MinValue { get; set; } public short MaxValue { get; set; } }
    public class PXDBLongAttribute : PXDBFieldAttribute { public override Type DataType => typeof(long); }
    public class PXDBByteAttribute : PXDBFieldAttribute { public override Type DataType => typeof(byte); }
    public class PXDBBoolAttribute : PXDBFieldAttribute { public override Type DataType => typeof(bool); }
    public class PXDBDoubleAttribute : PXDBFieldAttribute { public override Type DataType => typeof(double); }
    public class PXDBBinaryAttribute : PXDBFieldAttribute { public override Type DataType => typeof(byte[]); }

    public class PXDBStringAttribute : PXDBFieldAttribute
    {
        public PXDBStringAttribute() { }
        public PXDBStringAttribute(int length) { _Length = length; }
        public override Type DataType => typeof(string);
        public int Length => _Length;
        public bool IsFixed { get; set; }
        public bool IsUnicode { get; set; }
        public string InputMask { get; set; }
        protected override PXFieldState CreateState(PXCache sender, PXFieldSelectingEventArgs e)
            => PXStringState.CreateInstance(e.ReturnState ?? e.ReturnValue, _Length > 0 ? _Length : (int?)null, IsUnicode, _FieldName, IsKey, null, InputMask);
        public override void FieldUpdating(PXCache sender, PXFieldUpdatingEventArgs e)
        {
            base.FieldUpdating(sender, e);
            if (e.NewValue is string s && InputMask != null && InputMask.StartsWith(">")) e.NewValue = s.ToUpperInvariant();
        }
    }

    /// <summary>
    /// This stub behaves as a plain string field. The PX.Data attribute also keeps a separate value
    /// for each language.
    /// </summary>
    public class PXDBLocalizableStringAttribute : PXDBStringAttribute
    {
        public PXDBLocalizableStringAttribute() { }
        public PXDBLocalizableStringAttribute(int length) : base(length) { }
    }

    public class PXDBDecimalAttribute : PXDBFieldAttribute
    {
        public PXDBDecimalAttribute() { }
        public PXDBDecimalAttribute(int precision) { _Precision = precision; }
        public override Type DataType => typeof(decimal);
        public int? Precision => _Precision;
        public double MinValue { get; set; } = double.MinValue;
        public double MaxValue { get; set; } = double.MaxValue;
        protected override PXFieldState CreateState(PXCache sender, PXFieldSelectingEventArgs e)
            => PXDecimalState.CreateInstance(e.ReturnState ?? e.ReturnValue, _Precision, _FieldName, IsKey, null, null, null);
    }

    public class PXDBDateAttribute : PXDBFieldAttribute
    {
        public override Type DataType => typeof(DateTime);
        public bool PreserveTime { get; set; }
        public bool UseTimeZone { get; set; }
        public string DisplayMask { get; set; }
        public string InputMask { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public override void FieldUpdating(PXCache sender, PXFieldUpdatingEventArgs e)
        {
            base.FieldUpdating(sender, e);
            if (!PreserveTime && e.NewValue is DateTime dt) e.NewValue = dt.Date;
        }
    }

    public class PXDBDateAndTimeAttribute : PXDBDateAttribute { public PXDBDateAndTimeAttribute() { PreserveTime = true; } }

    /// <summary>Identity column: a negative temporary value in the cache, the next table value on persist.</summary>
    public class PXDBIdentityAttribute : PXDBFieldAttribute, IPXFieldDefaultingSubscriber
    {
        public override Type DataType => typeof(int);
        public void FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            if (e.NewValue == null) e.NewValue = sender.NextTempIdentity();
        }
    }

    public class PXDBLongIdentityAttribute : PXDBIdentityAttribute { public override Type DataType => typeof(long); }

    public class PXDBGuidAttribute : PXDBFieldAttribute, IPXFieldDefaultingSubscriber, IPXRowPersistingSubscriber
    {
        protected bool _WithDefaulting;
        public PXDBGuidAttribute() { }
        public PXDBGuidAttribute(bool withDefaulting) { _WithDefaulting = withDefaulting; }
        public override Type DataType => typeof(Guid);
        public virtual void FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            if (_WithDefaulting && e.NewValue == null) e.NewValue = Guid.NewGuid();
        }
        public virtual void RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            if (_WithDefaulting && e.Operation == PXDBOperation.Insert && sender.GetValue(e.Row, _FieldName) == null)
                sender.SetValue(e.Row, _FieldName, Guid.NewGuid());
        }
    }

    public class PXDBGuidNotNullAttribute : PXDBGuidAttribute
    {
        public PXDBGuidNotNullAttribute() : base(true) { }
    }

    public class PXNoteAttribute : PXDBGuidAttribute
    {
        public PXNoteAttribute() : base(true) { }
        /// <summary>
        /// This stub ignores the search types. PX.Data uses them to build the note's searchable
        /// content.
        /// </summary>
        public PXNoteAttribute(params Type[] searches) : base(true) { }
        public bool ShowInReferenceSelector { get; set; }
        public Type DescriptionField { get; set; }
        public Type Selector { get; set; }
        public static Guid? GetNoteID<Field>(PXCache cache, object data)
        {
            var name = PXFieldRef.NameOf(typeof(Field));
            var v = cache.GetValue(data, name) as Guid?;
            if (v == null) { v = Guid.NewGuid(); cache.SetValue(data, name, v); }
            return v;
        }
    }

    public class PXRefNoteAttribute : PXDBGuidAttribute { }

    public class PXDBTimestampAttribute : PXDBFieldAttribute, IPXRowPersistingSubscriber
    {
        private static long _counter;
        public override Type DataType => typeof(byte[]);
        public bool RecordComesFirst { get; set; }
        public void RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            if (e.Operation == PXDBOperation.Insert || e.Operation == PXDBOperation.Update)
                sender.SetValue(e.Row, _FieldName, BitConverter.GetBytes(System.Threading.Interlocked.Increment(ref _counter)));
        }
    }

    /// <summary>Audit fields filled when a row is written.</summary>
    public abstract class PXDBAuditAttribute : PXDBFieldAttribute, IPXRowPersistingSubscriber
    {
        protected abstract bool OnInsertOnly { get; }
        protected abstract object Value(PXCache sender);
        public void RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            if (e.Operation == PXDBOperation.Insert || (!OnInsertOnly && e.Operation == PXDBOperation.Update))
                sender.SetValue(e.Row, _FieldName, Value(sender));
        }
    }
    public class PXDBCreatedByIDAttribute : PXDBAuditAttribute { public override Type DataType => typeof(Guid); protected override bool OnInsertOnly => true; protected override object Value(PXCache s) => PXAccessInfoDefaults.UserID; }
    public class PXDBLastModifiedByIDAttribute : PXDBAuditAttribute { public override Type DataType => typeof(Guid); protected override bool OnInsertOnly => false; protected override object Value(PXCache s) => PXAccessInfoDefaults.UserID; }
    public class PXDBCreatedByScreenIDAttribute : PXDBAuditAttribute { public override Type DataType => typeof(string); protected override bool OnInsertOnly => true; protected override object Value(PXCache s) => s.Graph?.Accessinfo?.ScreenID; }
    public class PXDBLastModifiedByScreenIDAttribute : PXDBAuditAttribute { public override Type DataType => typeof(string); protected override bool OnInsertOnly => false; protected override object Value(PXCache s) => s.Graph?.Accessinfo?.ScreenID; }
    public class PXDBCreatedDateTimeAttribute : PXDBAuditAttribute { public override Type DataType => typeof(DateTime); protected override bool OnInsertOnly => true; protected override object Value(PXCache s) => DateTime.Now; }
    public class PXDBLastModifiedDateTimeAttribute : PXDBAuditAttribute { public override Type DataType => typeof(DateTime); protected override bool OnInsertOnly => false; protected override object Value(PXCache s) => DateTime.Now; }

    // Unbound data types
    public class PXIntAttribute : PXFieldTypeAttribute { public override Type DataType => typeof(int); public int MinValue { get; set; } = int.MinValue; public int MaxValue { get; set; } = int.MaxValue; }
    public class PXShortAttribute : PXFieldTypeAttribute { public override Type DataType => typeof(short); }
    public class PXLongAttribute : PXFieldTypeAttribute { public override Type DataType => typeof(long); }
    public class PXByteAttribute : PXFieldTypeAttribute { public override Type DataType => typeof(byte); }
    public class PXBoolAttribute : PXFieldTypeAttribute { public override Type DataType => typeof(bool); }
    public class PXDoubleAttribute : PXFieldTypeAttribute { public override Type DataType => typeof(double); }
    public class PXGuidAttribute : PXFieldTypeAttribute { public override Type DataType => typeof(Guid); }
    public class PXDateAttribute : PXFieldTypeAttribute
    {
        public override Type DataType => typeof(DateTime);
        public string DisplayMask { get; set; }
        public string InputMask { get; set; }
    }
    public class PXDateAndTimeAttribute : PXDateAttribute { }
    public class PXStringAttribute : PXFieldTypeAttribute
    {
        public PXStringAttribute() { }
        public PXStringAttribute(int length) { _Length = length; }
        public override Type DataType => typeof(string);
        public int Length => _Length;
        public bool IsFixed { get; set; }
        public bool IsUnicode { get; set; }
        public string InputMask { get; set; }
        protected override PXFieldState CreateState(PXCache sender, PXFieldSelectingEventArgs e)
            => PXStringState.CreateInstance(e.ReturnState ?? e.ReturnValue, _Length > 0 ? _Length : (int?)null, IsUnicode, _FieldName, IsKey, null, InputMask);
        public override void FieldUpdating(PXCache sender, PXFieldUpdatingEventArgs e)
        {
            base.FieldUpdating(sender, e);
            if (e.NewValue is string s && InputMask != null && InputMask.StartsWith(">")) e.NewValue = s.ToUpperInvariant();
        }
    }
    public class PXDecimalAttribute : PXFieldTypeAttribute
    {
        public PXDecimalAttribute() { }
        public PXDecimalAttribute(int precision) { _Precision = precision; }
        public override Type DataType => typeof(decimal);
        public double MinValue { get; set; } = double.MinValue;
        public double MaxValue { get; set; } = double.MaxValue;
        protected override PXFieldState CreateState(PXCache sender, PXFieldSelectingEventArgs e)
            => PXDecimalState.CreateInstance(e.ReturnState ?? e.ReturnValue, _Precision, _FieldName, IsKey, null, null, null);
    }

    /// <summary>Value computed by a query when the row is read from the database.</summary>
    public class PXDBScalarAttribute : PXEventSubscriberAttribute, IPXRowSelectingSubscriber
    {
        protected Type _Search;
        public PXDBScalarAttribute(Type search) { _Search = search; }
        /// <summary>
        /// This stub runs the query for each row after it is read, and any exception leaves the
        /// field unchanged. PX.Data folds the query into the SQL select as a subquery.
        /// </summary>
        public void RowSelecting(PXCache sender, PXRowSelectingEventArgs e)
        {
            if (e.Row == null || sender.Graph == null) return;
            try { sender.SetValue(e.Row, _FieldName, PXDefaultAttribute.ResolveSource(sender, e.Row, _Search)); }
            catch (Exception) { }
        }
    }

    public class PXDBCalcedAttribute : PXEventSubscriberAttribute
    {
        /// <summary>
        /// This stub ignores both arguments and never computes a value. PX.Data computes the field
        /// from the operand inside the SQL select.
        /// </summary>
        public PXDBCalcedAttribute(Type operand, Type type) { }
    }

    // ---------------------------------------------------------------- defaults

    public class PXDefaultAttribute : PXEventSubscriberAttribute, IPXFieldDefaultingSubscriber, IPXRowPersistingSubscriber
    {
        protected object _Constant;
        protected Type _SourceType;
        protected PXPersistingCheck _PersistingCheck = PXPersistingCheck.Null;

        public PXDefaultAttribute() { }
        public PXDefaultAttribute(object constant) { _Constant = constant; }
        public PXDefaultAttribute(TypeCode converter, string constant)
        {
            _Constant = converter == TypeCode.String ? constant
                : Convert.ChangeType(constant, converter, System.Globalization.CultureInfo.InvariantCulture);
        }
        public PXDefaultAttribute(Type sourceType) { _SourceType = sourceType; }
        public PXDefaultAttribute(object constant, Type sourceType) { _Constant = constant; _SourceType = sourceType; }

        public virtual PXPersistingCheck PersistingCheck { get => _PersistingCheck; set => _PersistingCheck = value; }
        public Type SourceField { get; set; }
        public Type Constant => _Constant as Type;

        public virtual void FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            if (e.NewValue != null) return;
            object value = null;
            if (_SourceType != null) value = ResolveSource(sender, e.Row, _SourceType);
            if (value == null) value = _Constant;
            if (value != null) e.NewValue = value;
        }

        public virtual void RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            if (e.Operation != PXDBOperation.Insert && e.Operation != PXDBOperation.Update) return;
            var check = sender.GetPersistingCheck(e.Row, _FieldName) ?? _PersistingCheck;
            CheckRequired(sender, e.Row, _FieldName, check);
        }

        internal static void CheckRequired(PXCache sender, object row, string fieldName, PXPersistingCheck check)
        {
            if (check == PXPersistingCheck.Nothing) return;
            var v = sender.GetValue(row, fieldName);
            if (v == null || (check == PXPersistingCheck.NullOrBlank && v is string s && s.Trim().Length == 0))
            {
                var display = PXUIFieldAttribute.GetDisplayName(sender, fieldName) ?? fieldName;
                sender.RaiseExceptionHandling(fieldName, row, null, new PXSetPropertyException("'{0}' cannot be empty.", display));
                throw new PXRowPersistingException(fieldName, null, "'{0}' cannot be empty.", display);
            }
        }

        public static void SetPersistingCheck<Field>(PXCache cache, object data, PXPersistingCheck check)
            => SetPersistingCheck(cache, PXFieldRef.NameOf(typeof(Field)), data, check);

        public static void SetPersistingCheck(PXCache cache, string name, object data, PXPersistingCheck check)
        {
            if (data == null)
                foreach (var a in cache.GetAttributes(name).OfType<PXDefaultAttribute>()) a.PersistingCheck = check;
            else cache.SetPersistingCheck(data, name, check);
        }

        public static void SetDefault<Field>(PXCache cache, object def)
        {
            foreach (var a in cache.GetAttributes(PXFieldRef.NameOf(typeof(Field))).OfType<PXDefaultAttribute>()) { a._Constant = def; a._SourceType = null; }
        }

        internal static bool IsFieldClass(Type t)
            => t != null && t.IsClass && t.DeclaringType != null && t.IsAbstract && !typeof(BQL.IBqlConstantValue).IsAssignableFrom(t)
               && (DacMeta.IsDac(t.DeclaringType) || PXCacheExtensionHelper.IsExtension(t.DeclaringType));

        /// <summary>Value named by a source type: a field (Current of its DAC), a constant, or a Search/Select query.</summary>
        public static object ResolveSource(PXCache sender, object row, Type source)
        {
            if (source == null) return null;
            var graph = sender.Graph;
            if (IsFieldClass(source))
            {
                var dac = PXFieldRef.DacOf(source);
                if (graph == null) return null;
                var cache = graph.Caches[dac];
                var cur = cache.Current;
                return cur == null ? null : cache.GetValue(cur, PXFieldRef.NameOf(source));
            }
            if (typeof(BQL.IBqlConstantValue).IsAssignableFrom(source) && !source.IsAbstract)
                return ((BQL.IBqlConstantValue)Activator.CreateInstance(source)).ConstantValue;
            if (graph == null) return null;
            var cmd = BqlCommand.CreateInstance(source);
            var found = new PXView(graph, true, cmd).SelectSingleBound(row == null ? new object[0] : new[] { row });
            if (found == null) return null;
            var sf = cmd.SearchField;
            if (sf == null) return null;
            var r = UnwrapResult(found, PXFieldRef.DacOf(sf));
            return r == null ? null : PXCache.GetRowValue(r, PXFieldRef.NameOf(sf));
        }

        /// <summary>The row of the given DAC inside a query result (a DAC row or a PXResult of several).</summary>
        public static object UnwrapResult(object result, Type dac)
        {
            if (result == null || dac == null) return result;
            if (dac.IsInstanceOfType(result)) return result;
            if (result is PXResult pr) { var item = pr[dac]; if (item != null) return item; }
            var m = result.GetType().GetMethods().FirstOrDefault(x => x.Name == "GetItem" && x.IsGenericMethodDefinition && x.GetParameters().Length == 0);
            if (m != null)
            {
                try
                {
                    var r = m.MakeGenericMethod(dac).Invoke(result, null);
                    if (r != null) return r;
                }
                catch (Exception) { }
            }
            if (result is IEnumerable items)
                foreach (var it in items) if (dac.IsInstanceOfType(it)) return it;
            return result;
        }
    }

    public class PXUnboundDefaultAttribute : PXDefaultAttribute, IPXRowSelectingSubscriber
    {
        public PXUnboundDefaultAttribute() { _PersistingCheck = PXPersistingCheck.Nothing; }
        public PXUnboundDefaultAttribute(object constant) : base(constant) { _PersistingCheck = PXPersistingCheck.Nothing; }
        public PXUnboundDefaultAttribute(TypeCode converter, string constant) : base(converter, constant) { _PersistingCheck = PXPersistingCheck.Nothing; }
        public PXUnboundDefaultAttribute(Type sourceType) : base(sourceType) { _PersistingCheck = PXPersistingCheck.Nothing; }
        public override void RowPersisting(PXCache sender, PXRowPersistingEventArgs e) { }
        public void RowSelecting(PXCache sender, PXRowSelectingEventArgs e)
        {
            if (e.Row == null || sender.GetValue(e.Row, _FieldName) != null) return;
            var a = new PXFieldDefaultingEventArgs(e.Row);
            FieldDefaulting(sender, a);
            if (a.NewValue != null) sender.SetValue(e.Row, _FieldName, a.NewValue);
        }
    }

    /// <summary>Copies the parent's key (identity or number) into the child; fixed up again when the parent is saved.</summary>
    public class PXDBDefaultAttribute : PXEventSubscriberAttribute, IPXFieldDefaultingSubscriber, IPXRowPersistingSubscriber
    {
        protected Type _SourceType;
        public PXDBDefaultAttribute(Type sourceType) { _SourceType = sourceType; }
        public Type SourceType => _SourceType;
        public PXPersistingCheck PersistingCheck { get; set; } = PXPersistingCheck.Null;
        public Type DefaultForInsert { get; set; }
        public Type DefaultForUpdate { get; set; }

        public void FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            if (e.NewValue == null && _SourceType != null) e.NewValue = PXDefaultAttribute.ResolveSource(sender, e.Row, _SourceType);
        }

        public void RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            if (e.Operation != PXDBOperation.Insert && e.Operation != PXDBOperation.Update) return;
            if (_SourceType != null && PXDefaultAttribute.IsFieldClass(_SourceType) && sender.Graph != null)
            {
                var v = sender.GetValue(e.Row, _FieldName);
                var table = DacMeta.TableOf(PXFieldRef.DacOf(_SourceType));
                if (v != null && sender.Graph.TryMapPersistedValue(table, PXFieldRef.NameOf(_SourceType), v, out var nv))
                    sender.SetValue(e.Row, _FieldName, nv);
                else if (v == null)
                    sender.SetValue(e.Row, _FieldName, PXDefaultAttribute.ResolveSource(sender, e.Row, _SourceType));
            }
            var check = sender.GetPersistingCheck(e.Row, _FieldName) ?? PersistingCheck;
            PXDefaultAttribute.CheckRequired(sender, e.Row, _FieldName, check);
        }
    }

    /// <summary>Next line number from the parent's counter field.</summary>
    public class PXLineNbrAttribute : PXEventSubscriberAttribute, IPXFieldDefaultingSubscriber
    {
        protected Type _SourceType;
        public PXLineNbrAttribute(Type sourceType) { _SourceType = sourceType; }
        /// <summary>
        /// Nothing in this stub reads this flag. In PX.Data, deleting the last line lowers the
        /// parent's counter again.
        /// </summary>
        public bool DecrementOnDelete { get; set; } = true;

        public void FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            if (e.NewValue != null || sender.Graph == null) return;
            if (!PXDefaultAttribute.IsFieldClass(_SourceType))
            {
                e.NewValue = 1;
                return;
            }
            var dac = PXFieldRef.DacOf(_SourceType);
            var name = PXFieldRef.NameOf(_SourceType);
            var pcache = sender.Graph.Caches[dac];
            var parent = pcache.Current ?? (e.Row == null ? null : PXParentAttribute.SelectParent(sender, e.Row, dac));
            if (parent == null)
            {
                int max = 0;
                foreach (var r in sender.Cached.Cast<object>())
                    if (sender.GetValue(r, _FieldName) is int i && i > max) max = i;
                e.NewValue = max + 1;
                return;
            }
            var last = Convert.ToInt32(pcache.GetValue(parent, name) ?? 0);
            var next = last + 1;
            pcache.SetValue(parent, name, next);
            pcache.MarkUpdated(parent);
            e.NewValue = next;
        }
    }

    /// <summary>Names the parent row (a Select on the parent) and deletes children with the parent.</summary>
    public class PXParentAttribute : PXEventSubscriberAttribute
    {
        protected Type _SelectParent;
        public PXParentAttribute(Type selectParent) { _SelectParent = selectParent; }
        public bool LeaveChildren { get; set; }
        public bool UseCurrent { get; set; }
        public Type ParentCreate { get; set; }
        public Type SelectParentType => _SelectParent;

        public Type ParentType
        {
            get
            {
                if (_SelectParent.IsGenericType)
                {
                    var a = _SelectParent.GetGenericArguments()[0];
                    if (DacMeta.IsDac(a)) return a;
                }
                return BqlCommand.CreateInstance(_SelectParent).GetFirstTable();
            }
        }

        public object SelectParentRow(PXCache cache, object row)
        {
            if (row == null || cache.Graph == null) return null;
            var found = new PXView(cache.Graph, false, BqlCommand.CreateInstance(_SelectParent)).SelectSingleBound(new[] { row });
            return PXDefaultAttribute.UnwrapResult(found, ParentType);
        }

        public static object SelectParent(PXCache cache, object row, Type parentType = null)
        {
            foreach (var p in cache.GetAllAttributes().OfType<PXParentAttribute>())
                if (parentType == null || p.ParentType == parentType || parentType.IsAssignableFrom(p.ParentType))
                    return p.SelectParentRow(cache, row);
            return null;
        }

        public static TParent SelectParent<TParent>(PXCache cache, object row) where TParent : class
            => SelectParent(cache, row, typeof(TParent)) as TParent;
    }

    // ---------------------------------------------------------------- formulas

    /// <summary>Formula operand: value of ForeignOperand in the row that KeyField's selector points to.</summary>
    public class Selector<KeyField, ForeignOperand> { }
    /// <summary>Formula operand: re-default this field when one of the fields changes.</summary>
    public class Default<Field1> { }
    public class Default<Field1, Field2> { }
    public class Default<Field1, Field2, Field3> { }

    /// <summary>
    /// In this stub, only Selector formulas compute a value, and Default formulas only re-default
    /// the field. Any other formula type gives nothing, and the aggregate type is never applied.
    /// PX.Data evaluates any BQL formula and rolls the aggregate up into the parent row.
    /// </summary>
    public class PXFormulaAttribute : PXEventSubscriberAttribute, IPXFieldDefaultingSubscriber, IPXRowSelectingSubscriber
    {
        /// <summary>An unbound field with a Selector formula gets its value when the row is read.</summary>
        public void RowSelecting(PXCache sender, PXRowSelectingEventArgs e)
        {
            if (e.Row == null || !IsSelector || sender.Graph == null) return;
            if (sender.GetAttributes(_FieldName).Any(a => a.IsDBField)) return;
            try { sender.SetValue(e.Row, _FieldName, Evaluate(sender, e.Row)); } catch (Exception) { }
        }

        protected Type _Formula;
        protected Type _Aggregate;
        public PXFormulaAttribute(Type formulaType) { _Formula = formulaType; }
        public PXFormulaAttribute(Type formulaType, Type aggregateType) { _Formula = formulaType; _Aggregate = aggregateType; }
        public bool Persistent { get; set; }
        public Type Formula => _Formula;

        internal IEnumerable<string> Dependencies()
        {
            if (_Formula == null || !_Formula.IsGenericType) yield break;
            var def = _Formula.GetGenericTypeDefinition();
            if (def == typeof(Selector<,>))
                yield return PXFieldRef.NameOf(_Formula.GetGenericArguments()[0]);
            else if (def == typeof(Default<>) || def == typeof(Default<,>) || def == typeof(Default<,,>))
                foreach (var f in _Formula.GetGenericArguments()) yield return PXFieldRef.NameOf(f);
        }

        internal bool IsSelector => _Formula != null && _Formula.IsGenericType && _Formula.GetGenericTypeDefinition() == typeof(Selector<,>);

        public void FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            if (e.NewValue == null && IsSelector && e.Row != null) e.NewValue = Evaluate(sender, e.Row);
        }

        internal object Evaluate(PXCache sender, object row)
        {
            var args = _Formula.GetGenericArguments();
            var keyName = PXFieldRef.NameOf(args[0]);
            var target = PXSelectorAttribute.SelectRow(sender, row, keyName);
            if (target == null && sender.Graph != null && !sender.GetAttributes(keyName).OfType<PXSelectorAttribute>().Any())
            {
                // no selector on the key: the row of the operand's DAC whose same-named field matches
                var value = sender.GetValue(row, keyName);
                var dac = PXFieldRef.DacOf(args[1]);
                if (value != null && dac != null)
                    target = sender.Graph.Caches[dac].RowsForSelect().FirstOrDefault(r => PXCache.ValuesEqual(PXCache.GetRowValue(r, keyName), value));
            }
            return target == null ? null : PXCache.GetRowValue(target, PXFieldRef.NameOf(args[1]));
        }

        /// <summary>Called by the cache after a field this formula depends on was updated.</summary>
        internal void DependencyUpdated(PXCache sender, object row)
        {
            if (IsSelector) sender.SetValueExt(row, _FieldName, Evaluate(sender, row));
            else sender.SetDefaultExt(row, _FieldName);
        }
    }
}
