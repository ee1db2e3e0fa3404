/*
 * Tests how the add-on changes three host screens: Account, Employee and Approval Map. The
 * constructor gathers the branch, ledger and expense account IDs that every test shares. One of
 * those accounts is saved fresh, so no budget row refers to it yet. The theory reads whether the
 * Account screen lets the user edit the subledger type, first before and then after a row in one
 * budget table refers to that account. The other tests check that the stored budget follows when
 * an employee moves to another branch, and that the budget line screen appears in the Approval
 * Map's screen list.
 */
using System.Linq;
using AdvancedBudget.Common.Descriptor;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.Example;
using AdvancedBudget.GL.CacheExtensions;
using PX.Data;
using PX.Objects.EP;
using PX.Objects.GL;
using PX.Objects.GL.DAC;
using Xunit;

namespace AdvancedBudget.Tests
{
    /// <summary>The add-on's extensions of the ERP's Account, Employee and Approval Map screens.</summary>
    public class HostScreenTests : AddOnTest
    {
        /// <summary>
        /// These are the current branch, the fixture's ledger and pay-rate account, and a newly
        /// saved overtime account that starts with nothing referring to it.
        /// </summary>
        private readonly int hq, ledger, a6000, a6100;

        public HostScreenTests()
        {
            var graph = PXGraph.CreateInstance<PXGraph>();
            hq = PXAccessInfoDefaults.BranchID.Value;
            ledger = LedgerId;
            a6000 = PayRateAccountId;
            // Save returns the stored row, so AccountID is read after the store has assigned it.
            a6100 = AddOnHost.Save(new Account { AccountCD = "6100", Description = "Overtime", Type = AccountType.Expense }).AccountID.Value;
        }

        /// <summary>Whether the Account screen lets the user change the account's budget subledger type.</summary>
        private static bool SubledgerTypeEnabled(int accountId)
        {
            var graph = PXGraph.CreateInstance<AccountMaint>();
            // Loading the row into Current is not enough: RowSelected has to be raised by hand,
            // because the field's enabled state is only set by the row-selected handlers.
            graph.AccountRecords.Current = graph.AccountRecords.Search<Account.accountID>(accountId);
            graph.AccountRecords.Cache.RaiseRowSelected(graph.AccountRecords.Current);
            return PXUIFieldAttribute.GetEnabled<CWABAccountExt.usrCWABBudgetSubledgerType>(graph.AccountRecords.Cache, graph.AccountRecords.Current);
        }

        /// <summary>
        /// Each case stores one row, each in a different table, that refers to the overtime
        /// account. The first assert shows the field starts enabled, so the later false can only
        /// come from that row.
        /// </summary>
        [Theory]
        [InlineData("EmployeeBudget")]
        [InlineData("ViewDetail")]
        [InlineData("BusinessAccountViewDetail")]
        public void SubledgerTypeIsLockedOnceTheAccountIsUsed(string user)
        {
            Assert.True(SubledgerTypeEnabled(a6100));
            switch (user)
            {
                case "EmployeeBudget":
                    // The row goes straight into the stored table with no graph validation, so
                    // only its reference to a6100 matters here.
                    PXDatabase.StoredRows(typeof(CWABEmployeeBudget)).Add(new CWABEmployeeBudget { EmployeeBudgetId = 1, EmployeeBudgetCd = "B000001", FiscalYear = "2025", LedgerId = ledger, BranchId = hq, PayRateAccountId = a6000, OvertimeAccountId = a6100 });
                    break;
                case "ViewDetail":
                    PXDatabase.StoredRows(typeof(CWABViewDetail)).Add(new CWABViewDetail { ViewDetailId = 1, ViewId = "V1", Column = "A", Account = a6100 });
                    break;
                default:
                    PXDatabase.StoredRows(typeof(CWABBusinessAccountViewDetail)).Add(new CWABBusinessAccountViewDetail { ViewDetailId = 1, ViewId = "BV1", FiscalYear = "2025", AccountId = a6100, BranchId = hq });
                    break;
            }

            Assert.False(SubledgerTypeEnabled(a6100));
        }

        [Fact]
        public void MovingAnEmployeeToAnotherBranchMovesTheBudgetToThatBranchAndCompany()
        {
            // The employee is later moved by setting ParentBAccountID to 200, the BAccountID given
            // to this branch.
            var west = AddOnHost.Save(new Organization { OrganizationCD = "WESTCO", OrganizationName = "West Company", BaseCuryID = "USD" });
            var westBranch = AddOnHost.Save(new Branch { BranchCD = "WEST", AcctName = "West", OrganizationID = west.OrganizationID, BAccountID = 200, BaseCuryID = "USD" });
            var employee = AddOnHost.Save(new EPEmployee { AcctCD = "EMP1", AcctName = "Employee", ParentBAccountID = 100 });
            int? mainCompany = PXAccess.GetParentOrganizationID(hq);
            // The budget starts on the current branch and that branch's company, so both expected
            // values differ from the starting ones.
            AddOnHost.Save(new CWABEmployeeBudget { FiscalYear = "2025", LedgerId = ledger, BranchId = hq, OrganizationId = mainCompany, InternalEmployee = employee.BAccountID, PayRateAccountId = a6000, ContractedFte = 1m });

            var graph = PXGraph.CreateInstance<EmployeeMaint>();
            graph.Employee.Current = graph.Employee.Search<EPEmployee.acctCD>("EMP1");
            // The change is made on a copy and passed through Update, so the cache holds both the
            // old and the new parent before the save.
            var moved = (EPEmployee)graph.Employee.Cache.CreateCopy(graph.Employee.Current);
            moved.ParentBAccountID = 200;
            graph.Employee.Update(moved);
            graph.Actions.PressSave();

            // A new graph reads what the save stored. Single confirms that the existing budget was
            // changed rather than a second one added.
            var budget = PXSelect<CWABEmployeeBudget>.Select(PXGraph.CreateInstance<PXGraph>()).RowCast<CWABEmployeeBudget>().Single();
            Assert.Equal((westBranch.BranchID, west.OrganizationID), (budget.BranchId, budget.OrganizationId));
        }

        [Fact]
        public void ApprovalMapOffersTheBudgetLineApprovalScreen()
        {
            // The budget line screen must come last in the list, after the host's own entries such
            // as GL301000.
            var screens = PXGraph.CreateInstance<EPApprovalMapMaint>().GetEntityTypeScreens().ToList();
            Assert.Equal(Constants.Screens.GlBudgetLineScreen, screens.Last());
            Assert.Contains("GL301000", screens);
        }
    }
}
