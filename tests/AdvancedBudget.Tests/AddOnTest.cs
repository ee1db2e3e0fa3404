using AdvancedBudget.Example;
using PX.Data;

namespace AdvancedBudget.Tests
{
    /// <summary>
    /// Each test starts from an empty database and starts the add-on through the host's own code in example/:
    /// the Autofac module, the service locator, a seeded install and the publish plugin.
    /// </summary>
    public abstract class AddOnTest
    {
        protected AddOnTest()
        {
            PXDatabase.Reset();
            AddOnHost.Start();
            AddOnHost.SeedInstall();
            AddOnHost.Publish();
        }
    }
}
