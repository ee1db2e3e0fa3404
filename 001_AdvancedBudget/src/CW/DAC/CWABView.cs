/*
 * Defines the view header record, keyed by a text ViewId with an optional description, and names
 * CWABViewMaint as the graph that opens it.
 */
using System;
using PX.Data;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.CS;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.Common.DAC;

namespace AdvancedBudget.CW.DAC
{
    [Serializable]
    [PXPrimaryGraph(typeof(CWABViewMaint))]
    [PXCacheName("General Subledger Configuration")]
    public class CWABView : BaseCache, IBqlTable
    {

        #region ViewId

        /// <summary>
        /// A blank ID fails on save. The selector lists existing views, but ValidateValue = false
        /// lets a new ID be typed without matching one.
        /// </summary>
        [PXDBString(20, IsUnicode = true, IsKey = true)]
        [PXDefault(PersistingCheck = PXPersistingCheck.NullOrBlank)]
        [PXSelector(typeof(Search<viewId>), ValidateValue = false)]
        [PXUIField(DisplayName = "View", Visibility = PXUIVisibility.SelectorVisible, Required = true)]
        public virtual string ViewId { get; set; }
        public abstract class viewId : PX.Data.BQL.BqlString.Field<viewId> { }

        #endregion

        #region Description

        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Description", Visibility = PXUIVisibility.SelectorVisible)]
        public virtual string Description { get; set; }
        public abstract class description : PX.Data.BQL.BqlString.Field<description> { }

        #endregion

        public class PK : PrimaryKeyOf<CWABView>.By<viewId>
        {
            /// <summary>
            /// Converts the integer argument to its string form before the lookup, so 12 searches
            /// for view "12" and null stays null.
            /// </summary>
            public static CWABView Find(PXGraph graph, int? viewId) => FindBy(graph, viewId?.ToString());
        }
    }
}
