/*
 * Holds one employee budget record. It records who is budgeted, either a selected employee or a
 * free-text description. It also records the company, branch, budget ledger and fiscal year the
 * record belongs to, the accounts that pay, bonus and overtime amounts post to, and the FTE, hours
 * and money figures behind them. Default accounts and the numbering sequence for the code come
 * from the CWABAssumptionSetup record, so that setup must exist before new rows are saved. The
 * company and branch selectors filter each other through the current row, and several totals are
 * read-only or unbound, left for the maintenance graph to fill.
 */
namespace AdvancedBudget.CW.DAC
{
    using PX.Data;
    using System;
    using AdvancedBudget.CW.Descriptor.Attributes;
    using AdvancedBudget.Common.DAC;
    using AdvancedBudget.CW.Graphs;
    using AdvancedBudget.GL.CacheExtensions;
    using PX.Data.ReferentialIntegrity.Attributes;
    using PX.Objects.EP;
    using PX.Objects.GL;
    using PX.Objects.GL.Attributes;
    using PX.Objects.GL.DAC;
    using PX.Objects.CM;
    using PX.Data.BQL;
    using PX.Data.BQL.Fluent;
    using PX.Objects.CS;
    using PX.Objects.GL.FinPeriods;

    /// <summary>
    /// CWABEmployeeBudgetMaint is registered as the primary graph, so navigation to a record of
    /// this type opens that screen.
    /// </summary>
    [Serializable]
    [PXPrimaryGraph(typeof(CWABEmployeeBudgetMaint))]
    [PXCacheName("Employee Subledger Budgets")]
    public class CWABEmployeeBudget : BaseCache, IBqlTable
    {
        #region Keys
        /// <summary>
        /// The primary key is the identity column, not the string code marked IsKey, so Find takes
        /// the integer id, and CWABEmployeeBudgetBonus links through the same integer.
        /// </summary>
        public class PK : PrimaryKeyOf<CWABEmployeeBudget>.By<employeeBudgetId>
        {
            public static CWABEmployeeBudget Find(PXGraph graph, int? employeeBudgetId) => FindBy(graph, employeeBudgetId);
        }
        #endregion

        #region EmployeeBudgetId
        /// <summary>
        /// The identity is not flagged as a key, so the cache identifies rows by EmployeeBudgetCd,
        /// while the database assigns this number on insert.
        /// </summary>
        [PXDBIdentity()]
        public virtual int? EmployeeBudgetId { get; set; }
        public abstract class employeeBudgetId : BqlInt.Field<employeeBudgetId> { }
        #endregion

        #region EmployeeBudgetCd
        /// <summary>
        /// AutoNumber draws the next value from the sequence named in the setup record, dated by
        /// the business date; the mask upper-cases input and allows up to 15 characters, matching
        /// the column length.
        /// </summary>
        [PXDBString(15, IsKey = true, IsUnicode = true, InputMask = ">CCCCCCCCCCCCCCC")]
        [PXDefault]
        [AutoNumber(typeof(Search<CWABAssumptionSetup.employeeBudgetNumberingSequenceId>), typeof(AccessInfo.businessDate))]
        [PXUIField(DisplayName = "Id", Visibility = PXUIVisibility.SelectorVisible)]
        [PXSelectorAttribute(typeof(employeeBudgetCd))]
        public virtual string EmployeeBudgetCd { get; set; }
        public abstract class employeeBudgetCd : BqlString.Field<employeeBudgetCd> { }
        #endregion

        #region PayRate Account
        /// <summary>
        /// Unlike the bonus and overtime accounts, this default keeps the normal save check, so a
        /// row cannot be saved without a pay-rate account. All three account selectors list only
        /// accounts the current user can see through restriction groups and that carry the employee
        /// subledger type.
        /// </summary>
        [PXDefault(typeof(CWABAssumptionSetup.defaultPayrateAccountID))]
        [AccountAttribute(
            null,
            typeof(Search<PX.Objects.GL.Account.accountID, Where2<Match<Current<AccessInfo.userName>>,
                And<CWABAccountExt.usrCWABBudgetSubledgerType, Equal<CWABBudgetSubledgerTypeAttribute.employee>>>>),
            DescriptionField = typeof(PX.Objects.GL.Account.description),
            DisplayName = "Account")]
        public virtual int? PayRateAccountId { get; set; }
        public abstract class payRateAccountId : BqlInt.Field<payRateAccountId> { }
        #endregion

