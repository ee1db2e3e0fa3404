/*
 * Opens the expression pop-up panel and supplies the field names it may offer in formulas. When
 * the panel loads, the control localizes it and rebuilds seven comma-separated lists, one per
 * record type, from that type's public properties by reflection. It stores these in view state
 * through the *Fields properties and only then passes itself to the panel's Initialize, which
 * reads them back. Every property here keeps its value in view state, with an empty string as the
 * default. The editor script is registered as a client module keyed by this control's own type.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.UI;
using SolraRa.DataViews;
using PX.Web.Controls;
using PX.Web.UI;

namespace SolraRa.Controls
{
  /// <summary>
  /// Editor control that opens the GALVATECExpressionPanel pop-up. Its field lists are rebuilt from
  /// record types every time the panel loads.
  /// </summary>
  [ToolboxData("<{0}:ExpressionControl Width = 150px runat = server ></{0}:ExpressionControl>")]
  public class ExpressionControl : PXResPanelEditor
  {
    protected override string PanelName => "GALVATECExpressionPanel";
    /// <summary>
    /// Resolves to "ExpressionControl", the name of the same type that keys the script module
    /// registered in RegisterScriptModules.
    /// </summary>
    protected override string ClientClassName => AppJs.ExpressionControlKey.Name;

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public override string PopupPanel => "pnlExpressionPanel";

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public override bool ActiveButton => true;

    [Category("Behavior")]
    [DefaultValue("")]
    [ScriptBrowsable]
    [Description("The comma separated parameters list to show in formula editor.")]
    public virtual string Parameters { get => this.ViewState.GetProp("Parameters", string.Empty); set => this.ViewState.SetProp("Parameters", value, string.Empty); }

    /// <summary>
    /// The panel finds the field lists by reflection on the "Fields" name suffix, so renaming one
    /// of these properties drops its list from the validation tables, and any new public property
    /// ending in "Fields" joins them.
    /// </summary>
    [Category("Behavior")]
    [DefaultValue("")]
    [ScriptBrowsable]
    [Description("The comma separated parameters list to show Variable Assumption fields in formula editor.")]
    public virtual string VariableAssumptionFields { get => this.ViewState.GetProp("VariableAssumptionFields", string.Empty); set => this.ViewState.SetProp("VariableAssumptionFields", value, string.Empty); }

    [Category("Behavior")]
    [DefaultValue("")]
    [ScriptBrowsable]
    [Description("The comma separated parameters list to show Pay Rate fields in formula editor.")]
    public virtual string PayRateFields { get => this.ViewState.GetProp("PayRateFields", string.Empty); set => this.ViewState.SetProp("PayRateFields", value, string.Empty); }

    [Category("Behavior")]
    [DefaultValue("")]
    [ScriptBrowsable]
    [Description("The comma separated parameters list to show Employee fields in formula editor.")]
    public virtual string EmployeeFields { get => this.ViewState.GetProp("EmployeeFields", string.Empty); set => this.ViewState.SetProp("EmployeeFields", value, string.Empty); }

    [Category("Behavior")]
    [DefaultValue("")]
    [ScriptBrowsable]
    [Description("The comma separated parameters list to show Budget Bonus fields in formula editor.")]
    public virtual string BudgetBonusFields { get => this.ViewState.GetProp("BudgetBonusFields", string.Empty); set => this.ViewState.SetProp("BudgetBonusFields", value, string.Empty); }

    [Category("Behavior")]
    [DefaultValue("")]
    [ScriptBrowsable]
    [Description("The comma separated parameters list to show Hours Per Year fields in formula editor.")]
    public virtual string HoursPerYearFields { get => this.ViewState.GetProp("HoursPerYearFields", string.Empty); set => this.ViewState.SetProp("HoursPerYearFields", value, string.Empty); }

    [Category("Behavior")]
    [DefaultValue("")]
    [ScriptBrowsable]
    [Description("The comma separated parameters list to show Employee Subledger Budget fields in formula editor.")]
    public virtual string EmployeeBudgetFields { get => this.ViewState.GetProp("EmployeeBudgetFields", string.Empty); set => this.ViewState.SetProp("EmployeeBudgetFields", value, string.Empty); }

    [Category("Behavior")]
    [DefaultValue("")]
    [ScriptBrowsable]
    [Description("The comma separated parameters list to show Master Fin Period fields in formula editor.")]
    public virtual string MasterFinPeriodFields { get => this.ViewState.GetProp("MasterFinPeriodFields", string.Empty); set => this.ViewState.SetProp("MasterFinPeriodFields", value, string.Empty); }

    [Category("Data")]
    [DefaultValue("")]
    [Description("The control ID that will be used as the data source.")]
    public virtual string DataSourceID { get => this.ViewState.GetProp("DataSourceID", string.Empty); set => this.ViewState.SetProp("DataSourceID", value, string.Empty); }

    protected override void RegisterScriptModules(JSManager jsManager)
    {
      base.RegisterScriptModules(jsManager);
      // The editor script is added under the ExpressionControl type key after the base modules are
      // registered.
      jsManager.RegisterModule(AppJs.ExpressionControlKey, AppJs.ExpressionControlJs);
    }

    /// <summary>
    /// PopulateFields must run before Initialize, because Initialize reads these properties. The
    /// panel must be a GALVATECExpressionPanel, or the cast throws.
    /// </summary>
    protected override void AfterPanelLoad(Control panel)
    {
      var formulaEditorControl = (UserControls.GALVATECExpressionPanel)panel;

      formulaEditorControl.Localize();

      PopulateFields();

      formulaEditorControl.Initialize(this);
    }

    /// <summary>
    /// Each list comes from the type's reflected property names, not from record data, so the lists
    /// stay the same across loads unless the types change.
    /// </summary>
    private void PopulateFields()
    {
      VariableAssumptionFields = FieldsToCsv(typeof(VariableAssumption));
      EmployeeFields = FieldsToCsv(typeof(PX.Objects.EP.EPEmployee));
      PayRateFields = FieldsToCsv(typeof(PayRate));
      BudgetBonusFields = FieldsToCsv(typeof(BudgetBonus));
      HoursPerYearFields = FieldsToCsv(typeof(HoursPerYear));
      EmployeeBudgetFields = FieldsToCsv(typeof(EmployeeBudget));
      MasterFinPeriodFields = FieldsToCsv(typeof(PX.Objects.GL.FinPeriods.MasterFinPeriod));
    }

    /// <summary>
    /// A fresh builder per type keeps each list separate; reusing one would carry earlier types'
    /// entries into later lists.
    /// </summary>
    private static string FieldsToCsv(System.Type objectType)
    {
      var stringBuilder = new StringBuilder();
      return GetFieldsToCsv(objectType, stringBuilder);
    }

    /// <summary>
    /// Builds "[Type.Property]" entries sorted by property name; for BudgetBonus this gives
    /// "[BudgetBonus.AnnualAmount],[BudgetBonus.EmployeeBudgetId],[BudgetBonus.EndDate],[BudgetBonus.StartDate]".
    /// </summary>
    private static string GetFieldsToCsv(System.Type objectType, StringBuilder stringBuilder)
    {
      // GetProperties without binding flags returns public properties only, so non-public members
      // never reach the editor.
      var properties = objectType.GetProperties().Select(info => info.Name).ToList();
      properties.Sort();

      properties.ForEach(fieldName =>
      {
        stringBuilder.AppendFormat("[" + objectType.Name + "." + fieldName + "]")
                     .Append(',');
      });

      // Each entry is followed by a comma, so the last one is trimmed; a type with no public
      // properties yields an empty string.
      return stringBuilder.ToString().TrimEnd(',');
    }
  }
}
