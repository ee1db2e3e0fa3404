/*
 * Holds a single fiscal year for screens that filter by year. PXString leaves the value unbound,
 * so it lives only in the cache and is never saved.
 */
using AdvancedBudget.CW.Descriptor.Attributes;
using PX.Data;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.EP;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.FinPeriods.TableDefinition;
using PX.SM;

namespace AdvancedBudget.CW.DAC
{
    [PXCacheName("CWABAssumptionFilter")]
    public sealed class CWABAssumptionFilter : IBqlTable
    {
        /// <summary>
        /// The selector lists master financial years, newest first.
        /// </summary>
        [PXString(4, IsFixed = true)]
        [PXSelector(typeof(Search3<MasterFinYear.year, OrderBy<Desc<MasterFinYear.year>>>))]
        [PXUIField(DisplayName = "Fiscal Year", Visibility = PXUIVisibility.SelectorVisible)]
        public string FiscalYear { get; set; }
        public abstract class fiscalYear : PX.Data.BQL.BqlString.Field<fiscalYear> { }
    }
}
