// Stand-in for the ERP host: graph views (PXSelectBase and the PXSelect*/PXFilter/PXSetup/PXViewOf view classes), PXUpdate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PX.Data
{
    /// <summary>Names the BQL command of a view class (the nested Config of a view).</summary>
    public interface IViewConfig
    {
        Type Command { get; }
        bool IsReadOnly { get; }
    }

    public abstract class PXSelectBase
    {
        public PXView View { get; set; }
        public PXCache Cache => View.Cache;

        public bool AllowSelect { get => View.AllowSelect; set => View.AllowSelect = value; }
        public bool AllowInsert { get => View.AllowInsert; set => View.AllowInsert = value; }
        public bool AllowUpdate { get => View.AllowUpdate; set => View.AllowUpdate = value; }
        public bool AllowDelete { get => View.AllowDelete; set => View.AllowDelete = value; }

        public virtual WebDialogResult Ask(string message, MessageButtons buttons) => View.Ask(message, buttons);
        public virtual WebDialogResult Ask(string header, string message, MessageButtons buttons) => View.Ask(header, message, buttons);
        public virtual WebDialogResult Ask(string header, string message, MessageButtons buttons, MessageIcon icon) => View.Ask(header, message, buttons, icon);
        public virtual WebDialogResult Ask(object row, string header, string message, MessageButtons buttons, MessageIcon icon) => View.Ask(row, header, message, buttons, icon);
        public virtual WebDialogResult AskExt() => View.AskExt();
        public virtual WebDialogResult AskExt(bool refreshRequired) => View.AskExt(refreshRequired);
        public virtual WebDialogResult AskExt(PXView.InitializePanel initializeHandler, bool refreshRequired) => View.AskExt(initializeHandler, refreshRequired);
        public void ClearDialog() => View.ClearDialog();
    }

    public abstract class PXSelectBase<Table> : PXSelectBase where Table : class
    {
        public virtual Table Current
        {
            get => Cache.Current as Table;
            set => Cache.Current = value;
        }

        public virtual Table Insert() => Insert((Table)Cache.CreateInstance());
        public virtual Table Insert(Table item) => Cache.Insert(item) as Table;
        public virtual Table Update(Table item) => Cache.Update(item) as Table;
        public virtual Table Delete(Table item) => Cache.Delete(item) as Table;
        public virtual Table Locate(Table item) => Cache.Locate(item) as Table;

        public virtual PXResultset<Table> Select(params object[] arguments) => SelectBound(null, arguments);

        public virtual PXResultset<Table> SelectBound(object[] currents, params object[] arguments)
        {
            var rs = new PXResultset<Table>();
            foreach (var item in View.SelectMultiBound(currents, arguments)) rs.AddRow(item);
            return rs;
        }

        /// <summary>
        /// This runs the whole select and keeps the first row, while Acumatica's SelectSingle asks
        /// the view for at most one row, so the row returned matches but every row is read here.
        /// </summary>
        public virtual Table SelectSingle(params object[] arguments)
            => (Table)Select(arguments);

        public Table[] SelectMain(params object[] arguments)
            => Select(arguments).FirstTableItems.ToArray();

        public virtual PXResultset<Table> SelectWindowed(int startRow, int totalRows, params object[] arguments)
        {
            var rs = new PXResultset<Table>();
            foreach (var item in View.SelectWindowed(null, startRow, totalRows, arguments)) rs.AddRow(item);
            return rs;
        }

        /// <summary>The view's rows whose <typeparamref name="Field1"/> equals <paramref name="val1"/>.</summary>
        public virtual PXResultset<Table> Search<Field1>(object val1, params object[] arguments) where Field1 : IBqlField
            => SearchBy(new[] { typeof(Field1) }, new[] { val1 }, arguments);

        public virtual PXResultset<Table> Search<Field1, Field2>(object val1, object val2, params object[] arguments)
            where Field1 : IBqlField where Field2 : IBqlField
            => SearchBy(new[] { typeof(Field1), typeof(Field2) }, new[] { val1, val2 }, arguments);

        private PXResultset<Table> SearchBy(Type[] fields, object[] values, object[] arguments)
        {
            var rs = new PXResultset<Table>();
            foreach (var item in View.SelectMulti(arguments))
            {
                bool ok = true;
                for (int i = 0; i < fields.Length && ok; i++)
                    ok = BqlCommand.ValuesEqual(BqlCommand.ReadField(item, fields[i]), values[i]);
                if (ok) rs.AddRow(item);
            }
            return rs;
        }
    }

    /// <summary>View class whose command is named by <typeparamref name="TConfig"/>; gives the static Select forms.</summary>
    public abstract class PXSelectBase<Table, TConfig> : PXSelectBase<Table>
        where Table : class
        where TConfig : IViewConfig, new()
    {
        private static BqlCommand CreateCommand() => BqlCommand.CreateInstance(new TConfig().Command);

        protected PXSelectBase(PXGraph graph) : this(graph, null, new TConfig().IsReadOnly) { }
        protected PXSelectBase(PXGraph graph, Delegate handler) : this(graph, handler, new TConfig().IsReadOnly) { }
        protected PXSelectBase(PXGraph graph, bool readOnly) : this(graph, null, readOnly) { }
        protected PXSelectBase(PXGraph graph, Delegate handler, bool readOnly)
        {
            View = handler == null
                ? new PXView(graph, readOnly, CreateCommand())
                : new PXView(graph, readOnly, CreateCommand(), handler);
        }

        private static PXResultset<Table> ToResultset(IEnumerable<object> items)
        {
            var rs = new PXResultset<Table>();
            foreach (var item in items) rs.AddRow(item);
            return rs;
        }

        public static PXResultset<Table> Select(PXGraph graph, params object[] pars)
            => ToResultset(new PXView(graph, true, CreateCommand()).SelectMulti(pars));

        public static PXResultset<Table> SelectMultiBound(PXGraph graph, object[] currents, params object[] pars)
            => ToResultset(new PXView(graph, true, CreateCommand()).SelectMultiBound(currents, pars));

        public static PXResultset<Table> SelectSingleBound(PXGraph graph, object[] currents, params object[] pars)
            => ToResultset(new PXView(graph, true, CreateCommand()).SelectMultiBound(currents, pars).Take(1));

        public static PXResultset<Table> SelectWindowed(PXGraph graph, int startRow, int totalRows, params object[] pars)
            => ToResultset(new PXView(graph, true, CreateCommand()).SelectWindowed(null, startRow, totalRows, pars));
    }

    /// <summary>Fluent view base: <c>PXViewOf&lt;T&gt;.BasedOn&lt;SelectFrom&lt;T&gt;...&gt;</c>.</summary>
    public class PXViewOf<Table> where Table : class
    {
        public class BasedOn<TCommand> : PXSelectBase<Table, BasedOn<TCommand>.Config>
        {
            public BasedOn(PXGraph graph) : base(graph) { }
            public BasedOn(PXGraph graph, Delegate handler) : base(graph, handler) { }
            protected BasedOn(PXGraph graph, bool readOnly) : base(graph, readOnly) { }
            protected BasedOn(PXGraph graph, Delegate handler, bool readOnly) : base(graph, handler, readOnly) { }

            public class Config : IViewConfig
            {
                public Type Command => typeof(TCommand);
                public bool IsReadOnly => false;
            }
        }
    }

    public class PXSelect<Table> : PXSelectBase<Table, PXSelect<Table>.Config> where Table : class
    {
        public PXSelect(PXGraph graph) : base(graph) { }
        public PXSelect(PXGraph graph, Delegate handler) : base(graph, handler) { }
        public sealed class Config : IViewConfig { public Type Command => typeof(Select<Table>); public bool IsReadOnly => false; }
    }
    public class PXSelect<Table, Where> : PXSelectBase<Table, PXSelect<Table, Where>.Config> where Table : class where Where : IBqlWhere
    {
        public PXSelect(PXGraph graph) : base(graph) { }
        public PXSelect(PXGraph graph, Delegate handler) : base(graph, handler) { }
        public sealed class Config : IViewConfig { public Type Command => typeof(Select<Table, Where>); public bool IsReadOnly => false; }
    }
    public class PXSelect<Table, Where, OrderBy> : PXSelectBase<Table, PXSelect<Table, Where, OrderBy>.Config> where Table : class where Where : IBqlWhere where OrderBy : IBqlOrderBy
    {
        public PXSelect(PXGraph graph) : base(graph) { }
        public PXSelect(PXGraph graph, Delegate handler) : base(graph, handler) { }
        public sealed class Config : IViewConfig { public Type Command => typeof(Select<Table, Where, OrderBy>); public bool IsReadOnly => false; }
    }
    public class PXSelectOrderBy<Table, OrderBy> : PXSelectBase<Table, PXSelectOrderBy<Table, OrderBy>.Config> where Table : class where OrderBy : IBqlOrderBy
    {
        public PXSelectOrderBy(PXGraph graph) : base(graph) { }
        public PXSelectOrderBy(PXGraph graph, Delegate handler) : base(graph, handler) { }
        public sealed class Config : IViewConfig { public Type Command => typeof(Select3<Table, OrderBy>); public bool IsReadOnly => false; }
    }
    public class PXSelectJoin<Table, Join> : PXSelectBase<Table, PXSelectJoin<Table, Join>.Config> where Table : class where Join : IBqlJoin
    {
        public PXSelectJoin(PXGraph graph) : base(graph) { }
        public PXSelectJoin(PXGraph graph, Delegate handler) : base(graph, handler) { }
        public sealed class Config : IViewConfig { public Type Command => typeof(Select2<Table, Join>); public bool IsReadOnly => false; }
    }
    public class PXSelectJoin<Table, Join, Where> : PXSelectBase<Table, PXSelectJoin<Table, Join, Where>.Config> where Table : class where Join : IBqlJoin where Where : IBqlWhere
    {
        public PXSelectJoin(PXGraph graph) : base(graph) { }
        public PXSelectJoin(PXGraph graph, Delegate handler) : base(graph, handler) { }
        public sealed class Config : IViewConfig { public Type Command => typeof(Select2<Table, Join, Where>); public bool IsReadOnly => false; }
    }
    public class PXSelectJoin<Table, Join, Where, OrderBy> : PXSelectBase<Table, PXSelectJoin<Table, Join, Where, OrderBy>.Config> where Table : class where Join : IBqlJoin where Where : IBqlWhere where OrderBy : IBqlOrderBy
    {
        public PXSelectJoin(PXGraph graph) : base(graph) { }
        public PXSelectJoin(PXGraph graph, Delegate handler) : base(graph, handler) { }
        public sealed class Config : IViewConfig { public Type Command => typeof(Select2<Table, Join, Where, OrderBy>); public bool IsReadOnly => false; }
    }
    public class PXSelectJoinOrderBy<Table, Join, OrderBy> : PXSelectBase<Table, PXSelectJoinOrderBy<Table, Join, OrderBy>.Config> where Table : class where Join : IBqlJoin where OrderBy : IBqlOrderBy
    {
        public PXSelectJoinOrderBy(PXGraph graph) : base(graph) { }
        public PXSelectJoinOrderBy(PXGraph graph, Delegate handler) : base(graph, handler) { }
        public sealed class Config : IViewConfig { public Type Command => typeof(Select3<Table, Join, OrderBy>); public bool IsReadOnly => false; }
    }
    public class PXSelectGroupBy<Table, Aggregate> : PXSelectBase<Table, PXSelectGroupBy<Table, Aggregate>.Config> where Table : class where Aggregate : IBqlAggregate
    {
        public PXSelectGroupBy(PXGraph graph) : base(graph) { }
        public PXSelectGroupBy(PXGraph graph, Delegate handler) : base(graph, handler) { }
        public sealed class Config : IViewConfig { public Type Command => typeof(Select4<Table, Aggregate>); public bool IsReadOnly => true; }
    }
    public class PXSelectGroupBy<Table, Where, Aggregate> : PXSelectBase<Table, PXSelectGroupBy<Table, Where, Aggregate>.Config> where Table : class where Where : IBqlWhere where Aggregate : IBqlAggregate
    {
        public PXSelectGroupBy(PXGraph graph) : base(graph) { }
        public PXSelectGroupBy(PXGraph graph, Delegate handler) : base(graph, handler) { }
        public sealed class Config : IViewConfig { public Type Command => typeof(Select4<Table, Where, Aggregate>); public bool IsReadOnly => true; }
    }
    public class PXSelectJoinGroupBy<Table, Join, Where, Aggregate> : PXSelectBase<Table, PXSelectJoinGroupBy<Table, Join, Where, Aggregate>.Config> where Table : class where Join : IBqlJoin where Where : IBqlWhere where Aggregate : IBqlAggregate
    {
        public PXSelectJoinGroupBy(PXGraph graph) : base(graph) { }
        public PXSelectJoinGroupBy(PXGraph graph, Delegate handler) : base(graph, handler) { }
        public sealed class Config : IViewConfig { public Type Command => typeof(Select5<Table, Join, Where, Aggregate>); public bool IsReadOnly => true; }
    }
    public class PXSelectReadonly<Table> : PXSelectBase<Table, PXSelectReadonly<Table>.Config> where Table : class
    {
        public PXSelectReadonly(PXGraph graph) : base(graph) { }
        public PXSelectReadonly(PXGraph graph, Delegate handler) : base(graph, handler) { }
        public sealed class Config : IViewConfig { public Type Command => typeof(Select<Table>); public bool IsReadOnly => true; }
    }
    public class PXSelectReadonly<Table, Where> : PXSelectBase<Table, PXSelectReadonly<Table, Where>.Config> where Table : class where Where : IBqlWhere
    {
        public PXSelectReadonly(PXGraph graph) : base(graph) { }
        public PXSelectReadonly(PXGraph graph, Delegate handler) : base(graph, handler) { }
        public sealed class Config : IViewConfig { public Type Command => typeof(Select<Table, Where>); public bool IsReadOnly => true; }
    }
    public class PXSelectReadonly<Table, Where, OrderBy> : PXSelectBase<Table, PXSelectReadonly<Table, Where, OrderBy>.Config> where Table : class where Where : IBqlWhere where OrderBy : IBqlOrderBy
    {
        public PXSelectReadonly(PXGraph graph) : base(graph) { }
        public PXSelectReadonly(PXGraph graph, Delegate handler) : base(graph, handler) { }
        public sealed class Config : IViewConfig { public Type Command => typeof(Select<Table, Where, OrderBy>); public bool IsReadOnly => true; }
    }
    public class PXSelectReadonly2<Table, Join, Where> : PXSelectBase<Table, PXSelectReadonly2<Table, Join, Where>.Config> where Table : class where Join : IBqlJoin where Where : IBqlWhere
    {
        public PXSelectReadonly2(PXGraph graph) : base(graph) { }
        public PXSelectReadonly2(PXGraph graph, Delegate handler) : base(graph, handler) { }
        public sealed class Config : IViewConfig { public Type Command => typeof(Select2<Table, Join, Where>); public bool IsReadOnly => true; }
    }

    /// <summary>A one-row filter: Current always holds a row (inserted on first use).</summary>
    public class PXFilter<Table> : PXSelectBase<Table> where Table : class
    {
        private bool _inserting;

        public PXFilter(PXGraph graph)
        {
            View = new PXView(graph, false, BqlCommand.CreateInstance(typeof(Select<Table>)), new Func<IEnumerable>(FilterRows));
        }

        public PXFilter(PXGraph graph, Delegate handler)
        {
            View = new PXView(graph, false, BqlCommand.CreateInstance(typeof(Select<Table>)), handler ?? new Func<IEnumerable>(FilterRows));
        }

        private IEnumerable FilterRows()
        {
            yield return Current;
        }

        public override Table Current
        {
            get
            {
                var cache = Cache;
                if (cache.Current is Table current) return current;
                if (_inserting) return null; // read by an event handler of the insert below
                Table row;
                _inserting = true;
                try { row = cache.Insert(cache.CreateInstance()) as Table; }
                finally { _inserting = false; }
                if (row == null) row = (Table)cache.CreateInstance();
                cache.Current = row;
                return row;
            }
            set => Cache.Current = value;
        }
    }

    /// <summary>The setup row of a module: Current is the first stored row.</summary>
    public class PXSetup<Table> : PXSelectBase<Table> where Table : class
    {
        public PXSetup(PXGraph graph) : this(graph, null) { }

        public PXSetup(PXGraph graph, Delegate handler)
        {
            var cmd = BqlCommand.CreateInstance(typeof(Select<Table>));
            View = handler == null ? new PXView(graph, true, cmd) : new PXView(graph, true, cmd, handler);
            // the setup row is the cache's default Current (Current<Setup.field> and PXDefault(typeof(Setup.field)))
            var view = View;
            graph.Defaults[typeof(Table)] = () => view.SelectMulti().Select(r => r is PXResult res ? res[0] : r).OfType<Table>().FirstOrDefault();
        }

        public override Table Current
        {
            get
            {
                var cache = Cache;
                if (cache.Current is Table current) return current;
                var row = View.SelectMulti().Select(r => r is PXResult res ? res[0] : r).OfType<Table>().FirstOrDefault();
                if (row != null) cache.Current = row;
                // Gives null when no setup row is stored, whereas Acumatica's PXSetup throws
                // PXSetupNotEnteredException in that case.
                return row;
            }
            set => Cache.Current = value;
        }
    }

    /// <summary>Set-based UPDATE over the stored rows: <c>PXUpdate&lt;Set&lt;F, V&gt;, T, Where&lt;..&gt;&gt;.Update(graph, values)</c>.</summary>
    public static class PXUpdate<Assignments, Table, Where> where Table : class
    {
        public static int Update(PXGraph graph, params object[] pars)
            => BqlCommand.ExecuteUpdate(graph, typeof(Assignments), typeof(Table), typeof(Where), pars ?? new object[0]);
    }
}
