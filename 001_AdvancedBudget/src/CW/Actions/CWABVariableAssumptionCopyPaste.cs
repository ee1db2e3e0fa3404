/*
 * Copies the variable assumptions of one fiscal year to a per-user session clipboard and pastes
 * them into another year. Copy takes the year from the current variable assumption row and stores
 * that year's rows as a list under one session key. Paste reads the target year from the
 * assumption filter and deletes that year's variable assumptions from the cache. It then inserts
 * one new row per clipboard entry, stamped with the target year. There are no child rows to
 * relink.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.Common.Extensions;
using PX.Data;

namespace AdvancedBudget.CW.Actions
{
    public class CWABVariableAssumptionCopyPaste<TNode> : PXCopyPasteAction<TNode> where TNode : class, IBqlTable, new()
    {
        public CWABVariableAssumptionCopyPaste
            (PXGraph graph, string name) : base(graph, name)
        {
        }

        [PXUIField(DisplayName = "", MapEnableRights = PXCacheRights.Select)]
        [PXButton(ImageKey = "Copy", SpecialType = PXSpecialButtonType.Copy, Tooltip = "Clipboard")]
        protected override System.Collections.IEnumerable Handler(PXAdapter adapter)
        {
            if (adapter.Menu == bmCopy.Command)
            {
                return CopyVariableAssumptions(adapter);
            }

            if (adapter.Menu == bmPaste.Command)
            {
                // The as cast yields null when the entry holds another type; the paste is then
                // skipped and the adapter's records are returned.
                var variableAssumptions =
                    PXSharedUserSession.CurrentUser.Items["CWABVariableAssumption"]
                        as IEnumerable<CWABVariableAssumption>;

                if (variableAssumptions != null)
                {
                    return PasteVariableAssumptions(variableAssumptions, adapter);
                }
            }

            return adapter.Get();
        }

        private IEnumerable CopyVariableAssumptions(PXAdapter adapter)
        {
            // The base copy handling runs first, and its return value is discarded.
            base.Handler(adapter);

            // Requires a current variable assumption row. The source year comes from that row,
            // while the paste target comes from the filter.
            var fiscalYear = ((CWABVariableAssumption) Graph.Caches[typeof(CWABVariableAssumption)].Current).FiscalYear;
            var assumptions = GetVariableAssumptions(fiscalYear);

            PXSharedUserSession.CurrentUser.Add("CWABVariableAssumption", assumptions);

            return adapter.Get();
        }

        private IEnumerable PasteVariableAssumptions(
            IEnumerable<CWABVariableAssumption> assumptions,
            PXAdapter adapter
        )
        {
            var currentFilterYear = ((CWABAssumptionFilter) Graph.Caches[typeof(CWABAssumptionFilter)].Current).FiscalYear;

            // Deleting before inserting makes the paste replace the target year's rows instead of
            // adding to them.
            DeleteAssumptions(currentFilterYear);
            InsertAssumptions(assumptions, currentFilterYear);

            return adapter.Get();
        }

        private void DeleteAssumptions(string currentFilterYear)
        {
            var assumptions = GetVariableAssumptions(currentFilterYear);
            Graph.Caches[typeof(CWABVariableAssumption)].DeleteAll(assumptions);
        }

        private void InsertAssumptions(IEnumerable<CWABVariableAssumption> assumptions, string fiscalYear)
        {
            foreach (var VariableAssumption in assumptions)
            {
                var newVariableAssumption = CreateVariableAssumptions(VariableAssumption, fiscalYear);
                Graph.Caches[typeof(CWABVariableAssumption)].Insert(newVariableAssumption);
            }
        }

        private List<CWABVariableAssumption> GetVariableAssumptions(string fiscalYear)
        {
            // Selects all rows and filters them by FiscalYear with LINQ; ToList fixes which rows
            // are returned at call time.
            var variableAssumptions = Graph.Select<CWABVariableAssumption>()
                .Where(assumptions => assumptions.FiscalYear == fiscalYear)
                .ToList();

            return variableAssumptions;
        }

        private static CWABVariableAssumption CreateVariableAssumptions(
            CWABVariableAssumption variableAssumptions,
            string fiscalYear
        )
        {
            // Type, DecimalPlaces and NValue are copied along with Code and Description, so the
            // pasted value keeps its precision and kind; only FiscalYear changes.
            return new CWABVariableAssumption
            {
                FiscalYear = fiscalYear,
                Code = variableAssumptions.Code,
                Description = variableAssumptions.Description,
                Type = variableAssumptions.Type,
                DecimalPlaces = variableAssumptions.DecimalPlaces,
                NValue = variableAssumptions.NValue
            };
        }
    }
}
