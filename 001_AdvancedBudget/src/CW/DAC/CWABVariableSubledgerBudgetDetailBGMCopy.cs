/*
 * Declares a read-only row type for the budget matrix grid that overrides the base detail type's
 * key, assumption, account, branch and amount fields. Each BQL field class is redeclared with new,
 * so selectors and formulas written against this type use its own cache rather than the base
 * type's. PXBreakInheritance keeps the framework from treating it as the base DAC, and PXVirtual
 * leaves it without a table of its own. New rows default to the BGM budget type and take their
 * budget ID, line number and branch from the current CWABVariableSubledgerBudget. Type,
 * description and decimal places are pulled from whichever assumption VariableAssumptionId
 * selects.
 */
using System;
using PX.Data;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.GL.CacheExtensions;
using PX.Objects.GL;
using PX.Data.BQL;
using PX.Objects.IN;

namespace AdvancedBudget.CW.DAC
{
    /// <summary>
    /// This is a copy of <see cref="CWABVariableSubledgerBudgetDetailB"/> DAC used exclusively for the budget matrix grid
    /// <para/>Do NOT change anything within this DAC
    /// <para/>External changes must be made instead in the main DAC <see cref="CWABVariableSubledgerBudgetDetailBase"/>
    /// </summary>
    [Serializable]
    [PXCacheName("CWABVariableSubledgerBudgetDetailBGMCopy")]
    [PXBreakInheritance]
    [PXVirtual]
    public class CWABVariableSubledgerBudgetDetailBGMCopy : CWABVariableSubledgerBudgetDetailBase
    {
        #region VariableBudgetId
        /// <summary>
        /// Variable budget identifier
        /// </summary>
        [PXDBGuid(IsKey = true)]
        [PXDBDefault(typeof(CWABVariableSubledgerBudget.variableSubledgerBudgetID))]
        [PXUIField(Enabled = false, Visible = false)]
        public override Guid? VariableBudgetId { get; set; }
        /// <summary>
        /// One of three IsKey fields, with LineNbr and VariableBudgetDetailId. PXDBDefault copies
        /// variableSubledgerBudgetID from the current CWABVariableSubledgerBudget into each new
        /// row.
        /// </summary>
        public new abstract class variableBudgetId : BqlGuid.Field<variableBudgetId> { }

        #endregion

        #region LineNbr

        /// <summary>
        /// Line nbr.
        /// </summary>
        [PXDBInt(IsKey = true)]
        [PXLineNbr(typeof(CWABVariableSubledgerBudget.mLineDetailCount))]
        [PXUIField(DisplayName = "Line Nbr.", Enabled = false)]
        public override int? LineNbr { get; set; }
        /// <summary>
        /// PXLineNbr numbers new rows from the parent's mLineDetailCount counter. The Actuals copy
        /// uses pLineDetailCount instead, so rows in the two grids are numbered independently.
        /// </summary>
        public new abstract class lineNbr : BqlInt.Field<lineNbr> { }

        #endregion


        #region VariableBudgetDetailId
        /// <summary>
        /// Variable budget detail identifier
        /// </summary>
        [PXDBGuidNotNull(IsKey = true)]
        [PXUIField(Enabled = false, Visible = false)]
        public override Guid? VariableBudgetDetailId { get; set; }
        /// <summary>
        /// Declares no default of its own; the only attributes are PXDBGuidNotNull and a hidden,
        /// disabled UI field.
        /// </summary>
        public new abstract class variableBudgetDetailId : BqlGuid.Field<variableBudgetDetailId> { }

        #endregion

        #region VariableBudgetType
        /// <summary>
        /// Variable budget type
        /// </summary>
        [PXDBString(1, IsFixed = true)]
        [CWABVariableBudgetType]
        [PXUIField(DisplayName = "Variable Budget Type", Enabled = false, Visible = false)]
        [PXDefault(typeof(CWABVariableBudgetTypeAttribute.bGM))]
        public override string VariableBudgetType { get; set; }
        /// <summary>
        /// New rows default to the BGM constant of CWABVariableBudgetTypeAttribute, stored in a
        /// fixed one-character column.
        /// </summary>
        public new abstract class variableBudgetType : BqlString.Field<variableBudgetType> { }

        #endregion

        #region VariableAssumptionId
        /// <summary>
        /// Variable assumption identifier
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Code", Enabled = false)]
        [PXSelector(typeof(
           Search<CWABVariableAssumption.assumptionId>),
            SubstituteKey = typeof(CWABVariableAssumption.code),
            DescriptionField = typeof(CWABVariableAssumption.description))]
        public override int? VariableAssumptionId { get; set; }
        /// <summary>
        /// The selector shows the assumption's code in place of its integer ID, with its
        /// description alongside. The three formula fields below read from the assumption chosen
        /// here, so changing it recomputes them.
        /// </summary>
        public new abstract class variableAssumptionId : BqlInt.Field<variableAssumptionId> { }

        #endregion

