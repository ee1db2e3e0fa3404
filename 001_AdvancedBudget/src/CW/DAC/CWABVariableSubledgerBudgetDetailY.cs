/*
 * Defines the Y-type detail line of a variable subledger budget as a database-mapped record. Its
 * behavior comes from field attributes layered over CWABVariableSubledgerBudgetDetailBase. Each
 * row belongs to a CWABVariableSubledgerBudget header through VariableBudgetId, and takes its line
 * number from the header's yLineDetailCount and its branch from the header's branchId. Choosing a
 * variable assumption fills type, description and decimal places from that assumption, and
 * choosing a budget group resets the subgroup to that group's default. A row can point to another
 * detail through OriginVariableBudgetDetailId, from which its origin budget, type and line number
 * are read, and its amount and twelve period values are stored as text.
 */
using System;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.CR;
using PX.Objects.GL;
using PX.TM;
using PX.Objects.IN;
using PX.Objects.CM;
using PX.Objects.AR;
using PX.Objects.EP;
using AdvancedBudget.CW.Descriptor.Attributes;
using PX.Objects;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.GL;
using AdvancedBudget.GL.CacheExtensions;

namespace AdvancedBudget.CW.DAC
{
    /// <summary>
    /// The class attributes name the cache, make CWABVariableSubledgerBudgetEntry the graph that
    /// opens these rows, and through PXBreakInheritance give the record its own cache apart from
    /// CWABVariableSubledgerBudgetDetailBase. The PXParent query on VariableBudgetId also requires
    /// the current row's variableBudgetType to equal varY, so the header link applies only to rows
    /// tagged Y, which is why VariableBudgetType defaults to varY. PXLineNbr numbers new rows from
    /// the header's yLineDetailCount, so a header whose counter is 3 gives its next Y row LineNbr
    /// 4.
    /// </summary>
    [System.SerializableAttribute()]
    [PXCacheName("CWABVariableSubledgerBudgetDetailY")]
    [PXPrimaryGraph(typeof(CWABVariableSubledgerBudgetEntry))]
    [PXBreakInheritance]
    public class CWABVariableSubledgerBudgetDetailY : CWABVariableSubledgerBudgetDetailBase
    {
        #region FK

        /// <summary>
        /// <inheritdoc cref="CWABVariableSubledgerBudgetDetailBase.VariableBudgetId" path="/summary/*"/>
        /// </summary>
        /// <remarks>
        /// <para>IsKey: <c>true</c></para>
        /// </remarks>
        [PXDBGuid(IsKey = true)]
        [PXParent(typeof(
            SelectFromBase<
                CWABVariableSubledgerBudget, TypeArrayOf<IFbqlJoin>.Empty>
            .Where<CWABVariableSubledgerBudget.variableSubledgerBudgetID
                .IsEqual<variableBudgetId.FromCurrent>
            .And<Current<variableBudgetType>.IsEqual<CWABVariableBudgetTypeAttribute.varY>>>
        ))]
        [PXDBDefault(typeof(CWABVariableSubledgerBudget.variableSubledgerBudgetID))]
        public override Guid? VariableBudgetId { get; set; }

        /// <summary>
        /// <inheritdoc cref="CWABVariableSubledgerBudgetDetailBase.LineNbr" path="/summary/*"/>
        /// </summary>
        /// <remarks>
        /// <para>IsKey: <c>true</c></para>
        /// </remarks>
        [PXDBInt(IsKey = true)]
        [PXLineNbr(typeof(CWABVariableSubledgerBudget.yLineDetailCount))]
        [PXUIField(DisplayName = "Line Nbr.", Enabled = false)]
        public override int? LineNbr { get; set; }

        /// <summary>
        /// <inheritdoc cref="CWABVariableSubledgerBudgetDetailBase.VariableBudgetDetailId" path="/summary/*"/>
        /// </summary>
        /// <remarks>
        /// <para>IsKey: <c>true</c></para>
        /// </remarks>
        [PXDBGuidNotNull(IsKey = true)]
        public override Guid? VariableBudgetDetailId { get; set; }

