/*
 * Holds the Advanced Budgeting preferences, opened through CWABAssumptionSetupMaint. These are the
 * numbering sequences for the module's documents, the budget approval map and notification, a
 * superuser role, projection precision, default currency and number variables, and default
 * employee accounts. By implementing IAssignedMap, the approval engine reads AssignmentMapID,
 * AssignmentNotificationID and IsActive from this record. Fields with a bare PXDefault cannot be
 * saved empty.
 */
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.GL.CacheExtensions;
using AdvancedBudget.Common.DAC;
using PX.Data;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.GL;
using PX.Objects.CS;
using PX.Objects.EP;
using System;
using PX.Common;
using PX.SM;
using PX.Data.BQL.Fluent;
using PX.Data.BQL;
using AdvancedBudget.CW.Graphs;

namespace AdvancedBudget.CW.DAC
{
    [PXPrimaryGraph(
        typeof(CWABAssumptionSetupMaint))]
    [PXCacheName("Advanced Budgeting Preferences")]
    [Serializable]
    public class CWABAssumptionSetup : BaseCache, IBqlTable, IAssignedMap
    {
        /// <summary>
        /// New setup records start with the EVENTCOL numbering ID. The selector limits choices to
        /// existing Numbering rows and shows each one's description.
        /// </summary>
        [PXDBString(15, IsUnicode = true)]
        [PXDefault("EVENTCOL")]
        [PXSelector(typeof(Numbering.numberingID), DescriptionField = typeof(Numbering.descr))]
        [PXUIField(Visibility = PXUIVisibility.Visible, DisplayName = "Event Column Numbering Sequence")]
        public virtual String EventColumnNumberingSequenceId { get; set; }
        public abstract class eventColumnNumberingSequenceId : PX.Data.BQL.BqlString.Field<eventColumnNumberingSequenceId> { }


        /// <summary>
        /// Defaults to EMPLBUDG. PXDefault also blocks saving the record with this sequence
        /// cleared.
        /// </summary>
        [PXDBString(15, IsUnicode = true)]
        [PXDefault("EMPLBUDG")]
        [PXSelector(typeof(Numbering.numberingID), DescriptionField = typeof(Numbering.descr))]
        [PXUIField(Visibility = PXUIVisibility.Visible, DisplayName = "Employee Subledger Budget Numbering Sequence")]
        public virtual String EmployeeBudgetNumberingSequenceId { get; set; }
        public abstract class employeeBudgetNumberingSequenceId : PX.Data.BQL.BqlString.Field<employeeBudgetNumberingSequenceId> { }


        /// <summary>
        /// CWABBudgetAllocation's AutoNumber attribute reads its numbering sequence from this
        /// field.
        /// </summary>
        [PXDBString(15, IsUnicode = true)]
        [PXDefault("BUDGALLC")]
        [PXSelector(typeof(Numbering.numberingID), DescriptionField = typeof(Numbering.descr))]
        [PXUIField(Visibility = PXUIVisibility.Visible, DisplayName = "Budget Allocation Numbering Sequence")]
        public virtual String BudgetAllocationNumberingSequenceId { get; set; }
        public abstract class budgetAllocationNumberingSequenceId : PX.Data.BQL.BqlString.Field<budgetAllocationNumberingSequenceId> { }


        [PXDBString(15, IsUnicode = true)]
        [PXDefault("VARSBUDG")]
        [PXSelector(typeof(Numbering.numberingID), DescriptionField = typeof(Numbering.descr))]
        [PXUIField(Visibility = PXUIVisibility.Visible, DisplayName = "Variable Subledger Budget Numbering Sequence")]
        public virtual String VariableSubledgerBudgetNumberingSequenceID { get; set; }
        public abstract class variableSubledgerBudgetNumberingSequenceID : PX.Data.BQL.BqlString.Field<variableSubledgerBudgetNumberingSequenceID> { }