        #region VarAssumptionType
        /// <summary>
        /// Variable assumption type
        /// </summary>
        [PXDBString(3, IsFixed = true)]
        [PXUIField(DisplayName = "Type", Enabled = false)]
        [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.type>))]
        public override string VarAssumptionType { get; set; }
        /// <summary>
        /// Stored in the database, but PXFormula recomputes it from the selected assumption's type.
        /// A value written directly is replaced when VariableAssumptionId changes.
        /// </summary>
        public new abstract class varAssumptionType : BqlString.Field<varAssumptionType> { }

        #endregion

        #region Description
        /// <summary>
        /// Description
        /// </summary>
        [PXString(60, IsUnicode = true, IsFixed = true)]
        [PXUIField(DisplayName = "Description", Enabled = false)]
        [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.description>))]
        public override string Description { get; set; }
        /// <summary>
        /// Unbound (PXString), so it is never saved. The formula fills it from the assumption's
        /// description, and it has no value while no assumption is selected.
        /// </summary>
        public new abstract class description : BqlString.Field<description> { }

        #endregion

        #region DecimalPlaces
        /// <summary>
        /// Decimal places
        /// </summary>
        [PXInt]
        [PXUIField(DisplayName = "Decimal Places", Enabled = false)]
        [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.decimalPlaces>))]
        public override int? DecimalPlaces { get; set; }
        /// <summary>
        /// Also unbound. It is filled by formula from the assumption's decimalPlaces and has no
        /// value without an assumption.
        /// </summary>
        public new abstract class decimalPlaces : BqlInt.Field<decimalPlaces> { }

        #endregion

        #region InventoryId
        /// <summary>
        /// Inventory identifier (when appicable)
        /// </summary>
        [Inventory(Enabled = false, Visible = false)]
        public override int? InventoryId { get; set; }
        /// <summary>
        /// Hidden and disabled; the Inventory attribute supplies the lookup, and nothing on this
        /// DAC defaults the value.
        /// </summary>
        public new abstract class inventoryId : BqlInt.Field<inventoryId> { }

        #endregion

        #region BudgetGroupId
        /// <summary>
        /// Budget group identifier
        /// </summary>
        [PXDBInt]
        [PXSelector(typeof(
            Search<CWABBudgetGroup.groupID>),
            SubstituteKey = typeof(CWABBudgetGroup.groupCD),
            DescriptionField = typeof(CWABBudgetGroup.descr)
            )]
        [PXDefault]
        [PXUIField(DisplayName = "Budget Group", Enabled = false)]
        public override int? BudgetGroupId { get; set; }
        /// <summary>
        /// PXDefault names no source, so the group must be set by code before saving; a null value
        /// fails the persisting check. The selector shows groupCD and descr in place of the integer
        /// groupID.
        /// </summary>
        public new abstract class budgetGroupId : BqlInt.Field<budgetGroupId> { }

        #endregion

        #region BudgetSubgroupId
        /// <summary>
        /// Budget sub-group identifier
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Budget Subgroup", Enabled = false, Visible = false)]
        public override int? BudgetSubGroupId { get; set; }
        public new abstract class budgetSubGroupId : BqlInt.Field<budgetSubGroupId> { }

        #endregion

        #region AccountId
        /// <summary>
        /// Account identifier
        /// </summary>
        [Account(null,
            typeof(Search<Account.accountID,
                Where2<Match<Current<AccessInfo.userName>>,
                And<Where<CWABAccountExt.usrCWABBudgetSubledgerType,
                    Equal<CWABBudgetSubledgerTypeAttribute.variable>>>>>),
            DescriptionField = typeof(Account.description),
            DisplayName = "Account",
            Enabled = false,
            Visible = false)]
        public override int? AccountId { get; set; }
        /// <summary>
        /// The account lookup lists only accounts the current user may access (Match on
        /// AccessInfo.userName) whose usrCWABBudgetSubledgerType equals the variable constant.
        /// </summary>
        public new abstract class accountId : BqlInt.Field<accountId> { }

        #endregion

        #region SubaccountId

        /// <summary>
        /// Sub Account.
        /// </summary>
        [SubAccount(Visibility = PXUIVisibility.Dynamic, Required = true, Enabled = false, Visible = false)]
        [PXRestrictor(typeof(Where<PX.Objects.GL.Sub.active, Equal<True>>), "Subaccount {0} is inactive.")]
        public override int? SubaccountId { get; set; }
        /// <summary>
        /// Marked Required. The restrictor rejects a subaccount whose active flag is not true,
        /// putting the subaccount into {0} of the message.
        /// </summary>
        public new abstract class subaccountId : BqlInt.Field<subaccountId> { }

        #endregion

        #region BranchId
        /// <summary>
        /// Branch identifier
        /// </summary>
        [Branch(typeof(CWABVariableSubledgerBudget.branchId), Enabled = false, PersistingCheck = PXPersistingCheck.Nothing)]
        public override int? BranchId { get; set; }
        /// <summary>
        /// Defaults from the parent budget's branchId. PersistingCheck.Nothing lets a row be saved
        /// with no branch.
        /// </summary>
        public new abstract class branchId : BqlInt.Field<branchId> { }

        #endregion

        #region Amount
        /// <summary>
        /// Amount
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Amount", Enabled = false)]
        public override string Amount { get; set; }
        /// <summary>
        /// Stored as a string of up to 255 characters rather than a number; nothing on this DAC
        /// parses or formats it.
        /// </summary>
        public new abstract class amount : BqlString.Field<amount> { }

        #endregion
    }
}
