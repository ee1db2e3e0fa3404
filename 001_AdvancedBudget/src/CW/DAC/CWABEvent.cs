/*
 * Defines two persisted data access classes that CWABEventMaint edits: an event header keyed by a
 * database identity, and detail rows that each hold an account, an amount and a type. The header
 * fixes where an event applies: view, ledger, fiscal year, company, branch, subaccount, optional
 * item and business account, and a start and an end financial period. The branch lookup reads the
 * current record's ledger and company, so those values should be set before a branch is picked.
 * Detail rows have their own identity and carry a reference note GUID instead of a typed key to
 * the header.
 */
namespace AdvancedBudget.CW.DAC
{
    using System;
    using AdvancedBudget.CW.Descriptor.Attributes;
    using AdvancedBudget.CW.Graphs;
    using AdvancedBudget.Common.DAC;
    using PX.Data;
    using PX.Data.BQL;
    using PX.Data.BQL.Fluent;
    using PX.Objects.CM;
    using PX.Objects.GL;
    using PX.Objects.GL.Attributes;
    using PX.Objects.GL.DAC;
    using PX.Objects.IN;
    using PX.Objects.CR;

    /// <summary>
    /// An event DAC for <see cref="CWABEvent"/>.
    /// </summary>
    [System.SerializableAttribute()]
    [PXPrimaryGraph(typeof(CWABEventMaint))]
    [PXCacheName("General Subledger Budgets")]
    public class CWABEvent : BaseCache, IBqlTable
    {
        #region Keys

        /// <summary>
        /// Database identity
        /// </summary>
        [PXDBIdentity(IsKey = true)]
        public virtual int? EventId {get; set;}
        /// <summary>
        /// BQL field class for EventId. Each property is paired with such a class so that queries,
        /// selectors and FromCurrent references can name the column.
        /// </summary>
        public abstract class eventId : BqlInt.Field<eventId> { }
        #endregion

