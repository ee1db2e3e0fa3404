/*
 * Backs the formula pop-up and checks the typed expression by parsing it against a report built
 * from the owning ExpressionControl's field lists and parameters. Initialize must run before the
 * validate callback, because it copies the seven field lists, turns the Parameters string into
 * report parameters and groups every "Fields" entry into report tables by the table name
 * FieldRegex extracts. HandleContentLoad publishes the copied lists to the browser as window
 * globals. The "ReadFormula" callback returns the validation label's client ID, any parser message
 * and a status, separated by "&".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using SolraRa.Controls;
using static SolraRa.Descriptor.Constants;
using PX.Common.Parser;
using PX.Reports;
using PX.Reports.Controls;
using PX.Reports.Parser;
using PX.Web.UI;

namespace SolraRa.UserControls
{
  public class GALVATECExpressionPanel : UserControl
  {
    private string variableAssumptionFields;
    private string employeeFields;
    private string payRateFields;
    private string budgetBonusFields;
    private string hoursPerYearFields;
    private string employeeBudgetFields;
    private string masterFinPeriodFields;
    /// <summary>
    /// Both collections stay null until Initialize runs; the callback skips them with null checks,
    /// so an uninitialized panel parses against an empty report.
    /// </summary>
    private ReportTableCollection reportTables;
    private ReportParameterCollection reportParameters;

    protected PXSmartPanel pnlExpressionPanel;
    protected PXPanel pnlTop;
    protected PXLayoutRule PXLayoutRule1;
    protected PXTreeView cat;
    protected PXLayoutRule PXLayoutRule2;
    protected PXListBox lst;
    protected PXLayoutRule PXLayoutRule3;
    protected PXTextEdit txt;
    protected PXLayoutRule PXLayoutRule4;
    protected PXPanel pnlBtn;
    protected PXLabel lblValidate;
    protected PXButton btnValidate;
    protected PXButton btnSaveExp;
    protected PXButton btnCancelExp;

    /// <summary>
    /// Addresses tree nodes by position, so the tree must keep three root nodes in this order, with
    /// at least four children under the second and seven under the third.
    /// </summary>
    public void Localize()
    {
      cat.Nodes[0].Text = PX.Web.Controls.Messages.GetLocal("Parameters");
      cat.Nodes[1].Text = PX.Web.Controls.Messages.GetLocal("Operators");
      cat.Nodes[1].ChildNodes[0].Text = PX.Web.Controls.Messages.GetLocal("Arithmetic");
      cat.Nodes[1].ChildNodes[1].Text = PX.Web.Controls.Messages.GetLocal("Logical");
      cat.Nodes[1].ChildNodes[2].Text = PX.Web.Controls.Messages.GetLocal("Comparison");
      cat.Nodes[1].ChildNodes[3].Text = PX.Web.Controls.Messages.GetLocal("Other");
      cat.Nodes[2].Text = PX.Web.Controls.Messages.GetLocal("Functions");
      cat.Nodes[2].ChildNodes[0].Text = PX.Web.Controls.Messages.GetLocal("Conversion");
      cat.Nodes[2].ChildNodes[1].Text = PX.Web.Controls.Messages.GetLocal("Aggregates");
      cat.Nodes[2].ChildNodes[2].Text = PX.Web.Controls.Messages.GetLocal("Text");
      cat.Nodes[2].ChildNodes[3].Text = PX.Web.Controls.Messages.GetLocal("Math");
      cat.Nodes[2].ChildNodes[4].Text = PX.Web.Controls.Messages.GetLocal("Date/Time");
      cat.Nodes[2].ChildNodes[5].Text = PX.Web.Controls.Messages.GetLocal("Other");
      cat.Nodes[2].ChildNodes[6].Text = PX.Web.Controls.Messages.GetLocal("Application");
    }

    public void Initialize(ExpressionControl control)
    {
      InitializeFields(control);
      InitializeParameters(control);
      InitializeTables(control);
    }

    private void InitializeFields(ExpressionControl control)
    {
      variableAssumptionFields = control.VariableAssumptionFields;
      employeeFields = control.EmployeeFields;
      payRateFields = control.PayRateFields;
      budgetBonusFields = control.BudgetBonusFields;
      hoursPerYearFields = control.HoursPerYearFields;
      employeeBudgetFields = control.EmployeeBudgetFields;
      masterFinPeriodFields = control.MasterFinPeriodFields;
    }

    /// <summary>
    /// FieldRegex splits each entry into a table name and a field name, and entries sharing a table
    /// name become one ReportTable holding those fields; entries that do not match all fall under
    /// an empty table name with empty field names.
    /// </summary>
    private void InitializeTables(ExpressionControl control)
    {
      reportTables = new ReportTableCollection();

      var properties = GetCustomFormulaEditorPropertyInfos();

      var fields = GetCustomFormulaEditorPropertyValues(control, properties);

      fields.Select(MatchTableFields)
            .GroupBy(obj => obj.TableName)
            .ToList()
            .ForEach(tableFields => FillReportTables(tableFields));
    }

    /// <summary>
    /// The key is the table name from MatchTableFields; the anonymous objects are read through
    /// dynamic, so a misspelled member fails only at run time.
    /// </summary>
    private void FillReportTables(IGrouping<dynamic, dynamic> tableFields)
    {
      var reportTable = new ReportTable
      {
        Name = tableFields.Key
      };
      reportTable.Fields.AddRange(tableFields.Select(obj => new ReportField(obj.FieldName)).ToArray());
      reportTables.Add(reportTable);
    }

    private void InitializeParameters(ExpressionControl control)
    {
      reportParameters = new ReportParameterCollection();
      // Replace removes every "@", not only leading ones, and nothing is trimmed, so "@A, @B"
      // yields "A" and " B".
      string[] parameters = control.Parameters.Replace("@", string.Empty).Split(',');

      // add all parameters
      parameters.ToList()
        .ForEach(row => reportParameters.Add(new ReportParameter(row)));
    }

    protected void HandleContentLoad(object sender, EventArgs args)
    {
      // Each list is written inside single quotes as a JavaScript string, keyed by its own name so
      // the seven blocks register separately.
      IScriptRenderer renderer = JSManager.GetRenderer(Page);

      renderer.RegisterClientScriptBlock(GetType(), "__variableAssumptionFields", $"window.__variableAssumptionFields = '{this.variableAssumptionFields}';", true);
      renderer.RegisterClientScriptBlock(GetType(), "__employeeFields", $"window.__employeeFields = '{this.employeeFields}';", true);
      renderer.RegisterClientScriptBlock(GetType(), "__payRateFields", $"window.__payRateFields = '{this.payRateFields}';", true);
      renderer.RegisterClientScriptBlock(GetType(), "__budgetBonusFields", $"window.__budgetBonusFields = '{this.budgetBonusFields}';", true);
      renderer.RegisterClientScriptBlock(GetType(), "__hoursPerYearFields", $"window.__hoursPerYearFields = '{this.hoursPerYearFields}';", true);
      renderer.RegisterClientScriptBlock(GetType(), "__employeeBudgetFields", $"window.__employeeBudgetFields = '{this.employeeBudgetFields}';", true);
      renderer.RegisterClientScriptBlock(GetType(), "__masterFinPeriodFields", $"window.__masterFinPeriodFields = '{this.masterFinPeriodFields}';", true);
    }

    protected void getExc_CallBack(object sender, PXCallBackEventArgs args)
    {
      // The result is "clientID&message&status": on success "id&&Validation passed.", on a parse
      // error "id&error text&". Other exception types are not caught; the finally block still
      // appends before they propagate.
      if (args.Command.Name == "ReadFormula")
      {
        args.Result = $"{lblValidate.ClientID}&";
        try
        {
          Report report = new Report();
          string expression = TrimStartExpression((string)txt.Value);

          reportTables?.ForEach(table => report.Tables.Add(table));

          reportParameters?.ForEach(parameter => report.Parameters.Add(parameter));

          ReportExprParser.ParseFormulaPanel(expression, report, false);
        }
        catch (ParserException exception)
        {
          args.Result += exception.Message;
        }
        finally
        {
          args.Result += "&";
          if (string.IsNullOrEmpty(args.Result.Split(Convert.ToChar("&"))[1]))
          {
            args.Result += "Validation passed.";
          }
        }
      }
    }

    /// <summary>
    /// Removes at most one leading "=", so "==A" becomes "=A"; null and empty input return
    /// unchanged.
    /// </summary>
    private static string TrimStartExpression(string expression)
    {
      if (!string.IsNullOrEmpty(expression) && expression.StartsWith("="))
      {
        expression = expression.Substring(1);
      }

      return expression;
    }

    /// <summary>
    /// Joins the property values with commas while skipping empty ones, so "", "[A.x]" and "[B.y]"
    /// give "[A.x],[B.y]"; if every value is empty, the split yields a single empty entry.
    /// </summary>
    private static IEnumerable<string> GetCustomFormulaEditorPropertyValues(ExpressionControl control, IEnumerable<System.Reflection.PropertyInfo> properties)
    {
      return properties.Select(propertyInfo => (string)propertyInfo.GetValue(control, null))
                       .Aggregate((first, second) => string.IsNullOrEmpty(first) ? second : string.IsNullOrEmpty(second) ? first : first + "," + second)
                       .Split(',');
    }

    /// <summary>
    /// Selection is by name suffix, so any public instance property ending in "Fields", inherited
    /// ones included, contributes to the report tables.
    /// </summary>
    private static IEnumerable<System.Reflection.PropertyInfo> GetCustomFormulaEditorPropertyInfos()
    {
      return typeof(ExpressionControl)
             .GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
             .Where(propertyInfo => propertyInfo.Name.EndsWith("Fields"));
    }

    private static dynamic MatchTableFields(string value)
    {
      Match match = Descriptor.Constants.GALVATECExpressionPanel.FieldRegex.Match(value);

      return new { TableName = match.Groups[1].Value, FieldName = match.Groups[2].Value };
    }
  }
}
