/*
 * Defines the database row for one detail line of a variable subledger budget whose type is BGM,
 * as a subtype of CWABVariableSubledgerBudgetDetailBase. The row is tied to its parent
 * CWABVariableSubledgerBudget by the parent's ID, and it gets its line number from a counter on
 * that parent. Picking an assumption fills in the type, description and decimal places through
 * selector formulas. Picking an origin detail fills in the origin budget, type and line number the
 * same way. Amount and the twelve period values are stored as text.
 */
using AdvancedBudget.CW.Descriptor.Attributes;
using PX.Data;
using PX.Data.BQL;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.GL;
using PX.Objects.IN;
using System;
using AdvancedBudget.GL.CacheExtensions;
using PX.Common;
using PX.Data.BQL.Fluent;

namespace AdvancedBudget.CW.DAC
{
  /// <summary>
  /// PXBreakInheritance makes the framework treat this class as its own cache, not as the base
  /// detail class's cache, so BGM rows are handled apart from other detail types.
  /// </summary>
  [Serializable]
  [PXPrimaryGraph(typeof(Graphs.CWABVariableSubledgerBudgetEntry))]
  [PXCacheName(nameof(CWABVariableSubledgerBudgetDetailBGM))]
  [PXBreakInheritance]
  public class CWABVariableSubledgerBudgetDetailBGM : CWABVariableSubledgerBudgetDetailBase
  {
    #region VariableBudgetId
    /// <summary>
    /// PXDBGuid(false) does not create a value itself. PXDBDefault copies the parent's
    /// variableSubledgerBudgetID into this field when the parent is saved. The PXParent query also
    /// requires this row's variableBudgetType to be bGM, so a row of any other type finds no
    /// parent.
    /// </summary>
    [PXDBGuid(false, IsKey = true)]
    [PXParent(typeof(SelectFrom<CWABVariableSubledgerBudget>.Where<CWABVariableSubledgerBudget.variableSubledgerBudgetID.IsEqual<variableBudgetId.FromCurrent>
      .And<variableBudgetType.FromCurrent.IsEqual<CWABVariableBudgetTypeAttribute.bGM>>>))]
    [PXDBDefault(typeof(CWABVariableSubledgerBudget.variableSubledgerBudgetID))]
    public override Guid? VariableBudgetId { get; set; }
    /// <summary>
    /// Each nested field class is declared new so that BQL written against this type points at this
    /// cache and not at the base class's fields.
    /// </summary>
    public new abstract class variableBudgetId : PX.Data.BQL.BqlGuid.Field<variableBudgetId> { }
    #endregion
    #region LineNbr
    /// <summary>
    /// PXLineNbr raises the parent's mLineDetailCount and gives the new row the result. For
    /// example, a parent whose counter is 3 gives the next inserted line the number 4.
    /// </summary>
    [PXDBInt(IsKey = true)]
    [PXLineNbr(typeof(CWABVariableSubledgerBudget.mLineDetailCount))]
    [PXUIField(DisplayName = "Line Nbr.", Enabled = false)]
    public override int? LineNbr { get; set; }
    public new abstract class lineNbr : PX.Data.BQL.BqlInt.Field<lineNbr> { }
    #endregion
    #region VariableBudgetDetailId
    /// <summary>
    /// This GUID is the single field that PK uses to find a row, even though the database key also
    /// includes VariableBudgetId and LineNbr.
    /// </summary>
    [PXDBGuidNotNull(IsKey = true)]
    public override Guid? VariableBudgetDetailId { get; set; }
    public new abstract class variableBudgetDetailId : PX.Data.BQL.BqlGuid.Field<variableBudgetDetailId> { }
    #endregion
    #region VariableBudgetType
    /// <summary>
    /// The one-character type defaults to the bGM constant and is hidden. The PXParent condition
    /// above checks it, so changing it cuts the row off from its parent.
    /// </summary>
    [PXDBString(1, IsFixed = true)]
    [CWABVariableBudgetType]
    [PXUIField(DisplayName = "Variable Budget Type", Enabled = false, Visible = false)]
    [PXDefault(typeof(CWABVariableBudgetTypeAttribute.bGM))]
    public override string VariableBudgetType { get; set; }
    public new abstract class variableBudgetType : PX.Data.BQL.BqlString.Field<variableBudgetType> { }
    #endregion
    #region VariableAssumptionId
    /// <summary>
    /// A plain backing field; the property below only reads and writes it.
    /// </summary>
    protected Int32? _VariableAssumptionId;
    /// <summary>
    /// PXDefault with no value makes this field required when saving. The selector stores
    /// assumptionId but shows and accepts the assumption's code.
    /// </summary>
    [PXDBInt]
    [PXUIField(DisplayName = "Code")]
    [PXSelector(typeof(Search<CWABVariableAssumption.assumptionId>), SubstituteKey = typeof(CWABVariableAssumption.code), DescriptionField = typeof(CWABVariableAssumption.description))]
    [PXDefault]
    [PXForeignReference(typeof(FK.VariableAssumption))]
    public override Int32? VariableAssumptionId
    {
      get
      {
        return this._VariableAssumptionId;
      }
      set
      {
        this._VariableAssumptionId = value;
      }
    }
    public new abstract class variableAssumptionId : PX.Data.BQL.BqlInt.Field<variableAssumptionId> { }
    #endregion
    #region VarAssumptionType
    /// <summary>
    /// Copied from the chosen assumption's type each time VariableAssumptionId changes, and saved
    /// with the row. Because of PXDefault, saving fails while it is still empty.
    /// </summary>
    [PXDBString(3, IsFixed = true)]
    [PXDefault]
    [PXUIField(DisplayName = "Type", Enabled = false)]
    [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.type>))]
    public override string VarAssumptionType { get; set; }
    public new abstract class varAssumptionType : PX.Data.BQL.BqlString.Field<varAssumptionType> { }
    #endregion
    #region Description
    /// <summary>
    /// An unbound field (PXString), so nothing is written to the database. The formula fills it
    /// from the chosen assumption's description.
    /// </summary>
    [PXString(60, IsFixed = true, IsUnicode = true)]
    [PXUIField(DisplayName = "Description", Enabled = false)]
    [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.description>))]
    public override string Description { get; set; }
    public new abstract class description : PX.Data.BQL.BqlString.Field<description> { }
    #endregion
    #region DecimalPlaces
    /// <summary>
    /// Also unbound; it holds the chosen assumption's decimalPlaces for display only.
    /// </summary>
    [PXInt]
    [PXUIField(DisplayName = "Decimal Places", Enabled = false)]
    [PXFormula(typeof(Selector<variableAssumptionId, CWABVariableAssumption.decimalPlaces>))]
    public override int? DecimalPlaces { get; set; }
    public new abstract class decimalPlaces : PX.Data.BQL.BqlInt.Field<decimalPlaces> { }
    #endregion
    #region InventoryId
    /// <summary>
    /// Inventory is kept on the row but is hidden and cannot be edited.
    /// </summary>
    [Inventory(Enabled = false, Visible = false)]
    public override int? InventoryId { get; set; }
    public new abstract class inventoryId : PX.Data.BQL.BqlInt.Field<inventoryId> { }
    #endregion
    #region BudgetGroupId
    /// <summary>
    /// Required. The selector searches every CWABBudgetGroup, stores groupID and shows groupCD with
    /// descr.
    /// </summary>
    [PXDBInt]
    [PXDefault]
    [PXUIField(DisplayName = "Budget Group")]
    [PXSelector(
      typeof(SelectFrom<CWABBudgetGroup>
              .SearchFor<CWABBudgetGroup.groupID>),
      SubstituteKey = typeof(CWABBudgetGroup.groupCD),
      DescriptionField = typeof(CWABBudgetGroup.descr))]
    public override int? BudgetGroupId { get; set; }
    public new abstract class budgetGroupId : PX.Data.BQL.BqlInt.Field<budgetGroupId> { }
    #endregion
    #region BudgetSubGroupId
    /// <summary>
    /// A plain hidden integer with no selector or default, so whatever code sets it must supply a
    /// valid value.
    /// </summary>
    [PXDBInt]
    [PXUIField(DisplayName = "Budget Subgroup", Enabled = false, Visible = false)]
    public override int? BudgetSubGroupId { get; set; }
    public new abstract class budgetSubGroupId : PX.Data.BQL.BqlInt.Field<budgetSubGroupId> { }
    #endregion
    #region AccountId
    /// <summary>
    /// The account lookup lists only accounts the current user may access through Match and whose
    /// usrCWABBudgetSubledgerType extension field equals the variable constant.
    /// </summary>
    [Account(
      null,
      typeof(Search<Account.accountID,
        Where2<Match<Current<AccessInfo.userName>>,
             And<Where<CWABAccountExt.usrCWABBudgetSubledgerType, Equal<CWABBudgetSubledgerTypeAttribute.variable>>>>>),
        DescriptionField = typeof(Account.description)
        , DisplayName = "Account", Enabled = false, Visible = false)]
    public override int? AccountId { get; set; }
    public new abstract class accountId : PX.Data.BQL.BqlInt.Field<accountId> { }
    #endregion
    #region SubaccountId
    /// <summary>
    /// Required. The restrictor rejects a subaccount whose active flag is not true and shows the
    /// "Subaccount {0} is inactive." message.
    /// </summary>
    [SubAccount(Visibility = PXUIVisibility.SelectorVisible, Required = true, Enabled = false, Visible = false)]
    [PXRestrictor(typeof(Where<Sub.active, Equal<True>>), "Subaccount {0} is inactive.")]
    public override int? SubaccountId { get; set; }
    public new abstract class subaccountId : PX.Data.BQL.BqlInt.Field<subaccountId> { }
    #endregion
    #region BranchId
    /// <summary>
    /// Defaults from the parent's branchId. PersistingCheck.Nothing lets the row save even when no
    /// branch is set.
    /// </summary>
    [Branch(typeof(CWABVariableSubledgerBudget.branchId), null, true, true, true,
        Enabled = false, PersistingCheck = PXPersistingCheck.Nothing)]
    public override int? BranchId { get; set; }
    public new abstract class branchId : PX.Data.BQL.BqlInt.Field<branchId> { }
    #endregion
    #region OriginVariableBudgetDetailId
    /// <summary>
    /// Points at a detail in the base table, so the origin can be a detail of any variable budget
    /// type. The selector shows the origin's budget ID, type and line number as columns. No GUID is
    /// created here.
    /// </summary>
    [PXDBGuid(false)]
    [PXForeignReference(typeof(FK.VariableBudgetDetail))]
    [PXSelector(typeof(Search<CWABVariableSubledgerBudgetDetailBase.variableBudgetDetailId>),
                typeof(CWABVariableSubledgerBudgetDetailBase.variableBudgetId), typeof(CWABVariableSubledgerBudgetDetailBase.variableBudgetType), typeof(CWABVariableSubledgerBudgetDetailBase.lineNbr))]
    public override Guid? OriginVariableBudgetDetailId { get; set; }
    public new abstract class originVariableBudgetDetailId : PX.Data.BQL.BqlGuid.Field<originVariableBudgetDetailId> { }
    #endregion
    #region OriginVariableBudgetId
    /// <summary>
    /// Unbound. The formula reads the origin detail's variableBudgetId. For example, choosing an
    /// origin detail whose VariableBudgetId is G fills this field with G. It then shows G's
    /// variableSubledgerBudgetCD through the selector.
    /// </summary>
    [PXGuid]
    [PXSelector(typeof(Search<CWABVariableSubledgerBudget.variableSubledgerBudgetID>), SubstituteKey = typeof(CWABVariableSubledgerBudget.variableSubledgerBudgetCD), DescriptionField = typeof(CWABVariableSubledgerBudget.descr))]
    [PXUIField(DisplayName = "Origin Variable Budget Id", Enabled = false, Visible = false)]
    [PXFormula(typeof(Selector<originVariableBudgetDetailId, CWABVariableSubledgerBudgetDetailBase.variableBudgetId>))]
    public override Guid? OriginVariableBudgetId { get;  set; }
    public new abstract class originVariableBudgetId : PX.Data.BQL.BqlGuid.Field<originVariableBudgetId> { }
    #endregion
    #region OriginVariableBudgetType
    /// <summary>
    /// Unbound; it takes the origin detail's variableBudgetType through the same selector lookup.
    /// </summary>
    [PXString]
    [PXUIField(DisplayName = "Origin Variable Budget Type", Enabled = false, Visible = false)]
    [CWABVariableBudgetType]
    [PXFormula(typeof(Selector<originVariableBudgetDetailId, CWABVariableSubledgerBudgetDetailBase.variableBudgetType>))]
    public override string OriginVariableBudgetType { get; set; }
    public new abstract class originVariableBudgetType : PX.Data.BQL.BqlString.Field<originVariableBudgetType> { }
    #endregion
    #region OriginLineNbr
    [PXInt]
    [PXUIField(DisplayName = "Origin Line Nbr.", Enabled = false, Visible = false)]
    [PXFormula(typeof(Selector<originVariableBudgetDetailId, CWABVariableSubledgerBudgetDetailBase.lineNbr>))]
    public override int? OriginLineNbr { get; set; }
    public new abstract class originLineNbr : PX.Data.BQL.BqlInt.Field<lineNbr> { }
    #endregion
    #region Amount
    /// <summary>
    /// Stored as text of up to 255 characters, not as a decimal, so any arithmetic on it must parse
    /// the text first.
    /// </summary>
    [PXDBString(255)]
    [PXUIField(DisplayName = "Amount", Enabled = false)]
    public override string Amount { get; set; }
    public new abstract class amount : PX.Data.BQL.BqlString.Field<amount> { }
    #endregion
    #region Period1
    /// <summary>
    /// Period1 through Period12 all have the same shape: a 255-character text column that is
    /// read-only in the UI.
    /// </summary>
    [PXDBString(255)]
    [PXUIField(DisplayName = "Period 1", Enabled = false)]
    public override string Period1 { get; set; }
    public new abstract class period1 : PX.Data.BQL.BqlString.Field<period1> { }
    #endregion
    #region Period2
    [PXDBString(255)]
    [PXUIField(DisplayName = "Period 2", Enabled = false)]
    public override string Period2 { get; set; }
    public new abstract class period2 : PX.Data.BQL.BqlString.Field<period2> { }
    #endregion
    #region Period3
    [PXDBString(255)]
    [PXUIField(DisplayName = "Period 3", Enabled = false)]
    public override string Period3 { get; set; }
    public new abstract class period3 : PX.Data.BQL.BqlString.Field<period3> { }
    #endregion
    #region Period4
    [PXDBString(255)]
    [PXUIField(DisplayName = "Period 4", Enabled = false)]
    public override string Period4 { get; set; }
    public new abstract class period4 : PX.Data.BQL.BqlString.Field<period4> { }
    #endregion
    #region Period5
    [PXDBString(255)]
    [PXUIField(DisplayName = "Period 5", Enabled = false)]
    public override string Period5 { get; set; }
    public new abstract class period5 : PX.Data.BQL.BqlString.Field<period5> { }
    #endregion
    #region Period6
    [PXDBString(255)]
    [PXUIField(DisplayName = "Period 6", Enabled = false)]
    public override string Period6 { get; set; }
    public new abstract class period6 : PX.Data.BQL.BqlString.Field<period6> { }
    #endregion
    #region Period7
    [PXDBString(255)]
    [PXUIField(DisplayName = "Period 7", Enabled = false)]
    public override string Period7 { get; set; }
    public new abstract class period7 : PX.Data.BQL.BqlString.Field<period7> { }
    #endregion
    #region Period8
    [PXDBString(255)]
    [PXUIField(DisplayName = "Period 8", Enabled = false)]
    public override string Period8 { get; set; }
    public new abstract class period8 : PX.Data.BQL.BqlString.Field<period8> { }
    #endregion
    #region Period9
    [PXDBString(255)]
    [PXUIField(DisplayName = "Period 9", Enabled = false)]
    public override string Period9 { get; set; }
    public new abstract class period9 : PX.Data.BQL.BqlString.Field<period9> { }
    #endregion
    #region Period10
    [PXDBString(255)]
    [PXUIField(DisplayName = "Period 10", Enabled = false)]
    public override string Period10 { get; set; }
    public new abstract class period10 : PX.Data.BQL.BqlString.Field<period10> { }
    #endregion
    #region Period11
    [PXDBString(255)]
    [PXUIField(DisplayName = "Period 11", Enabled = false)]
    public override string Period11 { get; set; }
    public new abstract class period11 : PX.Data.BQL.BqlString.Field<period11> { }
    #endregion
    #region Period12
    [PXDBString(255)]
    [PXUIField(DisplayName = "Period 12", Enabled = false)]
    public override string Period12 { get; set; }
    public new abstract class period12 : PX.Data.BQL.BqlString.Field<period12> { }
    #endregion

    /// <summary>
    /// The primary key is the detail GUID alone. Find passes its argument, despite the name
    /// variableBudgetId, to FindBy, which matches it against variableBudgetDetailId.
    /// </summary>
    public class PK : PrimaryKeyOf<CWABVariableSubledgerBudgetDetailBGM>.By<variableBudgetDetailId>
    {
      public static CWABVariableSubledgerBudgetDetailBGM Find(PXGraph graph, Guid? variableBudgetId)
      => FindBy(graph, variableBudgetId);
    }

    public static class FK
    {
      /// <summary>
      /// PXForeignReference on VariableAssumptionId uses this key to check that the referenced
      /// assumption exists.
      /// </summary>
      public class VariableAssumption : CWABVariableAssumption.PK.ForeignKeyOf<CWABVariableSubledgerBudgetDetailBGM>.By<variableAssumptionId> { }
      /// <summary>
      /// Links OriginVariableBudgetDetailId to the base detail's primary key. PXForeignReference
      /// uses it to check the reference, whatever the origin's type.
      /// </summary>
      public class VariableBudgetDetail : PrimaryKeyOf<CWABVariableSubledgerBudgetDetailBase>.By<CWABVariableSubledgerBudgetDetailBase.variableBudgetDetailId>.ForeignKeyOf<CWABVariableSubledgerBudgetDetailBGM>.By<originVariableBudgetDetailId> { };
    }
  }
}
