/*
 * Builds the financial periods shown in an event period selector, choosing the source by the graph
 * that hosts the field. Adjustment periods are dropped in every supported graph. Any other graph
 * gets an empty list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Graphs;
using PX.Data;
using PX.Objects.GL.FinPeriods.TableDefinition;


namespace AdvancedBudget.CW.Descriptor.Attributes
{
    public class CWABEventFinPeriodSelectorAttribute : PXCustomSelectorAttribute
    {
        public CWABEventFinPeriodSelectorAttribute() : base(typeof(FinPeriod.finPeriodID)) { }

        /// <summary>
        /// PXCustomSelectorAttribute calls this method by name to get the selector's rows. The
        /// filter IsAdjustment == false also drops periods where IsAdjustment is null.
        /// </summary>
        protected virtual IEnumerable GetRecords()
        {
            switch (_Graph)
            {
                case CWABEventMaint eventMaint:
                    // For CWABEventMaint, the periods come from the private query below, which is
                    // scoped by the current event filter.
                    return GetSelectorPeriods(eventMaint)
                        .Where(finPeriod => finPeriod.IsAdjustment == false).ToList();
                case CWABCopyBudgetProcess copyBudgetProcess:
                    // The copy and variable-subledger graphs supply their own period lists. The
                    // first two branches build a list, while the variable-subledger branch returns
                    // a lazy sequence.
                    return copyBudgetProcess.GetSelectorPeriods()
                        .Where(finPeriod => finPeriod.IsAdjustment == false).ToList();
                case CWABVariableSubledgerBudgetEntry variableSubledgerBudgetEntry:
                    return variableSubledgerBudgetEntry.GetSelectorPeriods()
                        .Where(finPeriod => finPeriod.IsAdjustment == false);
            }

            return Enumerable.Empty<FinPeriod>();
        }

        private IEnumerable<FinPeriod> GetSelectorPeriods(CWABEventMaint @event)
        {
            // Matches periods of the organization and fiscal year held in the current
            // CWABEventFilter.
            return PXSelect<FinPeriod,
                Where<
                    FinPeriod.organizationID,
                    Equal<CWABEventFilter.organizationId.FromCurrent>,
                    And<FinPeriod.finYear,
                        Equal<CWABEventFilter.fiscalYear.FromCurrent>>>>
                .Select(@event).FirstTableItems;
        }
    }
}
