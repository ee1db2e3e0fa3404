/*
 * In-memory lookup of GL budget line details, keyed first by group ID and then by financial period
 * ID. Lines are added singly or in bulk. They are looked up per group or per group and period, and
 * removed the same way. Empty groups are dropped.
 */
using System;
using System.Collections.Generic;
using PX.Objects.GL;

namespace AdvancedBudget.CW.Indexes
{
    public class GlBudgetLineDetailIndex : IDisposable
    {
        /// <summary>
        /// Outer key is the group ID, inner key the financial period ID. There is at most one line
        /// per pair.
        /// </summary>
        private readonly Dictionary<Guid, Dictionary<string, GLBudgetLineDetail>> all;

        public GlBudgetLineDetailIndex()
        {
            all = new Dictionary<Guid, Dictionary<string, GLBudgetLineDetail>>();
        }

        public IEnumerable<GLBudgetLineDetail> Get(Guid groupId)
        {
            // An unknown group returns null, not an empty sequence.
            return all.TryGetValue(groupId, out var lines) ? lines.Values : null;
        }

        public GLBudgetLineDetail Get(Guid groupId, string finPeriodId)
        {
            if (all.TryGetValue(groupId, out var plines))
            {
                if (plines.TryGetValue(finPeriodId, out var line))
                {
                    return line;
                }
            }

            return null;
        }
        
        public void Add(GLBudgetLineDetail alloc)
        {
            // Lines without a group ID are silently skipped.
            if (alloc.GroupID.HasValue)
            {
                var groupId = alloc.GroupID.Value;
                var finPeriodId = alloc.FinPeriodID;

                if (all.TryGetValue(groupId, out var lines) == false)
                {
                    lines = new Dictionary<string, GLBudgetLineDetail>();
                    all.Add(groupId, lines);
                }

                // A second line for the same group and period replaces the first.
                lines[finPeriodId] = alloc;
            }
        }

        public void Add(IEnumerable<GLBudgetLineDetail> allocations)
        {
            foreach (var alloc in allocations)
            {
                Add(alloc);
            }
        }

        public bool Delete(GLBudgetLineDetail alloc)
        {
            if (alloc == null)
            {
                return false;
            }

            // A line with no group cannot be in the index, so false is returned without a lookup.
            if (!alloc.GroupID.HasValue)
            {
                return false;
            }

            return Delete(alloc.GroupID.Value, alloc.FinPeriodID);
        }

        public bool Delete(Guid groupId, string finPeriodId)
        {
            bool ret = false;

            if (all.TryGetValue(groupId, out var lines))
            {
                ret = lines.Remove(finPeriodId);
                // Removes the group once its last period is gone, so Get(groupId) returns null
                // again for that group.
                if (lines.Count == 0)
                {
                    all.Remove(groupId);
                }
            }

            return ret;
        }

        public void Clear()
        {
            all.Clear();
        }

        /// <summary>
        /// Disposing only empties the dictionaries. The index can still be used afterwards.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }
    }
}
