/*
 * Stores one overtime allocation row under an employee budget: an FTE figure and an hour count,
 * both read-only on screen, posted to a required branch, company and active subaccount. Each row
 * is tied to its parent budget through EmployeeBudgetId, which is copied from the current
 * CWABEmployeeBudget on save. The branch and company selectors read the ledger from the current
 * budget record, and the company selector also reads this row's branch, so both depend on a
 * current parent being present. The description is not stored but looked up from the chosen
 * subaccount.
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
    [PXCacheName("Overtime Split")]
    [Serializable]
    public class CWABEmployeeBudgetOvertimeSplit : BaseCache, IEmployeeBudgetSubEntity
    {
        #region Keys
        public static class FK
        {
            /// <summary>
            /// Links each overtime split to its parent budget; EmployeeBudgetId registers this key
            /// through PXForeignReference for referential-integrity checks.
            /// </summary>
            public class EmployeeBudgetId : CWABEmployeeBudget.PK.ForeignKeyOf<CWABEmployeeBudgetOvertimeSplit>.By<employeeBudgetId>
            { }
        }
        public class PK : PrimaryKeyOf<CWABEmployeeBudgetOvertimeSplit>.By<overtimeSplitId>
        {
            /// <summary>
            /// Looks up a split by its identity value through the primary-key helper; an id with no
            /// matching row gives null.
            /// </summary>
            public static CWABEmployeeBudgetOvertimeSplit Find(PXGraph graph, int? overtimeSplitId) => FindBy(graph, overtimeSplitId);
        }
        #endregion

        #region OvertimeSplitId
        /// <summary>
        /// Database-generated identity, so a newly inserted row holds a temporary value until it is
        /// persisted.
        /// </summary>
        [PXDBIdentity(IsKey = true)]
        public virtual int? OvertimeSplitId { get; set; }
        public abstract class overtimeSplitId : PX.Data.BQL.BqlInt.Field<overtimeSplitId> { }
        #endregion

        #region EmployeeBudgetId
        /// <summary>
        /// Filled at persist time from the parent's employeeBudgetId, so rows added before the
        /// parent is saved receive its real identity rather than a temporary one.
        /// </summary>
        [PXDBInt]
        [PXDBDefault(typeof(CWABEmployeeBudget.employeeBudgetId))]
        [PXForeignReference(typeof(FK.EmployeeBudgetId))]
        public virtual int? EmployeeBudgetId { get; set; }
        public abstract class employeeBudgetId : PX.Data.BQL.BqlInt.Field<employeeBudgetId> { }
        #endregion

        #region FteAmount
        /// <summary>
        /// Defaults to 0 and is disabled in the UI; PersistingCheck.Nothing lets the row save even
        /// if the value is null.
        /// </summary>
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0", PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "FTE", Enabled = false)]
        public virtual decimal? FteAmount { get; set; }
        public abstract class fteAmount : PX.Data.BQL.BqlDecimal.Field<fteAmount> { }
        #endregion

        #region Hours
        /// <summary>
        /// Whole hours only; like FteAmount it defaults to 0, is read-only on screen and is not
        /// checked for null on save.
        /// </summary>
        [PXDBInt]
        [PXDefault(0, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Hours", Enabled = false)]
        public virtual int? Hours { get; set; }
        public abstract class hours : PX.Data.BQL.BqlInt.Field<hours> { }
        #endregion

        #region BranchId
        /// <summary>
        /// Offers only branches whose company is linked to the ledger of the current budget; the
        /// inner joins drop branches of companies with no ledger link. With the budget on ledger 5,
        /// a branch whose company is linked only to ledger 3 is not offered.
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
        /// Lists companies linked to the current budget's ledger that own the selected branch, or
        /// every such company while the branch is empty. The join to Branch gives one row per
        /// branch, so GroupBy collapses them to one row per company; a company with three branches
        /// would otherwise appear three times.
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
                                    Branch.branchID.IsEqual<CWABEmployeeBudgetOvertimeSplit.branchId.FromCurrent>
                                    .Or<CWABEmployeeBudgetOvertimeSplit.branchId.FromCurrent.IsNull>>>
                            .AggregateTo<
                                GroupBy<Organization.organizationID>>
                            .SearchFor<Organization.organizationID>),
                    DisplayName = "Company")]
        public virtual int? OrganizationId { get; set; }
        public abstract class organizationId : PX.Data.BQL.BqlInt.Field<organizationId> { }
        #endregion

        #region SubaccountId
        /// <summary>
        /// Required and limited to active subaccounts; picking an inactive one shows the message
        /// with the subaccount in place of {0}, and the bare PXDefault makes a null value fail on
        /// save.
        /// </summary>
        [SubAccount(Visibility = PXUIVisibility.Dynamic, Required = true)]
        [PXRestrictor(typeof(Where<Sub.active, Equal<True>>), "Subaccount {0} is inactive.")]
        [PXDefault]
        public virtual int? SubaccountId { get; set; }
        public abstract class subaccountId : PX.Data.BQL.BqlInt.Field<subaccountId> { }
        #endregion

        #region Description
        /// <summary>
        /// Unbound field of up to 60 characters, filled from the description of the subaccount in
        /// SubaccountId instead of being saved with the row.
        /// </summary>
        [PXString(60, IsFixed = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Description", Enabled = false)]
        [PXUnboundDefault(typeof(
            SelectFrom<Sub>
                .Where<Sub.subID.IsEqual<CWABEmployeeBudgetOvertimeSplit.subaccountId.FromCurrent>>
                .SearchFor<Sub.description>))]
        public virtual string Description { get; set; }
        public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
        #endregion
    }
}
