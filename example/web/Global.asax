<%@ Application Language="C#" %>
<%@ Import Namespace="Autofac" %>
<%@ Import Namespace="PX.Web.UI" %>
<script runat="server">
    // What the ERP does at start: build the container from the add-on's Autofac module, whose Load merges
    // the editor's resources (.ascx, .js) into the web site. Without AdvancedBudget.dll in bin, the host
    // merges the SolraRa assembly itself, as the module would.
    public static IContainer Container;

    void Application_Start(object sender, EventArgs e)
    {
        var builder = new ContainerBuilder();
        var module = Type.GetType("AdvancedBudget.Common.Modules.AdvancedBudgetRegistration, AdvancedBudget", false);
        if (module != null)
            builder.RegisterModule((Autofac.Core.IModule)Activator.CreateInstance(module));
        else
            builder.MergeAssemblyResourcesIntoWebsite(typeof(SolraRa.Controls.ExpressionControl).Assembly);
        Container = builder.Build();
    }
</script>
