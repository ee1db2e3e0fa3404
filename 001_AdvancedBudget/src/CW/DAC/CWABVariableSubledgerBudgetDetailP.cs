/*
 * Declares a read-only detail row type that overrides the base detail fields plus twelve period
 * amount columns. Each BQL field class is redeclared with new, so the parent query, selectors and
 * key bind to this type's cache, and PXBreakInheritance keeps the framework from treating it as
 * the base DAC. Rows default to the projection budget type and the currency assumption type. They
 * hang off CWABVariableSubledgerBudget through a PXParent link that holds only for projection
 * rows, and take line numbers from the parent's pLineDetailCount. PXPrimaryGraph sends navigation
 * on these rows to CWABVariableSubledgerBudgetEntry, and PK fetches one row by its detail ID.
 */
using System;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.GL;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.GL.CacheExtensions;

namespace AdvancedBudget.CW.DAC
{
    /// <summary>
    /// This is a copy of <see cref="CWABVariableSubledgerBudgetDetail"/>
    /// used exclusively for the "Actuals" subtab in the screen "Variable Subledger Budget Entry" (CW202050)
    /// <para/>NOTE: Any new DACs or tables that are to be created
    /// need to be created in a separate release together with the upgrade script!
    /// </summary>
    [Serializable]
    [PXCacheName("CWABVariableSubledgerBudgetDetailP")]
    [PXBreakInheritance]
    [PXPrimaryGraph(typeof(Graphs.CWABVariableSubledgerBudgetEntry))]
    public class CWABVariableSubledgerBudgetDetailP : CWABVariableSubledgerBudgetDetailBase
    {
        #region VariableBudgetId
        /// <summary>
        /// Variable budget identifier
        /// </summary>
        [PXDBGuid(IsKey = true)]
        [PXDBDefault(typeof(CWABVariableSubledgerBudget.variableSubledgerBudgetID))]
        [PXParent(typeof(Select<
            CWABVariableSubledgerBudget,
            Where<
                CWABVariableSubledgerBudget.variableSubledgerBudgetID,
                Equal<Current<variableBudgetId>>,
                    And<
                        Current<CWABVariableSubledgerBudgetDetailP.variableBudgetType>,
                        Equal<CWABVariableBudgetTypeAttribute.projection>>>>))]
        [PXUIField(Enabled = false, Visible = false)]
        public override Guid? VariableBudgetId { get; set; }
        /// <summary>
        /// PXParent links each row to the budget whose variableSubledgerBudgetID equals this
        /// column. Its Where also requires the row's own VariableBudgetType to be projection, so
        /// the framework's parent handling, such as deleting children with their parent, reaches
        /// only projection rows. PXDBDefault fills this column from the current parent on insert.
        /// </summary>
        public new abstract class variableBudgetId : PX.Data.BQL.BqlGuid.Field<variableBudgetId> { }

        #endregion

        #region LineNbr

        /// <summary>
        /// Line nbr.
        /// </summary>
        [PXDBInt(IsKey = true)]
        [PXLineNbr(typeof(CWABVariableSubledgerBudget.pLineDetailCount))]
        [PXUIField(DisplayName = "Line Nbr.", Enabled = false)]
        public override int? LineNbr { get; set; }
        /// <summary>
        /// Numbered from the parent's pLineDetailCount, which is kept separate from the
        /// mLineDetailCount the matrix copy uses. For example, if the parent's counter stands at 4,
        /// the next inserted row gets 5 and the counter becomes 5.
        /// </summary>
        public new abstract class lineNbr : PX.Data.BQL.BqlInt.Field<lineNbr> { }

        #endregion

        #region VariableBudgetDetailId
        /// <summary>
        /// Variable budget detail identifier
        /// </summary>
        [PXDBGuidNotNull(IsKey = true)]
        [PXUIField(Enabled = false, Visible = false)]
        public override Guid? VariableBudgetDetailId { get; set; }
        /// <summary>
        /// This is the only field the PK class below uses, so lookups through PK.Find match on this
        /// GUID alone.
        /// </summary>
        public new abstract class variableBudgetDetailId : PX.Data.BQL.BqlGuid.Field<variableBudgetDetailId> { }

        #endregion

        #region VariableBudgetType
        /// <summary>
        /// Variable budget type
        /// </summary>
        [PXDBString(1, IsFixed = true)]
        [CWABVariableBudgetType]
        [PXUIField(DisplayName = "Variable Budget Type", Enabled = false, Visible = false)]
        [PXDefault(typeof(CWABVariableBudgetTypeAttribute.projection))]
        public override string VariableBudgetType { get; set; }
        /// <summary>
        /// The projection default keeps new rows inside the PXParent condition on VariableBudgetId.
        /// A row given any other type would no longer resolve its parent through that link.
        /// </summary>
        public new abstract class variableBudgetType : PX.Data.BQL.BqlString.Field<variableBudgetType> { }

