<%@ Application Language="C#" %>
<%@ Import Namespace="Autofac" %>
<script runat="server">
    // What the ERP does at start: build the container from the add-on's Autofac module. Its Load merges the
    // editor's resources (GALVATECExpressionPanel.ascx, expressionEditor.js) into the web site.
    public static IContainer Container;

    void Application_Start(object sender, EventArgs e)
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<AdvancedBudget.Common.Modules.AdvancedBudgetRegistration>();
        Container = builder.Build();
    }
</script>
