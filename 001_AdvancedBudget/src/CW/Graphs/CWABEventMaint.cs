/*
 * Maintains budget events, each of which owns per-account detail rows of type Quantity, Rate and
 * Extended plus one total row with no account. These values appear as grid columns generated at
 * run time from the accounts of the selected view. The filter decides which events are listed and
 * which accounts get columns, and changing it clears the cached events and details. Inserting an
 * event seeds zero-valued details. Editing a Qty or Rate column writes that detail and recomputes
 * the account's Extended value as quantity times rate. It then recomputes the event total as a
 * signed sum of the Extended values. The stored license flag decides whether any view can be
 * edited.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.Common;
using AdvancedBudget.Common.DAC;
using AdvancedBudget.Common.Extensions;
using AdvancedBudget.Common.Licensing;
using AdvancedBudget.CW.Services;

using PX.Common;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.CR;
using PX.Objects.GL;
using PX.Objects.GL.FinPeriods.TableDefinition;
using PX.Objects.IN;
using Account = PX.Objects.GL.Account;
using FinPeriodUtils = PX.Objects.GL.FinPeriods.FinPeriodUtils;

namespace AdvancedBudget.CW.Graphs
{
    public class CWABEventMaint:PXGraph<CWABEventMaint>
    {
        /// <summary>
        /// PXCheckCurrent makes the graph require an existing setup record before it can be used.
        /// </summary>
        [PXHiddenAttribute]
        [PXCheckCurrent]
        public PXSetup<CWABAssumptionSetup> Setup;
        public PXSave<CWABEventFilter> Save;
        public PXCancel<CWABEventFilter> Cancel;
        public PXFilter<CWABEventFilter> Filter;
        /// <summary>
        /// Holds the license flag, which is computed once when the filter row is inserted and read
        /// on every RowSelected.
        /// </summary>
        public PXFilter<CWABLicense> CWABLicense;

        /// <summary>
        /// Used by events() to drop events whose subaccount the current user may not see.
        /// </summary>
        [InjectDependency]
        public SubaccountVisibilityService SubaccountVisibilityService { get; set; }
        
        public SelectFrom<CWABEvent>.View Events;
        public SelectFrom<CWABEventDetail>.View EventDetails;

        public CWABEventMaint()
        {
            // Columns are registered at construction so their field names exist before the grid
            // selects them; nothing is built while the filter has no view id.
            RecreateColumns();
        }

        /// <summary>
        /// Returns pairs of account code and shortened view-detail description. Without a view id
        /// the join spans every view, so an account used in several views appears once per view.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetAccountCodes(string viewId = null)
        {
            var pxResults = !string.IsNullOrEmpty(viewId) ? GetAccountCodesPxResult(viewId) : GetAccountCodesPxResult();

            return pxResults.Select(pxResult => GetAccountCode(pxResult));
        }

        public IEnumerable<FinPeriod> GetFinPeriods()
        {
            // The organization comes from the parent of the current branch, so periods follow that
            // organization's calendar.
            var organizationId = PXAccess.GetParentOrganizationID(Accessinfo.BranchID);

            var financialPeriods = PXSelect<FinPeriod,
                Where<FinPeriod.finYear, Equal<Current<CWABEventFilter.fiscalYear>>,
                    And<FinPeriod.organizationID, Equal<Required<FinPeriod.organizationID>>>>,
                OrderBy<Asc<FinPeriod.finPeriodID>>>.Select(this, organizationId).FirstTableItems;

            // Adjustment periods are dropped; a null IsAdjustment counts as a regular period.
            return financialPeriods.Where(period => period.IsAdjustment != true);
        }

        /// <summary>
        /// Grid delegate: it loads every event, removes those with hidden subaccounts, then applies
        /// the filter. If the filter has no fiscal year, the result is empty.
        /// </summary>
        public virtual IEnumerable events()
        {
            var results = SelectFrom<CWABEvent>.View.Select(this).FirstTableItems;
            var filteredAssumptions = results.Where(@event => SubaccountVisibilityService.IsSubVisible(@event.SubaccountId, this));

            return FilterEvents(Filter?.Current, filteredAssumptions);
        }

        protected virtual void _(Events.RowInserting<CWABLicense> args)
        {
            var row = args.Row;
            if (row == null) return;
            // The license check runs only when the flag is still unset, so it happens once per
            // filter row.
            if (!row.IsLicensed.HasValue)
            {
                var licenseHelper = new CWABLicenseHelper(null, null);
                row.IsLicensed = licenseHelper.IsTheLicenseValid();
            }
        }

        protected virtual void _(Events.RowPersisting<CWABEvent> args)
        {
            // Deletes skip validation. A duplicate code only raises a field error, while a missing
            // period throws and stops the save.
            if (args.Row == null || args.Operation == PXDBOperation.Delete) return;

            ValidateEvent(args.Row, args.Cache);
            ValidatePeriods(args.Row, args.Cache);
        }

        /// <summary>
        /// Copies the filter's year, branch, ledger, view and organization into the new event so
        /// that FilterEvents keeps showing it.
        /// </summary>
        protected virtual void _(Events.RowInserting<CWABEvent> args)
        {
            var filter = Filter?.Current;
            
            if (filter != null)
            {
                args.Row.FiscalYear = filter.FiscalYear;
                args.Row.BranchId = filter.BranchId;
                args.Row.LedgerId = filter.LedgerId;
                args.Row.ViewId = filter.ViewId;
                args.Row.OrganizationId = filter.OrganizationId;
            }
        }

        /// <summary>
        /// For each account of the current view, three zero-valued details (Rate, Quantity,
        /// Extended) are inserted, then a total row with a null account. A view with 2 accounts
        /// therefore gets 7 detail rows. A null view id falls back to accounts from all views.
        /// </summary>
        protected virtual void _(Events.RowInserted<CWABEvent> args)
        {
            var accounts = GetAccountCodes(Filter?.Current.ViewId);

            accounts.ForEach(account => CreateDefaultEventDetails(args.Row, account.Key));
            CreateDefaultExtended(args.Row, null);
        }

        protected virtual void _(Events.FieldUpdated<CWABEvent.eventCd> args)
        {
            if (args.Row is CWABEvent @event)
            {
                ValidateEvent(@event, args.Cache);
            }
        }

        /// <summary>
        /// A new view means a new account set, so columns are rebuilt and cached rows from the old
        /// view are discarded.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<CWABEventFilter.viewId> args)
        {
            RecreateColumns();
            ClearEventCache();
        }

        protected virtual void _(Events.FieldUpdated<CWABEventFilter.branchId> args)
        {
            ClearEventCache();
        }

        protected virtual void _(Events.FieldUpdated<CWABEventFilter.organizationId> args)
        {
            ClearEventCache();
        }

        protected virtual void _(Events.FieldUpdated<CWABEventFilter.subaccountId> args)
        {
            ClearEventCache();
        }

        protected virtual void _(Events.FieldUpdated<CWABEventFilter.eventCD> args)
        {
            ClearEventCache();
        }

        /// <summary>
        /// Insert, update and delete on the filter and event views follow the license flag.
        /// IsLicensed is assumed to be set by the license RowInserting handler.
        /// </summary>
        protected virtual void _(Events.RowSelected<CWABEventFilter> args)
        {
            if (args.Row == null) return;
            var isLicensed = CWABLicense.Current.IsLicensed!.Value;
            var views = new List<PXView> { Filter.View ,Events.View};
            CWABViewHelper.SetViewListAllowInsertUpdateDelete(views,isLicensed);
            if(!isLicensed) return;
            // Events become editable only once view, fiscal year, ledger and organization are all
            // chosen.
            var isEnabled = args.Row is
            {
                ViewId: not null, FiscalYear: not null, LedgerId: not null, OrganizationId: not null
            };
            SetEnabledEvents(isEnabled);
        }

        /// <summary>
        /// Sets the filter's range to the first and last regular periods of the new year in MM-YYYY
        /// form. For example, periods 202401..202412 give "01-2024" and "12-2024". With no periods,
        /// both bounds become null.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<CWABEventFilter.fiscalYear> args)
        {
            if (args.Row is CWABEventFilter filter)
            {
                var finPeriods = GetFinPeriods()
                    .Where(finPeriod => finPeriod.IsAdjustment == false).ToList();
                var anyFinPeriod = finPeriods.Any();

                filter.StartPeriod = anyFinPeriod ? GetFormattedPeriod(finPeriods.First().FinPeriodID) : null;
                filter.EndPeriod = anyFinPeriod ? GetFormattedPeriod(finPeriods.Last().FinPeriodID) : null;

                ClearEventCache();
            }
        }

        protected virtual void _(Events.RowDeleted<CWABEvent> args)
        {
            var @event = args.Row;

            if (@event != null)
            {
                // Details are linked to their event only through RefNoteId = NoteId, so the total
                // row is deleted along with the account rows.
                var eventDetails = EventDetails.SelectMain().Where(detail => detail.RefNoteId == @event.NoteId);
                EventDetails.Cache.DeleteAll(eventDetails);
            }
        }

        /// <summary>
        /// A new item changes the default price or cost, so every account-linked Rate detail is
        /// rewritten. Each rewrite also recomputes that account's Extended value and the event
        /// total.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<CWABEvent.item> args)
        {
            if (args.Row is CWABEvent @event)
            {
                var rateDetails = GetEventDetails(@event.NoteId, "Rate").ToList();
                rateDetails.ForEach(rateDetail => SetDefaultRateAmounts(@event, rateDetail));
            }
        }

        protected virtual void _(Events.FieldVerifying<CWABEvent.eventCd> args)
        {
            var raw = args.NewValue;
            // Any whitespace character, including tabs, rejects the value before it is assigned.
            bool hasSpaces = args.Row != null && raw != null && raw.ToString().Any(Char.IsWhiteSpace);
            if (hasSpaces)
            {
                throw new PXSetPropertyException("'Event' cannot contain spaces.");
            }
        }

        /// <summary>
        /// Both periods must be present before CheckPeriodsForOrder can parse them; a missing one
        /// throws and aborts the save.
        /// </summary>
        private void ValidatePeriods(CWABEvent @event, PXCache cache)
        {
            if (@event?.StartFinPeriodId == null)
            {
                throw new PXRowPersistingException(nameof(CWABEvent.startFinPeriodId), null,
                    "'{0}' cannot be empty.", nameof(CWABEvent.startFinPeriodId));
            }

            if (@event.EndFinPeriodId == null)
            {
                throw new PXRowPersistingException(nameof(CWABEvent.endFinPeriodId), null,
                    "'{0}' cannot be empty.", nameof(CWABEvent.endFinPeriodId));
            }

            CheckPeriodsForOrder(cache, @event);
        }

        /// <summary>
        /// Expects a yyyyMM string of at least 6 characters: "202403" becomes "03-2024".
        /// </summary>
        private string GetFormattedPeriod(string period)
        {
            return $"{period.Substring(4, 2)}-{period.Substring(0, 4)}";
        }

        /// <summary>
        /// The account is looked up by id to get its type, and a missing default amount becomes 0.
        /// Passing the detail's own type lets UpdateEventDetails rewrite the rate and then multiply
        /// it by the quantity.
        /// </summary>
        private void SetDefaultRateAmounts(CWABEvent @event, CWABEventDetail eventDetail)
        {
            if (eventDetail.Account != null)
            {
                var account = GetAccount(eventDetail.Account);

                var defaultAmount = GetDefaultAmount(@event.Item, account.Type!) ?? 0;

                UpdateEventDetails(@event, account.AccountCD, eventDetail.Type!, defaultAmount);
            }
        }

        /// <summary>
        /// Nothing is checked when the grid has no current event. A code already used in another
        /// view produces an error on the field instead of an exception, so the row stays in the
        /// cache marked invalid.
        /// </summary>
        private void ValidateEvent(CWABEvent @event, PXCache cache)
        {
            if (Events.Current == null) return;
            var viewId = GetViewId(@event.EventCd!);

            if (viewId != null)
            {
                var message = $"Event {@event.EventCd} already applied for View {viewId}.";
                cache.RaiseException<CWABEvent.eventCd>(@event, message, @event.EventCd,
                    PXErrorLevel.Error);
            }
        }

        private void RecreateColumns()
        {
            if (Filter.Current.ViewId != null)
            {
                var accounts = GetAccountCodes(Filter.Current.ViewId);
                GenerateAccountColumns(accounts);
            }
        }

        /// <summary>
        /// Details are seeded in the order Rate, Quantity, Extended, all with value 0.
        /// </summary>
        private void CreateDefaultEventDetails(CWABEvent @event, string accountCd)
        {
            var accountId = GetAccount(accountCd)?.AccountID;

            CreateDefaultRate(@event, accountId);
            CreateDefaultQuantity(@event, accountId);
            CreateDefaultExtended(@event, accountId);
        }

        /// <summary>
        /// Only NoteId is read from the argument, which is why the base type is accepted.
        /// </summary>
        private void CreateDefaultQuantity(BaseCache @event, int? accountId)
        {
            var eventDetail = CreateEventDetail(0, @event, "Quantity", accountId);
            EventDetails.Insert(eventDetail);
        }

        private void CreateDefaultRate(BaseCache @event, int? accountId)
        {
            var eventDetail = CreateEventDetail(0, @event, "Rate", accountId);
            EventDetails.Insert(eventDetail);
        }

        private void CreateDefaultExtended(BaseCache @event, int? accountId)
        {
            var eventDetail = CreateEventDetail(0, @event, "Extended", accountId);
            EventDetails.Insert(eventDetail);
        }

        /// <summary>
        /// A missing inventory item yields null. Income accounts get the base-currency BasePrice,
        /// which may itself be null. Expense accounts get StdCost or 0, and every other account
        /// type gets 0.
        /// </summary>
        private decimal? GetDefaultAmount(int? item, string type)
        {
            var inventoryItem = GetInventoryItem(item);
            if (inventoryItem == null) return null;
            var inventoryItemCurySetting = InventoryItemCurySettings.PK.Find(this, inventoryItem.InventoryID, Accessinfo.BaseCuryID);
            var defaultAmount = type == AccountType.Income ? inventoryItemCurySetting?.BasePrice :
                type == AccountType.Expense ? inventoryItemCurySetting?.StdCost ?? 0 : 0;
            return defaultAmount;
        }

        /// <summary>
        /// FieldUpdating handler for a Qty or Rate column; a cleared cell is treated as 0.
        /// </summary>
        private void AssumptionFieldUpdating(PXFieldUpdatingEventArgs args, string accountCd, string type)
        {
            if (args.Row is CWABEvent @event)
            {
                var newValue = (decimal?)args.NewValue ?? 0;
                UpdateEventDetails(@event, accountCd, type, newValue);
            }
        }

        /// <summary>
        /// An Extended type is never written directly, while the Extended and total values are
        /// always recomputed. TrimEnd lets padded type values compare equal.
        /// </summary>
        private void UpdateEventDetails(CWABEvent @event, string accountCd, string type, decimal newValue)
        {
            if (type.TrimEnd() != "Extended")
            {
                UpdateDetail(@event, accountCd, type, newValue);
            }

            UpdateDetailExtended(@event, accountCd, newValue, type);
        }

        /// <summary>
        /// Updates the matching detail or inserts one when the account has none of that type yet.
        /// </summary>
        private void UpdateDetail(CWABEvent @event, string accountCd, string type, decimal newValue)
        {
            var detail = GetDetail(@event.NoteId, accountCd, type);

            if (detail != null)
            {
                detail.Value = newValue;
                EventDetails.Update(detail);
            }
            else
            {
                InsertDetail(newValue, @event, accountCd, type);
            }
        }

        /// <summary>
        /// The new value is multiplied by the other factor: a changed Rate uses Quantity, and
        /// anything else uses Rate. With rate 12.5 and quantity 4, Extended becomes 50. If the
        /// other detail is missing, the product is null.
        /// </summary>
        private void UpdateDetailExtended(CWABEvent assumption, string accountCd, decimal? newValue, string updatedFieldType)
        {
            var detailExtended = GetDetail(assumption.NoteId, accountCd, "Extended");
            var fieldType = updatedFieldType?.TrimEnd() == "Rate" ? "Quantity" : "Rate";
            var detail = GetDetail(assumption.NoteId, accountCd, fieldType);

            var totalAmount = newValue * detail?.Value;

            CreateDetailExtended(detailExtended, totalAmount, assumption, accountCd);

            CreateEventTotal(assumption);
        }

        /// <summary>
        /// The total row is the one with a null account, and it receives the signed sum of every
        /// account's Extended detail.
        /// </summary>
        private void CreateEventTotal(CWABEvent assumption)
        {
            var detailTotal = GetDetailTotal(assumption.NoteId);
            var extendedEventDetails = GetEventDetails(assumption.NoteId, "Extended");

            var totalAmount = CalculateTotalAmount(extendedEventDetails);

            CreateDetailExtended(detailTotal, totalAmount, assumption, null);
        }

        /// <summary>
        /// The sign comes from the account's view detail in the filter's view. P adds, N subtracts,
        /// and Z and any other value contribute nothing. For example, P 50 and N 20 give 30. A null
        /// Value on a P or N row makes the total null.
        /// </summary>
        private decimal? CalculateTotalAmount(IEnumerable<CWABEventDetail> eventDetails)
        {
            decimal? totalAmount = 0;

            foreach (var eventDetail in eventDetails)
            {
                var viewDetail = GetViewDetail(eventDetail.Account);

                switch (viewDetail.Value)
                {
                    case "P":
                        totalAmount += eventDetail.Value;
                        break;
                    case "N":
                        totalAmount -= eventDetail.Value;
                        break;
                    case "Z":
                        totalAmount += 0M;
                        break;
                }
            }

            return totalAmount;
        }

        /// <summary>
        /// Updates the given Extended row, or inserts one; a null account code produces the total
        /// row.
        /// </summary>
        private void CreateDetailExtended(CWABEventDetail detailExtended, decimal? totalAmount, CWABEvent assumption, string accountCd)
        {
            if (detailExtended != null)
            {
                detailExtended.Value = totalAmount;
                EventDetails.Update(detailExtended);
            }
            else
            {
                InsertDetail(totalAmount, assumption, accountCd, "Extended");
            }
        }

        private void InsertDetail(decimal? newValue, CWABEvent assumption, string accountCd, string type)
        {
            // An unknown or null code resolves to a null account id.
            var account = GetAccount(accountCd);
            var eventDetail = CreateEventDetail(newValue, assumption, type, account?.AccountID);
            EventDetails.Insert(eventDetail);
        }

        /// <summary>
        /// Creates three columns per account, for example Qty40000, Rate40000 and Ext.40000 for
        /// account 40000, then one Total column. Adding the Total column last puts it after every
        /// account's group.
        /// </summary>
        private void GenerateAccountColumns(IEnumerable<KeyValuePair<string, string>> accounts)
        {
            foreach (var account in accounts)
            {
                CreateColumn("Qty", account, "Quantity");
                CreateColumn("Rate", account, "Rate");
                CreateColumn("Ext.", account, "Extended");
            }

            CreateColumn("Total", null, "Extended");
        }

        private void CreateColumn(string postfix, KeyValuePair<string, string>? account, string type)
        {
            // The field name is the postfix followed by the account code; for the total, the code
            // is null, so the name is just "Total".
            var fieldName = String.Format("{0}{1}", postfix, account?.Key);

            // Adding the field to the cache's list makes the grid treat it as a column of
            // CWABEvent.
            if (!Events.Cache.Fields.Contains(fieldName))
            {
                Events.Cache.Fields.Add(fieldName);
            }


            FieldSelecting.AddHandler(typeof(CWABEvent), fieldName,
                (cache, args) => AssumptionFieldSelecting(args, account, fieldName, postfix, type));

            // Extended and Total columns get no updating handler and are also disabled in
            // GetState, so they can only be derived.
            if (type != "Extended")
            {
                FieldUpdating.AddHandler(typeof(CWABEvent), fieldName,
                    (cache, args) => AssumptionFieldUpdating(args, account?.Key, type));
            }
        }

        /// <summary>
        /// Supplies the column's label and decimal state. When there is a row, the value is the
        /// matching detail, or the total row for the account-less column. A request without a row
        /// gets 0.
        /// </summary>
        private void AssumptionFieldSelecting(PXFieldSelectingEventArgs args, KeyValuePair<string, string>? account, string fieldName, string postfix, string type)
        {
            var assumption = (CWABEvent)args.Row!;

            args.ReturnState = GetState(args, fieldName, postfix, account?.Value!, type);

            if (assumption != null)
            {
                var eventDetail = account != null
                    ? GetDetail(assumption.NoteId, account.Value.Key, type)
                    : GetDetailTotal(assumption.NoteId);

                args.ReturnValue = eventDetail?.Value;
            }
            else
            {
                args.ReturnValue = 0M;
            }
        }

        /// <summary>
        /// Descriptions longer than 10 characters are cut to their first 10, keeping spaces, while
        /// shorter ones lose their spaces. So "Net Sales" becomes "NetSales" and "Cost of goods"
        /// becomes "Cost of go". Null stays null.
        /// </summary>
        public string GetFieldLabel(string description)
        {
            return description?.Length > 10 ? description.Substring(0, 10) : description?.Replace(" ", String.Empty);
        }

        /// <summary>
        /// Returns the first view id, other than the current grid row's view, that already has an
        /// event with this code; null means there is no conflict.
        /// </summary>
        private string GetViewId(string eventDetailsCd)
        {
            var events = GetEvents(eventDetailsCd);
            return events.Where(e => e.EventCd == eventDetailsCd && e.ViewId != Events.Current?.ViewId)
                .Select(e => e.ViewId)
                .FirstOrDefault();
        }

        private void SetEnabledEvents(bool isEnabled)
        {
            Events.AllowInsert = isEnabled;
            Events.AllowDelete = isEnabled;
            Events.AllowUpdate = isEnabled;
        }

        /// <summary>
        /// Clearing both caches forces the grid to reselect through events() with the new filter,
        /// and any unsaved inserts or edits are lost.
        /// </summary>
        private void ClearEventCache()
        {
            Events.Cache.Clear();
            EventDetails.Cache.Clear();
        }

        private KeyValuePair<string, string> GetAccountCode(PXResult pxResult)
        {
            var description = GetFieldLabel(pxResult.GetItem<CWABViewDetail>().Description);
            return new KeyValuePair<string, string>(pxResult.GetItem<Account>().AccountCD, description);
        }

        /// <summary>
        /// The account code is resolved to an id first, and First throws when the code is not
        /// found. The type uses a prefix match so padded stored values still match.
        /// </summary>
        private CWABEventDetail GetDetail(Guid? eventNoteId, string accountCd, string type)
        {
            var account = this.Select<Account>().First(acc => acc.AccountCD == accountCd);

            var detail = this.Select<CWABEventDetail>().FirstOrDefault(detail => detail.RefNoteId == eventNoteId
                                                                                  && detail.Type!.StartsWith(type)
                                                                                  && detail.Account == account.AccountID);

            return detail;
        }

        /// <summary>
        /// The total row is recognised solely by its null account.
        /// </summary>
        private CWABEventDetail GetDetailTotal(Guid? eventNoteId)
        {
            var detail = this.Select<CWABEventDetail>().FirstOrDefault(detail => detail.RefNoteId == eventNoteId
                                                                                 && detail.Account == null
                                                                                 && detail.Type!.StartsWith("Extended"));

            return detail;
        }

        /// <summary>
        /// Account != null excludes the total row, so totals never feed into themselves.
        /// </summary>
        private IEnumerable<CWABEventDetail> GetEventDetails(Guid? eventNoteId, string type)
        {
            return this.Select<CWABEventDetail>().Where(detail => detail.RefNoteId == eventNoteId
                                                                  && detail.Account != null
                                                                  && detail.Type!.StartsWith(type));
        }

        /// <summary>
        /// Searches all events with this code regardless of the current filter or view.
        /// </summary>
        private IEnumerable<CWABEvent> GetEvents(string eventCd)
        {
            var events = new PXSelect<CWABEvent, Where<CWABEvent.eventCd, Equal<Required<CWABEvent.eventCd>>>>(this)
                .Select(eventCd).FirstTableItems;
            return events;
        }

        private Account GetAccount(int? accountId)
        {
            // The result set converts to its first record, or to null when nothing matches.
            var account = PXSelect<Account,
                    Where<Account.accountID, Equal<Required<Account.accountID>>>>
                .Select(this, accountId);
            return account;
        }

        private Account GetAccount(string accountCd)
        {
            var account = PXSelect<Account,
                    Where<Account.accountCD, Equal<Required<Account.accountCD>>>>
                .Select(this, accountCd);
            return account;
        }

        private InventoryItem GetInventoryItem(int? inventoryId)
        {
            var inventoryItem = PXSelect<InventoryItem,
                Where<InventoryItem.inventoryID, Equal<Required<InventoryItem.inventoryID>>>>
                .Select(this, inventoryId);

            return inventoryItem;
        }

        private CWABViewDetail GetViewDetail(int? accountId)
        {
            // The sign entry is looked up only within the filter's current view.
            var viewDetail = new PXSelect<CWABViewDetail,
                Where<CWABViewDetail.account, Equal<Required<Account.accountID>>,
                    And<CWABViewDetail.viewId, Equal<Current<CWABEventFilter.viewId>>>>>(this)
                .Select(accountId);
            return (CWABViewDetail)viewDetail;
        }

        private PXResultset<Account> GetAccountCodesPxResult()
        {
            // Match restricts the accounts to those the current user's restriction groups allow.
            var pxResults = PXSelectJoin<Account, InnerJoin<CWABViewDetail,
                    On<Account.accountID, Equal<CWABViewDetail.account>>>,
                    Where<Match<Current<AccessInfo.userName>>>>
                .Select(this);
            return pxResults;
        }

        private PXResultset<Account> GetAccountCodesPxResult(string viewId)
        {
            var pxResults = PXSelectJoin<Account, InnerJoin<CWABViewDetail,
                       On<Account.accountID, Equal<CWABViewDetail.account>>>,
                       Where<CWABViewDetail.viewId, Equal<Required<CWABEventFilter.viewId>>,
                       And<Match<Current<AccessInfo.userName>>>>>
                   .Select(this, viewId);
            return pxResults;
        }

        private static PXDecimalState CreateFieldState(PXFieldSelectingEventArgs args, string fieldName)
        {
            // Shows two decimal places and imposes no range beyond the decimal type itself.
            var state = (PXDecimalState)PXDecimalState.CreateInstance(args.ReturnState, 2, fieldName,
                false, 0, decimal.MinValue, decimal.MaxValue);
            return state;
        }

        private static IEnumerable<CWABEvent> FilterEvents(CWABEventFilter filter, IEnumerable<CWABEvent> events)
        {
            // A fiscal year is mandatory. Every other filter field narrows the list only when set,
            // and view ids are compared after trimming.
            if (filter?.FiscalYear != null)
            {
                events = events.Where(e => e.FiscalYear == filter.FiscalYear);
            } else return Enumerable.Empty<CWABEvent>();

            if (filter.ViewId != null)
            {
                events = events.Where(e => e.ViewId.Trim() == filter.ViewId.Trim());
            }

            if (filter.BranchId != null)
            {
                events = events.Where(e => e.BranchId == filter.BranchId);
            }

            if (filter.OrganizationId != null)
            {
                events = events.Where(e => e.OrganizationId == filter.OrganizationId);
            }

            if (filter.LedgerId != null)
            {
                events = events.Where(e => e.LedgerId == filter.LedgerId);
            }

            if (filter.SubaccountId != null)
            {
                events = events.Where(e => e.SubaccountId == filter.SubaccountId);
            }

            if (filter.EventCD != null)
            {
                events = events.Where(e => e.EventCd == filter.EventCD);
            }

            return events;
        }

        private static PXDecimalState GetState(PXFieldSelectingEventArgs args, string fieldName, string postfix, string label, string type)
        {
            var state = CreateFieldState(args, fieldName);

            // The label combines the postfix with the shortened description, for example "Qty
            // NetSales".
            state.DisplayName = $"{postfix} {label}";
            state.Enabled = type != "Extended";

            return state;
        }

        private static void CheckPeriodsForOrder(PXCache cache, CWABEvent @event)
        {
            // Both periods are parsed as yyyyMM, so a start of 202405 with an end of 202403
            // triggers the error on the start field.
            var startFinPeriodDate =
                DateTime.ParseExact(@event.StartFinPeriodId!, "yyyyMM", CultureInfo.InvariantCulture);
            var endFinPeriodDate =
                DateTime.ParseExact(@event.EndFinPeriodId!, "yyyyMM", CultureInfo.InvariantCulture);

            if (startFinPeriodDate > endFinPeriodDate)
            {
                cache.RaiseException<CWABEvent.startFinPeriodId>(@event,
                    "Start period must be less or equal to the end period.",
                    FormatForDisplayInt(@event.StartFinPeriodId), PXErrorLevel.Error);
            }
        }

        private static string FormatForDisplayInt(string period)
        {
            // Empty input gives null; otherwise the period-in-year part is placed before the year
            // part for display.
            return String.IsNullOrEmpty(period)
                ? null
                : FinPeriodUtils.PeriodInYear(period) + FinPeriodUtils.FiscalYear(period);
        }

        /// <summary>
        /// Builds an uncached row tied to its event only by NoteId; callers insert it through
        /// EventDetails.
        /// </summary>
        private static CWABEventDetail CreateEventDetail(decimal? newValue, BaseCache @event, string type, int? accountAccountId)
        {
            return new CWABEventDetail
            {
                Account = accountAccountId,
                Value = newValue,
                Type = type,
                RefNoteId = @event.NoteId
            };
        }
    }
}