        #endregion

        #region VariableAssumptionId
        /// <summary>
        /// Variable assumption identifier
        /// </summary>
        [PXDBInt()]
        [PXUIField(DisplayName = "Code", Enabled = false, Visible = false)]
        public override int? VariableAssumptionId { get; set; }
        /// <summary>
        /// Unlike the matrix copy, no selector is declared here and the field is hidden. The
        /// assumption-derived fields below therefore have no formula reading from it.
        /// </summary>
        public new abstract class variableAssumptionId : PX.Data.BQL.BqlInt.Field<variableAssumptionId> { }

        #endregion

        #region VarAssumptionType
        /// <summary>
        /// Variable assumption type
        /// </summary>
        [PXDBString(3, IsFixed = true)]
        [PXUIField(DisplayName = "Type", Enabled = false, Visible = false)]
        [PXUnboundDefault(typeof(CWABVaribleAssumptionTypeAttribute.currency))]
        public override string VarAssumptionType { get; set; }
        /// <summary>
        /// Defaults to the currency constant of CWABVaribleAssumptionTypeAttribute through
        /// PXUnboundDefault, instead of being read from an assumption.
        /// </summary>
        public new abstract class varAssumptionType : PX.Data.BQL.BqlString.Field<varAssumptionType> { }

        #endregion

        #region Description
        /// <summary>
        /// Description
        /// </summary>
        [PXString(60, IsUnicode = true, IsFixed = true)]
        [PXUIField(DisplayName = "Description", Enabled = false, Visible = false)]
        public override string Description { get; set; }
        /// <summary>
        /// Unbound and hidden, with no formula, so it holds a value only if code sets one.
        /// </summary>
        public new abstract class description : PX.Data.BQL.BqlString.Field<description> { }

        #endregion

        #region DecimalPlaces
        /// <summary>
        /// Decimal places
        /// </summary>
        [PXInt()]
        [PXUIField(DisplayName = "Decimal Places", Enabled = false, Visible = false)]
        public override int? DecimalPlaces { get; set; }
        /// <summary>
        /// Like Description, it is unbound and hidden, and this DAC gives it no source for its
        /// value.
        /// </summary>
        public new abstract class decimalPlaces : PX.Data.BQL.BqlInt.Field<decimalPlaces> { }

        #endregion

        #region InventoryId
        /// <summary>
        /// Inventory identifier (when appicable)
        /// </summary>
        [PX.Objects.IN.Inventory(Enabled = false, Visible = false)]
        public override int? InventoryId { get; set; }
        public new abstract class inventoryId : PX.Data.BQL.BqlInt.Field<inventoryId> { }

        #endregion

        #region BudgetGroupId
        /// <summary>
        /// Budget group identifier
        /// </summary>
        [PXDBInt]
        [PXSelector(typeof(
            SelectFrom<CWABBudgetGroup>.SearchFor<CWABBudgetGroup.groupID>),
            SubstituteKey = typeof(CWABBudgetGroup.groupCD),
            DescriptionField = typeof(CWABBudgetGroup.descr)
            )]
        [PXDefault]
        [PXUIField(DisplayName = "Budget Group", Enabled = false)]
        public override int? BudgetGroupId { get; set; }
        /// <summary>
        /// Same lookup as the matrix copy, written in fluent SelectFrom form. The bare PXDefault
        /// still makes the group mandatory when saving.
        /// </summary>
        public new abstract class budgetGroupId : PX.Data.BQL.BqlInt.Field<budgetGroupId> { }

        #endregion

        #region BudgetSubgroupId
        /// <summary>
        /// Budget sub-group identifier
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Budget Subgroup", Enabled = false, Visible = false)]
        public override int? BudgetSubGroupId { get; set; }
        public new abstract class budgetSubGroupId : PX.Data.BQL.BqlInt.Field<budgetSubGroupId> { }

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
        /// Same restriction as the matrix copy: only accounts visible to the current user whose
        /// budget subledger type is variable.
        /// </summary>
        public new abstract class accountId : PX.Data.BQL.BqlInt.Field<accountId> { }

        #endregion

        #region SubaccountId

        /// <summary>
        /// Sub Account.
        /// </summary>
        [SubAccount(Visibility = PXUIVisibility.Dynamic, Enabled = false, Visible = false)]
        [PXRestrictor(typeof(Where<PX.Objects.GL.Sub.active, Equal<True>>), "Subaccount {0} is inactive.")]
        public override int? SubaccountId { get; set; }
        /// <summary>
        /// Not marked Required here, unlike the matrix copy, but the restrictor still refuses an
        /// inactive subaccount.
        /// </summary>
        public new abstract class subaccountId : PX.Data.BQL.BqlInt.Field<subaccountId> { }

        #endregion

