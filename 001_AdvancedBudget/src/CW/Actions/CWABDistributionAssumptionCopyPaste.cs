/*
 * Copies every distribution assumption and its period details for one fiscal year to a per-user
 * session clipboard, and pastes them into another fiscal year. Copy takes the year from the
 * current assumption row, gathers that year's rows from both tables into lists, and stores the
 * lists under two session keys. Paste reads the target year from the assumption filter and deletes
 * that year's existing assumptions and details from the caches. It then inserts new rows built
 * from the clipboard and links each detail to its new parent through NoteId.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.Common.Extensions;
using PX.Common;
using PX.Data;

namespace AdvancedBudget.CW.Actions
{
    public class CWABDistributionAssumptionCopyPaste<TNode> : PXCopyPasteAction<TNode> where TNode : class, IBqlTable, new()
    {
        public CWABDistributionAssumptionCopyPaste(PXGraph graph, string name) : base(graph, name)
        {
        }

        [PXUIField(DisplayName = "", MapEnableRights = PXCacheRights.Select)]
        [PXButton(ImageKey = "Copy", SpecialType = PXSpecialButtonType.Copy, Tooltip = "Clipboard")]
        protected override IEnumerable Handler(PXAdapter adapter)
        {
            // Copy and paste are told apart by the menu command on the adapter. Any other command,
            // or a paste with an incomplete clipboard, falls through to returning the adapter's
            // records.
            if (adapter.Menu == bmCopy.Command)
            {
                return CopyDistributionAssumptions(adapter);
            }

            if (adapter.Menu == bmPaste.Command)
            {
                // The as casts give null when an entry holds another type, and the paste is then
                // skipped.
                var distributionAssumptions =
                    PXSharedUserSession.CurrentUser.Items["CWABDistributionAssumption"]
                        as IEnumerable<CWABDistributionAssumption>;
                var distributionAssumptionDetails =
                    PXSharedUserSession.CurrentUser.Items["CWABDistributionAssumptionDetail"]
                        as IEnumerable<CWABDistributionAssumptionDetail>;

                // Both lists are required, because details are only inserted under a pasted
                // parent.
                if (distributionAssumptions != null && distributionAssumptionDetails != null)
                {
                    return PasteDistributionAssumptions(distributionAssumptions, distributionAssumptionDetails,
                        adapter);
                }
            }

            return adapter.Get();
        }

        private IEnumerable CopyDistributionAssumptions(PXAdapter adapter)
        {
            // The base copy handling runs first. Its result is discarded, and the records come
            // from adapter.Get() instead.
            base.Handler(adapter);

            // Requires a current assumption row; with none, reading FiscalYear throws.
            var fiscalYear = ((CWABDistributionAssumption) Graph.Caches[typeof(CWABDistributionAssumption)].Current).FiscalYear;

            // ToList in the selectors fixes which rows are on the clipboard at copy time.
            var assumptions = GetDistributionAssumptions(fiscalYear);
            var assumptionDetails = GetDistributionAssumptionDetails(fiscalYear);

            PXSharedUserSession.CurrentUser.Add("CWABDistributionAssumption", assumptions);
            PXSharedUserSession.CurrentUser.Add("CWABDistributionAssumptionDetail", assumptionDetails);

            return adapter.Get();
        }

        private IEnumerable PasteDistributionAssumptions(
            IEnumerable<CWABDistributionAssumption> assumptions,
            IEnumerable<CWABDistributionAssumptionDetail> assumptionDetails,
            PXAdapter adapter
        )
        {
            var currentFilterYear = ((CWABAssumptionFilter) Graph.Caches[typeof(CWABAssumptionFilter)].Current).FiscalYear;

            // Deleting first makes the paste replace the target year's rows instead of adding to
            // them. New rows are built from the copied rows' field values; the copied objects
            // themselves are not reinserted.
            DeleteAssumptions(currentFilterYear);
            InsertRecords(assumptions, assumptionDetails, currentFilterYear);

            return adapter.Get();
        }

        private void DeleteAssumptions(string currentFilterYear)
        {
            var assumptions = GetDistributionAssumptions(currentFilterYear);
            var assumptionDetails = GetDistributionAssumptionDetails(currentFilterYear);

            Graph.Caches[typeof(CWABDistributionAssumption)].DeleteAll(assumptions);
            Graph.Caches[typeof(CWABDistributionAssumptionDetail)].DeleteAll(assumptionDetails);
        }

        private void InsertRecords(
            IEnumerable<CWABDistributionAssumption> assumptions,
            IEnumerable<CWABDistributionAssumptionDetail> assumptionDetails,
            string fiscalYear
        )
        {
            assumptions.ForEach(assumption =>
                InsertDistributionAssumption(fiscalYear, assumption, assumptionDetails)
            );
        }

        private void InsertDistributionAssumption(
            string fiscalYear,
            CWABDistributionAssumption assumption,
            IEnumerable<CWABDistributionAssumptionDetail> assumptionDetails
        )
        {
            var newAssumption = CreateDistributionAssumptions(assumption, fiscalYear);
            // The row returned by Insert, not the constructed one, supplies the NoteId that the
            // details are linked to.
            newAssumption = Graph.Caches[typeof(CWABDistributionAssumption)].Insert(newAssumption) as CWABDistributionAssumption;

            // Details are matched to their source parent by its NoteId, so a detail whose
            // RefNoteId matches no copied assumption is never pasted.
            var details = assumptionDetails.Where(detail => detail.RefNoteId == assumption.NoteId);
            details.ForEach(detail =>
                InsertDistributionAssumptionDetail(detail, fiscalYear, newAssumption.NoteId)
            );
        }

        private void InsertDistributionAssumptionDetail(
            CWABDistributionAssumptionDetail detail, string fiscalYear, System.Guid? refNoteId
        )
        {
            var newDetail = CreateDistributionAssumptionDetail(detail, fiscalYear, refNoteId);
            Graph.Caches[typeof(CWABDistributionAssumptionDetail)].Insert(newDetail);
        }

        private IEnumerable<CWABDistributionAssumptionDetail> GetDistributionAssumptionDetails
        (
            string fiscalYear
        )
        {
            // Selects all detail rows and keeps those whose FiscalYear equals the argument; a null
            // year matches only rows whose year is null.
            var assumptionDetails = Graph.Select<CWABDistributionAssumptionDetail>()
                .Where(assumptions => assumptions.FiscalYear == fiscalYear)
                .ToList();

            return assumptionDetails;
        }

        private List<CWABDistributionAssumption> GetDistributionAssumptions(string fiscalYear)
        {
            var distributionAssumptions = Graph.Select<CWABDistributionAssumption>()
                .Where(assumptions => assumptions.FiscalYear == fiscalYear)
                .ToList();

            return distributionAssumptions;
        }

        private static CWABDistributionAssumptionDetail CreateDistributionAssumptionDetail(
            CWABDistributionAssumptionDetail assumptionDetail,
            string fiscalYear,
            System.Guid? refNoteId
        )
        {
            // The period keeps its position but takes the target year. With source year "2024",
            // target "2025" and FinPeriodId "202403", the result is "202503". Value is carried
            // over unchanged, and RefNoteId points to the new parent.
            return new CWABDistributionAssumptionDetail
            {
                RefNoteId = refNoteId,
                FinPeriodId = assumptionDetail.FinPeriodId.Replace(assumptionDetail.FiscalYear, fiscalYear),
                FiscalYear = fiscalYear,
                Value = assumptionDetail.Value
            };
        }

        private static CWABDistributionAssumption CreateDistributionAssumptions(
            CWABDistributionAssumption distributionAssumption,
            string fiscalYear
        )
        {
            // Only the year, Code and Description are set here. NoteId is not copied, so details
            // are relinked to whatever NoteId the inserted row carries.
            return new CWABDistributionAssumption
            {
                FiscalYear = fiscalYear,
                Code = distributionAssumption.Code,
                Description = distributionAssumption.Description
            };
        }
    }
}
