/*
 * Declares a cache of variable subledger budget detail lines of the varY type, with every field
 * shown read-only. PXVirtual keeps the rows out of the database, and PXBreakInheritance gives the
 * class a cache separate from its base. The key combines the parent budget ID, a line number
 * counted on the parent and a detail GUID. Descriptive columns come from the chosen variable
 * assumption through selector formulas, while subgroup, account, subaccount and branch are limited
 * by selectors and restrictors.
 */
using System;
using PX.Data;
using AdvancedBudget.GL.CacheExtensions;
using PX.Objects.GL;
using AdvancedBudget.CW.Descriptor.Attributes;
using PX.Objects.IN;
using AdvancedBudget.CW.DAC;

namespace AdvancedBudget.CW.DAC
{
    [Serializable]
    [PXCacheName("CWABVariableSubledgerBudgetDetailYCopy")]
    [PXBreakInheritance]
    [PXVirtual]
    public class CWABVariableSubledgerBudgetDetailYCopy : CWABVariableSubledgerBudgetDetailBase
    {
        #region VariableBudgetId

        /// <summary>
        /// Taken from the current parent CWABVariableSubledgerBudget's ID, so rows must be inserted
        /// while a parent is current.
        /// </summary>
        [PXDBGuid(false, IsKey = true)]
        [PXDBDefault(typeof(CWABVariableSubledgerBudget.variableSubledgerBudgetID))]
        [PXUIField(Enabled = false, Visible = false)]
        public override Guid? VariableBudgetId { get; set; }
        public abstract class variableBudgetId : PX.Data.BQL.BqlGuid.Field<variableBudgetId> { }

        #endregion

        #region LineNbr

        /// <summary>
        /// PXLineNbr increments the parent's yLineDetailCount and assigns the new value, so with a
        /// count of 4 the next inserted line gets 5.
        /// </summary>
        [PXDBInt(IsKey = true)]
        [PXLineNbr(typeof(CWABVariableSubledgerBudget.yLineDetailCount))]
        [PXUIField(DisplayName = "Line Nbr.", Enabled = false)]
        public override Int32? LineNbr { get; set; }
        public abstract class lineNbr : PX.Data.BQL.BqlInt.Field<lineNbr> { }

        #endregion

        #region VariableBudgetDetailId

        [PXDBGuidNotNull(IsKey = true)]
        [PXUIField(Enabled = false, Visible = false)]
        public override Guid? VariableBudgetDetailId { get; set; }
        public abstract class variableBudgetDetailId : PX.Data.BQL.BqlGuid.Field<variableBudgetDetailId> { }

        #endregion

        #region VariableBudgetType

        /// <summary>
        /// Defaults to the varY constant of CWABVariableBudgetTypeAttribute, so new rows get that
        /// type without input.
        /// </summary>
        [PXDBString(1, IsFixed = true)]
        [CWABVariableBudgetType]
        [PXUIField(DisplayName = "Variable Budget Type", Enabled = false, Visible = false)]
        [PXDefault(typeof(CWABVariableBudgetTypeAttribute.varY))]
        public override string VariableBudgetType { get; set; }
        public abstract class variableBudgetType : PX.Data.BQL.BqlString.Field<variableBudgetType> { }

        #endregion

        #region VariableAssumptionId

        [PXDBInt]
        [PXUIField(DisplayName = "Code", Enabled = false)]
        [PXSelector(
            typeof(Search<CWABVariableAssumption.assumptionId>),
            SubstituteKey = typeof(CWABVariableAssumption.code),
            DescriptionField = typeof(CWABVariableAssumption.description)
        )]
        public override int? VariableAssumptionId { get; set; }
        public abstract class variableAssumptionId : PX.Data.BQL.BqlInt.Field<variableAssumptionId> { }

        #endregion

        #region VarAssumptionType

