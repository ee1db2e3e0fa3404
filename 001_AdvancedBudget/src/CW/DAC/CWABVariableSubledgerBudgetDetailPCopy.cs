/*
 * Defines a read-only copy of a variable subledger budget detail line that is tied to its parent
 * CWABVariableSubledgerBudget. The class is marked virtual, so its rows live only in the cache and
 * are not saved to a table of their own. It overrides every base field, and each UI field is
 * disabled, most of them hidden. Three keys identify a row: the parent budget GUID, a line number
 * taken from the parent's counter, and a detail GUID.
 */
using PX.Data;
using PX.Data.BQL;
using System;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.GL.CacheExtensions;
using PX.Objects.IN;
using PX.Objects.GL;
using PX.Data.BQL.Fluent;

namespace AdvancedBudget.CW.DAC
{
    /// <summary>
    /// Breaking inheritance gives this type its own cache, so these copies do not mix with rows of
    /// the base detail class.
    /// </summary>
    [Serializable]
    [PXCacheName("CWABVariableSubledgerBudgetDetailPCopy")]
    [PXBreakInheritance]
    [PXVirtual]
    public class CWABVariableSubledgerBudgetDetailPCopy : CWABVariableSubledgerBudgetDetailBase
    {
        #region VariableBudgetId
        public abstract class variableBudgetId : BqlGuid.Field<variableBudgetId> { }

        /// <summary>
        /// Passing false stops the GUID attribute from generating a new value on insert. The
        /// PXDBDefault then copies variableSubledgerBudgetID from the current parent, so the row is
        /// linked to its budget.
        /// </summary>
        [PXDBGuid(false, IsKey = true)]
        [PXDBDefault(typeof(CWABVariableSubledgerBudget.variableSubledgerBudgetID))]
        [PXUIField(Enabled = false, Visible = false)]
        public override Guid? VariableBudgetId
        {
            get;
            set;
        }
        #endregion

        #region LineNbr
        public abstract class lineNbr : BqlInt.Field<lineNbr> { }

        /// <summary>
        /// PXLineNbr raises the parent's pLineDetailCount on each insert and assigns the new value.
        /// For example, if the counter is 4, the next row gets 5. Numbers come from that counter,
        /// not from counting rows.
        /// </summary>
        [PXDBInt(IsKey = true)]
        [PXLineNbr(typeof(CWABVariableSubledgerBudget.pLineDetailCount))]
        [PXUIField(DisplayName = "Line Nbr.", Enabled = false)]
        public override int? LineNbr
        {
            get;
            set;
        }
        #endregion

        #region VariableBudgetDetailId
        public abstract class variableBudgetDetailId : BqlGuid.Field<variableBudgetDetailId> { }

        /// <summary>
        /// This is the third key part, so a copy is unique only by the parent GUID, line number and
        /// this GUID together.
        /// </summary>
        [PXDBGuidNotNull(IsKey = true)]
        [PXUIField(Enabled = false, Visible = false)]
        public override Guid? VariableBudgetDetailId
        {
            get;
            set;
        }
        #endregion

        #region VariableBudgetType
        public abstract class variableBudgetType : BqlString.Field<variableBudgetType> { }

        /// <summary>
        /// New rows default to the projection type, stored as one fixed character.
        /// </summary>
        [PXDBString(1, IsFixed = true)]
        [CWABVariableBudgetType]
        [PXUIField(DisplayName = "Variable Budget Type", Enabled = false, Visible = false)]
        [PXDefault(typeof(CWABVariableBudgetTypeAttribute.projection))]
        public override string VariableBudgetType
        {
            get;
            set;
        }
        #endregion

        #region VariableAssumptionId
        public abstract class variableAssumptionId : BqlInt.Field<variableAssumptionId> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Code", Enabled = false, Visible = false)]
        public override int? VariableAssumptionId
        {
            get;
            set;
        }
        #endregion

        #region VarAssumptionType
        public abstract class varAssumptionType : BqlString.Field<varAssumptionType> { }

        /// <summary>
        /// When the stored value is empty, the unbound default fills in the currency assumption
        /// type.
        /// </summary>
        [PXDBString(3, IsFixed = true)]
        [PXUIField(DisplayName = "Type", Enabled = false, Visible = false)]
        [PXUnboundDefault(typeof(CWABVaribleAssumptionTypeAttribute.currency))]
        public override string VarAssumptionType
        {
            get;
            set;
        }
        #endregion

