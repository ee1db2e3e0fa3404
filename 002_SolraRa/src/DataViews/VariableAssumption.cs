/*
 * Supplies field names only: ExpressionControl lists every public property here, sixteen in all,
 * as "[VariableAssumption.Name]" entries in the formula editor. Columns such as Tstamp, NoteId and
 * the created and last-modified ones therefore appear there too, and so would any property added
 * here.
 */
using System;

namespace SolraRa.DataViews
{
  public class VariableAssumption
  {
    public virtual int? AssumptionId { get; set; }

    public virtual string FiscalYear { get; set; }

    public virtual string Code { get; set; }

    public virtual string Description { get; set; }

    public virtual string Type { get; set; }

    public virtual int? DecimalPlaces { get; set; }

    public virtual string NValue { get; set; }

    public virtual decimal? Value { get; set; }

    public virtual byte[] Tstamp { get; set; }

    public virtual Guid? CreatedById { get; set; }

    public virtual string CreatedByScreenId { get; set; }

    public virtual DateTime? CreatedDateTime { get; set; }

    public virtual Guid? LastModifiedById { get; set; }

    public virtual string LastModifiedByScreenId { get; set; }

    public virtual DateTime? LastModifiedDateTime { get; set; }

    public virtual Guid? NoteId { get; set; }
  }
}
