using System;
using System.Collections.Generic;
using System.Linq;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.GL;

namespace AdvancedBudget.GL.Graphs
{
    /// <summary>
    /// The approval steps of the current line as plain methods, for callers that drive this graph
    /// from code (the mass actions of the GL Budget screen). Each works on Lines.Current. Hold and
    /// Release are the graph's own actions and are pressed directly (Hold.Press(), Release.Press()).
    /// </summary>
    public partial class CWABGlBudgetLineMaint
    {
        /// <summary>Submits the current line to approval (the approval extension's Submit action).</summary>
        public virtual void Submit() => Actions["Submit"].Press();

        /// <summary>Approves the current line (the approval extension's Approve action).</summary>
        public virtual void Approve() => Actions["Approve"].Press();

        /// <summary>Rejects the current line (the approval extension's Reject action).</summary>
        public virtual void Reject() => Actions["Reject"].Press();

        /// <summary>
        /// Releases the lines, as the Release action does, once the financial periods of their
        /// details are checked: a period missing or locked for a company stops the release with
        /// the collected messages.
        /// </summary>
        public virtual void Approve(List<GLBudgetLine> list)
        {
            var budgetEntry = CreateInstance<GLBudgetEntry>();
            var details = list.SelectMany(line => SelectFrom<GLBudgetLineDetail>
                    .Where<GLBudgetLineDetail.groupID.IsEqual<@P.AsGuid>>.View
                    .Select(budgetEntry, line.GroupID).RowCast<GLBudgetLineDetail>())
                .ToList();

            var result = ValidateFinPeriods(budgetEntry, details);
            if (result.Messages.Any())
            {
                throw new PXException(string.Join(Environment.NewLine, result.Messages));
            }

            GLBudgetRelease.Approve(list);
        }
    }
}