        /// <summary>
        /// Gets and sets <see cref="CWABVariableSubledgerBudget.VariableBudgetType"/> <br/>
        /// <c><see cref="CWABVariableBudgetTypeAttribute.varY"/></c> - Y <br/>
        /// </summary>
        /// <remarks>
        /// <para>IsKey: <c>false</c></para>
        /// </remarks>
        [PXDBString(1, IsFixed = true)]
        [CWABVariableBudgetType]
        [PXUIField(DisplayName = "Variable Budget Type", Enabled = false, Visible = false)]
        [PXDefault(typeof(CWABVariableBudgetTypeAttribute.varY))]
        public override string VariableBudgetType { get; set; }

        /// <summary>
        /// <inheritdoc cref="CWABVariableAssumptionDetailBase.VariableAssumptionId" path="/summary/*"/>
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Code")]
        [PXSelector(typeof(
            SelectFromBase<CWABVariableAssumption, TypeArrayOf<IFbqlJoin>.Empty>
                .SearchFor<CWABVariableAssumption.assumptionId>
            ),
            SubstituteKey = typeof(CWABVariableAssumption.code),
            DescriptionField = typeof(CWABVariableAssumption.description))]
        [PXDefault]
        [PXForeignReference(typeof(FK.VariableAssumption))]
        public override int? VariableAssumptionId { get; set; }

        /// <summary>
        /// <inheritdoc cref="CWABVariableAssumption.VarAssumptionType" path="/summary/*"/>
        /// </summary>
        [PXDBString(3, IsFixed = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Type", Enabled = false)]
        [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.type>))]
        public override string VarAssumptionType { get; set; }

        /// <summary>
        /// <inheritdoc cref="CWABVariableAssumption.Description" path="/summary/*"/>
        /// </summary>
        [PXString(60, IsFixed = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Description", Enabled = false)]
        [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.description>))]
        public override string Description { get; set; }

