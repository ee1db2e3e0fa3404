using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AdvancedBudget.Common.Modules;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.GL.Graphs;
using AdvancedBudget.Plugins;
using Autofac;
using CommonServiceLocator;
using PX.Data;
using PX.Objects.CS;
using PX.Objects.EP;
using PX.Objects.GL;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.DAC;
using PX.Objects.GL.FinPeriods.TableDefinition;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.GL.CacheExtensions;

namespace AdvancedBudget.Example
{
    /// <summary>
    /// The host's part, and no more: what the ERP does when it starts the add-on. It builds the Autofac container
    /// from the add-on's module, points the service locator at it, seeds what an install has, runs the publish
    /// plugin, then opens the add-on's screens.
    /// </summary>
    public static class AddOnHost
    {
        /// <summary>The add-on's screens, as the ERP opens them.</summary>
        public static readonly Type[] Screens =
        {
            typeof(CWABAssumptionSetupMaint), typeof(CWABBudgetGroupMaint), typeof(CWABDistributionAssumptionsMaint),
            typeof(CWABVariableAssumptionMaint), typeof(CWABViewMaint), typeof(CWABEventMaint),
            typeof(CWABSubledgerBusinessAccountMaint), typeof(CWABBusinessAccountSubledgerBudgetMaint),
            typeof(CWABEmployeeBudgetMaint), typeof(CWABVariableSubledgerBudgetEntry), typeof(CWABBudgetAllocationMaint),
            typeof(CWABBudgetAllocationProcess), typeof(CWABBudgetAllocationApproveProcess), typeof(CWABCopyBudgetProcess),
            typeof(CWABGlBudgetLineMaint), typeof(GLBudgetEntry), typeof(AccountMaint), typeof(EmployeeMaint),
            typeof(EPApprovalMapMaint),
        };

        public static IContainer Container { get; private set; }

        /// <summary>Builds the container from the add-on's module and points the service locator at it.</summary>
        public static IContainer Start()
        {
            var builder = new ContainerBuilder();
            // The ERP's own services, then the add-on's module.
            builder.RegisterType<CurrentUserInformationProvider>().As<ICurrentUserInformationProvider>();
            builder.RegisterModule<AdvancedBudgetRegistration>();
            Container = builder.Build();
            var locator = new AutofacServiceLocator(Container);
            ServiceLocator.SetLocatorProvider(() => locator);
            return Container;
        }

        /// <summary>
        /// What an install holds before the add-on is published: the common settings, a company with one branch
        /// (the user's), a budget ledger, a pay-rate account, a fiscal year of open periods, and the add-on's setup row
        /// as an older version saved it (the fields the plugin fills still empty).
        /// </summary>
        public static void SeedInstall(int year = 2025)
        {
            Save(new CommonSetup { DecPlQty = 2, DecPlPrcCst = 4 });
            var organization = Save(new Organization { OrganizationCD = "MAIN", OrganizationName = "Main Company", BaseCuryID = "USD" });
            var ledger = Save(new Ledger { LedgerCD = "BUDGET", Descr = "Budget", BalanceType = LedgerBalanceType.Budget, BaseCuryID = "USD" });
            Save(new OrganizationLedgerLink { OrganizationID = organization.OrganizationID, LedgerID = ledger.LedgerID });
            var branch = Save(new Branch { BranchCD = "HQ", AcctName = "Headquarters", OrganizationID = organization.OrganizationID, LedgerID = ledger.LedgerID, BaseCuryID = "USD" });
            PXAccessInfoDefaults.BranchID = branch.BranchID;

            var payRateAccount = new Account { AccountCD = "6000", Description = "Salaries", Type = AccountType.Expense };
            payRateAccount.GetExtension<CWABAccountExt>().UsrCWABBudgetSubledgerType = CWABBudgetSubledgerTypeAttribute.Employee;
            payRateAccount = Save(payRateAccount);

            SeedYear(organization.OrganizationID, year);

            PXDatabase.StoredRows(typeof(CWABAssumptionSetup)).Add(new CWABAssumptionSetup
            {
                EventColumnNumberingSequenceId = "EVENTCOL", EmployeeBudgetNumberingSequenceId = "EMPLBUDG",
                BudgetAllocationNumberingSequenceId = "BUDGALLC", VariableSubledgerBudgetNumberingSequenceID = "VARSBUDG",
                DefaultPayrateAccountID = payRateAccount.AccountID,
            });
        }

