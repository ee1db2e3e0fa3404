/*
 * Creates a numbering record and its first sequence only when no numbering with the given ID
 * exists yet, working through a new NumberingMaint graph. The existence check, the header save and
 * the sequence save run in that order. The protected virtual members let a subclass change the
 * lookup or the default values.
 */
using System;
using System.Linq;
using AdvancedBudget.Common.Initializers.Interfaces;
using PX.Objects.CS;
using PX.Data;

namespace AdvancedBudget.Common.Initializers
{
    public class NumberingSequenceInitializer : INumberingSequenceInitializer
    {
        public void InsertNumberingSequenceIfRequired(string numberingId, string prefix, string description)
        {
            NumberingMaint numberingMaint = PXGraph.CreateInstance<NumberingMaint>();
            // An existing numbering is left as it is, even if it has no sequence or different
            // settings.
            if (NeedToInsertNumberingSequence(numberingMaint, numberingId))
            {
                // The header and the sequence are saved separately. If the second save fails, the
                // header stays saved without a sequence, and later calls then skip both steps.
                InsertDefaultNumbering(numberingMaint, numberingId, description);
                InsertDefaultNumberingSequence(numberingMaint, numberingId, prefix);
            }
        }

        protected virtual void InsertDefaultNumberingSequence(NumberingMaint numberingMaint, string numberingId, string prefix)
        {
            NumberingSequence numberingSequence = CreateNumberingSequence(numberingId, prefix);
            Insert(numberingMaint, numberingSequence);
        }

        protected virtual NumberingSequence CreateNumberingSequence(string numberingId, string prefix)
        {
            // For prefix "AB", StartNbr and LastNbr are "AB000000", WarnNbr is "AB999990" and
            // EndNbr is "AB999999". Numbers count up by one.
            return new NumberingSequence()
            {
                NumberingID = numberingId,
                StartDate = new DateTime(1900, 1, 1),
                NbrStep = 1,
                StartNbr = string.Format("{0}000000", prefix),
                LastNbr = string.Format("{0}000000", prefix),
                WarnNbr = string.Format("{0}999990", prefix),
                EndNbr = string.Format("{0}999999", prefix),
            };
        }

        private static void Insert(NumberingMaint numberingMaint, NumberingSequence numberingSequence)
        {
            numberingMaint.Sequence.Insert(numberingSequence);
            numberingMaint.Actions.PressSave();
        }

        protected virtual Numbering GetNumbering(PXGraph graph, string numberingId)
        {
            // Converting the result set to a row gives null when no record matches, which
            // NeedToInsertNumberingSequence depends on.
            return PXSelect<Numbering,
                        Where<Numbering.numberingID, Equal<Required<Numbering.numberingID>>>>.Select(graph, numberingId);
        }

        protected virtual void InsertDefaultNumbering(NumberingMaint numberingMaint, string numberingId, string description)
        {
            Numbering numbering = CreateNumbering(numberingId, description);
            numbering.NewSymbol = "<NEW>";
            numberingMaint.Header.Update(numbering);
            numberingMaint.Actions.PressSave();
        }
        private bool NeedToInsertNumberingSequence(PXGraph graph, string numberingId)
        {
            return GetNumbering(graph, numberingId) == null;
        }

        private static Numbering CreateNumbering(string numberingId, string description)
        {
            return new Numbering()
            {
                NumberingID = numberingId,
                Descr = description,
                UserNumbering = false,
                NewSymbol = "<NEW>",
            };
        }
    }
}
