/*
 * Stores one salary allocation row under an employee budget, with the same shape as the overtime
 * split: read-only FTE and hours, a required active subaccount, a looked-up description, and a
 * required branch and company. EmployeeBudgetId is copied from the current CWABEmployeeBudget on
 * save. The branch and company selectors filter by the ledger of the current budget, and the
 * company selector also narrows to the row's current branch, so both rely on a current parent
 * record.
 */
using AdvancedBudget.CW.Bases.Interfaces;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.Common.DAC;
using PX.Common;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.CM;
using PX.Objects.GL;
using PX.Objects.GL.Attributes;
using PX.Objects.GL.DAC;
using System;

namespace AdvancedBudget.CW.DAC
{
    [PXPrimaryGraph(typeof(CWABEmployeeBudgetMaint))]
    [PXCacheName("Salary Split")]
    [Serializable]
    public class CWABEmployeeBudgetSalarySplit : BaseCache, IEmployeeBudgetSubEntity
    {
        #region Keys
        public static class FK
        {
            /// <summary>
            /// Connects each salary split to its parent budget and is used by PXForeignReference on
            /// EmployeeBudgetId.
            /// </summary>
            public class EmployeeBudgetId : CWABEmployeeBudget.PK.ForeignKeyOf<CWABEmployeeBudgetSalarySplit>.By<employeeBudgetId>
            { }
        }
        public class PK : PrimaryKeyOf<CWABEmployeeBudgetSalarySplit>.By<salarySplitId>
        {
            /// <summary>
            /// Finds a salary split by its identity through the primary-key helper; no match yields
            /// null.
            /// </summary>
            public static CWABEmployeeBudgetSalarySplit Find(PXGraph graph, int? salarySplitId) => FindBy(graph, salarySplitId);
        }
        #endregion

        #region SalarySplitId
        /// <summary>
        /// Identity assigned by the database; rows not yet saved carry a temporary value.
        /// </summary>
        [PXDBIdentity(IsKey = true)]
        public virtual int? SalarySplitId { get; set; }
        public abstract class salarySplitId : PX.Data.BQL.BqlInt.Field<salarySplitId> { }
        #endregion

        #region EmployeeBudgetId
        /// <summary>
        /// Set at persist time from the parent's key, so children inserted alongside an unsaved
        /// parent end up pointing at its final identity.
        /// </summary>
        [PXDBInt]
        [PXDBDefault(typeof(CWABEmployeeBudget.employeeBudgetId))]
        [PXForeignReference(typeof(FK.EmployeeBudgetId))]
        public virtual int? EmployeeBudgetId { get; set; }
        public abstract class employeeBudgetId : PX.Data.BQL.BqlInt.Field<employeeBudgetId> { }
        #endregion

        #region FteAmount
        /// <summary>
        /// Read-only amount defaulting to 0; a null value is still allowed on save.
        /// </summary>
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0", PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "FTE", Enabled = false)]
        public virtual decimal? FteAmount { get; set; }
        public abstract class fteAmount : PX.Data.BQL.BqlDecimal.Field<fteAmount> { }
        #endregion

        #region Hours
        /// <summary>
        /// Read-only whole-hour count defaulting to 0, with no null check on save.
        /// </summary>
        [PXDBInt]
        [PXDefault(0, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Hours", Enabled = false)]
        public virtual int? Hours { get; set; }
        public abstract class hours : PX.Data.BQL.BqlInt.Field<hours> { }
        #endregion

        #region SubaccountId
        /// <summary>
        /// Only active subaccounts pass the restrictor, whose message puts the rejected subaccount
        /// in {0}; the empty PXDefault blocks saving while it is null.
        /// </summary>
        [SubAccount(Visibility = PXUIVisibility.Dynamic, Required = true)]
        [PXRestrictor(typeof(Where<Sub.active, Equal<True>>), "Subaccount {0} is inactive.")]
        [PXDefault]
        public virtual int? SubaccountId { get; set; }
        public abstract class subaccountId : PX.Data.BQL.BqlInt.Field<subaccountId> { }
        #endregion

        #region Description
        /// <summary>
        /// Not a database column: holds up to 60 characters taken from the selected subaccount's
        /// description.
        /// </summary>
        [PXString(60, IsFixed = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Description", Enabled = false)]
        [PXUnboundDefault(typeof(
            SelectFrom<Sub>
                .Where<Sub.subID.IsEqual<CWABEmployeeBudgetSalarySplit.subaccountId.FromCurrent>>
                .SearchFor<Sub.description>))]
        public virtual string Description { get; set; }
        public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
        #endregion

        #region BranchId
        /// <summary>
        /// Branch choices come only from companies linked to the current budget's ledger; a company
        /// lacking a ledger link contributes no branches because of the inner joins.
        /// </summary>
        [Branch(null, typeof(
            SelectFrom<Branch>
                .InnerJoin<Organization>
                    .On<Organization.organizationID.IsEqual<Branch.organizationID>>
                .InnerJoin<OrganizationLedgerLink>
                    .On<OrganizationLedgerLink.organizationID.IsEqual<Branch.organizationID>>
                .Where<OrganizationLedgerLink.ledgerID.IsEqual<CWABEmployeeBudget.ledgerId.FromCurrent>>
                .SearchFor<Branch.branchID>),
            true,
            true,
            true,
            Required = true)]
        public virtual int? BranchId { get; set; }
        public abstract class branchId : PX.Data.BQL.BqlInt.Field<branchId> { }
        #endregion

        #region OrganizationId
        /// <summary>
        /// Company choices are limited to the budget's ledger and to the owner of the chosen
        /// branch, or to all ledger-linked companies when no branch is set. GroupBy keeps one row
        /// per company, since joining Branch would otherwise repeat a company once for each of its
        /// branches.
        /// </summary>
        [Organization(true,
                    typeof(
                        SelectFrom<Organization>
                            .InnerJoin<Branch>
                                .On<Branch.organizationID.IsEqual<Organization.organizationID>>
                            .LeftJoin<OrganizationLedgerLink>
                                .On<OrganizationLedgerLink.organizationID.IsEqual<Organization.organizationID>>
                            .Where<
                                OrganizationLedgerLink.ledgerID.IsEqual<CWABEmployeeBudget.ledgerId.FromCurrent>
                                .And<
                                    Branch.branchID.IsEqual<CWABEmployeeBudgetSalarySplit.branchId.FromCurrent>
                                    .Or<CWABEmployeeBudgetSalarySplit.branchId.FromCurrent.IsNull>>>
                            .AggregateTo<
                                GroupBy<Organization.organizationID>>
                            .SearchFor<Organization.organizationID>),
                    DisplayName = "Company")]
        public virtual int? OrganizationId { get; set; }
        public abstract class organizationId : PX.Data.BQL.BqlInt.Field<organizationId> { }
        #endregion
    }
}