        /// <summary>
        /// Recalculated from the selected assumption's type whenever VariableAssumptionId changes.
        /// Description and DecimalPlaces follow the same way but are unbound fields.
        /// </summary>
        [PXDBString(3, IsFixed = true)]
        [PXUIField(DisplayName = "Type", Enabled = false)]
        [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.type>))]
        public override string VarAssumptionType { get; set; }
        public abstract class varAssumptionType : PX.Data.BQL.BqlString.Field<varAssumptionType> { }

        #endregion

        #region Description

        [PXString(60, IsFixed = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Description", Enabled = false)]
        [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.description>))]
        public override string Description { get; set; }
        public abstract class description : PX.Data.BQL.BqlString.Field<description> { }

        #endregion

        #region DecimalPlaces

        [PXInt]
        [PXUIField(DisplayName = "Decimal Places", Enabled = false)]
        [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.decimalPlaces>))]
        public override int? DecimalPlaces { get; set; }
        public abstract class decimalPlaces : PX.Data.BQL.BqlInt.Field<decimalPlaces> { }

        #endregion

        #region InventoryId

        [Inventory(Enabled = false)]
        public override int? InventoryId { get; set; }
        public abstract class inventoryId : PX.Data.BQL.BqlInt.Field<inventoryId> { }

        #endregion

        #region BudgetGroupId

        [PXDBInt]
        [PXSelector(
            typeof(Search<CWABBudgetGroup.groupID>), 
            SubstituteKey = typeof(CWABBudgetGroup.groupCD), 
            DescriptionField = typeof(CWABBudgetGroup.descr))]
        [PXUIField(DisplayName = "Budget Group", Enabled = false)]
        public override int? BudgetGroupId { get; set; }
        public abstract class budgetGroupId : PX.Data.BQL.BqlInt.Field<budgetGroupId> { }

        #endregion

        #region BudgetSubGroupId

        /// <summary>
        /// PXDefault with no value leaves the field empty but requires it on save. The selector
        /// lists only subgroups of the current budget group, and the Default formula re-defaults
        /// the subgroup whenever the budget group changes, so a subgroup from another group cannot
        /// remain.
        /// </summary>
        [PXDBInt]
        [PXDefault]
        [PXSelector(
            typeof(
                Search<CWABBudgetSubGroup.subGroupID, Where<CWABBudgetSubGroup.budgetGroupID, Equal<Current<budgetGroupId>>>>),
            SubstituteKey = typeof(CWABBudgetSubGroup.subGroupCD),
            DescriptionField = typeof(CWABBudgetSubGroup.descr)
        )]
        [PXUIField(DisplayName = "Budget Subgroup", Enabled = false)]
        [PXFormula(typeof(Default<budgetGroupId>))]
        public override int? BudgetSubGroupId { get; set; }
        public abstract class budgetSubGroupId : PX.Data.BQL.BqlInt.Field<budgetSubGroupId> { }

        #endregion

        #region AccountId

        /// <summary>
        /// Lists only accounts the current user can access whose CWABAccountExt subledger type
        /// equals the variable constant.
        /// </summary>
        [Account(null, typeof(
            Search<Account.accountID,
                Where2<
                    Match<Current<AccessInfo.userName>>,
                    And<Where<CWABAccountExt.usrCWABBudgetSubledgerType,
                        Equal<CWABBudgetSubledgerTypeAttribute.variable>>>>>),
                    DescriptionField = typeof(Account.description), DisplayName = "Account", Enabled = false)]
        public override int? AccountId { get; set; }
        public abstract class accountId : PX.Data.BQL.BqlInt.Field<accountId> { }

        #endregion

        #region SubaccountId

        /// <summary>
        /// Rejects a subaccount whose Active flag is not true, showing the message with the
        /// subaccount in place of {0}.
        /// </summary>
        [PXRestrictor(typeof(Where<Sub.active, Equal<True>>), "Subaccount {0} is inactive.")]
        [SubAccount(Visibility = PXUIVisibility.Dynamic, Enabled = false)]
        public override int? SubaccountId { get; set; }
        public abstract class subaccountId : PX.Data.BQL.BqlInt.Field<subaccountId> { }

        #endregion

        #region BranchId

        /// <summary>
        /// Defaults from the parent budget's branchId, and PersistingCheck.Nothing lets a row save
        /// with no branch.
        /// </summary>
        [Branch(typeof(CWABVariableSubledgerBudget.branchId), null, true, true, true, 
            Enabled = false, PersistingCheck = PXPersistingCheck.Nothing)]
        public override int? BranchId { get; set; }
        public abstract class branchId : PX.Data.BQL.BqlInt.Field<branchId> { }

        #endregion

        #region Amount
        /// <summary>
        /// Holds the amount as text of up to 255 characters rather than as a number.
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Amount", Enabled = false)]
        public override string Amount { get; set; }
        public abstract class amount : PX.Data.BQL.BqlString.Field<amount> { }
        #endregion
    }
}
