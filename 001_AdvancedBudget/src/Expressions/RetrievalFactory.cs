/*
 * Picks the single registered retrieval for an object type, looked up either by BudgetObjectType
 * or by DAC type through a fixed map. Because the lookup uses Single, no match or two matching
 * retrievals throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.Expressions.Interfaces;
using PX.Objects.EP;
using PX.Objects.GL.FinPeriods;

namespace AdvancedBudget.Expressions
{
    public class RetrievalFactory : IRetrievalFactory
    {
        private readonly IEnumerable<IRetrieval> retrievals;

        public RetrievalFactory(IEnumerable<IRetrieval> retrievals)
        {
            this.retrievals = retrievals;
        }

        public IRetrieval GetRetrieval(BudgetObjectType type)
        {
            return retrievals.Single(retrieval => retrieval.BudgetObjectType == type);
        }

        public IRetrieval GetRetrieval(Type type)
        {
            // A DAC type that is not in the map throws KeyNotFoundException. Every DAC type in
            // MultiReferencedFormulaSplitter's map has an entry here.
            return retrievals.Single(retrieval => retrieval.BudgetObjectType == Entities[type]);
        }

        private static Dictionary<Type, BudgetObjectType> Entities => new Dictionary<Type, BudgetObjectType>
        {
            {typeof(CWABVariableAssumption), BudgetObjectType.VariableAssumption},
            {typeof(CWABEmployeeBudgetPayRate), BudgetObjectType.PayRate},
            {typeof(CWABHoursPerYear), BudgetObjectType.HoursPerYear},
            {typeof(EPEmployee), BudgetObjectType.EpEmployee},
            {typeof(CWABEmployeeBudgetBonus), BudgetObjectType.BudgetBonus},
            {typeof(CWABEmployeeBudget), BudgetObjectType.EmployeeBudget},
            {typeof(MasterFinPeriod), BudgetObjectType.MasterFinPeriod}
        };
    }
}
