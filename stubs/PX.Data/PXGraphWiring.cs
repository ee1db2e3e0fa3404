// Stand-in for the ERP host: builds a graph: extensions, handler binding by convention, views, actions, injection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace PX.Data
{
    internal static class PXGraphWiring
    {
        private const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<string, PXEventKind> Kinds = Enum.GetValues(typeof(PXEventKind)).Cast<PXEventKind>().ToDictionary(k => k.ToString(), k => k);
        private static readonly Dictionary<Type, List<Type>> _extCache = new Dictionary<Type, List<Type>>();
        private static Dictionary<string, List<Type>> _dacsByName;

        public static void Wire(PXGraph graph)
        {
            var gtype = graph.GetType();
            // 1. extensions, lower levels first
            var exts = new List<PXGraphExtension>();
            foreach (var et in ExtensionTypes(gtype))
            {
                var ext = (PXGraphExtension)Activator.CreateInstance(et, true);
                ext._graph = graph;
                var (b1, b2) = BaseExtensionTypes(et);
                if (b1 != null) ext._base1 = exts.FirstOrDefault(x => b1.IsInstanceOfType(x));
                if (b2 != null) ext._base2 = exts.FirstOrDefault(x => b2.IsInstanceOfType(x));
                exts.Add(ext);
                graph.AddExtension(ext);
            }
            var owners = new List<object> { graph };
            owners.AddRange(exts);
            var viewTypes = new HashSet<Type>();
            foreach (var o in owners) foreach (var f in PublicFields(o.GetType())) CollectTypes(f.FieldType, viewTypes);

            // 2. handlers, CacheAttached, [PXOverride]
            foreach (var o in owners) BindMethods(graph, o, viewTypes);

            // 3. views and actions (graph first, then extensions)
            foreach (var o in owners) CreateMembers(graph, o, owners);

            // 4. [InjectDependency]
            foreach (var o in owners) Inject(o);
        }

        private static IEnumerable<FieldInfo> PublicFields(Type t)
            => t.GetFields(BindingFlags.Instance | BindingFlags.Public)
                .OrderBy(f => DacMeta.Depth(f.DeclaringType)).ThenBy(f => f.MetadataToken);

        private static void CollectTypes(Type t, HashSet<Type> into)
        {
            if (t == null || !into.Add(t)) return;
            if (t.IsGenericType) foreach (var a in t.GetGenericArguments()) CollectTypes(a, into);
            if (t.DeclaringType != null) CollectTypes(t.DeclaringType, into);
        }

        // ---------------------------------------------------------------- extensions

        private static List<Type> ExtensionTypes(Type graphType)
        {
            lock (_extCache)
            {
                if (_extCache.TryGetValue(graphType, out var l)) return l;
                var list = PXCacheExtensionHelper.AllTypes()
                    .Where(t => !t.IsAbstract && !t.ContainsGenericParameters && typeof(PXGraphExtension).IsAssignableFrom(t))
                    .Where(t => { var g = GraphOf(t); return g != null && g.IsAssignableFrom(graphType); })
                    .Where(IsActive)
                    .OrderBy(Level).ThenBy(t => t.FullName).ToList();
                _extCache[graphType] = list;
                return list;
            }
        }

        private static bool IsActive(Type t)
        {
            var m = t.GetMethod("IsActive", BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (m == null || m.ReturnType != typeof(bool)) return true;
            try { return (bool)m.Invoke(null, null); } catch (Exception) { return true; }
        }

        private static Type GraphOf(Type ext)
        {
            for (var b = ext; b != null; b = b.BaseType)
                if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(PXGraphExtension<>)) return b.GetGenericArguments()[0];
            return null;
        }

        private static (Type, Type) BaseExtensionTypes(Type ext)
        {
            for (var b = ext; b != null; b = b.BaseType)
                if (b.IsGenericType)
                {
                    var d = b.GetGenericTypeDefinition();
                    if (d == typeof(PXGraphExtension<,>)) return (b.GetGenericArguments()[0], null);
                    if (d == typeof(PXGraphExtension<,,>)) return (b.GetGenericArguments()[1], b.GetGenericArguments()[0]);
                }
            return (null, null);
        }

        private static int Level(Type ext)
        {
            var (b1, b2) = BaseExtensionTypes(ext);
            int l = 1;
            if (b1 != null) l = Math.Max(l, Level(b1) + 1);
            if (b2 != null) l = Math.Max(l, Level(b2) + 1);
            return l;
        }

        // ---------------------------------------------------------------- methods

        private static IEnumerable<MethodInfo> Methods(Type t)
        {
            var seen = new HashSet<MethodInfo>();
            for (var cur = t; cur != null && cur != typeof(PXGraph) && cur != typeof(object) && !(cur.IsGenericType && (cur.GetGenericTypeDefinition() == typeof(PXGraph<>) || cur.GetGenericTypeDefinition() == typeof(PXGraph<,>) || cur.GetGenericTypeDefinition() == typeof(PXGraphExtension<>) || cur.GetGenericTypeDefinition() == typeof(PXGraphExtension<,>) || cur.GetGenericTypeDefinition() == typeof(PXGraphExtension<,,>))) && cur != typeof(PXGraphExtension); cur = cur.BaseType)
            {
                foreach (var m in cur.GetMethods(Inst).OrderBy(m => m.MetadataToken))
                {
                    if (m.IsSpecialName || m.IsGenericMethodDefinition) continue;
                    var key = m.GetBaseDefinition();
                    if (!seen.Add(key)) continue;
                    yield return m;
                }
            }
        }

        private static void BindMethods(PXGraph graph, object owner, HashSet<Type> viewTypes)
        {
            bool isExt = owner is PXGraphExtension;
            foreach (var m in Methods(owner.GetType()).ToList())
            {
                var ps = m.GetParameters();
                if (isExt && m.IsDefined(typeof(PXOverrideAttribute), true))
                {
                    graph.AddOverride(m.Name, owner, m);
                    continue;
                }
                if (m.Name == "_" && ps.Length >= 1 && IsEventsType(ps[0].ParameterType))
                {
                    BindGeneric(graph, owner, m, ps);
                    continue;
                }
                if (m.Name.Contains("_") && ps.Length >= 1 && ps[0].ParameterType == typeof(PXCache))
                    BindNamed(graph, owner, m, ps, viewTypes);
            }
        }

        private static bool IsEventsType(Type t) => t.IsGenericType && t.DeclaringType == typeof(Events);

        private static void BindGeneric(PXGraph graph, object owner, MethodInfo m, ParameterInfo[] ps)
        {
            var et = ps[0].ParameterType;
            var def = et.GetGenericTypeDefinition();
            var kname = def.Name.Substring(0, def.Name.IndexOf('`'));
            if (!Kinds.TryGetValue(kname, out var kind)) return;
            var args = et.GetGenericArguments();
            Type dac; string field = null;
            if (kname.StartsWith("Field") || kind == PXEventKind.ExceptionHandling || kind == PXEventKind.CacheAttached)
            {
                if (args.Length == 1) { dac = PXFieldRef.DacOf(args[0]); field = PXFieldRef.NameOf(args[0]); }
                else { dac = args[0]; field = PXFieldRef.NameOf(args[1]); }
            }
            else dac = args[0];
            if (dac == null) return;
            if (PXCacheExtensionHelper.IsExtension(dac)) dac = PXCacheExtensionHelper.BaseDac(dac);
            if (kind == PXEventKind.CacheAttached) { graph.AddCacheAttached(dac, field, m); return; }
            Func<PXCache, EventArgs, object> make = (c, a) => { var ev = (Events.EventBase)Activator.CreateInstance(et); ev.Init(c, a); return ev; };
            if (ps.Length == 1)
                graph.EventRegistry.Add(kind, dac, field, null, (c, a) => InvokeMethod(m, owner, new[] { make(c, a) }));
            else if (ps.Length == 2 && typeof(Delegate).IsAssignableFrom(ps[1].ParameterType))
            {
                var dt = ps[1].ParameterType;
                graph.EventRegistry.AddWrapper(kind, dac, field, null, (c, a, prev) =>
                    InvokeMethod(m, owner, new[] { make(c, a), MakeEventDelegate(dt, prev) }));
            }
        }

        private static void BindNamed(PXGraph graph, object owner, MethodInfo m, ParameterInfo[] ps, HashSet<Type> viewTypes)
        {
            var parts = m.Name.Split('_');
            if (parts.Length < 2) return;
            var kname = parts[parts.Length - 1];
            if (!Kinds.TryGetValue(kname, out var kind)) return;
            string dacName = parts[0];
            string field = parts.Length >= 3 ? string.Join("_", parts.Skip(1).Take(parts.Length - 2)) : null;
            var dac = ResolveDac(dacName, viewTypes);
            if (dac == null) return;
            if (kind == PXEventKind.CacheAttached)
            {
                if (field != null && ps.Length == 1) graph.AddCacheAttached(dac, field, m);
                return;
            }
            if (ps.Length < 2 || !typeof(EventArgs).IsAssignableFrom(ps[1].ParameterType)) return;
            bool isFieldKind = kname.StartsWith("Field") || kind == PXEventKind.ExceptionHandling;
            if (isFieldKind != (field != null)) return;
            if (ps.Length == 2)
                graph.EventRegistry.Add(kind, dac, field, null, (c, a) => InvokeMethod(m, owner, new object[] { c, a }));
            else if (ps.Length == 3 && typeof(Delegate).IsAssignableFrom(ps[2].ParameterType))
            {
                var dt = ps[2].ParameterType;
                graph.EventRegistry.AddWrapper(kind, dac, field, null, (c, a, prev) => InvokeMethod(m, owner, new object[] { c, a, MakeEventDelegate(dt, prev) }));
            }
        }

        private static Type ResolveDac(string name, HashSet<Type> viewTypes)
        {
            var fromViews = viewTypes.Where(t => t.Name == name && DacMeta.IsDac(t)).ToList();
            if (fromViews.Count > 0) return fromViews[0];
            if (_dacsByName == null)
            {
                var d = new Dictionary<string, List<Type>>();
                foreach (var t in PXCacheExtensionHelper.AllTypes().Where(DacMeta.IsDac))
                {
                    if (!d.TryGetValue(t.Name, out var l)) d[t.Name] = l = new List<Type>();
                    l.Add(t);
                }
                _dacsByName = d;
            }
            return _dacsByName.TryGetValue(name, out var list) ? list.OrderBy(t => t.Namespace?.StartsWith("PX.") == true ? 0 : 1).First() : null;
        }

        // ---------------------------------------------------------------- views and actions

        private static string LowerFirst(string s) => string.IsNullOrEmpty(s) ? s : char.ToLowerInvariant(s[0]) + s.Substring(1);

        private static MethodInfo FindDelegateMethod(List<object> owners, string name, Func<MethodInfo, bool> accept, out object target)
        {
            for (int i = owners.Count - 1; i >= 0; i--)
            {
                var m = owners[i].GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(x => x.Name == name && !x.IsGenericMethodDefinition && accept(x))
                    .OrderByDescending(x => DacMeta.Depth(x.DeclaringType)).FirstOrDefault();
                if (m != null) { target = owners[i]; return m; }
            }
            target = null;
            return null;
        }

        private static void CreateMembers(PXGraph graph, object owner, List<object> owners)
        {
            foreach (var f in PublicFields(owner.GetType()))
            {
                if (f.IsInitOnly || f.IsLiteral) continue;
                var ft = f.FieldType;
                if (ft.IsAbstract || ft.ContainsGenericParameters) continue;
                if (f.GetValue(owner) != null) { Register(graph, f.Name, f.GetValue(owner)); continue; }
                object member = null;
                if (typeof(PXAction).IsAssignableFrom(ft)) member = CreateAction(graph, f, owners);
                else if (ft.GetConstructor(new[] { typeof(PXGraph) }) != null || ft.GetConstructor(new[] { typeof(PXGraph), typeof(Delegate) }) != null)
                    member = CreateView(graph, f, owners);
                if (member == null) continue;
                f.SetValue(owner, member);
                Register(graph, f.Name, member);
            }
        }

        private static void Register(PXGraph graph, string name, object member)
        {
            if (member is PXAction a)
            {
                if (a.Name == null) a.Name = name;
                graph.Actions[name] = a;
            }
            else if (member is PXSelectBase sb && sb.View != null)
            {
                graph.Views[name] = sb.View;
                if (graph.PrimaryView == null)
                {
                    Type it = null;
                    try { it = sb.View.GetItemType(); } catch (Exception) { }
                    if (graph.PrimaryItemType == null || it == graph.PrimaryItemType) graph.PrimaryView = name;
                }
                try { var _ = sb.View.Cache; } catch (Exception) { }
            }
        }

        private static object CreateView(PXGraph graph, FieldInfo f, List<object> owners)
        {
            var ft = f.FieldType;
            var dm = FindDelegateMethod(owners, LowerFirst(f.Name), m => typeof(IEnumerable).IsAssignableFrom(m.ReturnType), out var target);
            try
            {
                if (dm != null && ft.GetConstructor(new[] { typeof(PXGraph), typeof(Delegate) }) != null)
                {
                    var d = CreateDelegate(dm, target);
                    return Activator.CreateInstance(ft, graph, d);
                }
                if (ft.GetConstructor(new[] { typeof(PXGraph) }) != null) return Activator.CreateInstance(ft, graph);
                return Activator.CreateInstance(ft, graph, null);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal static Delegate CreateDelegate(MethodInfo m, object target)
        {
            var types = m.GetParameters().Select(p => p.ParameterType).Concat(new[] { m.ReturnType }).ToArray();
            var dt = Expression.GetDelegateType(types);
            return Delegate.CreateDelegate(dt, target, m);
        }

        private static object CreateAction(PXGraph graph, FieldInfo f, List<object> owners)
        {
            var ft = f.FieldType;
            object action;
            var ctor = ft.GetConstructor(new[] { typeof(PXGraph), typeof(string) });
            try
            {
                if (ctor != null) action = ctor.Invoke(new object[] { graph, f.Name });
                else if (ft.GetConstructor(new[] { typeof(PXGraph) }) != null) action = Activator.CreateInstance(ft, graph);
                else return null;
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            var a = (PXAction)action;
            a.Name = f.Name;
            var name = LowerFirst(f.Name);
            var hm = FindDelegateMethod(owners, name, m =>
            {
                var ps = m.GetParameters();
                return (ps.Length == 1 && ps[0].ParameterType == typeof(PXAdapter)) || (ps.Length == 0 && (m.ReturnType == typeof(void) || typeof(IEnumerable).IsAssignableFrom(m.ReturnType)));
            }, out var target);
            if (hm != null && a.BoundHandler == null)
            {
                var ps = hm.GetParameters();
                if (ps.Length == 1) a.BoundHandler = ad => (IEnumerable)InvokeMethod(hm, target, new object[] { ad }) ?? ad.Get();
                else a.BoundHandler = ad => { var r = InvokeMethod(hm, target, new object[0]); return r as IEnumerable ?? ad.Get(); };
                a.HandlerMethod = hm;
                foreach (var attr in hm.GetCustomAttributes(true))
                {
                    if (attr is PXUIFieldAttribute ui) { a.DisplayName = ui.DisplayName; if (!ui.Visible) a.SetVisible(false); if (!ui.Enabled) a.SetEnabled(false); }
                    if (attr is PXButtonAttribute bt) a.ButtonAttribute = bt;
                }
            }
            return a;
        }

        // ---------------------------------------------------------------- injection

        private static void Inject(object owner)
        {
            bool haveLocator;
            try { haveLocator = CommonServiceLocator.ServiceLocator.IsLocationProviderSet; }
            catch (Exception) { haveLocator = false; }
            // With no service locator set, [InjectDependency] properties are left null here, and a
            // failed lookup is swallowed; Acumatica fills them from its dependency container when
            // the graph is created.
            if (!haveLocator) return;
            for (var t = owner.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var p in t.GetProperties(Inst).Where(p => p.IsDefined(typeof(InjectDependencyAttribute), true) && p.CanWrite))
                {
                    if (p.GetValue(owner) != null) continue;
                    try { p.SetValue(owner, CommonServiceLocator.ServiceLocator.Current.GetInstance(p.PropertyType)); }
                    catch (Exception) { }
                }
        }

        // ---------------------------------------------------------------- delegates

        internal static object InvokeMethod(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>A delegate of the given type whose call runs impl with the arguments packed in an array.</summary>
        internal static Delegate MakeDelegate(Type delegateType, Func<object[], object> impl)
        {
            var invoke = delegateType.GetMethod("Invoke");
            var ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var arr = Expression.NewArrayInit(typeof(object), ps.Select(p => (Expression)Expression.Convert(p, typeof(object))));
            Expression body = Expression.Invoke(Expression.Constant(impl), arr);
            if (invoke.ReturnType == typeof(void)) body = Expression.Block(body, Expression.Empty());
            else body = Expression.Convert(body, invoke.ReturnType);
            return Expression.Lambda(delegateType, body, ps).Compile();
        }

        private static Delegate MakeEventDelegate(Type delegateType, Action<PXCache, EventArgs> prev)
            => MakeDelegate(delegateType, a => { prev((PXCache)a[0], (EventArgs)a[1]); return null; });
    }
}
