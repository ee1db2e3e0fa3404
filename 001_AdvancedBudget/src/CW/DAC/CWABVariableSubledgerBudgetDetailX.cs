/*
 * Defines one detail row of a variable subledger budget of the "X" variable budget type, as a
 * PX.Data cache type mapped to the table of its base class. Rows are children of
 * CWABVariableSubledgerBudget, matched by budget GUID and only while the row's own type is varX.
 * Picking an assumption fills its type, description and decimal places through selector formulas.
 * Picking a budget group re-defaults the subgroup. An optional origin detail reference fills
 * origin budget, type and line fields the same way. The amount and the twelve period values are
 * stored as strings of up to 255 characters.
 */
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.GL.CacheExtensions;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.GL;
using PX.Objects.IN;
using System;

namespace AdvancedBudget.CW.DAC
{
    /// <summary>
    /// PXBreakInheritance makes the framework handle this as a cache type of its own rather than as
    /// CWABVariableSubledgerBudgetDetailBase. That is why every field class below is redeclared
    /// with new and every property is overridden with its own attributes.
    /// </summary>
    [Serializable()]
    [PXPrimaryGraph(typeof(CWABVariableSubledgerBudgetEntry))]
    [PXCacheName("CWABVariableSubledgerBudgetDetailX")]
    [PXBreakInheritance]
    public class CWABVariableSubledgerBudgetDetailX : CWABVariableSubledgerBudgetDetailBase
    {
        /// <summary>
        /// The primary key uses only variableBudgetDetailId, even though three properties carry
        /// IsKey. Find matches its argument against variableBudgetDetailId, not against the budget
        /// id its parameter name suggests.
        /// </summary>
        public class PK : PrimaryKeyOf<CWABVariableSubledgerBudgetDetailX>.By<variableBudgetDetailId>
        {
            public static CWABVariableSubledgerBudgetDetailX Find(PXGraph graph, Guid? variableBudgetId) => FindBy(graph, variableBudgetId);
        }

        #region KeysRelation
        #region VariableBudgetId
        public new abstract class variableBudgetId : PX.Data.BQL.BqlGuid.Field<variableBudgetId> { }

        /// <summary>
        /// Идентификатор бюджета
        /// </summary>
        [PXDBGuid(false, IsKey = true)]
        [PXDBDefault(typeof(CWABVariableSubledgerBudget.variableSubledgerBudgetID))]
        [PXParent(typeof(Select<CWABVariableSubledgerBudget,
            Where<CWABVariableSubledgerBudget.variableSubledgerBudgetID, 
            Equal<Current<variableBudgetId>>,
                And<Current<variableBudgetType>, Equal<CWABVariableBudgetTypeAttribute.varX>>>>))]
        public override Guid? VariableBudgetId
        {
            get;
            set;
        }
        #endregion

        #region LineNbr
        /// <summary>
        /// Key part that numbers lines within a budget; it is never edited in the UI.
        /// </summary>
        public new abstract class lineNbr : PX.Data.BQL.BqlInt.Field<lineNbr> { }

        /// <summary>
        /// Идентификатор строки
        /// </summary>
        [PXDBInt(IsKey = true)]
        [PXLineNbr(typeof(CWABVariableSubledgerBudget.xLineDetailCount))]
        [PXUIField(DisplayName = "Line Nbr.", Enabled = false)]
        public override int? LineNbr
        {
            get;
            set;
        }
        #endregion

        #region VariableBudgetDetailId
        public new abstract class variableBudgetDetailId : PX.Data.BQL.BqlGuid.Field<variableBudgetDetailId> { }

        /// <summary>
        /// Идентификатор строки бюджета
        /// </summary>
        [PXDBGuidNotNull(IsKey = true)]
        public override Guid? VariableBudgetDetailId
        {
            get;
            set;
        }
        #endregion

        #region VariableBudgetType
        public new abstract class variableBudgetType : PX.Data.BQL.BqlString.Field<variableBudgetType> { }
        /// <summary>
        /// Тип
        /// </summary>
        [PXDBString(1, IsFixed = true)]
        [PXUIField(DisplayName = "Variable Budget Type", Enabled = false, Visible = false)]
        [PXDefault(typeof(CWABVariableBudgetTypeAttribute.varX))]
        [CWABVariableBudgetType]
        public override string VariableBudgetType { get; set; }
        #endregion
        #endregion