        #region Bonus Account
        /// <summary>
        /// PersistingCheck.Nothing lets the row save with no bonus account when the setup default
        /// is empty.
        /// </summary>
        [PXDefault(typeof(CWABAssumptionSetup.defaultBonusAccountID), PersistingCheck = PXPersistingCheck.Nothing)]
        [AccountAttribute(
            null,
            typeof(Search<PX.Objects.GL.Account.accountID, Where2<Match<Current<AccessInfo.userName>>,
                And<CWABAccountExt.usrCWABBudgetSubledgerType, Equal<CWABBudgetSubledgerTypeAttribute.employee>>>>),
            DescriptionField = typeof(PX.Objects.GL.Account.description),
            DisplayName = "Account")]
        public virtual int? BonusAccountId { get; set; }
        public abstract class bonusAccountId : BqlInt.Field<bonusAccountId> { }
        #endregion

        #region Overtime Account
        /// <summary>
        /// As with the bonus account, an empty overtime account is accepted on save.
        /// </summary>
        [PXDefault(typeof(CWABAssumptionSetup.defaultOvertimeAccountID), PersistingCheck = PXPersistingCheck.Nothing)]
        [AccountAttribute(
            null,
            typeof(Search<PX.Objects.GL.Account.accountID, Where2<Match<Current<AccessInfo.userName>>,
                And<CWABAccountExt.usrCWABBudgetSubledgerType, Equal<CWABBudgetSubledgerTypeAttribute.employee>>>>),
            DescriptionField = typeof(PX.Objects.GL.Account.description),
            DisplayName = "Account")]
        public virtual int? OvertimeAccountId { get; set; }
        public abstract class overtimeAccountId : BqlInt.Field<overtimeAccountId> { }
        #endregion

        #region InternalEmployee
        /// <summary>
        /// Refers to an existing employee by integer id, whereas FutureEmployee holds a free-text
        /// description of up to 50 characters.
        /// </summary>
        [PXDBInt]
        [CWABEmployeeRequired]
        [PXUIField(DisplayName = "Employee", Visibility = PXUIVisibility.Visible | PXUIVisibility.SelectorVisible)]
        [PXEPEmployeeSelectorAttribute]
        public virtual int? InternalEmployee { get; set; }
        public abstract class internalEmployee : BqlInt.Field<internalEmployee> { }
        #endregion

        #region FutureEmployee
        [CWABEmployeeRequired]
        [PXDBString(50, IsUnicode = true)]
        [PXUIField(DisplayName = "Employee Description", Visibility = PXUIVisibility.SelectorVisible)]
        public virtual string FutureEmployee { get; set; }
        public abstract class futureEmployee : BqlString.Field<futureEmployee> { }
        #endregion

        #region Employment Type
        /// <summary>
        /// The column is fixed at six characters, exactly the length of the default "Hourly";
        /// values offered by CWABEmploymentType have to fit that width.
        /// </summary>
        [CWABEmploymentType()]
        [PXDBString(6, IsFixed = true)]
        [PXUIField(DisplayName = "Employment Type", Visibility = PXUIVisibility.SelectorVisible)]
        [PXDefault("Hourly", PersistingCheck = PXPersistingCheck.Nothing)]
        public string EmploymentType { get; set; }
        public abstract class employmentType : BqlString.Field<employmentType> { }
        #endregion

