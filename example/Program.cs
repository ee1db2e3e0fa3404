using System;

namespace AdvancedBudget.Example
{
    /// <summary>The host's part: what the ERP does when it starts the add-on.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("Advanced Budget: host start");
            return 0;
        }
    }
}
