using System.Collections.Generic;
using PX.Common;
using PX.Data;
using PX.Objects.GL;

namespace AdvancedBudget.CW.DatabaseSlots
{
    /// <summary>
    /// Per-company slot holding budget lines; each prefetch starts it with nothing cached (null).
    /// </summary>
    public class BudgetLineDatabaseSlot : IPrefetchable, IPXCompanyDependent
    {
        #region Public Properties
        public List<GLBudgetLine> Caches { get; set; }
        #endregion

        #region Public Methods
        public void Prefetch()
        {
            Caches = null;
        }
        #endregion
    }
}
