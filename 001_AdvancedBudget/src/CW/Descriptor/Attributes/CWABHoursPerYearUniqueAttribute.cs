/*
 * Prevents saving two hours-per-year rows with the same year. The check runs only inside
 * CWABAssumptionSetupMaint.
 */
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.Common.Extensions;
using PX.Data;


namespace AdvancedBudget.CW.Descriptor.Attributes
{
    public class CWABHoursPerYearUniqueAttribute : PXEventSubscriberAttribute, IPXRowPersistingSubscriber
    {
        public void RowPersisting(PXCache cache, PXRowPersistingEventArgs args)
        {
            if (cache.Graph is CWABAssumptionSetupMaint graph)
            {
                var year = ((CWABHoursPerYear)args.Row)?.Year;
                // Counts rows from the graph's HoursPerYear view, including the row being saved. A
                // count above one means another row has the same Year, and the error is raised on
                // the year field.
                var numOfItems = graph.HoursPerYear.Select().FirstTableItems
                    .Count(hoursPerYear => hoursPerYear.Year == year);
                if (numOfItems > 1)
                {
                    string message = $"Year {year} has already been added";
                    cache.RaiseException<CWABHoursPerYear.year>(args.Row, message, year,
                        PXErrorLevel.Error);
                }
            }
        }
    }
}
