using System;

namespace AdvancedBudget.Example
{
    /// <summary>Starts the add-on as the ERP does, and prints what it did.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            AddOnHost.Run(Console.Out);
            return 0;
        }
    }
}