        #region AssumptionInfo
        #region VariableAssumptionId
        public new abstract class variableAssumptionId : PX.Data.BQL.BqlInt.Field<variableAssumptionId> { }
        /// <summary>
        /// Идентификатор допущения
        /// </summary>
        [PXDBInt()]
        [PXUIField(DisplayName = "Code")]
        [PXDefault()]
        [PXSelector(typeof(Search<CWABVariableAssumption.assumptionId>), SubstituteKey = typeof(CWABVariableAssumption.code), DescriptionField = typeof(CWABVariableAssumption.description))]
        [PXForeignReference(typeof(FK.VariableAssumption))]
        public override int? VariableAssumptionId { get; set; }
        #endregion

        #region VarAssumptionType
        public new abstract class varAssumptionType : PX.Data.BQL.BqlString.Field<varAssumptionType> { }
        /// <summary>
        /// Тип
        /// </summary>
        [PXDBString(3, IsFixed = true)]
        [PXUIField(DisplayName = "Type", Enabled = false)]
        [PXDefault()]
        [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.type>))]
        public override string VarAssumptionType { get; set; }
        #endregion

        #region Description
        public new abstract class description : PX.Data.BQL.BqlString.Field<description> { }
        /// <summary>
        /// Описание допущения
        /// </summary>
        [PXString(60, IsFixed = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Description", Enabled = false)]
        [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.description>))]
        public override string Description
        {
            get;
            set;
        }

        #endregion

        #region DecimalPlaces
        public new abstract class decimalPlaces : PX.Data.BQL.BqlInt.Field<decimalPlaces> { }
        /// <summary>
        /// Количестов чисел после запятой
        /// </summary>
        [PXInt()]
        [PXUIField(DisplayName = "Decimal Places", Enabled = false)]
        [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.decimalPlaces>))]
        public override int? DecimalPlaces
        {
            get;
            set;
        }
        #endregion
        #endregion  

        #region InventoryId
        public new abstract class inventoryId : PX.Data.BQL.BqlInt.Field<inventoryId> { }

        /// <summary>
        /// Inventory item reference, using the inventory selector and the settings of the Inventory
        /// attribute.
        /// </summary>
        [Inventory]
        public override int? InventoryId
        {
            get;
            set;
        }
        #endregion

        #region BudgetGroupId
        public new abstract class budgetGroupId : PX.Data.BQL.BqlInt.Field<budgetGroupId> { }
        /// <summary>
        /// Идентификатор бюджетной группы
        /// </summary>
        [PXDBInt()]
        [PXUIField(DisplayName = "Budget Group")]
        [PXDefault()]
        [PXSelector(typeof(Search<CWABBudgetGroup.groupID>), SubstituteKey = typeof(CWABBudgetGroup.groupCD), DescriptionField = typeof(CWABBudgetGroup.descr))]
        public override int? BudgetGroupId
        {
            get;
            set;
        }
        #endregion

        #region BudgetSubGroupId
        public new abstract class budgetSubGroupId : PX.Data.BQL.BqlInt.Field<budgetSubGroupId> { }
        /// <summary>
        /// Идентификатор бюджетной подгруппы
        /// </summary>
        [PXDBInt()]
        [PXUIField(DisplayName = "Budget Subgroup")]
        [PXFormula(typeof(Default<budgetGroupId>))]
        [PXDefault(typeof(Search<CWABBudgetSubGroup.subGroupID,
            Where<CWABBudgetSubGroup.budgetGroupID, Equal<Current<CWABVariableSubledgerBudgetDetailX.budgetGroupId>>,
                And<CWABBudgetSubGroup.isDefault, Equal<True>>>>))]
        [PXSelector(typeof(Search<CWABBudgetSubGroup.subGroupID,
            Where<CWABBudgetSubGroup.budgetGroupID, Equal<Current<CWABVariableSubledgerBudgetDetailX.budgetGroupId>>>>),
            SubstituteKey = typeof(CWABBudgetSubGroup.subGroupCD), DescriptionField = typeof(CWABBudgetSubGroup.descr))]
        public override int? BudgetSubGroupId
        {
            get;
            set;
        }
        #endregion
       
        #region AccountId
        public new abstract class accountId : PX.Data.BQL.BqlInt.Field<accountId> { }
        /// <summary>
        /// Идентификатор счета
        /// </summary>
        [Account(
            null,
            typeof(Search<PX.Objects.GL.Account.accountID,
            Where2<Match<Current<AccessInfo.userName>>,
            And<Where<CWABAccountExt.usrCWABBudgetSubledgerType, Equal<CWABBudgetSubledgerTypeAttribute.variable>>>>>),
            DisplayName = "Account",
            DescriptionField = typeof(PX.Objects.GL.Account.description))]
        public override int? AccountId
        {
            get;
            set;
        }
        #endregion

        #region SubaccountId
        public new abstract class subaccountId : PX.Data.BQL.BqlInt.Field<subaccountId> { }
        /// <summary>
        /// Идентификатор субсчета
        /// </summary>
        [SubAccount(Visibility = PXUIVisibility.Dynamic)]
        [PXRestrictor(typeof(Where<PX.Objects.GL.Sub.active, Equal<True>>), "Subaccount {0} is inactive.")]
        public override int? SubaccountId
        {
            get;
            set;
        }
        #endregion

        #region BranchId
        public new abstract class branchId : PX.Data.BQL.BqlInt.Field<branchId> { }

        /// <summary>
        /// The branch is taken from the parent budget's branchId and cannot be edited.
        /// PersistingCheck.Nothing lets the row be saved even when no branch is set.
        /// </summary>
        [PX.Objects.GL.Branch(
        typeof(CWABVariableSubledgerBudget.branchId),
        null, true, true, true, Enabled = false, PersistingCheck = PXPersistingCheck.Nothing)]
        public override int? BranchId
        {
            get;
            set;
        }

        #endregion
        #region Origin Additional Infomration

        public new abstract class originVariableBudgetDetailId : PX.Data.BQL.BqlGuid.Field<originVariableBudgetDetailId> { }

        /// <summary>
        /// Optional link to the detail row this one was derived from. The link can point to a
        /// detail row of any budget type, because the selector searches the base detail class and
        /// lists its budget id, type and line number as columns.
        /// </summary>
        [PXDBGuid(false)]
        [PXSelector(typeof(Search<CWABVariableSubledgerBudgetDetailBase.variableBudgetDetailId>), typeof(CWABVariableSubledgerBudgetDetailBase.variableBudgetId), typeof(CWABVariableSubledgerBudgetDetailBase.variableBudgetType), typeof(CWABVariableSubledgerBudgetDetailBase.lineNbr))]
        [PXForeignReference(typeof(FK.VariableBudgetDetail))]
        public override Guid? OriginVariableBudgetDetailId { get; set; }

        public new abstract class originVariableBudgetId : PX.Data.BQL.BqlGuid.Field<originVariableBudgetId> { }

        /// <summary>
        /// Unbound. The origin budget's GUID is read from the origin detail row through the
        /// selector, then shown by its variableSubledgerBudgetCD and description.
        /// </summary>
        [PXGuid()]
        [PXFormula(typeof(Selector<originVariableBudgetDetailId, CWABVariableSubledgerBudgetDetailBase.variableBudgetId>))]
        [PXUIField(DisplayName = "Origin Variable Budget Id", Enabled = false)]
        [PXSelector(typeof(Search<CWABVariableSubledgerBudget.variableSubledgerBudgetID>), SubstituteKey = typeof(CWABVariableSubledgerBudget.variableSubledgerBudgetCD), DescriptionField = typeof(CWABVariableSubledgerBudget.descr))]
        public override Guid? OriginVariableBudgetId { get; set; }

        public abstract class originVariableBudgetType : PX.Data.BQL.BqlString.Field<originVariableBudgetType>
        {
        }
        /// <summary>
        /// Unbound, hidden copy of the origin detail's budget type, shown with the
        /// CWABVariableBudgetType list.
        /// </summary>
        [PXString()]
        [PXFormula(typeof(Selector<originVariableBudgetDetailId, CWABVariableSubledgerBudgetDetailBase.variableBudgetType>))]
        [PXUIField(DisplayName = "Origin Variable Budget Type", Visible = false, Enabled = false)]
        [CWABVariableBudgetType]
        public virtual string OriginVariableBudgetType { get; set; }

        public abstract class originLineNbr : PX.Data.BQL.BqlInt.Field<lineNbr>
        {
        }
        /// <summary>
        /// Unbound, hidden copy of the origin detail's line number, filled from the origin detail
        /// row through the selector.
        /// </summary>
        [PXInt()]
        [PXFormula(typeof(Selector<originVariableBudgetDetailId, CWABVariableSubledgerBudgetDetailBase.lineNbr>))]
        [PXUIField(DisplayName = "Origin Line Nbr.", Visible = false, Enabled = false)]
        public virtual int? OriginLineNbr { get; set; }
        #endregion

        #region Amount
        public new abstract class amount : PX.Data.BQL.BqlString.Field<amount> { }

        /// <summary>
        /// The amount is kept as text of up to 255 characters and is read-only in the UI. No
        /// numeric type or precision is applied to it.
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Amount", Enabled = false)]
        public override string Amount
        {
            get;
            set;
        }
        #endregion

        #region Period1
        public new abstract class period1 : PX.Data.BQL.BqlString.Field<period1> { }


        /// <summary>
        /// Period1 through Period12 share one pattern. Each is an editable database string of up to
        /// 255 characters, holding the value for one period of the budget.
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 1")]
        public override string Period1
        {
            get;
            set;
        }
        #endregion

        #region Period2
        public new abstract class period2 : PX.Data.BQL.BqlString.Field<period2> { }

        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 2")]
        public override string Period2
        {
            get;
            set;
        }
        #endregion

        #region Period3
        public new abstract class period3 : PX.Data.BQL.BqlString.Field<period3> { }


        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 3")]
        public override string Period3
        {
            get;
            set;
        }
        #endregion

        #region Period4
        public new abstract class period4 : PX.Data.BQL.BqlString.Field<period4> { }


        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 4")]
        public override string Period4
        {
            get;
            set;
        }
        #endregion

        #region Period5
        public new abstract class period5 : PX.Data.BQL.BqlString.Field<period5> { }


        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 5")]
        public override string Period5
        {
            get;
            set;
        }
        #endregion

        #region Period6
        public new abstract class period6 : PX.Data.BQL.BqlString.Field<period6> { }


        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 6")]
        public override string Period6
        {
            get;
            set;
        }
        #endregion

        #region Period7
        public new abstract class period7 : PX.Data.BQL.BqlString.Field<period7> { }


        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 7")]
        public override string Period7
        {
            get;
            set;
        }
        #endregion

        #region Period8
        public new abstract class period8 : PX.Data.BQL.BqlString.Field<period8> { }


        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 8")]
        public override string Period8
        {
            get;
            set;
        }
        #endregion

        #region Period9
        public new abstract class period9 : PX.Data.BQL.BqlString.Field<period9> { }

        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 9")]
        public override string Period9
        {
            get;
            set;
        }
        #endregion

        #region Period10
        public new abstract class period10 : PX.Data.BQL.BqlString.Field<period10> { }

        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 10")]
        public override string Period10
        {
            get;
            set;
        }
        #endregion

        #region Period11
        public new abstract class period11 : PX.Data.BQL.BqlString.Field<period11> { }

        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 11")]
        public override string Period11
        {
            get;
            set;
        }
        #endregion

        #region Period12
        public new abstract class period12 : PX.Data.BQL.BqlString.Field<period12> { }

        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 12")]
        public override string Period12
        {
            get;
            set;
        }
        #endregion

        #region FK
        /// <summary>
        /// Foreign keys declared for this row, used by the PXForeignReference attributes above.
        /// </summary>
        public static class FK
        {
            /// <summary>
            /// Maps variableAssumptionId to the primary key of CWABVariableAssumption.
            /// </summary>
            public class VariableAssumption : CWABVariableAssumption.PK.ForeignKeyOf<CWABVariableSubledgerBudgetDetailX>.By<variableAssumptionId> { }
            /// <summary>
            /// Maps originVariableBudgetDetailId to variableBudgetDetailId of the base detail
            /// class. Through that key, a row of any budget type can be the origin.
            /// </summary>
            public class VariableBudgetDetail : PrimaryKeyOf<CWABVariableSubledgerBudgetDetailBase>.By<CWABVariableSubledgerBudgetDetailBase.variableBudgetDetailId>.ForeignKeyOf<CWABVariableSubledgerBudgetDetailX>.By<originVariableBudgetDetailId> { }
        }
        #endregion
    }
}
