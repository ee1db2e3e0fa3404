using System;
using AdvancedBudget.CW.DAC;
using PX.Common;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.CS;
using PX.Objects.EP;
using PX.Objects.GL;

namespace AdvancedBudget.CW.Graphs
{
    public partial class CWABVariableSubledgerBudgetEntry : PXGraph<CWABVariableSubledgerBudgetEntry, CWABVariableSubledgerBudget>
    {
        private sealed partial class PeriodGroup
        {
            /// <summary>
            /// Divides each of the twelve period amounts in place, so 250 becomes 2.5; a second
            /// call divides again, giving 0.025.
            /// </summary>
            public void DevideAllPeriodsBy100()
            {
                int num = 100;
                P1 = P1 / num;
                P2 = P2 / num;
                P3 = P3 / num;
                P4 = P4 / num;
                P5 = P5 / num;
                P6 = P6 / num;
                P7 = P7 / num;
                P8 = P8 / num;
                P9 = P9 / num;
                P10 = P10 / num;
                P11 = P11 / num;
                P12 = P12 / num;
            }
        }

        public class NotEnoughPeriodsException : Exception
        {
            public NotEnoughPeriodsException()
            {
            }
        }
    }
}
