/*
 * Defines a variable budget detail line. It holds its key, the account and subaccount it books to,
 * assumption and budget-group references, and an Amount plus twelve period columns, all stored as
 * text. Only some fields map to table columns. Selected, Description, DecimalPlaces and the origin
 * budget ID, type and line number use unbound attributes. InventoryId and BranchId have no field
 * attribute at all, so these values live only on the in-memory record and are gone after a reload
 * unless code fills them again. OriginVariableBudgetDetailId is the one origin field that is
 * stored. Opening a line navigates to CWABVariableSubledgerBudgetEntry.
 */
using System;
using System.Web;

using PX.Data;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.AP;
using PX.Objects.GL;

using AdvancedBudget.Common.DAC;
using AdvancedBudget.CW.Graphs;
using PX.Objects.IN;
using PX.Objects.CS;
using PX.Objects.CM;
using PX.Objects.EP;
using PX.Objects.CR;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.GL.CacheExtensions;

namespace AdvancedBudget.CW.DAC
{
    [Serializable]
    [PXPrimaryGraph(typeof(CWABVariableSubledgerBudgetEntry))]
    [PXCacheName("CWABVariableSubledgerBudgetDetailBase")]
    public class CWABVariableSubledgerBudgetDetailBase : BaseCache, IBqlTable
    {
        #region Keys
        /// <summary>
        /// PK.Find locates a line by budget GUID and line number. VariableBudgetDetailId is also
        /// marked IsKey, so the cache identifies a row by all three key fields, not just the two
        /// used here.
        /// </summary>
        public class PK : PrimaryKeyOf<CWABVariableSubledgerBudgetDetailBase>.By<variableBudgetId, lineNbr>
        {
            public static CWABVariableSubledgerBudgetDetailBase Find(PXGraph graph, Guid? variableBudgetId, int? lineNbr) => FindBy(graph, variableBudgetId, lineNbr);
        }

        #region VariableBudgetId
        public abstract class variableBudgetId : PX.Data.BQL.BqlGuid.Field<variableBudgetId> { }
        /// <summary>
        /// The false argument turns off automatic GUID generation, so the value has to be assigned
        /// before insert. Together with LineNbr it forms the key that PK uses.
        /// </summary>
        [PXDBGuid(false, IsKey = true)]
        public virtual Guid? VariableBudgetId { get; set; }
        #endregion
        #region LineNbr
        public abstract class lineNbr : PX.Data.BQL.BqlInt.Field<lineNbr> { }
        /// <summary>
        /// No line-numbering attribute is attached, so this DAC does not assign line numbers and a
        /// value has to be supplied when a row is created.
        /// </summary>
        [PXDBInt(IsKey = true)]
        public virtual int? LineNbr { get; set; }
        #endregion
        #endregion

        #region Selected
        /// <summary>
        /// Unbound flag with no BQL field class, so it can't be used in BQL queries and is never
        /// saved. It exists only while the row is in the cache.
        /// </summary>
        [PXBool]
        [PXUIField()]
        public virtual bool? Selected { get; set; }
        #endregion

        #region VariableBudgetDetailId
        public abstract class variableBudgetDetailId : PX.Data.BQL.BqlGuid.Field<variableBudgetDetailId> { }
        /// <summary>
        /// Stored GUID that also takes part in the cache key through IsKey.
        /// </summary>
        [PXDBGuidNotNull(IsKey = true)]
        public virtual Guid? VariableBudgetDetailId { get; set; }
        #endregion

        #region VariableBudgetType
        public abstract class variableBudgetType : PX.Data.BQL.BqlString.Field<variableBudgetType> { }
        /// <summary>
        /// Single fixed-width character, read-only on screen. The values it may take are not
        /// constrained in this DAC.
        /// </summary>
        [PXDBString(1, IsFixed = true)]
        [PXUIField(DisplayName = "Variable Budget Type", Enabled = false)]
        public virtual string VariableBudgetType { get; set; }
        #endregion

        #region  VariableAssumptionId
        public abstract class variableAssumptionId : PX.Data.BQL.BqlInt.Field<variableAssumptionId> { }
        /// <summary>
        /// Stored integer labelled "Code" on screen. No selector is attached, so no lookup is
        /// offered for it.
        /// </summary>
        [PXDBInt()]
        [PXUIField(DisplayName = "Code")]
        public virtual int? VariableAssumptionId { get; set; }
        #endregion