        #region Fiscal Year
        /// <summary>
        /// Kept as a four-character string, the form MasterFinYear.year uses; the selector lists
        /// years newest first, and PXDefault with no value makes the field mandatory on save.
        /// </summary>
        [PXDBString(4, IsFixed = true)]
        [PXDefault()]
        [PXUIField(DisplayName = "Fiscal Year", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
        [PXSelector(typeof(Search3<MasterFinYear.year, OrderBy<Desc<MasterFinYear.year>>>))]
        public string FiscalYear { get; set; }
        public abstract class fiscalYear : BqlString.Field<fiscalYear> { }
        #endregion

        #region OrganizationId
        /// <summary>
        /// Companies are narrowed to the organization of the currently selected branch, or left
        /// open when no branch is chosen. The left join keeps companies without ledger links, and
        /// grouping by organization collapses the duplicate rows the joins produce when a company
        /// has several branches or links.
        /// </summary>
        [Organization(true, typeof(SelectFrom<Organization>
                        .InnerJoin<Branch>.On<Branch.organizationID.IsEqual<Organization.organizationID>>
                        .LeftJoin<OrganizationLedgerLink>.On<OrganizationLedgerLink.organizationID.IsEqual<Organization.organizationID>>
                        .Where<Branch.branchID.IsEqual<branchId.FromCurrent>
                            .Or<branchId.FromCurrent.IsNull>>
                        .Aggregate<To<GroupBy<Organization.organizationID>>>
                        .SearchFor<Organization.organizationID>), DisplayName = "Company")]
        public int? OrganizationId { get; set; }
        public abstract class organizationId : BqlInt.Field<organizationId> { }
        #endregion

        #region LedgerId
        /// <summary>
        /// Only ledgers whose balance type is budget can be picked; the integer id is stored while
        /// the user sees and types the ledger code.
        /// </summary>
        [PXDBInt]
        [PXDefault]
        [PXUIField(DisplayName = "Ledger", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
        [PXSelector(typeof(Search<Ledger.ledgerID, Where<Ledger.balanceType, Equal<LedgerBalanceType.budget>>>), SubstituteKey = typeof(Ledger.ledgerCD), DescriptionField = typeof(Ledger.descr))]
        public int? LedgerId { get; set; }
        public abstract class ledgerId : BqlInt.Field<ledgerId> { }
        #endregion

        #region Branch
        /// <summary>
        /// Mirrors the company filter: branches are limited to the current company, or all when no
        /// company is set. Here the ledger-link join is inner, so branches whose company has no
        /// ledger link never appear, and grouping by branch removes duplicates from companies with
        /// several links.
        /// </summary>
        [Branch(null, typeof(
            SelectFrom<PX.Objects.GL.Branch >
            .InnerJoin<Organization>
            .On<Organization.organizationID.IsEqual<Branch.organizationID>>
            .InnerJoin<OrganizationLedgerLink>
            .On<OrganizationLedgerLink.organizationID.IsEqual<Branch.organizationID>>
            .Where<Branch.organizationID.IsEqual<organizationId.FromCurrent>
                .Or<organizationId.FromCurrent.IsNull>>
            .Aggregate<To<GroupBy<Branch.branchID>>>
            .SearchFor<Branch.branchID>
            ),
            true,true,true,Required = true)]
        public virtual int? BranchId { get; set; }
        public abstract class branchId : BqlInt.Field<branchId> { }
        #endregion

        #region DTO Fields
        #region ContractedFte
        /// <summary>
        /// PXDefault with no value leaves the field empty on insert but rejects the save until a
        /// value is entered.
        /// </summary>
        [PXDefault]
        [PXDBDecimal()]
        [PXUIField(DisplayName = "Contracted FTE", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
        public virtual decimal? ContractedFte { get; set; }
        public abstract class contractedFte : BqlDecimal.Field<contractedFte> { }
        #endregion

        #region ExpectedFte
        /// <summary>
        /// Stored with six decimal places, so a fractional FTE such as 0.333333 keeps full
        /// precision, whereas ContractedFte declares no precision of its own.
        /// </summary>
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXDBDecimal(6)]
        [PXUIField(DisplayName = "Expected FTE", Visibility = PXUIVisibility.SelectorVisible)]
        public virtual decimal? ExpectedFte { get; set; }
        public abstract class expectedFte : BqlDecimal.Field<expectedFte> { }
        #endregion

        #region ExpectedHours
        [PXDBInt]
        [PXUIField(DisplayName = "Expected Hours", Visibility = PXUIVisibility.SelectorVisible)]
        public virtual int? ExpectedHours { get; set; }
        public abstract class expectedHours : BqlInt.Field<expectedHours> { }
        #endregion

        #region TotalSalary
        /// <summary>
        /// PXDBBaseCury rounds to the base currency's decimal precision, as do the other money
        /// fields below.
        /// </summary>
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXDBBaseCury()]
        [PXUIField(DisplayName = "Total Salary", Visibility = PXUIVisibility.SelectorVisible)]
        public virtual decimal? TotalSalary { get; set; }
        public abstract class totalSalary : BqlDecimal.Field<totalSalary> { }
        #endregion

        #region Hourly Multiplier
        /// <summary>
        /// Stored with base-currency precision; with no default it stays null until entered, unlike
        /// the zero-defaulted amounts around it.
        /// </summary>
        [PXDBBaseCury()]
        [PXUIField(DisplayName = "Hourly Multiplier", Visibility = PXUIVisibility.SelectorVisible)]
        public virtual decimal? OvertimeHourlyAmount { get; set; }
        public abstract class overtimeHourlyAmount : BqlDecimal.Field<overtimeHourlyAmount> { }
        #endregion     

        #region Overtime Annual Amount
        /// <summary>
        /// Disabled in the UI, so this amount and TotalIncomeAmount cannot be typed by the user;
        /// both start at zero.
        /// </summary>
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXDBBaseCury()]
        [PXUIField(DisplayName = "Annual", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
        public virtual decimal? OvertimeAnnualAmount { get; set; }
        public abstract class overtimeAnnualAmount : BqlDecimal.Field<overtimeAnnualAmount> { }
        #endregion

        #region Calculated Total Income Amount
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXDBBaseCury()]
        [PXUIField(DisplayName = "Total Income", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
        public virtual decimal? TotalIncomeAmount { get; set; }
        public abstract class totalIncomeAmount : BqlDecimal.Field<totalIncomeAmount> { }
        #endregion

        #region Remaining FTE
        /// <summary>
        /// Read-only and with no default, so it stays null until something other than user input
        /// sets it.
        /// </summary>
        [PXDBDecimal()]
        [PXUIField(DisplayName = "Remaining FTE", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
        public virtual decimal? RemainingFte { get; set; }
        public abstract class remainingFte : BqlDecimal.Field<remainingFte> { }
        #endregion

        #region Remaining Hours
        [PXDBInt()]
        [PXUIField(DisplayName = "Remaining Hours", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
        public virtual int? RemainingHours { get; set; }
        public abstract class remainingHours : BqlInt.Field<remainingHours> { }
        #endregion

        #region Total Overtime Fte
        /// <summary>
        /// PXDecimal and PXInt, unlike the PXDB attributes above, map to no column, so these
        /// overtime totals and TotalBonus live only in the cache and are lost when the row is
        /// reread from the database.
        /// </summary>
        [PXDecimal()]
        [PXUIField(DisplayName = "Total Overtime FTE", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
        public virtual decimal? TotalOvertimeFte { get; set; }
        public abstract class totalOvertimeFte : BqlDecimal.Field<totalOvertimeFte> { }
        #endregion

        #region Total Overtime Hours
        [PXInt()]
        [PXUIField(DisplayName = "Total Overtime Hours", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
        public virtual int? TotalOvertimeHours { get; set; }
        public abstract class totalOvertimeHours : BqlInt.Field<totalOvertimeHours> { }
        #endregion

        #region Total Bonus
        /// <summary>
        /// Editable but unbound, with a zero default whose save check is switched off; an amount
        /// typed here is not stored on this row.
        /// </summary>
        [PXDecimal()]
        [PXDefault(TypeCode.Decimal, "0.0", PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Total", Visibility = PXUIVisibility.SelectorVisible)]
        public virtual decimal? TotalBonus { get; set; }
        public abstract class totalBonus : BqlDecimal.Field<totalBonus> { }
        #endregion

        #region Status
        /// <summary>
        /// Starts as "New" on insert; the UI cannot change it, and the 255-character fixed column
        /// pads stored values to full width.
        /// </summary>
        [PXDBString(255, IsFixed = true)]
        [CWABLoadingToBudgetStatus()]
        [PXDefault("New", PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Status", Enabled = false, Visibility = PXUIVisibility.SelectorVisible)]
        public virtual string Status { get; set; }
        public abstract class status : BqlString.Field<status> { }
        #endregion
        #endregion
    }
}
