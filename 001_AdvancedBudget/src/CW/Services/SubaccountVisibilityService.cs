/*
 * Decides whether the current user may see a subaccount: restrictions apply only when the
 * assumption setup enables them, and then every segment of the subaccount code must match a
 * segment value the user is allowed to see. With no setup row the answer is false; with
 * restrictions off or no subaccount id it is true.
 */
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.DAC;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.CS;
using PX.Objects.GL;

namespace AdvancedBudget.CW.Services
{
    public class SubaccountVisibilityService
    {
        /// <summary>
        /// Holds the graph for the query helpers; IsSubVisible sets it before any of them run.
        /// </summary>
        private PXGraph graph;
        public bool IsSubVisible(int? subId, PXGraph graph)
        {
            CWABAssumptionSetup setup = SelectFrom<CWABAssumptionSetup>.Config.Select(graph);

            if (setup == null)
            {
                return false;
            }

            if (subId != null && setup.EnableSubAcctVisibilyRestrictions == true)
            {
                this.graph = graph;
                // The Match clause means a subaccount hidden from the current user comes back null
                // and is reported as not visible.
                Sub sub = GetSub(subId);

                if (sub == null)
                {
                    return false;
                }

                List<Segment> segments = GetSegments().ToList();
                List<SegmentValue> segmentValues = GetSegmentValues().ToList();

                var subCdParts = new Dictionary<int?, string>();

                int index = 0;
                // Cuts SubCD into consecutive pieces by segment length in SegmentID order, keyed
                // by SegmentID minus one; e.g. lengths 2 and 3 over "01ABC" give {0: "01", 1:
                // "ABC"}. Substring throws if SubCD is shorter than the summed lengths.
                foreach (var segment in segments.OrderBy(s => s.SegmentID))
                {
                    int segmentIndex = segment.SegmentID ?? 0;

                    subCdParts[segmentIndex - 1] = sub.SubCD
                        .Substring(index, segment.Length ?? 0);
                    index += segment.Length ?? 0;
                }

                // A segment with no id (index 0) makes the subaccount invisible, and the
                // short-circuit keeps the key -1 from being looked up; otherwise each piece must
                // appear among the user's values for its segment.
                return !segments.Select(segment => segment.SegmentID ?? 0).Any(
                    index => index == 0 ||
                             subCdParts[index - 1].IsNotIn(segmentValues.Where(sv => (sv.SegmentID ?? 0) == index).Select(sv => sv.Value)));
            }

            return true;
        }

        private Sub GetSub(int? subId)
        {
            Sub sub = SelectFrom<Sub>
               .Where<Sub.subID.IsEqual<@P.AsInt>
                  .And<Match<BqlField<AccessInfo.userName, IBqlString>.FromCurrent>>>
               .Config.Select(graph, subId);

            return sub;
        }

        private IEnumerable<Segment> GetSegments()
        {
            // Segment definitions of the SUBACCOUNT dimension, which fix the order and length of
            // code pieces.
            return SelectFrom<Segment>
                .Where<Segment.dimensionID.IsEqual<@P.AsString>>
                .Config.Select(graph, "SUBACCOUNT")
                .FirstTableItems;
        }

        private IEnumerable<SegmentValue> GetSegmentValues()
        {
            // Only segment values the current user matches are returned, which is what restricts
            // visibility.
            return SelectFrom<SegmentValue>
                .Where<Match<BqlField<AccessInfo.userName, IBqlString>.FromCurrent>
                .And<SegmentValue.dimensionID.IsEqual<@P.AsString>>>
                .Config.Select(graph, "SUBACCOUNT")
                .FirstTableItems;
        }
    }
}
