/*
 * Defines the header record of a variable subledger budget. It holds a GUID identity, an
 * auto-numbered display code, a budget ledger, an optional employee, start and end financial
 * periods, four line-detail counters and a calculation status. The company field is looked up
 * through a selector that joins organizations to branches and filters on this record's own
 * branchId, so those two fields are read together. The counters and the status get defaults on
 * insert, so a new header starts with zero counts and the not-calculated status. Both this record
 * and the detail DAC in CWABVariableSubledgerBudgetDetailBase name
 * CWABVariableSubledgerBudgetEntry as the graph that opens them.
 */
using System;
using System.Linq;
using System.Web;

using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.AP;
using PX.Objects.CR;
using PX.Objects.CS;
using PX.Objects.GL;
using PX.Objects.GL.DAC;
using PX.Objects.IN;
using PX.Objects.CM;
using PX.Objects.EP;

using AdvancedBudget.Common.DAC;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.CW.Graphs;

namespace AdvancedBudget.CW.DAC
{
    [PXPrimaryGraph(typeof(CWABVariableSubledgerBudgetEntry))]
    [PXCacheName("CWABVariableSubledgerBudget")]
    public class CWABVariableSubledgerBudget : BaseCache, IBqlTable
    {
        #region Keys
        /// <summary>
        /// PK.Find(graph, id) looks the header up by its GUID through the framework's FindBy and
        /// returns null when no row matches.
        /// </summary>
        public class PK : PrimaryKeyOf<CWABVariableSubledgerBudget>.By<variableSubledgerBudgetID>
        {
            public static CWABVariableSubledgerBudget Find(PXGraph graph, Guid? variableSubledgerBudgetID) => FindBy(graph, variableSubledgerBudgetID);
        }

        #region VariableSubledgerBudgetID
        public abstract class variableSubledgerBudgetID : PX.Data.BQL.BqlGuid.Field<variableSubledgerBudgetID> { }
        [PXDBGuidNotNull]
        public virtual Guid? VariableSubledgerBudgetID { get; set; }
        #endregion
        #region VariableSubledgerBudgetCD

        public abstract class variableSubledgerBudgetCD : PX.Data.BQL.BqlString.Field<variableSubledgerBudgetCD> { }
        /// <summary>
        /// Holds up to 15 Unicode characters, and the leading '&gt;' in the mask upper-cases input.
        /// This code carries IsKey, while PK above looks rows up by the GUID. AutoNumber takes the
        /// next value from the numbering sequence configured in CWABAssumptionSetup and passes the
        /// user's business date as the numbering date.
        /// </summary>
        [PXDBString(15, IsUnicode = true, InputMask = ">CCCCCCCCCCCCCCC", IsKey = true)]
        [PXDefault]
        [PXSelector(typeof(variableSubledgerBudgetCD))]
        [AutoNumber(typeof(Search<CWABAssumptionSetup.variableSubledgerBudgetNumberingSequenceID>), typeof(AccessInfo.businessDate))]
        [PXUIField(DisplayName = "Id", Visibility = PXUIVisibility.SelectorVisible)]
        public virtual string VariableSubledgerBudgetCD { get; set; }
        #endregion
        #endregion

        #region Descr

        public abstract class descr : PX.Data.BQL.BqlString.Field<descr> { }
        [PXDBString(100, IsUnicode = true)]
        [PXUIField(DisplayName = "Description", Visibility = PXUIVisibility.SelectorVisible)]
        public virtual string Descr { get; set; }
        #endregion

        #region OrganizationId
        public abstract class organizationId : PX.Data.BQL.BqlInt.Field<organizationId> { }
        /// <summary>
        /// Lists each organization that owns at least one branch, and the group-by makes each one
        /// appear only once. When the current record's branchId is set, only that branch's
        /// organization qualifies. When branchId is null, the Or clause lets every organization
        /// with a branch through. The left join to OrganizationLedgerLink keeps organizations that
        /// have no ledger link. The field is disabled, so the user can't edit it on screen.
        /// </summary>
        [PX.Objects.GL.Attributes.Organization(
            true,
            typeof(SelectFrom<Organization>
                .InnerJoin<Branch>.On<Branch.organizationID.IsEqual<Organization.organizationID>>
                .LeftJoin<OrganizationLedgerLink>.On<OrganizationLedgerLink.organizationID.IsEqual<Organization.organizationID>>
                .Where<Branch.branchID.IsEqual<branchId.FromCurrent>
                    .Or<branchId.FromCurrent.IsNull>>
                .AggregateTo<GroupBy<Organization.organizationID>>
                .SearchFor<Organization.organizationID>),
            DisplayName = "Company",
            Enabled = false)]
        public int? OrganizationId { get; set; }
        #endregion

