// Stand-in for the ERP host: the graph (screen) base. Placeholder until the graph runtime lands.
using System;

namespace PX.Data
{
    public class PXGraph
    {
        public static T CreateInstance<T>() where T : PXGraph, new() => new T();
    }

    public class PXGraph<TGraph> : PXGraph where TGraph : PXGraph
    {
    }
}
