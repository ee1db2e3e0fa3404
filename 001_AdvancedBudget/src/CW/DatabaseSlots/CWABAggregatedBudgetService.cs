using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdvancedBudget.GL.DAC;
using AdvancedBudget.GL.Graphs;
using PX.Data;
using PX.Objects.GL;

namespace AdvancedBudget.CW.DatabaseSlots
{
    /// <summary>
    /// Keeps the aggregated list of budget lines held in a ledger/year slot in step with the lines
    /// an approval action changes on the budget line graph.
    /// </summary>
    public static class CWABAggregatedBudgetService
    {
        /// <summary>
        /// Before the changes, puts the selected lines into the slot as they stand (each keeps the
        /// sort order of its slot copy and is no longer selected). Then follows the graph: every
        /// time it saves one of these lines, the saved line replaces its slot copy, so the grid fed
        /// from the slot shows the new status. Lines that are not in the slot are left out.
        /// </summary>
        public static Task TrackBudgetLine(BudgetLineDatabaseSlot slot, IEnumerable<GLBudgetLine> selectedLines,
            CWABGlBudgetLineMaint graph)
        {
            if (slot?.Caches == null) return Task.CompletedTask;

            var tracked = new HashSet<System.Guid?>(selectedLines.Select(line => line.NoteID));
            foreach (GLBudgetLine line in selectedLines.ToList())
            {
                Replace(slot, line);
            }

            graph.RowPersisted.AddHandler<CWABApproveGlBudgetLine>((cache, e) =>
            {
                var line = (GLBudgetLine)e.Row;
                if (line != null && e.TranStatus == PXTranStatus.Completed && tracked.Contains(line.NoteID))
                {
                    Replace(slot, line);
                }
            });

            return Task.CompletedTask;
        }

        private static void Replace(BudgetLineDatabaseSlot slot, GLBudgetLine line)
        {
            var storedLines = slot.Caches.ToList();
            int index = storedLines.FindIndex(stored => stored.NoteID == line.NoteID);
            if (index < 0) return;

            line.SortOrder = storedLines[index].SortOrder;
            line.Selected = false;
            storedLines[index] = line;
            slot.Caches = storedLines;
        }
    }
}
