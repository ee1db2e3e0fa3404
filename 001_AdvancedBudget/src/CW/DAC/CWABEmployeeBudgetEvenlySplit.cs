namespace AdvancedBudget.CW.DAC
{
    /// <summary>
    /// Names the evenly spread distribution type. An evenly spread deduction has no split table of
    /// its own, so this is no DAC: only its name is used, nameof(CWABEmployeeBudgetEvenlySplit) ==
    /// Constants.CWABEmployeeBudgetDistributionType.Evenly.
    /// </summary>
    public static class CWABEmployeeBudgetEvenlySplit
    {
    }
}
