/*
 * Defines a detail row for the X variant of a variable subledger budget that re-declares every
 * inherited field with its own attributes. Each row is keyed by the parent budget ID, a line
 * number and a detail GUID. The parent ID, the line counter and the branch come from the current
 * CWABVariableSubledgerBudget. Almost every field is shown read-only. The type, description and
 * decimal places follow whichever assumption is chosen in VariableAssumptionId.
 */
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.GL.CacheExtensions;
using PX.Data;
using PX.Data.BQL;
using PX.Objects;
using PX.Objects.GL;
using PX.Objects.IN;
using System;

namespace AdvancedBudget.CW.DAC
{
    /// <summary>
    /// PXBreakInheritance gives this type its own cache instead of sharing the base class's cache.
    /// PXVirtual means the type is not mapped to a database table.
    /// </summary>
    [Serializable]
    [PXCacheNameAttribute("CWABVariableSubledgerBudgetDetailXCopy")]
    [PXBreakInheritanceAttribute]
    [PXVirtual]
    public class CWABVariableSubledgerBudgetDetailXCopy : CWABVariableSubledgerBudgetDetailBase
    {
        #region VariableBudgetId
        /// <summary>
        /// Filled from the parent's variableSubledgerBudgetID, so a row inserted without a current
        /// parent gets no key part.
        /// </summary>
        [PXDBGuid(false, IsKey = true)]
        [PXDBDefault(typeof(CWABVariableSubledgerBudget.variableSubledgerBudgetID))]
        [PXUIField(Enabled = false, Visible = false)]
        public override Guid? VariableBudgetId { get; set; }
        public new abstract class variableBudgetId : PX.Data.BQL.BqlGuid.Field<variableBudgetId> { }
        #endregion

        #region LineNbr
        [PXDBInt(IsKey = true)]
        [PXLineNbr(typeof(CWABVariableSubledgerBudget.xLineDetailCount))]
        [PXUIField(DisplayName = "Line Nbr.", Enabled = false)]
        public override int? LineNbr { get; set; }
        public new abstract class lineNbr : PX.Data.BQL.BqlInt.Field<lineNbr> { }
        #endregion

        #region VariableBudgetDetailId
        [PXDBGuidNotNull(IsKey = true)]
        [PXUIField(Enabled = false, Visible = false)]
        public override Guid? VariableBudgetDetailId { get; set; }
        public new abstract class variableBudgetDetailId : PX.Data.BQL.BqlGuid.Field<variableBudgetDetailId> { }
        #endregion

        #region Selected
        /// <summary>
        /// Unbound and reset to false on every new or loaded row, so a selection never outlives the
        /// cache.
        /// </summary>
        [PXBool]
        [PXUnboundDefault(false)]
        [PXUIField(DisplayName = "Selected")]
        public override Boolean? Selected { get; set; }
        #endregion

        #region VariableBudgetType
        /// <summary>
        /// Defaults to varX, so every row of this type is tagged as the X variant unless a value is
        /// set explicitly.
        /// </summary>
        [PXDBString(1, IsFixed = true)]
        [CWABVariableBudgetType]
        [PXUIField(DisplayName = "Variable Budget Type", Enabled = false, Visible = false)]
        [PXDefault(typeof(CWABVariableBudgetTypeAttribute.varX))]
        public override String VariableBudgetType { get; set; }
        public new abstract class variableBudgetType : PX.Data.BQL.BqlString.Field<variableBudgetType> { }
        #endregion

        #region VariableAssumptionId
        [PXDBInt]
        [PXUIField(DisplayName = "Code", Enabled = false)]
        [PXSelector(typeof(Search<CWABVariableAssumption.assumptionId>), SubstituteKey = typeof(CWABVariableAssumption.code), DescriptionField = typeof(CWABVariableAssumption.description))]
        public override Int32? VariableAssumptionId { get; set; }
        public new abstract class variableAssumptionId : PX.Data.BQL.BqlInt.Field<variableAssumptionId> { }
        #endregion

