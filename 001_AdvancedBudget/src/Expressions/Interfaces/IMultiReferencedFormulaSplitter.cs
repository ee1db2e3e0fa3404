/*
 * Splits a formula string into parts using the row and graph it refers to.
 */
using PX.Data;
using System.Collections.Generic;

namespace AdvancedBudget.Expressions.Interfaces
{
    public interface IMultiReferencedFormulaSplitter
	{
        IEnumerable<string> SplitFormula(string formula, object row, PXGraph graph);
    }
}