        #region BranchId
        /// <summary>
        /// Branch identifier
        /// </summary>
        [Branch(typeof(CWABVariableSubledgerBudget.branchId), Enabled = false, PersistingCheck = PXPersistingCheck.Nothing)]
        public override int? BranchId { get; set; }
        /// <summary>
        /// Defaults from the parent budget's branch. Because of PersistingCheck.Nothing, a row may
        /// be saved without one.
        /// </summary>
        public new abstract class branchId : PX.Data.BQL.BqlInt.Field<branchId> { }

        #endregion

        #region Amount
        /// <summary>
        /// Amount
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Amount", Enabled = false)]
        public override string Amount { get; set; }
        /// <summary>
        /// The total is kept as a string of up to 255 characters, like each of the twelve period
        /// columns that follow.
        /// </summary>
        public new abstract class amount : PX.Data.BQL.BqlString.Field<amount> { }

        #endregion

        #region Period1
        /// <summary>
        /// Amount Period 1
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 1", Enabled = false)]
        public override string Period1 { get; set; }
        /// <summary>
        /// Period1 through Period12 are separate, parallel read-only string columns of up to 255
        /// characters each. Code reaching a given period must name its property, since no indexed
        /// access is declared.
        /// </summary>
        public new abstract class period1 : PX.Data.BQL.BqlString.Field<period1> { }

        #endregion

        #region Period2
        /// <summary>
        /// Amount Period 2
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 2", Enabled = false)]
        public override string Period2 { get; set; }
        public new abstract class period2 : PX.Data.BQL.BqlString.Field<period2> { }

        #endregion

        #region Period3
        /// <summary>
        /// Amount Period 3
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 3", Enabled = false)]
        public override string Period3 { get; set; }
        public new abstract class period3 : PX.Data.BQL.BqlString.Field<period3> { }

        #endregion

        #region Period4
        /// <summary>
        /// Amount Period 4
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 4", Enabled = false)]
        public override string Period4 { get; set; }
        public new abstract class period4 : PX.Data.BQL.BqlString.Field<period4> { }

        #endregion

        #region Period5
        /// <summary>
        /// Amount Period 5
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 5", Enabled = false)]
        public override string Period5 { get; set; }
        public new abstract class period5 : PX.Data.BQL.BqlString.Field<period5> { }

        #endregion

        #region Period6
        /// <summary>
        /// Amount Period 6
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 6", Enabled = false)]
        public override string Period6 { get; set; }
        /// <summary>
        /// Declared the same way as every other period column: a database string of up to 255
        /// characters, disabled in the UI.
        /// </summary>
        public new abstract class period6 : PX.Data.BQL.BqlString.Field<period6> { }

        #endregion

        #region Period7
        /// <summary>
        /// Amount Period 7
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 7", Enabled = false)]
        public override string Period7 { get; set; }
        public new abstract class period7 : PX.Data.BQL.BqlString.Field<period7> { }

        #endregion

        #region Period8
        /// <summary>
        /// Amount Period 8
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 8", Enabled = false)]
        public override string Period8 { get; set; }
        public new abstract class period8 : PX.Data.BQL.BqlString.Field<period8> { }

        #endregion

        #region Period9
        /// <summary>
        /// Amount Period 9
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 9", Enabled = false)]
        public override string Period9 { get; set; }
        public new abstract class period9 : PX.Data.BQL.BqlString.Field<period9> { }

        #endregion

        #region Period10
        /// <summary>
        /// Amount Period 10
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 10", Enabled = false)]
        public override string Period10 { get; set; }
        public new abstract class period10 : PX.Data.BQL.BqlString.Field<period10> { }

        #endregion

        #region Period11
        /// <summary>
        /// Amount Period 11
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 11", Enabled = false)]
        public override string Period11 { get; set; }
        public new abstract class period11 : PX.Data.BQL.BqlString.Field<period11> { }

        #endregion

        #region Period12
        /// <summary>
        /// Amount Period 12
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Period 12", Enabled = false)]
        public override string Period12 { get; set; }
        /// <summary>
        /// Period12 is the last period column; this DAC declares none beyond it.
        /// </summary>
        public new abstract class period12 : PX.Data.BQL.BqlString.Field<period12> { }

        #endregion

        #region Primary Key
        /// <summary>
        /// The primary key is declared on variableBudgetDetailId alone, although three fields carry
        /// IsKey. PrimaryKeyOf supplies the FindBy used by Find.
        /// </summary>
        public class PK : PrimaryKeyOf<CWABVariableSubledgerBudgetDetailP>.By<variableBudgetDetailId>
        {
            /// <summary>
            /// Find passes its argument unchanged to FindBy, which compares it with
            /// variableBudgetDetailId. Callers must therefore pass a detail ID, and they get null
            /// when no row matches.
            /// </summary>
            public static CWABVariableSubledgerBudgetDetailP Find(PXGraph graph, Guid? variableBudgetId) => FindBy(graph, variableBudgetId);
        }

        #endregion
    }
}
