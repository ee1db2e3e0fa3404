/*
 * Fills a string field's dropdown with distribution assumption codes for the fiscal year chosen in
 * the business account subledger filter. The list lives in a database slot that is shared per
 * company. When the filter is present, every RowSelected call rebuilds the list and writes it back
 * to the slot. Without the filter, the last list stored in the slot is reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.DAC;
using PX.Common;
using PX.Data;


namespace AdvancedBudget.CW.Descriptor.Attributes
{
    public class CWABDistributionListAttribute : PXStringListAttribute, IPXRowSelectedSubscriber
    {
        public void RowSelected(PXCache sender, PXRowSelectedEventArgs e)
        {
            var assumptionMethodsDefinition =
                PXDatabase.GetSlot<AssumptionMethodsDefinition>(typeof(AssumptionMethodsDefinition).Name);

            Dictionary<string, string> list = assumptionMethodsDefinition.List;
            // Without a current filter, list keeps the slot's last stored contents, which may be
            // empty after Prefetch. In that case the dropdown gets no values.
            if (sender.Graph.Caches[typeof(CWABBusinessAccountSubledgerFilter)].Current is CWABBusinessAccountSubledgerFilter filter)
            {
                list = GetDistributionAssumptionValues(filter.FiscalYear, sender.Graph);
                // An assumption code trimmed to "Evenly" shares the single Evenly entry.
                list["Evenly"] = "Evenly";
                // Storing the rebuilt list in the slot lets rows selected later, when no filter is
                // current, reuse the same choices.
                assumptionMethodsDefinition.List = list;
            }

            SetList(sender, e.Row, _FieldName, list.Keys.ToArray(),
                list.Values.ToArray());
        }

        public class AssumptionMethodsDefinition : IPrefetchable, IPXCompanyDependent
        {
            public Dictionary<string, string> List = new Dictionary<string, string>();

            /// <summary>
            /// Prefetch runs when the slot is created or reset, and it starts the cached list
            /// empty.
            /// </summary>
            public void Prefetch()
            {
                List.Clear();
            }
        }

        private Dictionary<string, string> GetDistributionAssumptionValues(string year, PXGraph graph)
        {
            IEnumerable<CWABDistributionAssumption> distributionAssumptions =
                GetDistributionAssumption(year, graph).Distinct(assumption => assumption.Code);
            // Both key and value are the code with trailing spaces removed, so stored and shown
            // values match. A code padded as "A  " becomes "A" in both places.
            return distributionAssumptions.ToDictionary(assumption => assumption?.Code?.TrimEnd(),
                assumption => assumption.Code.TrimEnd());
        }


        private IEnumerable<CWABDistributionAssumption> GetDistributionAssumption(string finYear, PXGraph graph)
        {
            return PXSelect<CWABDistributionAssumption, Where<CWABDistributionAssumption.fiscalYear, Equal<Required<CWABDistributionAssumption.fiscalYear>>>>.Select(graph, finYear).FirstTableItems;
        }
    }
}
