/*
 * An Autofac module that sets up the add-in's services when the container is built. It merges the
 * embedded resources of the assembly holding GALVATECExpressionPanel into the website. It maps
 * initializers, validators, factories and the formula splitter to their interfaces, and registers
 * several implementations under each of ICalculation and IRetrieval. No lifetime is given, so each
 * resolve creates a new instance.
 */
using AdvancedBudget.Common.Initializers;
using AdvancedBudget.Common.Initializers.Interfaces;
using AdvancedBudget.CW.Factories;
using AdvancedBudget.CW.Factories.Interfaces;
using AdvancedBudget.CW.Processors;
using AdvancedBudget.CW.Processors.Interfaces;
using AdvancedBudget.CW.Services;
using AdvancedBudget.CW.Validators;
using AdvancedBudget.CW.Validators.Interfaces;
using AdvancedBudget.Expressions;
using AdvancedBudget.Expressions.Interfaces;
using AdvancedBudget.Expressions.Retrievals;
using Autofac;
using SolraRa.UserControls;
using PX.Web.UI;

namespace AdvancedBudget.Common.Modules
{
    public class AdvancedBudgetRegistration : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // Makes the expression panel's embedded web resources available to the site.
            builder.MergeAssemblyResourcesIntoWebsite(typeof(GALVATECExpressionPanel).Assembly);

            builder.RegisterType<NumberingSequenceInitializer>()
                   .As<INumberingSequenceInitializer>();

            builder.RegisterType<MultiReferencedFormulaSplitter>()
                   .As<IMultiReferencedFormulaSplitter>();

            builder.RegisterType<EmployeeBudgetValidator>()
                   .As<IEmployeeBudgetValidator>();

            builder.RegisterType<BudgetAllocationValidator>()
                   .As<IBudgetAllocationValidator>();

            builder.RegisterType<CopyBudgetValidator>()
                   .As<ICopyBudgetValidator>();

            builder.RegisterType<RetrievalFactory>()
                   .As<IRetrievalFactory>();

            builder.RegisterType<CalculationFactory>()
                   .As<ICalculationFactory>();

            // Registered under its own type only, so it must be resolved as
            // SubaccountVisibilityService.
            builder.RegisterType<SubaccountVisibilityService>();

            // Three processors share ICalculation. Resolving IEnumerable<ICalculation> yields all
            // of them, while resolving a single ICalculation yields the last registered.
            builder.RegisterType<OvertimeCalculationProcessor>()
                   .As<ICalculation>();

            builder.RegisterType<BonusCalculationProcessor>()
                    .As<ICalculation>();

            builder.RegisterType<SalaryCalculationProcessor>()
                   .As<ICalculation>();

            // Each retrieval declares its own BudgetObjectType. A new retrieval is only resolvable
            // as IRetrieval once it is added to this list.
            builder.RegisterType<BudgetBonusRetrieval>()
                   .As<IRetrieval>();

            builder.RegisterType<EmployeeBudgetRetrieval>()
                   .As<IRetrieval>();

            builder.RegisterType<EmployeeRetrieval>()
                   .As<IRetrieval>();

            builder.RegisterType<HoursPerYearRetrieval>()
                   .As<IRetrieval>();

            builder.RegisterType<MasterFinPeriodRetrieval>()
                   .As<IRetrieval>();

            builder.RegisterType<PayRateRetrieval>()
                   .As<IRetrieval>();

            builder.RegisterType<VariableAssumptionRetrieval>()
                   .As<IRetrieval>();

        }
    }
}