        /// <summary>
        /// <inheritdoc cref="CWABVariableAssumption.DecimalPlaces" path="/summary/*"/>
        /// </summary>
        [PXInt]
        [PXUIField(DisplayName = "Decimal Places", Enabled = false)]
        [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.decimalPlaces>))]
        public override int? DecimalPlaces { get; set; }

        /// <summary>
        /// <inheritdoc cref="CWABVariableAssumption.InventoryId" path="/summary/*"/>
        /// </summary>
        [Inventory]
        public override int? InventoryId { get; set; }

        /// <summary>
        /// <inheritdoc cref="CWABVariableAssumptionDetailBase.BudgetGroupId" path="/summary/*"/>
        /// </summary>
        [PXDBInt]
        [PXDefault]
        [PXSelector(typeof(
            SelectFromBase<CWABBudgetGroup, TypeArrayOf<IFbqlJoin>.Empty>
                .SearchFor<CWABBudgetGroup.groupID>
            ),
            SubstituteKey = typeof(CWABBudgetGroup.groupCD),
            DescriptionField = typeof(CWABBudgetGroup.descr))]
        [PXUIField(DisplayName = "Budget Group")]
        public override int? BudgetGroupId { get; set; }

        /// <summary>
        /// <inheritdoc cref="CWABVariableAssumptionDetailBase.BudgetSubGroupId" path="/summary/*"/>
        /// </summary>
        [PXDBInt]
        [PXDefault(typeof(
            Search<CWABBudgetSubGroup.subGroupID,
            Where<CWABBudgetSubGroup.budgetGroupID, Equal<Current<CWABVariableSubledgerBudgetDetailY.budgetGroupId>>,
            And<CWABBudgetSubGroup.isDefault, Equal<True>>>>))]
        [PXSelector(typeof(
            SelectFromBase<CWABBudgetSubGroup, TypeArrayOf<IFbqlJoin>.Empty>
                .Where<CWABBudgetSubGroup.budgetGroupID
                    .IsEqual<budgetGroupId.FromCurrent>>
                .SearchFor<CWABBudgetSubGroup.subGroupID>
            ),
            SubstituteKey = typeof(CWABBudgetSubGroup.subGroupCD),
            DescriptionField = typeof(CWABBudgetSubGroup.descr))]
        [PXUIField(DisplayName = "Budget Subgroup")]
        [PXFormula(typeof(Default<budgetGroupId>))]
        public override int? BudgetSubGroupId { get; set; }

        /// <summary>
        /// <inheritdoc cref="CWABVariableAssumptionDetailBase.AccountId" path="/summary/*"/>
        /// </summary>
        [Account(
            typeof(Search<Account.accountID, Where2<Match<Current<AccessInfo.userName>>, 
                And<Where<CWABAccountExt.usrCWABBudgetSubledgerType, Equal<CWABBudgetSubledgerTypeAttribute.variable>>>>>),
            DescriptionField = typeof(Account.description),
            DisplayName = "Account")]
        public override int? AccountId { get; set; }

        /// <summary>
        /// <inheritdoc cref="CWABVariableAssumptionDetailBase.SubaccountId" path="/summary/*"/>
        /// </summary>
        [SubAccount(Visibility = PXUIVisibility.Dynamic)]
        [PXRestrictor(typeof(Where<Sub.active, Equal<True>>), "Subaccount {0} is inactive.")]
        public override int? SubaccountId { get; set; }

        /// <summary>
        /// <inheritdoc cref="CWABVariableSubledgerBudgetDetailBase.BranchId" path="/summary/*"/>
        /// </summary>
        [Branch(typeof(CWABVariableSubledgerBudget.branchId), 
            useDefaulting: true, Enabled = false, PersistingCheck = PXPersistingCheck.Nothing)]
        public override int? BranchId { get; set; }

        /// <summary>
        /// <inheritdoc cref="CWABVariableBudgetTransactionBase.OriginVariableBudgetDetailId" path="/summary/*"/>
        /// </summary>
        [PXDBGuid]
        [PXSelector(typeof(Search<CWABVariableSubledgerBudgetDetailBase.variableBudgetDetailId>),
            new Type[] { typeof(CWABVariableSubledgerBudgetDetailBase.variableBudgetId), typeof(CWABVariableSubledgerBudgetDetailBase.variableBudgetType), typeof(CWABVariableSubledgerBudgetDetailBase.lineNbr) })]
        [PXForeignReference(typeof(FK.VariableBudgetDetail))]
        public override Guid? OriginVariableBudgetDetailId { get; set; }

        /// <summary>
        /// <inheritdoc cref="CWABVariableSubledgerBudget.VariableSubledgerBudgetCD" path="/summary/*"/>
        /// </summary>
        [PXGuid]
        [PXSelector(typeof(Search<CWABVariableSubledgerBudget.variableSubledgerBudgetID>),
            SubstituteKey = typeof(CWABVariableSubledgerBudget.variableSubledgerBudgetCD),
            DescriptionField = typeof(CWABVariableSubledgerBudget.descr))]
        [PXFormula(typeof(Selector<originVariableBudgetDetailId, CWABVariableSubledgerBudgetDetailBase.variableBudgetId>))]
        [PXUIField(DisplayName = "Origin Variable Budget Id", Enabled = false, Visible = false)]
        public override Guid? OriginVariableBudgetId { get; set; }

        /// <summary>
        /// Gets and sets <see cref="CWABVariableSubledgerBudget.VariableBudgetType"/> <br/>
        /// <c><see cref="CWABVariableBudgetTypeAttribute.varY"/></c> - Y <br/>
        /// </summary>
        [PXString]
        [CWABVariableBudgetType]
        [PXUIField(DisplayName = "Origin Variable Budget Type", Enabled = false, Visible = false)]
        [PXFormula(typeof(Selector<originVariableBudgetDetailId, CWABVariableSubledgerBudgetDetailBase.variableBudgetType>))]
        public override string OriginVariableBudgetType { get; set; }

        /// <summary>
        /// <inheritdoc cref="CWABVariableSubledgerBudgetDetailBase.LineNbr" path="/summary/*"/>
        /// </summary>
        [PXInt]
        [PXUIField(DisplayName = "Origin Line Nbr.", Enabled = false, Visible = false)]
        [PXFormula(typeof(Selector<originVariableBudgetDetailId, CWABVariableSubledgerBudgetDetailBase.lineNbr>))]
        public override int? OriginLineNbr { get; set; }

        /// <summary>
        /// Amount is read-only in the UI and, like the period columns below, is kept as text of up
        /// to 255 characters rather than as a number. Code that totals or compares these values
        /// must parse them itself, and this record applies neither DecimalPlaces nor any conversion
        /// to them.
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Amount", Enabled = false)]
        public override string Amount { get; set; }

        /// <summary>
        /// Period1 through Period12 each map to their own 255-character text column, one value per
        /// period, and unlike Amount they are editable in the UI.
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 1")]
        public override string Period1 { get; set; }

        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 2")]
        public override string Period2 { get; set; }

        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 3")]
        public override string Period3 { get; set; }

        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 4")]
        public override string Period4 { get; set; }

        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 5")]
        public override string Period5 { get; set; }

        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 6")]
        public override string Period6 { get; set; }

        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 7")]
        public override string Period7 { get; set; }

        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 8")]
        public override string Period8 { get; set; }

        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 9")]
        public override string Period9 { get; set; }

        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 10")]
        public override string Period10 { get; set; }

        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 11")]
        public override string Period11 { get; set; }

        /// <summary>
        /// Period12 is the last period column, so the record holds at most twelve per-period
        /// values.
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 12")]
        public override string Period12 { get; set; }

        /// <summary>
        /// Primary key
        /// </summary>
        public class PK : PrimaryKeyOf<CWABVariableSubledgerBudgetDetailY>.By<variableBudgetDetailId>
        {
            /// <summary>
            /// Although three fields carry IsKey, PK lists only variableBudgetDetailId, so FindBy
            /// compares the argument named variableBudgetId with variableBudgetDetailId and returns
            /// the single row with that detail GUID.
            /// </summary>
            public static CWABVariableSubledgerBudgetDetailY Find(PXGraph graph, Guid? variableBudgetId) => FindBy(graph, variableBudgetId);
        }

        /// <summary>
        /// Each field class is redeclared with new so that BQL written against this type, such as
        /// variableBudgetId.FromCurrent in the parent query and Current&lt;budgetGroupId&gt; in the
        /// subgroup default, resolves to this DAC's cache instead of the base DAC.
        /// </summary>
        public new abstract class variableBudgetId : BqlGuid.Field<variableBudgetId> { }
        /// <summary>
        /// lineNbr is filled by PXLineNbr from the header counter and shown read-only, so users
        /// cannot renumber rows by hand.
        /// </summary>
        public new abstract class lineNbr : BqlInt.Field<lineNbr> { }
        /// <summary>
        /// variableBudgetDetailId is the only field of PK, and FK.VariableBudgetDetail joins on it
        /// from the origin side.
        /// </summary>
        public new abstract class variableBudgetDetailId : BqlGuid.Field<variableBudgetDetailId> { }
        /// <summary>
        /// variableBudgetType is the value the parent condition compares with varY, so it must keep
        /// the Y value defaulted on VariableBudgetType for the header link to hold.
        /// </summary>
        public new abstract class variableBudgetType : BqlString.Field<variableBudgetType> { }
        /// <summary>
        /// variableAssumptionId drives the Selector formulas on varAssumptionType, description and
        /// decimalPlaces, and is the field FK.VariableAssumption uses to reach
        /// CWABVariableAssumption.
        /// </summary>
        public new abstract class variableAssumptionId : BqlInt.Field<variableAssumptionId> { }
        public new abstract class varAssumptionType : BqlString.Field<varAssumptionType> { }
        public new abstract class description : BqlString.Field<description> { }
        public new abstract class decimalPlaces : BqlInt.Field<decimalPlaces> { }
        public new abstract class inventoryId : BqlInt.Field<inventoryId> { }
        /// <summary>
        /// budgetGroupId filters the subgroup selector, and through Default&lt;budgetGroupId&gt; a
        /// change of group re-runs the search for that group's subgroup with isDefault set.
        /// </summary>
        public new abstract class budgetGroupId : BqlInt.Field<budgetGroupId> { }
        public new abstract class budgetSubGroupId : BqlInt.Field<budgetSubGroupId> { }
        /// <summary>
        /// accountId only accepts accounts the current user may access through Match and whose
        /// usrCWABBudgetSubledgerType equals the variable subledger type.
        /// </summary>
        public new abstract class accountId : BqlInt.Field<accountId> { }
        /// <summary>
        /// subaccountId is restricted to active subaccounts, and an inactive one is rejected with a
        /// message that puts the subaccount in place of {0}.
        /// </summary>
        public new abstract class subaccountId : BqlInt.Field<subaccountId> { }
        /// <summary>
        /// branchId defaults from the header's branchId and is disabled, while PersistingCheck
        /// Nothing lets a row be saved even when no branch was found.
        /// </summary>
        public new abstract class branchId : BqlInt.Field<branchId> { }
        /// <summary>
        /// originVariableBudgetDetailId feeds the three origin formulas below it, each reading one
        /// column of the referenced CWABVariableSubledgerBudgetDetailBase row through its selector,
        /// so the origin budget, type and line number change whenever this reference changes.
        /// </summary>
        public new abstract class originVariableBudgetDetailId : BqlGuid.Field<originVariableBudgetDetailId> { }
        /// <summary>
        /// originVariableBudgetId is unbound, recomputed from the origin detail each time, and
        /// displayed through its selector by the header's variableSubledgerBudgetCD and descr.
        /// </summary>
        public new abstract class originVariableBudgetId : BqlGuid.Field<originVariableBudgetId> { }
        public new abstract class originVariableBudgetType : BqlString.Field<originVariableBudgetType> { }
        public new abstract class originLineNbr : BqlInt.Field<originLineNbr> { }
        /// <summary>
        /// amount and the period classes are BqlString fields, matching their string properties, so
        /// any BQL comparison or ordering on them is textual, not numeric.
        /// </summary>
        public new abstract class amount : BqlString.Field<amount> { }
        public new abstract class period1 : BqlString.Field<period1> { }
        public new abstract class period2 : BqlString.Field<period2> { }
        public new abstract class period3 : BqlString.Field<period3> { }
        public new abstract class period4 : BqlString.Field<period4> { }
        public new abstract class period5 : BqlString.Field<period5> { }
        public new abstract class period6 : BqlString.Field<period6> { }
        public new abstract class period7 : BqlString.Field<period7> { }
        public new abstract class period8 : BqlString.Field<period8> { }
        public new abstract class period9 : BqlString.Field<period9> { }
        public new abstract class period10 : BqlString.Field<period10> { }
        public new abstract class period11 : BqlString.Field<period11> { }
        public new abstract class period12 : BqlString.Field<period12> { }

        /// <summary>
        /// Foreign keys
        /// </summary>
        public static class FK
        {
            /// <inheritdoc cref="VariableAssumptionId" />
            public class VariableAssumption : CWABVariableAssumption.PK.ForeignKeyOf<CWABVariableSubledgerBudgetDetailY>.By<variableAssumptionId> { }

            /// <inheritdoc cref="CWABVariableSubledgerBudgetDetailBase.OriginVariableBudgetDetailId" />
            public class VariableBudgetDetail : PrimaryKeyOf<CWABVariableSubledgerBudgetDetailBase>.By<CWABVariableSubledgerBudgetDetailBase.variableBudgetDetailId>.ForeignKeyOf<CWABVariableSubledgerBudgetDetailY>.By<originVariableBudgetDetailId> { }
        }
        #endregion
    }
}
