// Stand-in for the ERP host: a segmented-key selector (data only: dimension, search, substitute key, description).
using System;

namespace PX.Data
{
    public class PXDimensionSelectorAttribute : PXSelectorAttribute
    {
        public PXDimensionSelectorAttribute(string dimension, Type type, Type substituteKey)
            : base(type)
        {
            Dimension = dimension;
            SubstituteKey = substituteKey;
        }

        public PXDimensionSelectorAttribute(string dimension, Type type, Type substituteKey, params Type[] fieldList)
            : base(type, fieldList)
        {
            Dimension = dimension;
            SubstituteKey = substituteKey;
        }

        public string Dimension { get; }
    }
}
