/*
 * Its two property names become the HoursPerYear fields offered in formulas.
 */
namespace SolraRa.DataViews
{
  public class HoursPerYear
  {
    #region Generic

    public virtual int? Days { get; set; }

    public virtual int? Hours { get; set; }
    #endregion
  }
}
