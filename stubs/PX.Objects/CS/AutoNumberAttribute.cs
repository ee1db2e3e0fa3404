// Stand-in for the ERP host: automatic numbering of a document field from a Numbering and its sequences.
using System;
using System.Linq;
using PX.Data;

namespace PX.Objects.CS
{
    /// <summary>
    /// The numbering ID comes from doctypeField (a Search&lt;setupField&gt; or a field), the document date from
    /// dateField. A new row shows the numbering's NewSymbol; when it is first saved the field gets the next
    /// number of the sequence valid at that date (LastNbr + NbrStep, same width), and LastNbr is stored.
    /// </summary>
    public class AutoNumberAttribute : PXEventSubscriberAttribute, IPXFieldDefaultingSubscriber, IPXRowPersistingSubscriber
    {
        private readonly Type _doctypeField;
        private readonly Type _dateField;

        public AutoNumberAttribute(Type doctypeField, Type dateField)
        {
            _doctypeField = doctypeField;
            _dateField = dateField;
        }

        public void FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            Numbering numbering = FindNumbering(GetNumberingID(sender, e.Row));
            if (numbering != null && numbering.UserNumbering != true)
            {
                e.NewValue = numbering.NewSymbol ?? "<NEW>";
            }
        }

        public void RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            if (e.Row == null || e.Operation != PXDBOperation.Insert) return;

            string numberingID = GetNumberingID(sender, e.Row);
            Numbering numbering = FindNumbering(numberingID);
            if (numbering == null) return;

            string current = sender.GetValue(e.Row, _FieldName) as string;
            string newSymbol = numbering.NewSymbol ?? "<NEW>";
            if (numbering.UserNumbering == true && !string.IsNullOrEmpty(current) && current != newSymbol) return;

            DateTime date = GetDate(sender, e.Row) ?? DateTime.Today;
            sender.SetValue(e.Row, _FieldName, GetNextNumber(numberingID, date));
        }

        /// <summary>Takes the next number of the numbering's sequence valid at the date and stores it as the last one.</summary>
        public static string GetNextNumber(string numberingID, DateTime date)
        {
            // The sequence is chosen here only by numbering ID and the latest StartDate on or
            // before the document date; NBranchID is never read. The real attribute can instead
            // pick a sequence set up for the document's branch.
            object sequence = PXDatabase.StoredRows(typeof(NumberingSequence))
                .Where(r => Equals(PXCache.GetRowValue(r, nameof(NumberingSequence.NumberingID)), numberingID))
                .Where(r => ((DateTime?)PXCache.GetRowValue(r, nameof(NumberingSequence.StartDate)) ?? DateTime.MinValue) <= date)
                .OrderByDescending(r => (DateTime?)PXCache.GetRowValue(r, nameof(NumberingSequence.StartDate)) ?? DateTime.MinValue)
                .FirstOrDefault();
            if (sequence == null)
            {
                throw new PXException($"Cannot generate the next number for the {numberingID} sequence: no sequence is valid on {date:d}.");
            }

            string last = (string)PXCache.GetRowValue(sequence, nameof(NumberingSequence.LastNbr))
                          ?? (string)PXCache.GetRowValue(sequence, nameof(NumberingSequence.StartNbr));
            int step = (int?)PXCache.GetRowValue(sequence, nameof(NumberingSequence.NbrStep)) ?? 1;
            string next = Increment(last, step);
            string end = (string)PXCache.GetRowValue(sequence, nameof(NumberingSequence.EndNbr));
            if (next == null || (!string.IsNullOrEmpty(end) && string.CompareOrdinal(next, end) > 0))
            {
                throw new PXException($"Cannot generate the next number for the {numberingID} sequence: the sequence is exhausted.");
            }

            PXCache.SetRowValue(sequence, nameof(NumberingSequence.LastNbr), next);
            PXDatabase.Changed(typeof(NumberingSequence));
            return next;
        }

        /// <summary>Adds step to the trailing digits, keeping their width ("B000009" + 1 = "B000010"); null on overflow.</summary>
        public static string Increment(string number, int step)
        {
            if (string.IsNullOrEmpty(number)) return null;
            int end = number.Length;
            int start = end;
            while (start > 0 && char.IsDigit(number[start - 1])) start--;
            if (start == end) return null;
            string digits = number.Substring(start, end - start);
            long value = long.Parse(digits) + step;
            string text = value.ToString().PadLeft(digits.Length, '0');
            if (value < 0 || text.Length > digits.Length) return null;
            return number.Substring(0, start) + text;
        }

        private static Numbering FindNumbering(string numberingID)
        {
            if (string.IsNullOrEmpty(numberingID)) return null;
            object row = PXDatabase.StoredRows(typeof(Numbering))
                .FirstOrDefault(r => Equals(PXCache.GetRowValue(r, nameof(Numbering.NumberingID)), numberingID));
            if (row == null) return null;
            return new Numbering
            {
                NumberingID = numberingID,
                UserNumbering = (bool?)PXCache.GetRowValue(row, nameof(Numbering.UserNumbering)),
                NewSymbol = (string)PXCache.GetRowValue(row, nameof(Numbering.NewSymbol)),
            };
        }

        private string GetNumberingID(PXCache sender, object row)
        {
            if (_doctypeField == null) return null;
            if (typeof(IBqlField).IsAssignableFrom(_doctypeField))
            {
                return ReadField(sender, row, _doctypeField) as string;
            }

            BqlCommand command = BqlCommand.CreateInstance(_doctypeField);
            object found = new PXView(sender.Graph, true, command).SelectSingleBound(new[] { row });
            Type searchField = command.SearchField;
            if (found == null || searchField == null) return null;
            return sender.Graph.Caches[BqlCommand.GetItemType(searchField)].GetValue(found, FieldName(searchField)) as string;
        }

        private DateTime? GetDate(PXCache sender, object row)
        {
            if (_dateField == null) return null;
            return ReadField(sender, row, _dateField) as DateTime?;
        }

        /// <summary>The field's value on the row itself (same DAC) or on the Current row of the field's DAC.</summary>
        private static object ReadField(PXCache sender, object row, Type field)
        {
            Type itemType = BqlCommand.GetItemType(field);
            PXCache cache = sender.Graph.Caches[itemType];
            object source = itemType.IsInstanceOfType(row) ? row : cache.Current;
            return source == null ? null : cache.GetValue(source, FieldName(field));
        }

        private static string FieldName(Type field) => char.ToUpperInvariant(field.Name[0]) + field.Name.Substring(1);
    }
}