        /// <summary>
        /// Only assignment maps whose entity type equals the full type name of
        /// CWABApproveGlBudgetLine are offered. Maps of the plain assignment type are excluded,
        /// which leaves approval maps.
        /// </summary>
        [PXDBInt()]
        [PXUIField(DisplayName = "Budget Approval Map")]
        [PXSelector(typeof(SearchFor<EPAssignmentMap.assignmentMapID>.Where<EPAssignmentMap.entityType.IsEqual<GlBudgetLineApprovalMapType>.And<EPAssignmentMap.mapType.IsNotEqual<EPMapType.assignment>>>))]
        public virtual Int32? AssignmentMapID { get; set; }
        public abstract class assignmentMapID : PX.Data.BQL.BqlInt.Field<assignmentMapID> { }

        /// <summary>
        /// Any notification template may be picked; nothing here ties it to the approval map.
        /// </summary>
        [PXDBInt()]
        [PXUIField(DisplayName = "Budget Approval Notification")]
        [PXSelector(typeof(Search<Notification.notificationID>))]
        public virtual Int32? AssignmentNotificationID { get; set; }
        public abstract class assignmentNotificationID : PX.Data.BQL.BqlInt.Field<assignmentNotificationID> { }

        /// <summary>
        /// Stores a role name of up to 64 characters, chosen through the roles selector.
        /// </summary>
        [Roles.RolesSelector()]
        [PXDBString(64, IsUnicode = true)]
        [PXUIField(DisplayName = "SuperUser Role")]
        public virtual String SuperUserRole { get; set; }
        public abstract class superUserRole : PX.Data.BQL.BqlString.Field<superUserRole> { }

        /// <summary>
        /// A computed, read-only value that always returns true. The assigned-map contract
        /// therefore always reports this setup as active.
        /// </summary>
        [PXBool]
        public virtual Boolean? IsActive => true;
        public abstract class isActive : PX.Data.BQL.BqlBool.Field<isActive> { }

        /// <summary>
        /// A BQL string constant holding the full type name of CWABApproveGlBudgetLine, used to
        /// match EPAssignmentMap.entityType in the map selector above.
        /// </summary>
        public class GlBudgetLineApprovalMapType : PX.Data.BQL.BqlString.Constant<GlBudgetLineApprovalMapType>
        {
            public GlBudgetLineApprovalMapType() : base(typeof(AdvancedBudget.GL.DAC.CWABApproveGlBudgetLine).FullName) { }
        }

        /// <summary>
        /// Has no default value, but PXDefault with Required makes it mandatory: the record cannot
        /// be saved while it is null.
        /// </summary>
        [PXDBInt()]
        [PXUIField(DisplayName = "Variable Subledger Budget Projection Decimal Places", Required = true)]
        [PXDefault]
        public virtual Int32? DecimalPlaces { get; set; }
        public abstract class decimalPlaces : PX.Data.BQL.BqlInt.Field<decimalPlaces> { }

        [PXDBBool]
        [PXUIField(DisplayName = "Lock Submitted Budget Lines")]
        [PXDefault(false)]
        public virtual Boolean? LockSubmittedBudgetLines { get; set; }
        public abstract class lockSubmittedBudgetLines : PX.Data.BQL.BqlBool.Field<lockSubmittedBudgetLines> { }

        /// <summary>
        /// Stores the integer assumptionId but displays and accepts the variable's code. Only
        /// variables of the currency type are listed. PXForeignReference links this field to
        /// FK.DefaultCurrencyVariableID for referential-integrity checks.
        /// </summary>
        [PXDBInt()]
        [PXUIField(DisplayName = "Default Currency Variable")]
        [PXSelector(
            typeof(SearchFor<CWABVariableAssumption.assumptionId>.Where<CWABVariableAssumption.type.IsEqual<CWABVaribleAssumptionTypeAttribute.currency>>),
            SubstituteKey = typeof(CWABVariableAssumption.code),
            DescriptionField = typeof(CWABVariableAssumption.description))]
        [PXForeignReference(typeof(FK.DefaultCurrencyVariableID))]
        [PXDefault]
        public virtual Int32? DefaultCurrencyVariableID { get; set; }
        public abstract class defaultCurrencyVariableID : PX.Data.BQL.BqlInt.Field<defaultCurrencyVariableID> { }

