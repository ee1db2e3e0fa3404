// Stand-in for the ERP host: records (DACs), cache extensions and the metadata read from their attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PX.Data
{
    public interface IBqlTable { }

    public abstract class PXCacheExtension
    {
        internal object _row;
    }

    public abstract class PXCacheExtension<Table> : PXCacheExtension where Table : IBqlTable
    {
        public Table Base => (Table)_row;
    }

    public abstract class PXCacheExtension<Extension1, Table> : PXCacheExtension<Table>
        where Extension1 : PXCacheExtension<Table> where Table : IBqlTable
    {
        public Extension1 Base1 => PXCacheEx.GetExtension<Extension1>((IBqlTable)_row);
    }

    public abstract class PXCacheExtension<Extension2, Extension1, Table> : PXCacheExtension<Extension1, Table>
        where Extension2 : PXCacheExtension<Table> where Extension1 : PXCacheExtension<Table> where Table : IBqlTable
    {
        public Extension2 Base2 => PXCacheEx.GetExtension<Extension2>((IBqlTable)_row);
    }

    public static class PXCacheEx
    {
        public static TExtension GetExtension<TExtension>(this IBqlTable item) where TExtension : PXCacheExtension
            => (TExtension)DacExtensions.Get(item, typeof(TExtension));
    }

    /// <summary>The cache extensions attached to each row (created on first use).</summary>
    internal static class DacExtensions
    {
        private static readonly ConditionalWeakTable<object, Dictionary<Type, PXCacheExtension>> _table
            = new ConditionalWeakTable<object, Dictionary<Type, PXCacheExtension>>();

        public static PXCacheExtension Get(object row, Type extType)
        {
            if (row == null) return null;
            var dict = _table.GetValue(row, _ => new Dictionary<Type, PXCacheExtension>());
            lock (dict)
            {
                if (!dict.TryGetValue(extType, out var ext))
                {
                    ext = (PXCacheExtension)Activator.CreateInstance(extType, true);
                    ext._row = row;
                    dict[extType] = ext;
                }
                return ext;
            }
        }

        public static IEnumerable<PXCacheExtension> All(object row)
        {
            if (row != null && _table.TryGetValue(row, out var dict))
                lock (dict) return dict.Values.ToList();
            return Enumerable.Empty<PXCacheExtension>();
        }

        public static void CopyAll(object source, object target)
        {
            if (source == null || target == null) return;
            foreach (var ext in All(source))
            {
                var copy = Get(target, ext.GetType());
                foreach (var p in DacMeta.RwProps(ext.GetType()))
                    p.SetValue(copy, p.GetValue(ext));
            }
        }
    }

    /// <summary>Everything the cache and the database need to know about one field of a DAC.</summary>
    public sealed class DacField
    {
        public string Name;
        public PropertyInfo Property;   // null for a virtual field
        public Type Owner;              // the DAC or one of its cache extensions
        public bool IsExtension;
        public List<PXEventSubscriberAttribute> Attributes = new List<PXEventSubscriberAttribute>();
        public bool IsKey;
        public bool IsDB;
        public bool IsIdentity;
        public Type FieldType => Property?.PropertyType;

        public object Get(object row)
        {
            if (row == null || Property == null) return null;
            object target = IsExtension ? DacExtensions.Get(row, Owner) : row;
            return Property.GetValue(target);
        }

        public void Set(object row, object value)
        {
            if (row == null || Property == null || !Property.CanWrite) return;
            object target = IsExtension ? DacExtensions.Get(row, Owner) : row;
            Property.SetValue(target, DacMeta.ConvertTo(value, Property.PropertyType));
        }
    }

    /// <summary>Metadata of one DAC: fields (own and of cache extensions), keys, table.</summary>
    public sealed class DacMeta
    {
        private static readonly Dictionary<Type, DacMeta> _cache = new Dictionary<Type, DacMeta>();
        private static readonly Dictionary<Type, PropertyInfo[]> _rwProps = new Dictionary<Type, PropertyInfo[]>();

        public Type Type;
        public Type TableType;
        public bool IsStored;   // rows are written to the database (bound fields, not [PXVirtual])
        public bool HasTable;   // rows are read from a table (bound fields; a [PXVirtual] DAC reads its base's rows but never writes)
        public List<DacField> Fields = new List<DacField>();
        public Dictionary<string, DacField> ByName = new Dictionary<string, DacField>(StringComparer.OrdinalIgnoreCase);
        public List<DacField> Keys = new List<DacField>();
        public List<Type> Extensions = new List<Type>();
        public List<object> ClassAttributes = new List<object>();

        public DacField Field(string name) => name != null && ByName.TryGetValue(name, out var f) ? f : null;

        public static bool IsDac(Type t) => t != null && t.IsClass && typeof(IBqlTable).IsAssignableFrom(t);

        public static DacMeta Get(Type t)
        {
            lock (_cache)
            {
                if (_cache.TryGetValue(t, out var m)) return m;
                m = new DacMeta { Type = t };
                _cache[t] = m;
                try { m.Build(); }
                catch { _cache.Remove(t); throw; }
                return m;
            }
        }

        public static PropertyInfo[] RwProps(Type t)
        {
            lock (_rwProps)
            {
                if (!_rwProps.TryGetValue(t, out var props))
                {
                    props = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                        .GroupBy(p => p.Name).Select(g => g.OrderByDescending(p => Depth(p.DeclaringType)).First())
                        .ToArray();
                    _rwProps[t] = props;
                }
                return props;
            }
        }

        internal static int Depth(Type t) { int d = 0; while (t != null) { d++; t = t.BaseType; } return d; }

        /// <summary>
        /// The DAC and the base DACs it inherits graph behaviour from: handlers, CacheAttached and the cache itself
        /// (graph.Caches[base] is the derived DAC's cache) — up the chain until a class carrying [PXBreakInheritance].
        /// Abstract bases are always included.
        /// </summary>
        public static List<Type> InheritanceChain(Type t)
        {
            var list = new List<Type> { t };
            bool broken = t.IsDefined(typeof(PXBreakInheritanceAttribute), false);
            for (var b = t.BaseType; b != null && IsDac(b); b = b.BaseType)
            {
                if (b.IsAbstract || !broken) list.Add(b);
                if (b.IsDefined(typeof(PXBreakInheritanceAttribute), false)) broken = true;
            }
            return list;
        }

        private static readonly Dictionary<Type, Type> _tableOf = new Dictionary<Type, Type>();

        /// <summary>
        /// The table a stored DAC lives in. A DAC derived from a concrete DAC lives in its base's table (whatever
        /// [PXBreakInheritance] says: that attribute only separates the caches), unless it declares key or identity
        /// fields of its own, which make it a table of its own. An abstract base is never a table.
        /// </summary>
        public static Type TableOf(Type t)
        {
            if (PXCacheExtensionHelper.IsExtension(t)) t = PXCacheExtensionHelper.BaseDac(t);
            lock (_tableOf)
            {
                if (_tableOf.TryGetValue(t, out var r)) return r;
                var cur = t;
                while (cur.BaseType != null && IsDac(cur.BaseType) && !cur.BaseType.IsAbstract && !DeclaresOwnKey(cur))
                    cur = cur.BaseType;
                _tableOf[t] = cur;
                return cur;
            }
        }

        private static bool DeclaresOwnKey(Type t)
        {
            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                var get = p.GetGetMethod();
                if (get == null || get.GetBaseDefinition() != get || t.BaseType.GetProperty(p.Name) != null) continue;
                foreach (var a in p.GetCustomAttributes(true))
                    if (a is PXDBIdentityAttribute || (a is PXDBFieldAttribute db && db.IsKey)) return true;
            }
            return false;
        }

        private void Build()
        {
            TableType = TableOf(Type);
            ClassAttributes.AddRange(Type.GetCustomAttributes(true));
            // own properties: base classes first, declaration order
            var props = Type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.OrderByDescending(p => Depth(p.DeclaringType)).First())
                .Select(p => (p, root: RootDeclaration(p)))
                .OrderBy(x => Depth(x.root.DeclaringType)).ThenBy(x => x.root.MetadataToken).Select(x => x.p).ToList();
            foreach (var p in props) AddField(p, Type, false);
            foreach (var ext in PXCacheExtensionHelper.ExtensionsOf(Type))
            {
                Extensions.Add(ext);
                var eprops = ext.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Where(p => p.GetIndexParameters().Length == 0 && p.CanRead)
                    .OrderBy(p => p.MetadataToken);
                foreach (var p in eprops)
                {
                    if (p.Name == "Base" || p.Name == "Base1" || p.Name == "Base2") continue;
                    if (ByName.ContainsKey(p.Name)) continue;
                    AddField(p, ext, true);
                }
            }
            Keys = Fields.Where(f => f.IsKey).ToList();
            HasTable = Fields.Any(f => f.IsDB && !f.IsExtension);
            IsStored = HasTable && !Type.IsDefined(typeof(PXVirtualAttribute), true);
        }

        /// <summary>The first declaration of a property up its override chain (gives the field its place in the row).</summary>
        private static PropertyInfo RootDeclaration(PropertyInfo p)
        {
            var cur = p;
            for (int guard = 0; guard < 20; guard++)
            {
                var b = BasePropertyOf(cur);
                if (b == null || b == cur) break;
                cur = b;
            }
            return cur;
        }

        private static Type BaseDeclaring(PropertyInfo p)
        {
            var get = p.GetGetMethod();
            return get != null ? get.GetBaseDefinition().DeclaringType : p.DeclaringType;
        }

        private void AddField(PropertyInfo p, Type owner, bool isExt)
        {
            var f = new DacField { Name = p.Name, Property = p, Owner = owner, IsExtension = isExt };
            foreach (var a in AttributesOf(p)) AddAttribute(f, a);
            f.IsKey = f.Attributes.OfType<PXFieldTypeAttribute>().Any(a => a.IsKey);
            f.IsDB = f.Attributes.Any(a => a.IsDBField);
            f.IsIdentity = f.Attributes.Any(a => a is PXDBIdentityAttribute);
            Fields.Add(f);
            ByName[f.Name] = f;
        }

        private static void AddAttribute(DacField f, PXEventSubscriberAttribute a)
        {
            a.FieldName = f.Name;
            f.Attributes.Add(a);
            if (a is PXAggregateAttribute agg)
                foreach (var inner in agg.GetAggregatedAttributes()) AddAttribute(f, inner);
        }

        /// <summary>Attributes of the most-derived declaration of the property that has any.</summary>
        internal static List<PXEventSubscriberAttribute> AttributesOf(PropertyInfo p)
        {
            var cur = p;
            while (cur != null)
            {
                var attrs = cur.GetCustomAttributes(false).OfType<PXEventSubscriberAttribute>().ToList();
                if (attrs.Count > 0) return attrs;
                cur = BasePropertyOf(cur);
            }
            return new List<PXEventSubscriberAttribute>();
        }

        private static PropertyInfo BasePropertyOf(PropertyInfo p)
        {
            var get = p.GetGetMethod(true);
            if (get == null) return null;
            var baseGet = get.GetBaseDefinition();
            if (baseGet == get)
            {
                // property hidden with 'new' or declared here: look for the same name in the base type
                var bt = p.DeclaringType.BaseType;
                if (bt == null || !IsDac(bt)) return null;
                var bp = bt.GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance);
                return bp != null && bp != p ? bp : null;
            }
            // walk one level up the override chain
            var t = p.DeclaringType.BaseType;
            while (t != null)
            {
                var bp = t.GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (bp != null) return bp;
                t = t.BaseType;
            }
            return null;
        }

        public static object ConvertTo(object value, Type type)
        {
            if (value == null) return null;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value)) return value;
            try
            {
                if (target == typeof(Guid)) return value is string gs ? (object)Guid.Parse(gs) : value;
                if (target.IsEnum) return Enum.ToObject(target, value);
                if (value is string s)
                {
                    if (string.IsNullOrWhiteSpace(s) && target != typeof(string)) return null;
                    if (target == typeof(bool)) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
                    if (target == typeof(DateTime)) return DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
                    return Convert.ChangeType(s, target, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (target == typeof(string)) return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception) when (!(value is IConvertible))
            {
                return value;
            }
        }
    }

    /// <summary>Finds cache and graph extensions in the loaded assemblies (and the add-on assemblies beside them).</summary>
    public static class PXCacheExtensionHelper
    {
        private static List<Type> _allTypes;
        private static readonly object _lock = new object();

        public static bool IsExtension(Type t) => t != null && typeof(PXCacheExtension).IsAssignableFrom(t);

        public static Type BaseDac(Type ext)
        {
            for (var t = ext; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(PXCacheExtension<>))
                    return t.GetGenericArguments()[0];
            return null;
        }

        public static IEnumerable<Type> ExtensionsOf(Type dac)
        {
            // Extensions are chosen only by the DAC they extend, with no IsActive check, unlike
            // Acumatica, which leaves out an extension whose static IsActive returns false.
            var result = AllTypes().Where(t => !t.IsAbstract && IsExtension(t) && !t.ContainsGenericParameters)
                .Where(t => { var b = BaseDac(t); return b != null && b.IsAssignableFrom(dac); })
                .ToList();
            // an extension built on another extension comes after it
            return result.OrderBy(t => ExtLevel(t)).ThenBy(t => t.FullName).ToList();
        }

        private static int ExtLevel(Type t)
        {
            for (var b = t; b != null; b = b.BaseType)
                if (b.IsGenericType)
                {
                    var d = b.GetGenericTypeDefinition();
                    if (d == typeof(PXCacheExtension<,>)) return 2;
                    if (d == typeof(PXCacheExtension<,,>)) return 3;
                }
            return 1;
        }

        internal static List<Type> AllTypes()
        {
            lock (_lock)
            {
                var loaded = AppDomain.CurrentDomain.GetAssemblies();
                if (_allTypes != null && _scanned == loaded.Length) return _allTypes;
                LoadNeighbours();
                loaded = AppDomain.CurrentDomain.GetAssemblies();
                var stubs = typeof(IBqlTable).Assembly;
                var list = new List<Type>();
                foreach (var a in loaded)
                {
                    if (a.IsDynamic) continue;
                    if (a != stubs && !a.GetReferencedAssemblies().Any(r => r.Name == stubs.GetName().Name)) continue;
                    Type[] types;
                    try { types = a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                    list.AddRange(types);
                }
                _allTypes = list;
                _scanned = loaded.Length;
                return list;
            }
        }

        private static int _scanned = -1;
        private static bool _neighboursLoaded;

        private static void LoadNeighbours()
        {
            if (_neighboursLoaded) return;
            _neighboursLoaded = true;
            try
            {
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                var stubName = typeof(IBqlTable).Assembly.GetName().Name;
                var loadedNames = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
                foreach (var file in System.IO.Directory.GetFiles(dir, "*.dll"))
                {
                    var name = System.IO.Path.GetFileNameWithoutExtension(file);
                    if (loadedNames.Contains(name) || name.StartsWith("System") || name.StartsWith("Microsoft")
                        || name.StartsWith("xunit") || name.StartsWith("Autofac") || name.StartsWith("Mono")
                        || name.StartsWith("CommonServiceLocator") || name.StartsWith("testhost") || name.StartsWith("NuGet"))
                        continue;
                    try
                    {
                        var an = AssemblyName.GetAssemblyName(file);
                        var asm = Assembly.Load(an);
                        if (!asm.GetReferencedAssemblies().Any(r => r.Name == stubName)) continue;
                    }
                    catch { }
                }
            }
            catch { }
        }
    }
}