        /// <summary>A fiscal year of monthly open periods, in the master calendar and the company's.</summary>
        public static void SeedYear(int? organizationId, int year, short periods = 12)
        {
            Save(new MasterFinYear { Year = year.ToString(), FinPeriods = periods });
            for (int month = 1; month <= periods; month++)
            {
                var start = new DateTime(year, month, 1);
                string id = $"{year}{month:00}";
                Save(new MasterFinPeriod { FinPeriodID = id, FinYear = year.ToString(), PeriodNbr = $"{month:00}", StartDate = start, EndDate = start.AddMonths(1) });
                Save(new FinPeriod { FinPeriodID = id, OrganizationID = organizationId, FinYear = year.ToString(), PeriodNbr = $"{month:00}", Status = FinPeriod.status.Open, StartDate = start, EndDate = start.AddMonths(1), Descr = start.ToString("MMMM") });
            }
        }

        /// <summary>Saves one row through a graph's cache, with its defaults and events, and returns it as stored.</summary>
        public static T Save<T>(T row) where T : class, IBqlTable, new()
        {
            var graph = PXGraph.CreateInstance<PXGraph>();
            var cache = graph.Caches[typeof(T)];
            var inserted = (T)cache.Insert(row);
            graph.Persist();
            return (T)cache.Locate(inserted) ?? inserted;
        }

        /// <summary>Runs the add-on's publish-time plugin, as the ERP does when the customization is published.</summary>
        public static void Publish() => new AdvancedBudgetPlugin().UpdateDatabase();

        /// <summary>Opens each screen; returns what each one did (opened, or the message it refused with).</summary>
        public static IEnumerable<string> OpenScreens()
        {
            foreach (Type screen in Screens)
            {
                string result;
                try
                {
                    PXGraph graph = PXGraph.CreateInstance(screen);
                    result = $"opened ({graph.Views.Count} views, {graph.Actions.Count} actions)";
                }
                catch (Exception e)
                {
                    result = "refused: " + (e.InnerException ?? e).Message;
                }
                yield return $"{screen.Name}: {result}";
            }
        }

        /// <summary>The whole start, printed.</summary>
        public static void Run(TextWriter output)
        {
            Start();
            output.WriteLine("Container built from AdvancedBudgetRegistration; ServiceLocator set.");
            SeedInstall();
            output.WriteLine("Seeded: company MAIN, branch HQ, ledger BUDGET, account 6000, fiscal year 2025 with 12 open periods, setup row.");
            Publish();
            var graph = PXGraph.CreateInstance<PXGraph>();
            foreach (Numbering numbering in PXSelect<Numbering>.Select(graph))
                output.WriteLine($"Plugin created numbering {numbering.NumberingID} ({numbering.Descr})");
            foreach (CWABVariableAssumption variable in PXSelect<CWABVariableAssumption>.Select(graph))
                output.WriteLine($"Plugin created variable {variable.Code} ({variable.Type}) for {variable.FiscalYear}");
            foreach (string line in OpenScreens())
                output.WriteLine(line);
        }
    }

    /// <summary>CommonServiceLocator's view of the Autofac container, as the ERP sets it up.</summary>
    public sealed class AutofacServiceLocator : ServiceLocatorImplBase
    {
        private readonly IComponentContext _context;

        public AutofacServiceLocator(IComponentContext context) => _context = context;

        protected override object DoGetInstance(Type serviceType, string key) =>
            key == null ? _context.Resolve(serviceType) : _context.ResolveNamed(key, serviceType);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) =>
            ((IEnumerable<object>)_context.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType))).ToArray();
    }
}