        /// <summary>
        /// Same pattern as the currency variable, restricted to number-type variables and linked to
        /// FK.DefaultNumberVariableID.
        /// </summary>
        [PXDBInt()]
        [PXUIField(DisplayName = "Default Number Variable")]
        [PXSelector(
            typeof(SearchFor<CWABVariableAssumption.assumptionId>.Where<CWABVariableAssumption.type.IsEqual<CWABVaribleAssumptionTypeAttribute.number>>),
            SubstituteKey = typeof(CWABVariableAssumption.code),
            DescriptionField = typeof(CWABVariableAssumption.description))]
        [PXForeignReference(typeof(FK.DefaultNumberVariableID))]
        [PXDefault]
        public virtual Int32? DefaultNumberVariableID { get; set; }
        public abstract class defaultNumberVariableID : PX.Data.BQL.BqlInt.Field<defaultNumberVariableID> { }

        /// <summary>
        /// Accounts are limited to those the current user may access and whose budget subledger
        /// type is employee. Only this pay rate account is required; the bonus and overtime
        /// accounts below use the same filter but may stay empty.
        /// </summary>
        [PXDefault]
        [Account(null, typeof(Search<Account.accountID,
            Where2<Match<Current<AccessInfo.userName>>,
            And<Where<CWABAccountExt.usrCWABBudgetSubledgerType, Equal<CWABBudgetSubledgerTypeAttribute.employee>>>>>),
         DescriptionField = typeof(Account.description), DisplayName = "Default Pay Rate Account")]
        public virtual Int32? DefaultPayrateAccountID { get; set; }
        public abstract class defaultPayrateAccountID : PX.Data.BQL.BqlInt.Field<defaultPayrateAccountID> { }

        [Account(null, typeof(Search<Account.accountID,
             Where2<Match<Current<AccessInfo.userName>>,
             And<Where<CWABAccountExt.usrCWABBudgetSubledgerType, Equal<CWABBudgetSubledgerTypeAttribute.employee>>>>>),
          DescriptionField = typeof(Account.description), DisplayName = "Default Bonus Account")]
        public virtual Int32? DefaultBonusAccountID { get; set; }
        public abstract class defaultBonusAccountID : PX.Data.BQL.BqlInt.Field<defaultBonusAccountID> { }

        [Account(null, typeof(Search<Account.accountID,
           Where2<Match<Current<AccessInfo.userName>>,
           And<Where<CWABAccountExt.usrCWABBudgetSubledgerType, Equal<CWABBudgetSubledgerTypeAttribute.employee>>>>>),
          DescriptionField = typeof(Account.description), DisplayName = "Default Overtime Account")]
        public virtual Int32? DefaultOvertimeAccountID { get; set; }
        public abstract class defaultOvertimeAccountID : PX.Data.BQL.BqlInt.Field<defaultOvertimeAccountID> { }

        /// <summary>
        /// Foreign keys from the two default variable fields to CWABVariableAssumption.
        /// PXForeignReference uses them.
        /// </summary>
        public static class FK
        {
            public class DefaultCurrencyVariableID : CWABVariableAssumption.assumptionId.ForeignKeyOf<CWABVariableAssumption>.By<defaultCurrencyVariableID> { }
            public class DefaultNumberVariableID : CWABVariableAssumption.assumptionId.ForeignKeyOf<CWABVariableAssumption>.By<defaultNumberVariableID> { }
        }

        /// <summary>
        /// Starts as true for new setup records.
        /// </summary>
        [PXDBBool]
        [PXDefault(true)]
        [PXUIField(DisplayName = "Enable SubAcct Visibily Restrictions")]
        public virtual Boolean? EnableSubAcctVisibilyRestrictions { get; set; }
        public abstract class enableSubAcctVisibilyRestrictions : PX.Data.BQL.BqlBool.Field<enableSubAcctVisibilyRestrictions> { }


    }
}
