using System.Linq;
using AdvancedBudget.Example;
using PX.Data;
using PX.Objects.GL;
using PX.Objects.GL.DAC;

namespace AdvancedBudget.Tests
{
    /// <summary>
    /// Each test starts from an empty database and starts the add-on through the host's own code in example/:
    /// the Autofac module, the service locator, a seeded install and the publish plugin.
    /// </summary>
    public abstract class AddOnTest
    {
        /// <summary>The seeded company, its budget ledger and the pay-rate account.</summary>
        protected readonly int OrganizationId, LedgerId, PayRateAccountId;

        protected AddOnTest()
        {
            PXDatabase.Reset();
            AddOnHost.Start();
            AddOnHost.SeedInstall();
            AddOnHost.Publish();
            var graph = PXGraph.CreateInstance<PXGraph>();
            OrganizationId = PXSelect<Organization>.Select(graph).RowCast<Organization>().Single().OrganizationID.Value;
            LedgerId = PXSelect<Ledger>.Select(graph).RowCast<Ledger>().Single().LedgerID.Value;
            PayRateAccountId = PXSelect<Account>.Select(graph).RowCast<Account>().Single().AccountID.Value;
        }
    }
}