        #region VarAssumptionType
        public abstract class varAssumptionType : PX.Data.BQL.BqlString.Field<varAssumptionType> { }
        /// <summary>
        /// Three-character fixed-width type code, read-only on screen.
        /// </summary>
        [PXDBString(3, IsFixed = true)]
        [PXUIField(DisplayName = "Type", Enabled = false)]
        public virtual string VarAssumptionType { get; set; }
        #endregion

        #region Description
        public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
        /// <summary>
        /// Unbound and disabled: up to 60 characters of fixed text that are never stored, so
        /// whatever fills this field has to do so each time the row is loaded.
        /// </summary>
        [PXString(60, IsUnicode = true, IsFixed = true)]
        [PXUIField(DisplayName = "Description", Enabled = false)]
        public virtual string Description { get; set; }
        #endregion

        #region DecimalPlaces
        public abstract class decimalPlaces : PX.Data.BQL.BqlInt.Field<decimalPlaces> { }
        /// <summary>
        /// Unbound integer with no UI attribute, so it is not saved. Nothing in this DAC applies it
        /// to Amount or the period strings.
        /// </summary>
        [PXInt()]
        public virtual int? DecimalPlaces { get; set; }
        #endregion

        #region InventoryId
        public abstract class inventoryId : PX.Data.BQL.BqlInt.Field<inventoryId> { }
        public virtual int? InventoryId { get; set; }
        #endregion

        #region BudgetGroupId
        public abstract class budgetGroupId : PX.Data.BQL.BqlInt.Field<budgetGroupId> { }
        /// <summary>
        /// BudgetGroupId and BudgetSubGroupId are stored integers with no selector or foreign key
        /// declared here. Their values are therefore not checked against any table at this level.
        /// </summary>
        [PXDBInt()]
        public virtual int? BudgetGroupId { get; set; }
        #endregion

        #region BudgetSubGroupId

        public abstract class budgetSubGroupId : PX.Data.BQL.BqlInt.Field<budgetSubGroupId> { }
        [PXDBInt()]
        public virtual int? BudgetSubGroupId { get; set; }
        #endregion

        #region AccountId

        public abstract class accountId : PX.Data.BQL.BqlInt.Field<accountId> { }
        /// <summary>
        /// The null first argument gives the Account attribute no branch field. The lookup lists
        /// only accounts that match the current user (Match on AccessInfo.userName) and whose
        /// CWABAccountExt.usrCWABBudgetSubledgerType equals variable. It shows each account's
        /// description.
        /// </summary>
        [Account(
            null,
            typeof(Search<PX.Objects.GL.Account.accountID,
                Where2<Match<Current<AccessInfo.userName>>,
                    And<Where<CWABAccountExt.usrCWABBudgetSubledgerType, Equal<CWABBudgetSubledgerTypeAttribute.variable>>>
                    >>),
            DisplayName = "Account",
            DescriptionField = typeof(PX.Objects.GL.Account.description)
        )]
        public virtual int? AccountId { get; set; }
        #endregion

        #region SubaccountId
        public abstract class subaccountId : PX.Data.BQL.BqlInt.Field<subaccountId> { }

        /// <summary>
        /// Required subaccount. The restrictor rejects inactive subaccounts and puts the subaccount
        /// code in place of {0}; for example, code X gives "Subaccount X is inactive.".
        /// </summary>
        [SubAccount(Visibility = PXUIVisibility.Dynamic, Required = true)]
        [PXRestrictor(
            typeof(Where<PX.Objects.GL.Sub.active, Equal<True>>),
            "Subaccount {0} is inactive.",
            typeof(PX.Objects.GL.Sub.subCD))]
        public virtual int? SubaccountId { get; set; }
        #endregion

        #region BranchId

        public abstract class branchId : PX.Data.BQL.BqlInt.Field<branchId> { }
        public virtual int? BranchId { get; set; }
        #endregion

        #region OriginVariableBudgetDetailId
        public abstract class originVariableBudgetDetailId : PX.Data.BQL.BqlGuid.Field<originVariableBudgetDetailId> { }
        /// <summary>
        /// Stored GUID of an origin detail. The false argument disables automatic generation, so
        /// the value stays null unless it is set.
        /// </summary>
        [PXDBGuid(false)]
        public virtual Guid? OriginVariableBudgetDetailId { get; set; }
        #endregion

