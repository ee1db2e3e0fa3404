namespace AdvancedBudget.CW.UI
{
    /// <summary>
    /// Employment types by name; nameof(EmploymentType.Hourly) equals the stored value of
    /// CWABEmploymentTypeAttribute.Hourly ("Hourly"), likewise Salary.
    /// </summary>
    public enum EmploymentType
    {
        Hourly,
        Salary
    }
}
