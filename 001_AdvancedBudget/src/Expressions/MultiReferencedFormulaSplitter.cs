/*
 * Expands one formula into several when it refers to fields of entities that can have many rows,
 * and writes each row's values into its own copy. SplitFormula walks the entity map. For each
 * entity named in the formula, it passes every formula built so far through
 * SplitFormulaIfRequired, which gets the entity's rows from the retrieval factory and yields one
 * substituted copy per row. Splits multiply: a formula that names two such entities, with 2 and 3
 * rows, comes back as 6 formulas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.Expressions.Interfaces;
using SolraRa.DataViews;
using PX.Data;
using PX.Objects.Common.Extensions;
using PX.Objects.EP;
using PX.Objects.GL.FinPeriods;

namespace AdvancedBudget.Expressions
{
    public class MultiReferencedFormulaSplitter : IMultiReferencedFormulaSplitter
    {
        private readonly IRetrievalFactory factory;

        public MultiReferencedFormulaSplitter(IRetrievalFactory factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// Maps the type name used in formula tokens to a DAC. For "[PayRate.Rate]" the name is
        /// PayRate. The DAC's cache supplies field names and values, and the DAC type selects the
        /// retrieval. A new dictionary is built on each access.
        /// </summary>
        private static Dictionary<Type, Type> Entities => new Dictionary<Type, Type>
        {
            {typeof(VariableAssumption), typeof(CWABVariableAssumption)},
            {typeof(PayRate), typeof(CWABEmployeeBudgetPayRate)},
            {typeof(HoursPerYear), typeof(CWABHoursPerYear)},
            {typeof(EPEmployee), typeof(EPEmployee)},
            {typeof(BudgetBonus), typeof(CWABEmployeeBudgetBonus)},
            {typeof(MasterFinPeriod), typeof(MasterFinPeriod)},
            {typeof(EmployeeBudget), typeof(CWABEmployeeBudget)}
        };

        public IEnumerable<string> SplitFormula(string formula, object row, PXGraph graph)
        {
            var formulas = new List<string>(formula.SingleToList());
            foreach (var entity in Entities)
            {
                var formulaContainsEntity = $"[{entity.Key.Name}.";

                var cache = graph.Caches[entity.Value];
                // The test runs on the incoming formula. Copies made for earlier entities lose
                // only their own tokens, so they still hold this entity's tokens.
                if (formula.Contains(formulaContainsEntity))
                {
                    formulas = formulas.SelectMany(parsedFormula =>
                            SplitFormulaIfRequired(row, cache, entity, parsedFormula))
                        .ToList();
                }
            }

            return formulas;
        }

        private IEnumerable<string> SplitFormulaIfRequired(object row, PXCache cache,
            KeyValuePair<Type, Type> entity, string parsedFormula)
        {
            var fields = GetFields(cache, entity.Key);
            if (fields.Any(parsedFormula.Contains))
            {
                var referenceRetrieval = factory.GetRetrieval(entity.Value);
                // Retrieve is called with a null field name. If the result is null or not
                // enumerable, the formula stays unchanged, as when BudgetBonusRetrieval finds no
                // bonuses.
                var referenceResult = referenceRetrieval?.Retrieve(null, row);
                if (referenceResult is IEnumerable referencedRows)
                {
                    return SplitFormulaForTheRow(cache, parsedFormula, referencedRows, fields);
                }
            }

            return parsedFormula.SingleToList();
        }

        private static IEnumerable<string> SplitFormulaForTheRow(PXCache cache, string parsedFormula,
            IEnumerable referencedRows,
            IReadOnlyCollection<string> fields)
        {
            foreach (var resultRow in referencedRows)
            {
                // Every field token is replaced for this row before the next row starts, so each
                // yielded copy holds the values of one row.
                yield return fields.Aggregate(parsedFormula,
                    (current, field) => UpdateFormula(cache, current, field, resultRow));
            }
        }

        private static string UpdateFormula(PXCache cache, string parsedFormula, string field, object resultRow)
        {
            if (parsedFormula.Contains(field))
            {
                var value = GetFieldValue(cache, field, resultRow);
                // Numbers are written with invariant formatting and anything else goes in single
                // quotes: 12.5 becomes 12.5, Manager becomes 'Manager', and null becomes ''.
                string formattedValue = decimal.TryParse(value?.ToString(), out var decimalValue)
                    ? decimalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    : $"'{value}'";
                parsedFormula = parsedFormula.Replace(field, formattedValue);
            }

            return parsedFormula;
        }

        private static List<string> GetFields(PXCache cache, Type entity)
        {
            var fields = new List<string>(cache.Fields);
            return fields.Select(fieldName => $"[{entity.Name}.{fieldName}]").ToList();
        }

        private static object GetFieldValue(PXCache cache, string field, object result)
        {
            // "[PayRate.Rate]" becomes "PayRate.Rate" and then Rate, which is the field read from
            // the cache with GetValueExt.
            var splitField = field.Replace("[", string.Empty).Replace("]", string.Empty).Split('.');
            return cache.GetValueExt(result, splitField[1]);
        }
    }
}