        #region VarAssumptionType
        /// <summary>
        /// Re-read through the selector whenever VariableAssumptionId changes. Clearing the code
        /// therefore also clears the type.
        /// </summary>
        [PXDBString(3, IsFixed = true)]
        [PXUIField(DisplayName = "Type", Enabled = false)]
        [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.type>))]
        public override String VarAssumptionType { get; set; }
        public new abstract class varAssumptionType : PX.Data.BQL.BqlString.Field<varAssumptionType> { }
        #endregion

        #region Description
        /// <summary>
        /// Unbound, so the value exists only as the formula result from the current assumption and
        /// is never saved.
        /// </summary>
        [PXString(60, IsFixed = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Description", Enabled = false)]
        [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.description>))]
        public override String Description { get; set; }
        public new abstract class description : PX.Data.BQL.BqlString.Field<description> { }
        #endregion

        #region DecimalPlaces
        /// <summary>
        /// Unbound like Description, so decimal places are re-derived from the assumption rather
        /// than kept per row.
        /// </summary>
        [PXInt]
        [PXUIField(DisplayName = "Decimal Places", Enabled = false)]
        [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.decimalPlaces>))]
        public override Int32? DecimalPlaces { get; set; }
        public new abstract class decimalPlaces : PX.Data.BQL.BqlInt.Field<decimalPlaces> { }
        #endregion

        #region InventoryId
        [Inventory(Enabled = false)]
        public override Int32? InventoryId { get; set; }
        public new abstract class inventoryId : PX.Data.BQL.BqlInt.Field<inventoryId> { }
        #endregion

        #region BudgetGroupId
        [PXDBInt]
        [PXSelector(typeof(Search<CWABBudgetGroup.groupID>), SubstituteKey = typeof(CWABBudgetGroup.groupCD), DescriptionField = typeof(CWABBudgetGroup.descr))]
        [PXUIField(DisplayName = "Budget Group", Enabled = false)]
        public override Int32? BudgetGroupId { get; set; }
        public new abstract class budgetGroupId : PX.Data.BQL.BqlInt.Field<budgetGroupId> { }
        #endregion

        #region BudgetSubGroupId
        /// <summary>
        /// Default&lt;budgetGroupId&gt; re-defaults the subgroup whenever the group changes, which
        /// drops a subgroup belonging to the old group. The selector lists only subgroups of the
        /// current group. PXDefault makes a value required on save.
        /// </summary>
        [PXDBInt]
        [PXDefault]
        [PXSelector(typeof(Search<CWABBudgetSubGroup.subGroupID, Where<CWABBudgetSubGroup.budgetGroupID, Equal<Current<budgetGroupId>>>>), SubstituteKey = typeof(CWABBudgetSubGroup.subGroupCD), DescriptionField = typeof(CWABBudgetSubGroup.descr))]
        [PXFormula(typeof(Default<CWABVariableSubledgerBudgetDetailXCopy.budgetGroupId>))]
        [PXUIField(DisplayName = "Budget Subgroup", Enabled = false)]
        public override Int32? BudgetSubGroupId { get; set; }
        public new abstract class budgetSubGroupId : PX.Data.BQL.BqlInt.Field<budgetSubGroupId> { }
        #endregion

        #region AccountId
        /// <summary>
        /// The lookup lists only accounts the current user can access that are marked with the
        /// variable subledger type.
        /// </summary>
        [Account(null, typeof(Search<Account.accountID, Where2<Match<Current<AccessInfo.userName>>, And<Where<CWABAccountExt.usrCWABBudgetSubledgerType, Equal<CWABBudgetSubledgerTypeAttribute.variable>>>>>), DescriptionField = typeof(Account.description), DisplayName = "Account", Enabled = false)]
        public override Int32? AccountId { get; set; }
        public new abstract class accountId : PX.Data.BQL.BqlInt.Field<accountId> { }
        #endregion

        #region SubaccountId
        /// <summary>
        /// Picking an inactive subaccount is rejected with the message shown.
        /// </summary>
        [SubAccount(Visibility = PXUIVisibility.Dynamic, Enabled = false)]
        [PXRestrictor(typeof(Where<Sub.active, Equal<True>>), "Subaccount {0} is inactive.")]
        public override Int32? SubaccountId { get; set; }
        public new abstract class subaccountId : PX.Data.BQL.BqlInt.Field<subaccountId> { }
        #endregion

        #region BranchId
        /// <summary>
        /// Branch defaults from the parent budget. PersistingCheck.Nothing lets a row be saved with
        /// an empty branch.
        /// </summary>
        [Branch(typeof(CWABVariableSubledgerBudget.branchId), Enabled = false, PersistingCheck = PXPersistingCheck.Nothing)]
        public override int? BranchId { get; set; }
        public new abstract class branchId : PX.Data.BQL.BqlInt.Field<branchId> { }
        #endregion

        #region Amount
        /// <summary>
        /// The amount is kept as free text of up to 255 characters, not as a decimal, so any
        /// arithmetic must parse it first.
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Amount", Enabled = false)]
        public override String Amount { get; set; }
        public new abstract class amount : PX.Data.BQL.BqlString.Field<amount> { }
        #endregion
    }
}
