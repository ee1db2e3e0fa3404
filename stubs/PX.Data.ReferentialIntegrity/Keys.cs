// Stand-in for the ERP host: primary/foreign key declarations of records (PK.Find, FK references).
using System;
using System.Linq;
using PX.Data;

namespace PX.Data.ReferentialIntegrity.Attributes
{
    public interface IPrimaryKey { }
    public interface IForeignKey { }

    internal static class KeyLookup
    {
        public static Table Find<Table>(PXGraph graph, Type[] fields, object[] values) where Table : class, IBqlTable, new()
        {
            if (graph == null || values.Any(v => v == null)) return null;
            var cache = graph.Caches[typeof(Table)];
            var names = fields.Select(PXFieldRef.NameOf).ToArray();
            foreach (var r in cache.RowsForSelect())
            {
                bool ok = true;
                for (int i = 0; i < names.Length && ok; i++) ok = PXCache.ValuesEqual(cache.GetValue(r, names[i]), values[i]);
                if (ok) return r as Table;
            }
            return null;
        }
    }

    public class PrimaryKeyOf<Table> where Table : class, IBqlTable, new()
    {
        public class By<K1> : IPrimaryKey
        {
            public static Table FindBy(PXGraph graph, object k1) => KeyLookup.Find<Table>(graph, new[] { typeof(K1) }, new[] { k1 });
            /// <summary>
            /// The options argument is ignored in this stub, so IncludeDirty finds the same row as
            /// the plain overload, unlike Acumatica, where the options decide whether modified
            /// cache rows are searched.
            /// </summary>
            public static Table FindBy(PXGraph graph, object k1, PKFindOptions options) => FindBy(graph, k1);
            public static Table Find(PXGraph graph, object k1) => FindBy(graph, k1);

            public class ForeignKeyOf<Child> where Child : class, IBqlTable, new()
            {
                public class By<F1> : IForeignKey
                {
                    public static Table FindParent(PXGraph graph, Child child) => FindBy(graph, graph.Caches[typeof(Child)].GetValue(child, PXFieldRef.NameOf(typeof(F1))));
                }
            }
        }

        public class By<K1, K2> : IPrimaryKey
        {
            public static Table FindBy(PXGraph graph, object k1, object k2) => KeyLookup.Find<Table>(graph, new[] { typeof(K1), typeof(K2) }, new[] { k1, k2 });
            public static Table Find(PXGraph graph, object k1, object k2) => FindBy(graph, k1, k2);

            public class ForeignKeyOf<Child> where Child : class, IBqlTable, new()
            {
                /// <summary>
                /// This two-field foreign key has no FindParent in the stub, unlike Acumatica's
                /// foreign key classes, which offer it.
                /// </summary>
                public class By<F1, F2> : IForeignKey { }
            }
        }

        public class By<K1, K2, K3> : IPrimaryKey
        {
            public static Table FindBy(PXGraph graph, object k1, object k2, object k3) => KeyLookup.Find<Table>(graph, new[] { typeof(K1), typeof(K2), typeof(K3) }, new[] { k1, k2, k3 });
        }
    }

    public enum PKFindOptions { None, IncludeDirty }

    public class ForeignKeyOf<Child> where Child : class, IBqlTable, new()
    {
        public class By<F1>
        {
            public class References<Parent> : IForeignKey where Parent : class, IBqlTable, new() { }
        }
        public class By<F1, F2>
        {
            public class References<Parent> : IForeignKey where Parent : class, IBqlTable, new() { }
        }
    }
}
