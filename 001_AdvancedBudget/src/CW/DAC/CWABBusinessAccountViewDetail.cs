/*
 * Stores one row of a subledger configuration by business account. Each row belongs to a
 * CWABBusinessAccountView record through ViewId and holds an account, subaccount, branch, business
 * account, item and three base-currency amounts. ViewId and FiscalYear are copied from the current
 * parent view. The three description columns are filled by lookups keyed on the account, business
 * account and subaccount chosen on the same row. Status and SourceType are read-only on screen,
 * and Selected lives only in memory for picking rows.
 */
using System;
using AdvancedBudget.Common.DAC;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.GL.CacheExtensions;
using PX.Data;
using PX.Data.BQL;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.CM;
using PX.Objects.CR;
using PX.Objects.GL;
using PX.Objects.IN;


namespace AdvancedBudget.CW.DAC
{
    [Serializable]
    [PXPrimaryGraph(typeof(CWABSubledgerBusinessAccountMaint))]
    [PXCacheName("Subledger Configuration Detail by Business Accounts")]
    public class CWABBusinessAccountViewDetail : BaseCache, IBqlTable
    {
        #region Keys

        /// <summary>
        /// Primary key on the identity column alone; Find reads through the given graph the row
        /// whose ViewDetailId matches.
        /// </summary>
        public class PK : PrimaryKeyOf<CWABBusinessAccountViewDetail>.By<viewDetailId>
        {
            public static CWABBusinessAccountViewDetail Find(PXGraph graph, int? viewDetailId) => FindBy(graph, viewDetailId);
        }

        public static class FK
        {
            /// <summary>
            /// Links ViewId to CWABBusinessAccountView.viewId; the PXForeignReference on ViewId
            /// uses this definition for its referential-integrity checks.
            /// </summary>
            public class ViewId : PrimaryKeyOf<CWABBusinessAccountView>.By<CWABBusinessAccountView.viewId>.ForeignKeyOf<CWABBusinessAccountViewDetail>.By<viewId>
            {
            }
        }

        #endregion

        #region ViewDetailId
        /// <summary>
        /// Database identity, so the value is assigned when the row is saved rather than entered by
        /// the user.
        /// </summary>
        [PXDBIdentity(IsKey = true)]
        public virtual int? ViewDetailId
        {
            get;
            set;
        }
        public abstract class viewDetailId : BqlInt.Field<viewDetailId>
        {
        }
        #endregion
        #region ViewId
        /// <summary>
        /// At most 20 Unicode characters, taken from the parent view's key through PXDBDefault, so
        /// rows are meant to be inserted while a CWABBusinessAccountView is current.
        /// </summary>
        [PXDBString(20, IsUnicode = true)]
        [PXDBDefault(typeof(CWABBusinessAccountView.viewId))]
        [PXForeignReference(typeof(FK.ViewId))]
        public virtual string ViewId
        {
            get;
            set;
        }
        public abstract class viewId : BqlString.Field<viewId>
        {
        }
        #endregion
        #region FiscalYear
        /// <summary>
        /// Four-character fixed-length year copied from the parent view in the same way as ViewId,
        /// not chosen per row.
        /// </summary>
        [PXUIField(DisplayName = "Fiscal Year", Visibility = PXUIVisibility.SelectorVisible)]
        [PXDBString(4, IsFixed = true)]
        [PXDBDefault(typeof(CWABBusinessAccountView.fiscalYear))]
        public virtual string FiscalYear
        {
            get;
            set;
        }
        public abstract class fiscalYear : BqlString.Field<fiscalYear>
        {
        }
        #endregion

        #region AccountId
        /// <summary>
        /// The selector offers only accounts that the current user passes through Match and whose
        /// usrCWABBudgetSubledgerType extension field equals the business-account subledger type.
        /// PXDefault with no value makes the field mandatory on save.
        /// </summary>
        [Account(null, typeof(
            Search<Account.accountID,
                Where2<Match<Current<AccessInfo.userName>>,
                    And<Where<
                    CWABAccountExt.usrCWABBudgetSubledgerType, Equal<CWABBudgetSubledgerTypeAttribute.businessAccount>>>>>),
            DescriptionField = typeof(Account.description), DisplayName = "Account", Required = true)]
        [PXDefault]
        public virtual int? AccountId
        {
            get;
            set;
        }
        public abstract class accountId : BqlInt.Field<accountId>
        {
        }
        #endregion
        #region AccountDescription
        /// <summary>
        /// Defaults to the description of the account in AccountId. NullOrBlank makes saving fail
        /// if the column is empty or blank, unlike the two descriptions below.
        /// </summary>
        [PXUIField(DisplayName = "Account Description", Visibility= PXUIVisibility.SelectorVisible)]
        [PXDBString(255, IsUnicode = true)]
        [PXDefault(typeof(Search<Account.description,
            Where<Account.accountID, 
                Equal<Current<accountId>>
        >>), PersistingCheck = PXPersistingCheck.NullOrBlank)]
        public virtual string AccountDescription
        {
            get;
            set;
        }
        public abstract class accountDescription : BqlString.Field<accountDescription>
        {
        }
        #endregion
        #region BusinessDescription
        /// <summary>
        /// Defaults to the name of the business account in businessAccountId, and may stay empty
        /// because persisting is not checked.
        /// </summary>
        [PXUIField(DisplayName = "Buss. Acct. Description", Visibility= PXUIVisibility.SelectorVisible)]
        [PXDBString(255, IsUnicode = true)]
        [PXDefault(typeof(Search<BAccount.acctName,
            Where<BAccount.bAccountID, Equal<Current<businessAccountId>>>>), 
            PersistingCheck = PXPersistingCheck.Nothing)]
        public virtual string BusinessDescription
        {
            get;
            set;
        }
        public abstract class businessDescription : BqlString.Field<businessDescription>
        {
        }
        #endregion
        #region SubDescription
        /// <summary>
        /// Defaults to the description of the subaccount in SubId; an empty value is still allowed
        /// on save.
        /// </summary>
        [PXUIField(DisplayName = "Subaccount Description", Visibility = PXUIVisibility.SelectorVisible)]
        [PXDBString(255, IsUnicode = true)]
        [PXDefault(typeof(Search<Sub.description,
            Where<Sub.subID, Equal<Current<subId>>>>
        ), PersistingCheck = PXPersistingCheck.Nothing)]
        public virtual string SubDescription
        {
            get;
            set;
        }
        public abstract class subDescription : BqlString.Field<subDescription>
        {
        }
        #endregion

