/*
 * Adds a budget approval workflow to the GL budget entry screen, with Submit, Reject, Approve,
 * Hold and Release under an Actions menu. Each action collects the selected grid lines and the
 * per-user database slot. It then starts a long operation that archives the lines through the
 * aggregated budget service. After that it runs the matching step on each line in a separate
 * line-maintenance graph and persists each line on its own. Row insert and delete handlers keep
 * the slot's stored line list in step with the grid. The filter's RowSelected handler first
 * disables every action and then enables only those allowed by the common status of the selected
 * lines and by the user's roles.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using AdvancedBudget.CW.DAC;

using PX.SM;
using AdvancedBudget.Common.Descriptor;
using AdvancedBudget.Common.Extensions;
using System.Linq;
using PX.Data.BQL.Fluent;
using AdvancedBudget.GL.CacheExtensions;
using AdvancedBudget.GL.Graphs;
using PX.Objects.GL;
using PX.Objects.GL.Overrides.GL;
using PX.Data;
using AdvancedBudget.GL.DAC;
using AdvancedBudget.CW.DatabaseSlots;
using PX.Common;

namespace AdvancedBudget.GL.GraphExtensions
{
    public class CWABGLBudgetEntryApprovalExt : PXGraphExtension<CWABGLBudgetSubtotalEntryExt, PX.Objects.GL.GLBudgetEntry>
    {
        public override void Initialize()
        {
            base.Initialize();

            // The menu items appear in the order they are added here.
            CWABActionsFolder.AddMenuAction(CWABSubmit);
            CWABActionsFolder.AddMenuAction(CWABReject);
            CWABActionsFolder.AddMenuAction(CWABApprove);
            CWABActionsFolder.AddMenuAction(CWABHold);
            CWABActionsFolder.AddMenuAction(CWABRelease);
            
            CWABActionsFolder.SetVisible(true);
        }

        /// <summary>
        /// These attributes make the grid's Selected column visible and editable, so users can tick
        /// the lines that the actions work on.
        /// </summary>
        [PXCustomizeBaseAttribute(typeof(PXUIFieldAttribute), nameof(PXUIFieldAttribute.Visible), true)]
        [PXCustomizeBaseAttribute(typeof(PXUIFieldAttribute), nameof(PXUIFieldAttribute.Enabled), true)]
        public virtual void GLBudgetLine_Selected_CacheAttached(PXCache cache)
        {
        }

        public PXAction<BudgetFilter> CWABActionsFolder;
        [PXUIField(DisplayName = "Actions", MapEnableRights = PXCacheRights.Select)]
        [PXButton(SpecialType = PXSpecialButtonType.ActionsFolder, MenuAutoOpen = true)]
        protected virtual IEnumerable cWABActionsFolder(PXAdapter adapter)
        {
            // The folder only hosts the menu and does no work of its own.
            return adapter.Get();
        }

        public PXAction<GLBudgetLine> CWABHold;
        [PXUIField(DisplayName = Constants.BudgetLineStatus.OnHold)]
        [PXButton(DisplayOnMainToolbar = false)]
        protected IEnumerable cWABHold(PXAdapter adapter)
        {
            // The lines and slot are gathered before the long operation starts. The background
            // delegate then uses the values captured here instead of reading the screen's filter.
            var lines = GetSelectedLines();
            var databaseSlot = GetDatabaseSlot();

            PXLongOperation.StartOperation(Base, async cancellationToken =>
            {
                // A fresh graph is created inside the operation and shared by every line.
                // PerformOperation clears it between lines.
                var glLineGraph = PXGraph.CreateInstance<CWABGlBudgetLineMaint>();

                // archiving before changes
                await CWABAggregatedBudgetService.TrackBudgetLine(databaseSlot, lines, glLineGraph);

                // Each line is found, changed and persisted separately, one line at a time.
                lines.ToList().ForEach(line => PerformOperation(glLineGraph, line,
                    () => glLineGraph.Hold.Press()));
            });

            return adapter.Get();
        }

        public PXAction<GLBudgetLine> CWABRelease;
        [PXUIField(DisplayName = "Release")]
        [PXButton(DisplayOnMainToolbar = false)]
        protected IEnumerable cWABRelease(PXAdapter adapter)
        {
            var lines = GetSelectedLines();
            var databaseSlot = GetDatabaseSlot();

            PXLongOperation.StartOperation(Base, async cancellationToken =>
            {
                var glLineGraph = PXGraph.CreateInstance<CWABGlBudgetLineMaint>();

                // archiving before changes
                await CWABAggregatedBudgetService.TrackBudgetLine(databaseSlot, lines, glLineGraph);

                // The release step goes through the line graph's Release action rather than
                // changing fields directly.
                lines.ToList().ForEach(line => PerformOperation(glLineGraph, line,
                    () => glLineGraph.Release.Press()));
            });

            return adapter.Get();
        }

        public PXAction<GLBudgetLine> CWABSubmit;
        [PXUIField(DisplayName = "Submit")]
        [PXButton(DisplayOnMainToolbar = false)]
        protected IEnumerable cWABSubmit(PXAdapter adapter)
        {
            var lines = GetSelectedLines();
            var databaseSlot = GetDatabaseSlot();

            PXLongOperation.StartOperation(Base, async cancellationToken =>
            {
                var glLineGraph = PXGraph.CreateInstance<CWABGlBudgetLineMaint>();

                // archiving before changes
                await CWABAggregatedBudgetService.TrackBudgetLine(databaseSlot, lines, glLineGraph);

                // Submit, Approve and Reject below are method calls on the line graph, while Hold
                // and Release press its actions.
                lines.ToList().ForEach(line => PerformOperation(glLineGraph, line,
                    () => glLineGraph.Submit()));
            });

            return adapter.Get();
        }

        public PXAction<GLBudgetLine> CWABApprove;
        [PXUIField(DisplayName = "Approve")]
        [PXButton(DisplayOnMainToolbar = false)]
        protected IEnumerable cWABApprove(PXAdapter adapter)
        {
            var lines = GetSelectedLines();
            var databaseSlot = GetDatabaseSlot();
            
            PXLongOperation.StartOperation(Base, async cancellationToken =>
            {
                var glLineGraph = PXGraph.CreateInstance<CWABGlBudgetLineMaint>();

                // archiving before changes
                await CWABAggregatedBudgetService.TrackBudgetLine(databaseSlot, lines, glLineGraph);

                lines.ToList().ForEach(line => PerformOperation(glLineGraph, line,
                    () => glLineGraph.Approve()));
            });

            return adapter.Get();
        }

        public PXAction<GLBudgetLine> CWABReject;
        [PXUIField(DisplayName = "Reject")]
        [PXButton(DisplayOnMainToolbar = false)]
        protected IEnumerable cWABReject(PXAdapter adapter)
        {
            var lines = GetSelectedLines();
            var databaseSlot = GetDatabaseSlot();

            PXLongOperation.StartOperation(Base, async cancellationToken =>
            {
                var glLineGraph = PXGraph.CreateInstance<CWABGlBudgetLineMaint>();

                // archiving before changes
                await CWABAggregatedBudgetService.TrackBudgetLine(databaseSlot, lines, glLineGraph);

                lines.ToList().ForEach(line => PerformOperation(glLineGraph, line,
                    () => glLineGraph.Reject()));
            });

            return adapter.Get();
        }

        /// <summary>
        /// Supplies the super user role that SetSuperAdminAvailability compares against.
        /// </summary>
        public PXSetup<CWABAssumptionSetup> CWABAdvancedBudgetSetup;

        public virtual void _(Events.RowDeleted<GLBudgetLine> args)
        {
            var glLine = args.Row;
            if (glLine == null)
            {
                return;
            }

            // The slot belongs to the current user, ledger and year. When its list is null,
            // nothing is updated.
            var cache = GetDatabaseSlot();
            if (cache.Caches != null)
            {
                var storedLines = cache.Caches.ToList();
                // Lines are matched by NoteID; a line absent from the slot gives index -1, and
                // the list is then left as it is.
                var updatedLinesIndex = storedLines.FindIndex(line => line.NoteID == glLine.NoteID);
                if (updatedLinesIndex >= 0)
                {
                    storedLines.RemoveAt(updatedLinesIndex);
                }
                // A new list is assigned back instead of the stored one being changed in place.
                cache.Caches = storedLines;
            }
        }

        public virtual void _(Events.RowInserted<GLBudgetLine> args)
        {
            var line = args.Row;
            if (line == null)
            {
                return;
            }

            var cache = GetDatabaseSlot();
            if (cache.Caches != null)
            {
                var storedLines = cache.Caches.ToList();
                // The new line gets a sort order one above the largest stored one. For example,
                // stored orders 1, 2 and 5 give 6, so the line goes last.
                var sortOrder = storedLines.Max(glLine => glLine.SortOrder) + 1;

                line.SortOrder = sortOrder;
                // The line starts unselected, so it is not picked up by GetSelectedLines.
                line.Selected = false;

                storedLines.Add(line);
                cache.Caches = storedLines;
            }
        }

        public virtual void _(Events.RowSelected<BudgetFilter> args)
        {
            // Every action is disabled first, and the steps below enable only what applies.
            SwitchActions(false);
            var lines = GetSelectedLines().ToList();
            // Trailing whitespace is trimmed, so statuses that differ only by trailing spaces fall
            // into one group and match the status constants.
            var groupedLines = lines.GroupBy(x => x.GetExtension<CWABGLBudgetLineExt>().UsrCWABStatus?.TrimEnd()).ToList();
            if (lines.Any())
            {
                // A user in the super user role can use Hold for any selection, including lines
                // with mixed statuses.
                SetSuperAdminAvailability();

                // Status-specific actions are enabled only when all selected lines share one
                // status. With mixed statuses, only the super user's Hold can be enabled.
                if (groupedLines.HasOneItem())
                {
                    SetActionAvailability(groupedLines.First().Key);
                }
            }
        }

        public virtual void _(Events.RowPersisting<GLBudgetLine> args)
        {
            // This runs only for updates. A released line is marked Released, and every other
            // updated line is set back to On Hold.
            if (args.Operation == PXDBOperation.Update)
            {
                var row = args.Row;
                if (row?.Released == true)
                {
                    args.Cache.SetValue<CWABGLBudgetLineExt.usrCWABStatus>(row, Constants.BudgetLineStatus.Released);
                }
                else
                {
                    args.Cache.SetValue<CWABGLBudgetLineExt.usrCWABStatus>(row,
                        Constants.BudgetLineStatus.OnHold);
                }
            }
        }

        private void SetSuperAdminAvailability()
        {
            var usersInRoles = GetUsersInRoles(Base, Base.Accessinfo.UserName);
            // Roles are compared by exact name with the setup's super user role.
            if (usersInRoles.Any(role => role.Rolename == CWABAdvancedBudgetSetup.Current.SuperUserRole))
            {
                CWABHold.SetEnabled(true);
            }
        }

        private void SwitchActions(bool isEnabled)
        {
            CWABHold.SetEnabled(isEnabled);
            CWABRelease.SetEnabled(isEnabled);
            CWABSubmit.SetEnabled(isEnabled);
            CWABReject.SetEnabled(isEnabled);
            CWABApprove.SetEnabled(isEnabled);
        }

        private IEnumerable<GLBudgetLine> GetSelectedLines()
        {
            // Only rows held in the cache's Updated collection with Selected set to true are
            // returned. A row the cache has not recorded as changed is never treated as selected.
            return Base1.CWABGroupedBudgetArticles.Cache.Updated.ToArray<GLBudgetLine>().Where(line => line.Selected == true);
        }

        /// <summary>
        /// Maps a shared status to the next allowed steps. On Hold enables Submit, Pending Approval
        /// enables Reject and Approve, Rejected enables Hold, and Approved enables Release.
        /// Released enables nothing. Any other value, including null, enables Submit.
        /// </summary>
        private void SetActionAvailability(string status)
        {
            switch (status)
            {
                case Constants.BudgetLineStatus.OnHold:
                {
                    CWABSubmit.SetEnabled(true);
                    break;
                }
                case Constants.BudgetLineStatus.PendingApproval:
                {
                    CWABReject.SetEnabled(true);
                    CWABApprove.SetEnabled(true);
                    break;
                }
                case Constants.BudgetLineStatus.Rejected:
                {
                    CWABHold.SetEnabled(true);
                    break;
                }
                case Constants.BudgetLineStatus.Approved:
                {
                    CWABRelease.SetEnabled(true);
                    break;
                }
                case Constants.BudgetLineStatus.Released:
                {
                    break;
                }
                default:
                {
                    CWABSubmit.SetEnabled(true);
                    break;
                }
            }
        }

        private static IEnumerable<UsersInRoles> GetUsersInRoles(PXGraph graph, string userName)
        {
            return SelectFrom<UsersInRoles>.
                Where<UsersInRoles.username.IsEqual<@P.AsString>>.
                View.
                Select(graph, userName).
                FirstTableItems;
        }

        private static void PerformOperation(CWABGlBudgetLineMaint glLineGraph,
            GLBudgetLine glBudgetLine,
            System.Action action)
        {
            // Clearing drops the previous line's state before this line is loaded.
            glLineGraph.Clear();
            // The line is found by NoteID and set as Current, so the action works on that line.
            glLineGraph.Lines.Current = glLineGraph.Lines
                .Search<CWABApproveGlBudgetLine.noteID>(glBudgetLine.NoteID);

            action();

            // Changes are saved after each line, so lines handled earlier are already persisted.
            glLineGraph.Persist();
        }

        /// <summary>
        /// One slot per user, ledger and financial year, keyed as the grid keys it: the type name,
        /// year and ledger id joined together, then "|" and the user name; a missing ledger id
        /// becomes 0.
        /// </summary>
        private string GetDatabaseSlotKey(int ledgerId, string yearId)
        {
            return $"{nameof(GLBudgetLine)}{yearId}{ledgerId}|{PXAccess.GetUserName()}";
        }

        private BudgetLineDatabaseSlot GetDatabaseSlot()
        {
            // The key uses the ledger and year from the current filter, so changing either
            // switches to a different slot.
            var filter = Base.Filter.Current;
            var cacheKey = GetDatabaseSlotKey(filter.LedgerID.GetValueOrDefault(), filter.FinYear);
            var cache = PXDatabase.GetSlot<BudgetLineDatabaseSlot>(cacheKey);

            return cache;
        }

        private static void UpdateDatabaseSlotData(List<GLBudgetLine> storedLines, GLBudgetLine glBudgetLine, GLBudgetLine updatedLine)
        {
            var updatedLinesIndex = storedLines.FindIndex(line => line.NoteID == glBudgetLine.NoteID);
            
            updatedLine.SortOrder = storedLines[updatedLinesIndex].SortOrder;
            updatedLine.Selected = false;

            storedLines[updatedLinesIndex] = updatedLine;
        }
    }
}
