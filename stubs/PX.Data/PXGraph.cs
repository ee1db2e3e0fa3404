// Stand-in for the ERP host: the graph (screen): caches, views, actions, extensions, handler binding, persist.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace PX.Data
{
    public class PXGraph
    {
        private readonly List<PXGraphExtension> _extensions = new List<PXGraphExtension>();
        private readonly Dictionary<Type, List<(string field, MethodInfo method)>> _cacheAttached = new Dictionary<Type, List<(string, MethodInfo)>>();
        private readonly Dictionary<string, List<(object target, MethodInfo method)>> _overrides = new Dictionary<string, List<(object, MethodInfo)>>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _dispatching = new HashSet<string>();
        private readonly Dictionary<(Type, string), Dictionary<object, object>> _persistedValues = new Dictionary<(Type, string), Dictionary<object, object>>();
        private readonly Dictionary<Type, int> _tempIds = new Dictionary<Type, int>();
        private Type _primaryItemType;

        public PXEventRegistry EventRegistry { get; } = new PXEventRegistry();

        public delegate object GetDefaultDelegate();
        /// <summary>Default Current of a cache (e.g. the setup row of a PXSetup view): loaded when the cache's Current is read while null.</summary>
        public Dictionary<Type, GetDefaultDelegate> Defaults { get; } = new Dictionary<Type, GetDefaultDelegate>();
        public PXCacheCollection Caches { get; }
        public PXViewCollection Views { get; } = new PXViewCollection();
        public PXActionCollection Actions { get; }
        public AccessInfo Accessinfo { get; }
        public AccessInfo AccessInfo => Accessinfo;

        public PXFieldDefaultingEvents FieldDefaulting { get; }
        public PXFieldUpdatingEvents FieldUpdating { get; }
        public PXFieldVerifyingEvents FieldVerifying { get; }
        public PXFieldUpdatedEvents FieldUpdated { get; }
        public PXFieldSelectingEvents FieldSelecting { get; }
        public PXExceptionHandlingEvents ExceptionHandling { get; }
        public PXRowSelectingEvents RowSelecting { get; }
        public PXRowSelectedEvents RowSelected { get; }
        public PXRowInsertingEvents RowInserting { get; }
        public PXRowInsertedEvents RowInserted { get; }
        public PXRowUpdatingEvents RowUpdating { get; }
        public PXRowUpdatedEvents RowUpdated { get; }
        public PXRowDeletingEvents RowDeleting { get; }
        public PXRowDeletedEvents RowDeleted { get; }
        public PXRowPersistingEvents RowPersisting { get; }
        public PXRowPersistedEvents RowPersisted { get; }

        public bool IsImport { get; set; }
        public bool IsImportFromExcel { get; set; }
        public bool IsExport { get; set; }
        public bool IsMobile { get; set; }
        public bool IsContractBasedAPI { get; set; }
        public bool IsCopyPasteContext { get; set; }
        public bool UnattendedMode { get; set; }
        public bool SuppressWorkflow { get; set; }
        public byte[] TimeStamp { get; set; }
        public string PrimaryView { get; set; }
        public virtual Type PrimaryItemType => _primaryItemType ?? (PrimaryView != null && Views.TryGetValue(PrimaryView, out var v) ? v.GetItemType() : null);
        public IEnumerable<PXGraphExtension> Extensions => _extensions;

        public PXGraph()
        {
            Caches = new PXCacheCollection(this);
            Actions = new PXActionCollection(this);
            Accessinfo = PXAccessInfoDefaults.Create();
            FieldDefaulting = new PXFieldDefaultingEvents(this);
            FieldUpdating = new PXFieldUpdatingEvents(this);
            FieldVerifying = new PXFieldVerifyingEvents(this);
            FieldUpdated = new PXFieldUpdatedEvents(this);
            FieldSelecting = new PXFieldSelectingEvents(this);
            ExceptionHandling = new PXExceptionHandlingEvents(this);
            RowSelecting = new PXRowSelectingEvents(this);
            RowSelected = new PXRowSelectedEvents(this);
            RowInserting = new PXRowInsertingEvents(this);
            RowInserted = new PXRowInsertedEvents(this);
            RowUpdating = new PXRowUpdatingEvents(this);
            RowUpdated = new PXRowUpdatedEvents(this);
            RowDeleting = new PXRowDeletingEvents(this);
            RowDeleted = new PXRowDeletedEvents(this);
            RowPersisting = new PXRowPersistingEvents(this);
            RowPersisted = new PXRowPersistedEvents(this);
            PXGraphWiring.Wire(this);
        }

        /// <summary>
        /// Constructs the type with new and calls Initialize on each extension the constructor
        /// wired; Acumatica's CreateInstance also resolves the customized graph type to create,
        /// which this stub does not do.
        /// </summary>
        public static T CreateInstance<T>() where T : PXGraph, new()
        {
            var g = new T();
            g.InitializeExtensions();
            return g;
        }

        public static PXGraph CreateInstance(Type graphType)
        {
            var g = (PXGraph)Activator.CreateInstance(graphType);
            g.InitializeExtensions();
            return g;
        }

        internal void InitializeExtensions()
        {
            foreach (var e in _extensions.ToList()) e.Initialize();
        }

        public Extension GetExtension<Extension>() where Extension : PXGraphExtension
            => _extensions.OfType<Extension>().FirstOrDefault();

        public Extension FindImplementation<Extension>() where Extension : class
            => this as Extension ?? _extensions.OfType<Extension>().FirstOrDefault();

        /// <summary>
        /// Takes the cache's rows and copies them into a list, so the result is a fixed snapshot
        /// held in memory; Acumatica's Select&lt;Table&gt; builds a LINQ query that runs against
        /// the database.
        /// </summary>
        public virtual IQueryable<Table> Select<Table>() where Table : class, IBqlTable, new()
            => Caches[typeof(Table)].RowsForSelect().Cast<Table>().ToList().AsQueryable();

        public virtual bool IsDirty => Caches.Values.Any(c => c.IsDirty);

        // ------------------------------------------------------------ wiring data (filled by PXGraphWiring)

        internal void AddExtension(PXGraphExtension ext) => _extensions.Add(ext);
        internal void SetPrimaryItemType(Type t) { if (_primaryItemType == null) _primaryItemType = t; }

        internal void AddCacheAttached(Type dac, string field, MethodInfo method)
        {
            if (!_cacheAttached.TryGetValue(dac, out var l)) _cacheAttached[dac] = l = new List<(string, MethodInfo)>();
            l.Add((field, method));
        }

        internal void AddOverride(string name, object target, MethodInfo method)
        {
            if (!_overrides.TryGetValue(name, out var l)) _overrides[name] = l = new List<(object, MethodInfo)>();
            l.Add((target, method));
        }

        /// <summary>Applies CacheAttached attribute overrides (Replace by default, or PXMergeAttributes Merge/Append, PXCustomizeBaseAttribute, PXRemoveBaseAttribute).</summary>
        internal void ApplyCacheAttached(Type itemType, Dictionary<string, List<PXEventSubscriberAttribute>> attrs, DacMeta meta)
        {
            var types = DacMeta.InheritanceChain(itemType);
            foreach (var t in types.AsEnumerable().Reverse())
            {
                if (!_cacheAttached.TryGetValue(t, out var list)) continue;
                foreach (var (field, method) in list)
                {
                    var fname = meta.Field(field)?.Name ?? field;
                    if (!attrs.TryGetValue(fname, out var cur)) attrs[fname] = cur = new List<PXEventSubscriberAttribute>();
                    var merge = method.GetCustomAttribute<PXMergeAttributesAttribute>();
                    var newAttrs = new List<PXEventSubscriberAttribute>();
                    foreach (var a in method.GetCustomAttributes(false).OfType<PXEventSubscriberAttribute>()) Expand(a.Clone(PXAttributeLevel.Cache), newAttrs);
                    var mode = merge?.Method ?? MergeMethod.Replace;
                    if (mode == MergeMethod.Replace && newAttrs.Count > 0) { cur.Clear(); cur.AddRange(newAttrs); }
                    else if (mode == MergeMethod.Append) cur.AddRange(newAttrs);
                    else if (mode == MergeMethod.Merge)
                        foreach (var na in newAttrs)
                        {
                            var idx = cur.FindIndex(x => x.GetType() == na.GetType());
                            if (idx >= 0) cur[idx] = na; else cur.Add(na);
                        }
                    foreach (var rm in method.GetCustomAttributes(false).OfType<PXRemoveBaseAttributeAttribute>())
                        cur.RemoveAll(x => rm.AttributeType.IsInstanceOfType(x));
                    foreach (var cz in method.GetCustomAttributes(false).OfType<PXCustomizeBaseAttributeAttribute>())
                        foreach (var a in cur.Where(x => cz.AttributeType.IsInstanceOfType(x)))
                        {
                            var p = a.GetType().GetProperty(cz.PropertyName);
                            if (p != null && p.CanWrite) p.SetValue(a, DacMeta.ConvertTo(cz.Value, p.PropertyType));
                        }
                    foreach (var a in cur) a.FieldName = fname;
                }
            }
        }

        private static void Expand(PXEventSubscriberAttribute a, List<PXEventSubscriberAttribute> into)
        {
            into.Add(a);
            if (a is PXAggregateAttribute agg) foreach (var i in agg.GetAggregatedAttributes()) Expand(i, into);
        }

        // ------------------------------------------------------------ [PXOverride] dispatcher

        /// <summary>
        /// Runs an overridable graph method through the [PXOverride] methods of the extensions: the first extension
        /// wraps the base implementation, the next wraps that, and so on. Graph methods that extensions may override
        /// call this: <c>public virtual void Persist() => CallOverridable(nameof(Persist), new Action(PersistBase));</c>
        /// </summary>
        protected internal object CallOverridable(string name, Delegate baseImpl, params object[] args)
        {
            args = args ?? new object[0];
            if (_dispatching.Contains(name) || !_overrides.TryGetValue(name, out var list))
                return Invoke(baseImpl, args);
            var matching = list.Where(o => o.method.GetParameters().Length == args.Length + 1).ToList();
            if (matching.Count == 0) return Invoke(baseImpl, args);
            Func<object[], object> current = a => Invoke(baseImpl, a);
            foreach (var (target, method) in matching)
            {
                var prev = current;
                var dType = method.GetParameters().Last().ParameterType;
                current = a =>
                {
                    var baseDelegate = typeof(Delegate).IsAssignableFrom(dType) ? PXGraphWiring.MakeDelegate(dType, prev) : null;
                    return PXGraphWiring.InvokeMethod(method, target, a.Concat(new object[] { baseDelegate }).ToArray());
                };
            }
            _dispatching.Add(name);
            try { return current(args); }
            finally { _dispatching.Remove(name); }
        }

        protected internal T CallOverridable<T>(string name, Delegate baseImpl, params object[] args) => (T)CallOverridable(name, baseImpl, args);

        private static object Invoke(Delegate d, object[] args)
        {
            try { return d.DynamicInvoke(args); }
            catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        // ------------------------------------------------------------ persist / clear

        public virtual void Persist() => CallOverridable(nameof(Persist), new Action(PersistBase));

        public virtual void Persist(Type cacheType, PXDBOperation operation)
        {
            var c = Caches[cacheType];
            using (var ts = new PXTransactionScope())
            {
                c.Persist(operation);
                ts.Complete();
            }
            c.Persisted(false);
        }

        /// <summary>Saves every changed cache in one transaction: inserts and updates parents first, deletes children first.</summary>
        protected void PersistBase()
        {
            var touched = new List<PXCache>();
            try
            {
                using (var ts = new PXTransactionScope())
                {
                    for (int round = 0; round < 3; round++)
                    {
                        var caches = OrderedCaches().Where(c => c.Meta.IsStored && c.IsInsertedUpdatedDeleted).ToList();
                        if (caches.Count == 0) break;
                        touched.AddRange(caches.Where(c => !touched.Contains(c)));
                        foreach (var c in caches) { c.Persist(PXDBOperation.Insert); c.Persist(PXDBOperation.Update); }
                        foreach (var c in caches.AsEnumerable().Reverse()) c.Persist(PXDBOperation.Delete);
                    }
                    ts.Complete();
                }
            }
            catch (Exception)
            {
                foreach (var c in Caches.Values.ToList()) if (c.HasPending) c.Persisted(true);
                _persistedValues.Clear();
                throw;
            }
            foreach (var c in Caches.Values.ToList()) if (c.HasPending || touched.Contains(c)) c.Persisted(false);
            _persistedValues.Clear();
            foreach (var c in Caches.Values.ToList()) c.ClearQueryCache();
            SelectTimeStamp();
        }

        /// <summary>
        /// Stamps the graph with the current clock ticks; Acumatica's SelectTimeStamp reads the
        /// timestamp from the database instead.
        /// </summary>
        public virtual void SelectTimeStamp() { TimeStamp = BitConverter.GetBytes(DateTime.Now.Ticks); }

        private List<PXCache> OrderedCaches()
        {
            var all = Caches.Values.ToList();
            var result = new List<PXCache>();
            var visiting = new HashSet<PXCache>();
            void Visit(PXCache c)
            {
                if (result.Contains(c) || visiting.Contains(c)) return;
                visiting.Add(c);
                foreach (var dep in Dependencies(c))
                    foreach (var d in all.Where(x => x != c && x.Meta.TableType == dep)) Visit(d);
                result.Add(c);
            }
            foreach (var c in all) Visit(c);
            return result;
        }

        private static IEnumerable<Type> Dependencies(PXCache c)
        {
            foreach (var a in c.GetAllAttributes())
            {
                if (a is PXDBDefaultAttribute d && d.SourceType != null && PXDefaultAttribute.IsFieldClass(d.SourceType))
                    yield return DacMeta.TableOf(PXFieldRef.DacOf(d.SourceType));
                if (a is PXParentAttribute p)
                {
                    Type pt = null;
                    try { pt = p.ParentType; } catch (Exception) { }
                    if (pt != null) yield return DacMeta.TableOf(pt);
                }
            }
        }

        internal void RecordPersistedValue(Type table, string field, object oldValue, object newValue)
        {
            var k = (table, field.ToLowerInvariant());
            if (!_persistedValues.TryGetValue(k, out var d)) _persistedValues[k] = d = new Dictionary<object, object>();
            d[oldValue] = newValue;
        }

        internal bool TryMapPersistedValue(Type table, string field, object oldValue, out object newValue)
        {
            newValue = null;
            return _persistedValues.TryGetValue((table, field.ToLowerInvariant()), out var d) && d.TryGetValue(oldValue, out newValue);
        }

        internal int NextTempIdentity(Type table)
        {
            _tempIds.TryGetValue(table, out var cur);
            cur--;
            _tempIds[table] = cur;
            return cur;
        }

        public virtual void Clear() => CallOverridable(nameof(Clear), new Action(ClearBase));

        /// <summary>
        /// Only ClearQueriesOnly is handled on its own here, and every other option falls through
        /// to a full Clear; in Acumatica, options such as PreserveTimeStamp or PreserveData keep
        /// part of the graph's state.
        /// </summary>
        public virtual void Clear(PXClearOption option)
        {
            if (option == PXClearOption.ClearQueriesOnly) { foreach (var c in Caches.Values.ToList()) c.ClearQueryCache(); return; }
            Clear();
        }

        protected void ClearBase()
        {
            foreach (var c in Caches.Values.ToList())
            {
                if (c.GetItemType() == typeof(AccessInfo)) continue;
                c.Clear();
            }
        }

        /// <summary>
        /// Unload and Load have empty bodies in this stub; Acumatica's versions save the graph's
        /// state to the session and restore it from there.
        /// </summary>
        public virtual void Unload() { }
        public virtual void Load() { }

        /// <summary>Children of a row being deleted (by the PXParent attributes of the graph's caches).</summary>
        internal List<(PXCache, object)> FindChildren(PXCache parentCache, object parent)
        {
            var result = new List<(PXCache, object)>();
            var ptype = parentCache.GetItemType();
            foreach (var c in Caches.Values.ToList())
            {
                foreach (var pa in c.GetAllAttributes().OfType<PXParentAttribute>())
                {
                    if (pa.LeaveChildren) continue;
                    Type pt;
                    try { pt = pa.ParentType; } catch (Exception) { continue; }
                    if (pt == null || !(pt == ptype || pt.IsAssignableFrom(ptype))) continue;
                    foreach (var child in c.RowsForSelect().ToList())
                    {
                        if (ReferenceEquals(child, parent)) continue;
                        if (ChildBelongsTo(c, child, pa, parentCache, parent)) result.Add((c, child));
                    }
                }
            }
            return result;
        }

        private static bool ChildBelongsTo(PXCache childCache, object child, PXParentAttribute pa, PXCache parentCache, object parent)
        {
            var found = pa.SelectParentRow(childCache, child);
            if (found == null) return false;
            if (ReferenceEquals(found, parent)) return true;
            var keys = parentCache.Meta.Keys;
            if (keys.Count == 0) return false;
            return keys.All(k => PXCache.ValuesEqual(PXCache.GetRowValue(found, k.Name), parentCache.GetValue(parent, k.Name)));
        }

        public override string ToString() => GetType().Name;
    }

    public class PXGraph<TGraph> : PXGraph where TGraph : PXGraph
    {
        public PXGraph() : base() { }
    }

    public class PXGraph<TGraph, TPrimary> : PXGraph<TGraph>
        where TGraph : PXGraph
        where TPrimary : class, IBqlTable, new()
    {
        public PXSave<TPrimary> Save;
        public PXCancel<TPrimary> Cancel;
        public PXInsert<TPrimary> Insert;
        public PXDelete<TPrimary> Delete;
        public PXFirst<TPrimary> First;
        public PXPrevious<TPrimary> Previous;
        public PXNext<TPrimary> Next;
        public PXLast<TPrimary> Last;

        public PXGraph() : base() { SetPrimaryItemType(typeof(TPrimary)); }
        public override Type PrimaryItemType => typeof(TPrimary);
    }

    public class PXCacheCollection : IEnumerable<KeyValuePair<Type, PXCache>>
    {
        private readonly PXGraph _graph;
        private readonly Dictionary<Type, PXCache> _caches = new Dictionary<Type, PXCache>();
        private readonly List<Type> _order = new List<Type>();
        internal PXCacheCollection(PXGraph graph) { _graph = graph; }

        private static Type Normalize(Type t) => PXCacheExtensionHelper.IsExtension(t) ? PXCacheExtensionHelper.BaseDac(t) : t;

        public PXCache this[Type itemType]
        {
            get
            {
                itemType = Normalize(itemType);
                if (_caches.TryGetValue(itemType, out var c)) return c;
                // a derived DAC's cache (no [PXBreakInheritance] between) serves as the cache of its base DAC
                foreach (var t in _order)
                    if (t != itemType && itemType.IsAssignableFrom(t) && DacMeta.InheritanceChain(t).Contains(itemType) && !itemType.IsAbstract)
                    {
                        c = _caches[t];
                        _caches[itemType] = c;
                        return c;
                    }
                c = (PXCache)Activator.CreateInstance(typeof(PXCache<>).MakeGenericType(itemType), _graph);
                if (!_caches.ContainsKey(itemType)) { _caches[itemType] = c; _order.Add(itemType); }
                if (itemType == typeof(AccessInfo)) c.Current = _graph.Accessinfo;
                return _caches[itemType];
            }
            set
            {
                itemType = Normalize(itemType);
                if (!_caches.ContainsKey(itemType)) _order.Add(itemType);
                _caches[itemType] = value;
            }
        }

        public IEnumerable<PXCache> Values => _order.Select(t => _caches[t]).Distinct().ToList();
        public IEnumerable<Type> Keys => _order.ToList();
        public int Count => _caches.Count;
        public bool ContainsKey(Type t) => _caches.ContainsKey(Normalize(t));
        public bool TryGetValue(Type t, out PXCache cache) => _caches.TryGetValue(Normalize(t), out cache);
        public IEnumerator<KeyValuePair<Type, PXCache>> GetEnumerator() => _order.Select(t => new KeyValuePair<Type, PXCache>(t, _caches[t])).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PXViewCollection : Dictionary<string, PXView>
    {
        public PXViewCollection() : base(StringComparer.OrdinalIgnoreCase) { }
    }

    // ---------------------------------------------------------------- graph extensions

    public abstract class PXGraphExtension
    {
        internal PXGraph _graph;
        internal PXGraphExtension _base1;
        internal PXGraphExtension _base2;
        public virtual void Initialize() { }
        public static bool IsActive() => true;
        public PXGraph Graph => _graph;
    }

    public abstract class PXGraphExtension<Graph> : PXGraphExtension where Graph : PXGraph
    {
        public Graph Base => (Graph)_graph;
    }

    public abstract class PXGraphExtension<Extension1, Graph> : PXGraphExtension<Graph>
        where Extension1 : PXGraphExtension<Graph> where Graph : PXGraph
    {
        public Extension1 Base1 => (Extension1)_base1;
    }

    public abstract class PXGraphExtension<Extension2, Extension1, Graph> : PXGraphExtension<Graph>
        where Extension2 : PXGraphExtension<Graph> where Extension1 : PXGraphExtension<Graph> where Graph : PXGraph
    {
        public Extension1 Base1 => (Extension1)_base1;
        public Extension2 Base2 => (Extension2)_base2;
    }

    // ---------------------------------------------------------------- access info

    [PXVirtual]
    [PXCacheName("Access Info")]
    public class AccessInfo : IBqlTable
    {
        public abstract class userID : PX.Data.BQL.BqlGuid.Field<userID> { }
        [PXGuid] public virtual Guid? UserID { get; set; }
        public abstract class userName : PX.Data.BQL.BqlString.Field<userName> { }
        [PXString(256, IsKey = true)] public virtual string UserName { get; set; }
        public abstract class displayName : PX.Data.BQL.BqlString.Field<displayName> { }
        [PXString(256)] public virtual string DisplayName { get; set; }
        public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }
        [PXInt] public virtual int? BranchID { get; set; }
        public abstract class businessDate : PX.Data.BQL.BqlDateTime.Field<businessDate> { }
        [PXDate] public virtual DateTime? BusinessDate { get; set; }
        public abstract class baseCuryID : PX.Data.BQL.BqlString.Field<baseCuryID> { }
        [PXString(5)] public virtual string BaseCuryID { get; set; }
        public abstract class screenID : PX.Data.BQL.BqlString.Field<screenID> { }
        [PXString(8)] public virtual string ScreenID { get; set; }
        public abstract class companyName : PX.Data.BQL.BqlString.Field<companyName> { }
        [PXString(128)] public virtual string CompanyName { get; set; }
    }

    /// <summary>What every new graph's AccessInfo starts with (tests may change these).</summary>
    public static class PXAccessInfoDefaults
    {
        public static string UserName { get; set; } = "admin";
        public static Guid UserID { get; set; } = new Guid("b5344897-037e-4d58-b5c3-1bdfd0f47bf9");
        public static int? BranchID { get; set; }
        public static DateTime? BusinessDate { get; set; }
        public static string BaseCuryID { get; set; } = "USD";
        public static string ScreenID { get; set; }
        public static string CompanyName { get; set; } = "Company";

        internal static AccessInfo Create() => new AccessInfo
        {
            UserID = UserID, UserName = UserName, DisplayName = UserName, BranchID = BranchID,
            BusinessDate = BusinessDate ?? DateTime.Today, BaseCuryID = BaseCuryID, ScreenID = ScreenID, CompanyName = CompanyName
        };

        public static void Reset()
        {
            UserName = "admin"; BranchID = null; BusinessDate = null; BaseCuryID = "USD"; ScreenID = null; CompanyName = "Company";
        }
    }
}