        #region OriginVariableBudgetId
        public abstract class originVariableBudgetId : PX.Data.BQL.BqlGuid.Field<originVariableBudgetId> { }
        /// <summary>
        /// OriginVariableBudgetId, OriginVariableBudgetType and OriginLineNbr use unbound
        /// attributes and are never saved, unlike the origin detail ID above. After a reload, only
        /// that stored ID remains of the origin data.
        /// </summary>
        [PXGuid]
        public virtual Guid? OriginVariableBudgetId { get; set; }
        #endregion

        #region OriginVariableBudgetType
        public abstract class originVariableBudgetType : PX.Data.BQL.BqlString.Field<originVariableBudgetType> { }
        [PXString]
        public virtual string OriginVariableBudgetType { get; set; }
        #endregion

        #region OriginLineNbr
        public abstract class originLineNbr : PX.Data.BQL.BqlInt.Field<originLineNbr> { }
        [PXInt]
        public virtual int? OriginLineNbr { get; set; }
        #endregion

        #region Amount

        public abstract class amount : PX.Data.BQL.BqlString.Field<amount> { }
        /// <summary>
        /// Stored as text of up to 255 characters rather than as a decimal, and read-only on
        /// screen. Any arithmetic on it needs parsing first.
        /// </summary>
        [PXDBString(255)]
        [PXUIField(DisplayName = "Amount", Enabled = false)]
        public virtual string Amount { get; set; }
        #endregion

        #region Period1

        public abstract class period1 : PX.Data.BQL.BqlString.Field<period1> { }
        /// <summary>
        /// Period1 through Period12 are twelve stored text columns of up to 255 characters each.
        /// None has a UI attribute or a numeric constraint, so they carry no display name and can
        /// hold any string.
        /// </summary>
        [PXDBString(255)]
        public virtual string Period1 { get; set; }
        #endregion

        #region Period2

        public abstract class period2 : PX.Data.BQL.BqlString.Field<period2> { }
        [PXDBString(255)]
        public virtual string Period2 { get; set; }
        #endregion

        #region Period3

        public abstract class period3 : PX.Data.BQL.BqlString.Field<period3> { }
        [PXDBString(255)]
        public virtual string Period3 { get; set; }
        #endregion

        #region Period4

        public abstract class period4 : PX.Data.BQL.BqlString.Field<period4> { }
        [PXDBString(255)]
        public virtual string Period4 { get; set; }
        #endregion

        #region Period5

        public abstract class period5 : PX.Data.BQL.BqlString.Field<period5> { }
        [PXDBString(255)]
        public virtual string Period5 { get; set; }
        #endregion

        #region Period6

        public abstract class period6 : PX.Data.BQL.BqlString.Field<period6> { }
        [PXDBString(255)]
        public virtual string Period6 { get; set; }
        #endregion

        #region Period7

        public abstract class period7 : PX.Data.BQL.BqlString.Field<period7> { }
        [PXDBString(255)]
        public virtual string Period7 { get; set; }
        #endregion

        #region Period8

        public abstract class period8 : PX.Data.BQL.BqlString.Field<period8> { }
        [PXDBString(255)]
        public virtual string Period8 { get; set; }
        #endregion

        #region Period9

        public abstract class period9 : PX.Data.BQL.BqlString.Field<period9> { }
        [PXDBString(255)]
        public virtual string Period9 { get; set; }
        #endregion

        #region Period10

        public abstract class period10 : PX.Data.BQL.BqlString.Field<period10> { }
        [PXDBString(255)]
        public virtual string Period10 { get; set; }
        #endregion

        #region Period11

        public abstract class period11 : PX.Data.BQL.BqlString.Field<period11> { }
        [PXDBString(255)]
        public virtual string Period11 { get; set; }
        #endregion

        #region Period12

        public abstract class period12 : PX.Data.BQL.BqlString.Field<period12> { }
        /// <summary>
        /// Last of the twelve period columns, declared the same way as the other eleven.
        /// </summary>
        [PXDBString(255)]
        public virtual string Period12 { get; set; }

        #endregion
    }
}
