/*
 * Selects a calculation processor by type from the set supplied to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.Factories.Interfaces;
using AdvancedBudget.CW.Processors.Interfaces;

namespace AdvancedBudget.CW.Factories
{
    public class CalculationFactory : ICalculationFactory
    {
        private readonly IEnumerable<ICalculation> _processors;

        public CalculationFactory(System.Collections.Generic.IEnumerable<ICalculation> processors)
        {
            _processors = processors;
        }

        public ICalculation GetCalculationProcessor(string type, PX.Data.PXGraph graph)
        {
            // Single throws an exception if no processor, or more than one, has a Type containing
            // the requested type. The chosen processor then has Graph set to the caller's graph
            // before it is returned.
            var processor = _processors.Single(proc => proc.Type.Contains(type));
            processor.Graph = graph;
            return processor;
        }
    }
}
