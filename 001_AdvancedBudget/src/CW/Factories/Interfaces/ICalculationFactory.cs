/*
 * Returns the ICalculation to use for a given type string and graph.
 */
using AdvancedBudget.CW.Processors.Interfaces;
using PX.Data;

namespace AdvancedBudget.CW.Factories.Interfaces
{
	public interface ICalculationFactory
	{
		ICalculation GetCalculationProcessor(string type, PXGraph graph);
	}
}
