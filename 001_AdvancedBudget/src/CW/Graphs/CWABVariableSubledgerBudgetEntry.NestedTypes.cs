/*
 * Adds two nested pieces to the budget entry graph: a period group method that divides each of its
 * twelve period values by 100 in place, and an exception type that has only a parameterless
 * constructor, so it carries no message or inner exception.
 */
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
            /// Changes the stored values directly rather than returning new ones, so calling it
            /// twice divides every period by 10,000.
            /// </summary>
            public void DevideAllPeriodsBy100()
            {
                P1 = P1 / 100;
                P2 = P2 / 100;
                P3 = P3 / 100;
                P4 = P4 / 100;
                P5 = P5 / 100;
                P6 = P6 / 100;
                P7 = P7 / 100;
                P8 = P8 / 100;
                P9 = P9 / 100;
                P10 = P10 / 100;
                P11 = P11 / 100;
                P12 = P12 / 100;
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