        #region SubId
        /// <summary>
        /// Required subaccount; the restrictor rejects inactive subaccounts with a message that
        /// puts the subaccount in place of {0}.
        /// </summary>
        [SubAccount(Required = true, Visibility = PXUIVisibility.Dynamic)]
        [PXRestrictor(typeof(Where<Sub.active, Equal<True>>), "Subaccount {0} is inactive.")]
        [PXDefault]
        public int? SubId
        {
            get;
            set;
        }
        public abstract class subId : BqlInt.Field<subId>
        {
        }
        #endregion

        #region BranchId
        [Branch(null, null, true, true, true, Required = true)]
        public virtual int? BranchId
        {
            get;
            set;
        }
        public abstract class branchId : BqlInt.Field<branchId>
        {
        }
        #endregion
        #region DefaultAmount
        /// <summary>
        /// Stored in base currency and starting at zero, like Amount and AllocatedAmount below.
        /// </summary>
        [PXUIField(DisplayName = "Default Amount", Visibility = PXUIVisibility.SelectorVisible)]
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? DefaultAmount
        {
            get;
            set;
        }
        public abstract class defaultAmount : BqlDecimal.Field<defaultAmount>
        {
        }
        #endregion
        #region Amount
        [PXUIField(DisplayName = "Amount", Visibility = PXUIVisibility.SelectorVisible)]
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? Amount
        {
            get;
            set;
        }
        public abstract class amount : BqlDecimal.Field<amount>
        {
        }
        #endregion
        #region AllocatedAmount
        /// <summary>
        /// Disabled on screen, so any value other than the zero default has to be set by code.
        /// </summary>
        [PXUIField(DisplayName = "Distributed Amount", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
        [PXDBBaseCury]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? AllocatedAmount
        {
            get;
            set;
        }
        public abstract class allocatedAmount : BqlDecimal.Field<allocatedAmount>
        {
        }
        #endregion

        #region BusinessAccountId
        [CustomerProspectVendor]
        public int? BusinessAccountId { get; set; }
        public abstract class businessAccountId : BqlInt.Field<businessAccountId>
        {
        }
        #endregion
        #region Item
        /// <summary>
        /// Offers every inventory item whose status is not unknown, and shows the item code and
        /// description in the lookup.
        /// </summary>
        [Inventory(typeof(Search<InventoryItem.inventoryID, Where<InventoryItem.itemStatus, NotEqual<InventoryItemStatus.unknown>>>),
            typeof(InventoryItem.inventoryCD),
            typeof(InventoryItem.descr),
            DisplayName = "Item")]
        public virtual int? Item
        {
            get;
            set;
        }
        public abstract class item : BqlString.Field<item>
        {
        }
        #endregion
        #region Status
        /// <summary>
        /// Starts as New and is read-only on screen; persisting is not checked, so an empty value
        /// can still be saved.
        /// </summary>
        [PXUIField(DisplayName = "Status", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
        [PXDBString(255, IsFixed = true)]
        [PXDefault("New", PersistingCheck = PXPersistingCheck.Nothing)]
        [CWABLoadingToBudgetStatus]
        public virtual string Status
        {
            get;
            set;
        }
        public abstract class status : BqlString.Field<status>
        {
        }
        #endregion
        #region SourceType
        /// <summary>
        /// Read-only with no default, so it stays null unless code assigns it.
        /// </summary>
        [PXUIField(DisplayName = "Source Type", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
        [PXDBString(255, IsFixed = true)]
        [CWABBusinessAccountViewDetailSourceType]
        public virtual string SourceType
        {
            get;
            set;
        }
        public abstract class sourceType : BqlString.Field<sourceType>
        {
        }
        #endregion

        #region Selected
        /// <summary>
        /// Unbound, so it is never written to the database; PXUnboundDefault sets it to false when
        /// a row is created or read, and it serves only on-screen row selection.
        /// </summary>
        [PXBool]
        [PXUnboundDefault(false)]
        [PXUIField(DisplayName = "Selected")]
        public bool? Selected
        {
            get;
            set;
        }

        #endregion
        #region noteID
        /// <summary>
        /// The new modifier hides the inherited noteId field class, so BQL written against this
        /// table refers to a field bound to CWABBusinessAccountViewDetail.
        /// </summary>
        public new abstract class noteId : BqlGuid.Field<noteId>
        {
        }
        #endregion
    }
}