        #region EventCd
        /// <summary>
        /// Event Sequence Number
        /// </summary>
        [PXDBString(6, IsUnicode = true, IsFixed = true, InputMask = ">AAAAA-A")]
        [PXUIField(DisplayName = "Event", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
        [PXDefault]
        public virtual string EventCd { get; set; }
        /// <summary>
        /// The event code is a fixed six-character Unicode string, and the '&gt;' in the input mask
        /// upper-cases what is typed. PXDefault with no value means a record cannot be saved until
        /// the code is entered.
        /// </summary>
        public abstract class eventCd : BqlString.Field<eventCd> { }
        #endregion

        #region EventName
        /// <summary>
        /// Event Name
        /// </summary>
        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Event Name", Visibility = PXUIVisibility.SelectorVisible)]
        public virtual string EventName { get; set; }
        /// <summary>
        /// The event name is optional. It has no PXDefault, so a null name passes the persisting
        /// check.
        /// </summary>
        public abstract class eventName : BqlString.Field<eventName> { }
        #endregion

        #region Item
        /// <summary>
        /// The item.
        /// </summary>
        [Inventory(typeof(Search<InventoryItem.inventoryID, Where<InventoryItem.itemStatus, NotEqual<InventoryItemStatus.unknown>>>), typeof(InventoryItem.inventoryCD), typeof(InventoryItem.descr), DisplayName = "Item")]
        public virtual int? Item { get; set; }
        /// <summary>
        /// The Inventory attribute offers only items whose status is not unknown and shows each
        /// item's code and description. With no PXDefault, the item may stay empty.
        /// </summary>
        public abstract class item : BqlString.Field<item> { }
        #endregion

        #region ViewID
        /// <summary>
        /// The id of the associated view.
        /// </summary>
        [PXDBString(20, IsUnicode = true)]
        [PXDefault]
        [PXUIField(DisplayName = "View", Visibility = PXUIVisibility.SelectorVisible)]
        public virtual string ViewId { get; set; }
        /// <summary>
        /// The view identifier is up to 20 Unicode characters. PXDefault without a value blocks
        /// saving until it is set.
        /// </summary>
        public abstract class viewId : BqlString.Field<viewId> { }
        #endregion

        #region LedgerId
        /// <summary>
        /// The id of the associated ledger id
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Ledger",Visible = false, Visibility = PXUIVisibility.Invisible)]
        [PXDefault]
        public int? LedgerId { get; set; }
        /// <summary>
        /// The ledger is hidden in the UI but required on save, so code must fill it. The branch
        /// selector reads this value through FromCurrent.
        /// </summary>
        public abstract class ledgerId : BqlInt.Field<ledgerId> { }
        #endregion

        #region FiscalYear
        /// <summary>
        /// Fiscal year.
        /// </summary>
        [PXDBString(4, IsFixed = true)]
        [PXUIField(DisplayName = "Fiscal Year", Visibility = PXUIVisibility.SelectorVisible)]
        [PXDefault]
        public virtual string FiscalYear { get; set; }
        /// <summary>
        /// The fiscal year is a fixed four-character string and is required on save.
        /// </summary>
        public abstract class fiscalYear : BqlString.Field<fiscalYear> { }
        #endregion

        #region BranchId
        /// <summary>
        /// The branch Id.
        /// </summary>
        [Branch(null, typeof(SelectFrom<Branch>
            .InnerJoin<Organization>.On<Organization.organizationID.IsEqual<Branch.organizationID>>
            .InnerJoin<OrganizationLedgerLink>.On<OrganizationLedgerLink.organizationID.IsEqual<Branch.organizationID>>
            .Where<OrganizationLedgerLink.ledgerID.IsEqual<CWABEvent.ledgerId.FromCurrent>
                .And<Branch.organizationID.IsEqual<CWABEvent.organizationId.FromCurrent>
                    .Or<CWABEvent.organizationId.FromCurrent.IsNull>>>
            .SearchFor<Branch.branchID>), true, true, true, DisplayName = "Branch", Required = true, DescriptionField = typeof(Branch.acctName))]
        public int? BranchId { get; set; }
        /// <summary>
        /// Branch choices join each branch to its company and to the company-ledger links, and keep
        /// branches whose company is linked to this record's ledger. The Or sits inside the And, so
        /// a null company lifts only the company test. Example: with ledger L1 and no company,
        /// every branch of every company linked to L1 is offered.
        /// </summary>
        public abstract class branchId : BqlInt.Field<branchId> { }
        #endregion

        #region SubaccountId
        /// <summary>
        /// The id of the associated subaccount
        /// </summary>
        [SubAccount(Visibility = PXUIVisibility.Dynamic, Required = true)]
        [PXRestrictor(typeof(Where<Sub.active, Equal<True>>), "Subaccount {0} is inactive.")]
        [PXDefault]
        public int? SubaccountId
        {
            get;
            set;
        }
        /// <summary>
        /// The subaccount is required both by the SubAccount attribute and by PXDefault. The
        /// restrictor rejects inactive subaccounts and puts the entered value into the message.
        /// </summary>
        public abstract class subaccountId : BqlInt.Field<subaccountId> { }
        #endregion

        #region Business Account
        /// <summary>
        /// The ID of Business Account
        /// </summary>
        [PXDBInt()]
        [PXUIField(DisplayName = "Business Account", Visibility = PXUIVisibility.SelectorVisible)]
        [PXSelector(typeof(Search2<BAccount.bAccountID,
            LeftJoin<Contact,
                On<Contact.contactID, Equal<BAccount.defContactID>>>,
                Where<BAccount.type, Equal<BAccountType.customerType>,
                    Or<BAccount.type, Equal<BAccountType.prospectType>,
                    Or<BAccount.type, Equal<BAccountType.combinedType>,
                    Or<BAccount.type, Equal<BAccountType.vendorType>>>>>>), SubstituteKey = typeof(BAccount.acctName))]
        public int? BusinessAccountId { get; set; }
        /// <summary>
        /// The business account is optional and limited to customer, prospect, combined and vendor
        /// accounts. The selector stores the numeric ID but shows the account name. The left join
        /// to Contact keeps accounts that have no default contact.
        /// </summary>
        public abstract class businessAccountId : BqlInt.Field<businessAccountId> { }
        #endregion

        #region OrganizationId
        /// <summary>
        /// The organization id.
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Company", Visibility = PXUIVisibility.SelectorVisible)]
        [PXDefault]
        public int? OrganizationId { get; set; }
        /// <summary>
        /// The company is required on save. While it is null, the branch selector above does not
        /// filter by company.
        /// </summary>
        public abstract class organizationId : BqlInt.Field<organizationId> { }
        #endregion

        #region StartFinPeriodId
        /// <summary>
        /// The start financial period.
        /// </summary>
        [PXDefault]
        [PXDBString(6)]
        [PXUIField(Visibility = PXUIVisibility.SelectorVisible, DisplayName = "Start Period", Required = true)]
        [FinPeriodIDFormatting]
        [CWABEventFinPeriodSelector]
        public virtual string StartFinPeriodId { get; set; }
        /// <summary>
        /// The start period is stored as a six-character financial period ID and shown through
        /// FinPeriodIDFormatting. CWABEventFinPeriodSelector supplies the choices.
        /// </summary>
        public abstract class startFinPeriodId : BqlString.Field<startFinPeriodId> { }
        #endregion

        #region EndFinPeriodId
        /// <summary>
        /// The end financial Period Id.
        /// </summary>
        [PXDefault]
        [PXDBString(6)]
        [PXUIField(Visibility = PXUIVisibility.SelectorVisible, DisplayName = "End Period", Required = true)]
        [FinPeriodIDFormatting]
        [CWABEventFinPeriodSelector]
        public virtual string EndFinPeriodId { get; set; }
        /// <summary>
        /// The end period uses the same storage, formatting and selector as the start period, and
        /// is also required.
        /// </summary>
        public abstract class endFinPeriodId : BqlString.Field<endFinPeriodId> { }
        #endregion

        #region Status
        /// <summary>
        /// The status.
        /// </summary>
        [PXDefault("New", PersistingCheck = PXPersistingCheck.Nothing)]
        [PXDBString(255, IsFixed = true)]
        [CWABEmployeeBudgetDistributionStatus]
        public virtual string Status { get; set; }
        /// <summary>
        /// A new record gets the status "New". PersistingCheck.Nothing lets a record with a null
        /// status still be saved.
        /// </summary>
        public abstract class status : BqlString.Field<status> { }

        #endregion

        #region NoteId
        /// <summary>
        /// BQL field class that lets queries name the noteId column.
        /// </summary>
        public abstract class noteId : BqlGuid.Field<noteId> { }
        #endregion
    }

    /// <summary>
    /// An event DAC for <see cref="CWABEventDetail"/>.
    /// </summary>
    [System.SerializableAttribute()]
    [PXPrimaryGraph(typeof(CWABEventMaint))]
    [PXCacheName("Event Detail View")]
    public class CWABEventDetail : BaseCache, IBqlTable
    {
        #region EventDetailId
        /// <summary>
        /// The event detail Id.
        /// </summary>
        [PXDBIdentity(IsKey = true)]
        public virtual int? EventDetailId { get; set; }
        /// <summary>
        /// Identity key for detail rows, assigned by the database on insert. Detail rows open in
        /// the same primary graph as CWABEvent.
        /// </summary>
        public abstract class eventDetailId : BqlInt.Field<eventDetailId> { }
        #endregion

        #region RefNoteId
        /// <summary>
        /// The Reference Note Id.
        /// </summary>
        [PXDBGuid(false)]
        public virtual Guid? RefNoteId { get; set; }
        /// <summary>
        /// PXDBGuid(false) does not generate a GUID on insert, so the code that creates the row
        /// must set the reference.
        /// </summary>
        public abstract class refNoteId : BqlGuid.Field<refNoteId> { }
        #endregion

        #region AccountId
        /// <summary>
        /// The account id.
        /// </summary>
        [PXDBInt]
        public virtual int? Account
        {
            get;
            set;
        }
        /// <summary>
        /// The account is a plain integer with no selector or default, so null is accepted here.
        /// The filter's SubAccount attribute names this field as its account source.
        /// </summary>
        public abstract class account : BqlInt.Field<account> { }
        #endregion

        #region Value
        /// <summary>
        /// The value.
        /// </summary>
        [PXDefault]
        [PXDBBaseCury(null, null)]
        public virtual decimal? Value { get; set; }
        /// <summary>
        /// The amount is stored with base-currency precision, with no ledger or branch field given
        /// to the attribute. PXDefault makes it required on save.
        /// </summary>
        public abstract class value : BqlDecimal.Field<value> { }
        #endregion

        #region Type
        /// <summary>
        /// The type.
        /// </summary>
        [PXDBString(15, IsFixed = true)]
        [CWABEventDetailType]
        public virtual string Type { get; set; }
        /// <summary>
        /// The type is a fixed 15-character string decorated with CWABEventDetailType. With no
        /// PXDefault, it may be left null.
        /// </summary>
        public abstract class type : BqlString.Field<type> { }
        #endregion
    }
}
