// Stand-in for the ERP host: query results (PXResult<T0..>, PXResultset<T0..>) and dialog answers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PX.Data
{
    /// <summary>One result row of a query: one DAC row per table of the query.</summary>
    public abstract class PXResult
    {
        internal object[] Items = new object[0];
        internal Type[] ItemTypes = new Type[0];

        public int TableCount => Items.Length;
        public int? RowCount { get; set; }

        public object this[int index] => Items[index];
        public object this[Type t]
        {
            get
            {
                for (int i = 0; i < ItemTypes.Length; i++) if (ItemTypes[i] == t) return Items[i];
                for (int i = 0; i < Items.Length; i++) if (Items[i] != null && t.IsInstanceOfType(Items[i])) return Items[i];
                return null;
            }
        }

        public virtual T GetItem<T>() where T : class
        {
            return this[typeof(T)] as T;
        }

        public Type GetItemType(int i) => ItemTypes[i];

        internal void SetItems(Type[] types, object[] items)
        {
            ItemTypes = types;
            Items = items;
        }

        static readonly Type[] Definitions =
        {
            typeof(PXResult<>), typeof(PXResult<,>), typeof(PXResult<,,>), typeof(PXResult<,,,>),
            typeof(PXResult<,,,,>), typeof(PXResult<,,,,,>), typeof(PXResult<,,,,,,>), typeof(PXResult<,,,,,,,>)
        };

        /// <summary>Builds PXResult&lt;T0..Tn&gt; for the given table types and rows.</summary>
        public static PXResult Create(Type[] types, object[] items)
        {
            // This stub supports only one to eight tables, and a larger join throws
            // NotSupportedException; Acumatica's PXResult has generic forms for more tables than
            // that.
            if (types.Length == 0 || types.Length > Definitions.Length)
                throw new NotSupportedException("PXResult supports 1.." + Definitions.Length + " tables");
            var t = Definitions[types.Length - 1].MakeGenericType(types);
            var r = (PXResult)Activator.CreateInstance(t, true);
            r.SetItems(types, items);
            return r;
        }
    }

    public class PXResult<T0> : PXResult where T0 : class
    {
        protected PXResult() { }
        public PXResult(T0 i0) { SetItems(new[] { typeof(T0) }, new object[] { i0 }); }
        public static implicit operator T0(PXResult<T0> r) => r == null ? null : (T0)r.Items[0];
    }
    public class PXResult<T0, T1> : PXResult<T0> where T0 : class where T1 : class
    {
        protected PXResult() { }
        public PXResult(T0 i0, T1 i1) { SetItems(new[] { typeof(T0), typeof(T1) }, new object[] { i0, i1 }); }
        public static implicit operator T1(PXResult<T0, T1> r) => r == null ? null : (T1)r.Items[1];
    }
    public class PXResult<T0, T1, T2> : PXResult<T0, T1> where T0 : class where T1 : class where T2 : class
    {
        protected PXResult() { }
        public PXResult(T0 i0, T1 i1, T2 i2) { SetItems(new[] { typeof(T0), typeof(T1), typeof(T2) }, new object[] { i0, i1, i2 }); }
        public static implicit operator T2(PXResult<T0, T1, T2> r) => r == null ? null : (T2)r.Items[2];
    }
    /// <summary>
    /// From four tables up, this stub has no public constructor that takes the rows, unlike
    /// Acumatica's PXResult; results of these sizes can only be built through Create.
    /// </summary>
    public class PXResult<T0, T1, T2, T3> : PXResult<T0, T1, T2> where T0 : class where T1 : class where T2 : class where T3 : class
    {
        protected PXResult() { }
        public static implicit operator T3(PXResult<T0, T1, T2, T3> r) => r == null ? null : (T3)r.Items[3];
    }
    public class PXResult<T0, T1, T2, T3, T4> : PXResult<T0, T1, T2, T3> where T0 : class where T1 : class where T2 : class where T3 : class where T4 : class
    {
        protected PXResult() { }
        public static implicit operator T4(PXResult<T0, T1, T2, T3, T4> r) => r == null ? null : (T4)r.Items[4];
    }
    public class PXResult<T0, T1, T2, T3, T4, T5> : PXResult<T0, T1, T2, T3, T4> where T0 : class where T1 : class where T2 : class where T3 : class where T4 : class where T5 : class
    {
        protected PXResult() { }
        public static implicit operator T5(PXResult<T0, T1, T2, T3, T4, T5> r) => r == null ? null : (T5)r.Items[5];
    }
    public class PXResult<T0, T1, T2, T3, T4, T5, T6> : PXResult<T0, T1, T2, T3, T4, T5> where T0 : class where T1 : class where T2 : class where T3 : class where T4 : class where T5 : class where T6 : class
    {
        protected PXResult() { }
        public static implicit operator T6(PXResult<T0, T1, T2, T3, T4, T5, T6> r) => r == null ? null : (T6)r.Items[6];
    }
    public class PXResult<T0, T1, T2, T3, T4, T5, T6, T7> : PXResult<T0, T1, T2, T3, T4, T5, T6> where T0 : class where T1 : class where T2 : class where T3 : class where T4 : class where T5 : class where T6 : class where T7 : class
    {
        protected PXResult() { }
        public static implicit operator T7(PXResult<T0, T1, T2, T3, T4, T5, T6, T7> r) => r == null ? null : (T7)r.Items[7];
    }

    /// <summary>The rows of a query; each item is a PXResult whose first table is <typeparamref name="T0"/>.</summary>
    public class PXResultset<T0> : IEnumerable<PXResult<T0>> where T0 : class
    {
        private readonly List<PXResult<T0>> _items = new List<PXResult<T0>>();

        public PXResultset() { }

        public int Count => _items.Count;
        public PXResult<T0> this[int index] => _items[index];
        public void Add(PXResult<T0> item) => _items.Add(item);

        /// <summary>Adds a row as returned by PXView (a DAC row or a PXResult).</summary>
        internal void AddRow(object item)
        {
            if (item is PXResult<T0> r) { _items.Add(r); return; }
            if (item is PXResult other)
            {
                var first = other.GetItem<T0>() ?? (other.TableCount > 0 ? other[0] as T0 : null);
                if (first != null) _items.Add(new PXResult<T0>(first));
                return;
            }
            if (item is T0 row) _items.Add(new PXResult<T0>(row));
        }

        public IEnumerable<T0> FirstTableItems => _items.Select(r => (T0)r.Items[0]).ToList();

        public IEnumerable<T> RowCast<T>() where T : class
            => _items.Select(r => r.GetItem<T>()).ToList();

        public IEnumerator<PXResult<T0>> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();

        public static implicit operator T0(PXResultset<T0> rs)
            => rs == null || rs._items.Count == 0 ? null : (T0)rs._items[0].Items[0];
        public static implicit operator PXResult<T0>(PXResultset<T0> rs)
            => rs == null || rs._items.Count == 0 ? null : rs._items[0];
    }

    public class PXResultset<T0, T1> : PXResultset<T0> where T0 : class where T1 : class
    {
        public static implicit operator T1(PXResultset<T0, T1> rs)
            => rs == null || rs.Count == 0 ? null : rs[0].GetItem<T1>();
    }
    public class PXResultset<T0, T1, T2> : PXResultset<T0, T1> where T0 : class where T1 : class where T2 : class { }

    public enum WebDialogResult { None = 0, OK = 1, Cancel = 2, Abort = 3, Retry = 4, Ignore = 5, Yes = 6, No = 7 }
    public enum MessageButtons { OK, OKCancel, AbortRetryIgnore, YesNoCancel, YesNo, RetryCancel, None }
    public enum MessageIcon { None, Error, Question, Warning, Information }

    public static class WebDialogResultExtension
    {
        public static bool IsPositive(this WebDialogResult result)
            => result == WebDialogResult.OK || result == WebDialogResult.Yes;
    }
}