        #region BranchId
        public abstract class branchId : PX.Data.BQL.BqlInt.Field<branchId> { }
        /// <summary>
        /// Has no field attribute, so the value is not stored in the table and exists only on the
        /// in-memory record. The organization selector above reads it through branchId.FromCurrent.
        /// </summary>
        public virtual int? BranchId { get; set; }
        #endregion

        #region LedgerID
        public abstract class ledgerId : PX.Data.BQL.BqlInt.Field<ledgerId> { }
        /// <summary>
        /// Required field. The selector offers only ledgers whose balance type is budget, shows the
        /// ledger code instead of the integer ID, and displays the ledger description.
        /// </summary>
        [PXDBInt()]
        [PXDefault]
        [PXSelector(
            typeof(Search<Ledger.ledgerID, Where<Ledger.balanceType, Equal<LedgerBalanceType.budget>>>),
            SubstituteKey = typeof(Ledger.ledgerCD),
            DescriptionField = typeof(Ledger.descr))]
        [PXUIField(DisplayName = "Ledger", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
        public int? LedgerId { get; set; }
        #endregion

        #region  EmployeeId
        public abstract class employeeId : PX.Data.BQL.BqlInt.Field<employeeId> { }
        [PXDBInt]
        [PXUIField(DisplayName = "Employee", Visibility = PXUIVisibility.SelectorVisible)]
        [PXEPEmployeeSelector]
        public virtual int? EmployeeId { get; set; }
        #endregion

        #region PeriodId
        /// <summary>
        /// StartPeriod and EndPeriod hold six-character financial period IDs, which
        /// FinPeriodIDFormatting shows in the display format for periods. Both fields use the same
        /// custom period selector.
        /// </summary>
        public abstract class startPeriod : PX.Data.BQL.BqlString.Field<startPeriod> { }
        [PXDBString(6)]
        [PXUIField(DisplayName = "Start Period", Visibility = PXUIVisibility.SelectorVisible)]
        [PXDefault]
        [CWABEventFinPeriodSelector]
        [FinPeriodIDFormatting]
        public virtual string StartPeriod { get; set; }

        public abstract class endPeriod : PX.Data.BQL.BqlString.Field<endPeriod> { }
        /// <summary>
        /// Disabled on screen, while PXDefault with no source makes it mandatory at save. A save
        /// therefore fails unless something other than the user fills it.
        /// </summary>
        [PXDBString(6)]
        [PXUIField(DisplayName = "End Period", Visibility = PXUIVisibility.SelectorVisible, Enabled = false, Required = true)]
        [PXDefault]
        [CWABEventFinPeriodSelector]
        [FinPeriodIDFormatting]
        public virtual string EndPeriod { get; set; }
        #endregion

        #region NoteID
        public abstract class noteId : PX.Data.BQL.BqlGuid.Field<noteId> { }
        #endregion

        #region XLineDetailCount
        /// <summary>
        /// The four line-detail counters are stored integers that default to 0, so each one starts
        /// at 0 rather than null on a new header.
        /// </summary>
        public abstract class xLineDetailCount : PX.Data.BQL.BqlInt.Field<xLineDetailCount> { }
        [PXDBInt]
        [PXDefault(0)]
        public virtual int? XLineDetailCount { get; set; }
        #endregion

        #region YLineDetailCount
        public abstract class yLineDetailCount : PX.Data.BQL.BqlInt.Field<yLineDetailCount> { }
        [PXDBInt]
        [PXDefault(0)]
        public virtual int? YLineDetailCount { get; set; }
        #endregion

        #region MLineDetailCount
        public abstract class mLineDetailCount : PX.Data.BQL.BqlInt.Field<mLineDetailCount> { }
        [PXDBInt]
        [PXDefault(0)]
        public virtual int? MLineDetailCount { get; set; }
        #endregion

        #region PLineDetailCount
        public abstract class pLineDetailCount : PX.Data.BQL.BqlInt.Field<pLineDetailCount> { }
        [PXDBInt]
        [PXDefault(0)]
        public virtual int? PLineDetailCount { get; set; }
        #endregion

        #region CalculationStatus
        public abstract class calculationStatus : PX.Data.BQL.BqlString.Field<calculationStatus> { }
        /// <summary>
        /// Single fixed-width character whose allowed values come from CWABBudgetCalculationStatus.
        /// New records start as notCalculated, and the field is read-only on screen.
        /// </summary>
        [PXDBString(1, IsFixed = true)]
        [PXUIField(DisplayName = "Calculation Status", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
        [PXDefault(typeof(CWABBudgetCalculationStatusAttribute.notCalculated))]
        [CWABBudgetCalculationStatus]
        public virtual string CalculationStatus { get; set; }
        #endregion
    }
}