        #region Description
        public abstract class description : BqlString.Field<description> { }

        /// <summary>
        /// Description is unbound and has no column, so any value it shows must be set by code when
        /// the row is built.
        /// </summary>
        [PXString(60, IsUnicode = true, IsFixed = true)]
        [PXUIField(DisplayName = "Description", Enabled = false, Visible = false)]
        public override String Description
        {
            get;
            set;
        }
        #endregion

        #region DecimalPlaces
        public abstract class decimalPlaces : BqlInt.Field<decimalPlaces> { }

        /// <summary>
        /// DecimalPlaces is also unbound and is not stored.
        /// </summary>
        [PXInt]
        [PXUIField(DisplayName = "Decimal Places", Enabled = false, Visible = false)]
        public override int? DecimalPlaces
        {
            get;
            set;
        }
        #endregion

        #region InventoryID
        public abstract class inventoryId : BqlInt.Field<inventoryId> { }

        [Inventory(Enabled = false, Visible = false)]
        public override Int32? InventoryId
        {
            set;
            get;
        }
        #endregion

        #region Budget Group
        public abstract class budgetGroupId : BqlInt.Field<budgetGroupId> { }

        /// <summary>
        /// The selector keeps the group ID but shows groupCD and the group description to the user.
        /// </summary>
        [PXDBInt]
        [PXSelector(typeof(Search<CWABBudgetGroup.groupID>), SubstituteKey = typeof(CWABBudgetGroup.groupCD), DescriptionField = typeof(CWABBudgetGroup.descr))]
        [PXUIField(DisplayName = "Budget Group", Enabled = false)]
        public override int? BudgetGroupId
        {
            get;
            set;
        }
        #endregion

        #region Budget SubGroup
        public abstract class budgetSubGroupId : BqlInt.Field<budgetSubGroupId> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Budget Subgroup", Enabled = false, Visible = false)]
        public override int? BudgetSubGroupId
        {
            get;
            set;
        }
        #endregion

        #region Account
        public abstract class accountId : BqlInt.Field<accountId> { }

        /// <summary>
        /// Only accounts the current user may access and whose subledger type extension is variable
        /// can be chosen.
        /// </summary>
        [Account(null, typeof(Search<Account.accountID
                                    , Where2<Match<Current<AccessInfo.userName>>
                                    , And<Where<CWABAccountExt.usrCWABBudgetSubledgerType, Equal<CWABBudgetSubledgerTypeAttribute.variable>>>>>),
                 DisplayName = "Account", Enabled = false, Visible = false, DescriptionField = typeof(Account.description))]
        public override int? AccountId
        {
            get;
            set;
        }
        #endregion

        #region Subaccount
        public abstract class subaccountId : BqlInt.Field<subaccountId> { }

        /// <summary>
        /// The restrictor rejects an inactive subaccount and puts its value into the message.
        /// </summary>
        [SubAccount(Visibility = PXUIVisibility.Dynamic, Enabled = false, Visible = false)]
        [PXRestrictor(typeof(Where<Sub.active, Equal<True>>), "Subaccount {0} is inactive.")]
        public override Int32? SubaccountId { get; set; }
        #endregion

        #region BranchID
        public abstract class branchId : BqlInt.Field<branchId> { }

        /// <summary>
        /// The branch defaults from the parent budget's branchId. PersistingCheck.Nothing lets a
        /// row save with no branch.
        /// </summary>
        [Branch(typeof(CWABVariableSubledgerBudget.branchId), null, true, true, true, Enabled = false, PersistingCheck = PXPersistingCheck.Nothing)]
        public override Int32? BranchId
        {
            set;
            get;
        }
        #endregion

        #region Amount
        /// <summary>
        /// Amount is kept as a string of up to 255 characters, not as a decimal. Any numeric
        /// meaning depends on code that reads it.
        /// </summary>
        public abstract class amount : BqlString.Field<amount> { }

        [PXDBString(255)]
        [PXUIField(DisplayName = "Amount", Enabled = false)]
        public override string Amount
        {
            get;
            set;
        }
        #endregion
    }
}
