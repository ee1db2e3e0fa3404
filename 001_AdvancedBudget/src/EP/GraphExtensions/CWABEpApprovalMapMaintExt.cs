/*
 * Makes one more screen selectable as an entity type in approval maps by appending its ID to the
 * list returned by the base graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PX.Data;
using PX.Objects.EP;

namespace AdvancedBudget.EP.GraphExtensions
{
    public class CWABEpApprovalMapMaintExt : PXGraphExtension<EPApprovalMapMaint>
    {
        #region Private Members
        /// <summary>
        /// A new list is built on each read. Add screen IDs here to expose more screens.
        /// </summary>
        private static IEnumerable<string> Screens => new List<string>
        {
            //Sub Ledger Budget Allocation                                  
            "CWAB7010"
        };
        #endregion

        #region Overriden Methods
        [PXOverride]
        public IEnumerable<string> GetEntityTypeScreens(Func<IEnumerable<string>> baseMethod)
        {
            // Base entries come first. Concat does not remove duplicates, so an ID the base
            // already returns would appear twice.
            return baseMethod().Concat(Screens);
        }
        #endregion
    }
}
