using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace SolraRa.Descriptor
{
	/// <summary>
	/// Holds the names, keys and descriptions shared by the formula editor control. FieldRegex is
	/// anchored only at the start, so it matches a reference at the beginning of the input and
	/// ignores any text after the closing bracket. The first group takes the word characters before
	/// the first dot and may be empty; the second group takes the rest, including any further dots.
	/// For example, "[Employee.Rate.X] + 1" gives "Employee" and "Rate.X", and ".Rate]" with an
	/// empty first part also matches, but "[Employee]" does not, because at least one dot is
	/// required. In JsKeys.Template, {0} is the window variable name and {1} is placed inside
	/// single quotes, so a value containing an unescaped quote or backslash would end the script
	/// string early. FieldsSeparator is the comma that the Descriptions texts call "comma
	/// separated". Every JsKeys and Descriptions member for a field group ends with FieldsPostfix.
	/// In ToolboxData, {0} is the tag prefix and appears twice, in the opening and the closing tag.
	/// </summary>
	public static class Constants
    {
		#region GALVATECExpressionPanel

		/// <summary>
		/// Resource name.
		/// </summary>
		public const string ResourceName = "GALVATECExpressionPanel";

		/// <summary>
		/// Panel id.
		/// </summary>
		public const string PanelId = "pnlExpressionPanel";

		/// <summary>
		/// Fields separator.
		/// </summary>
		public const char FieldsSeparator = ',';

		/// <summary>
		/// Fields postfix.
		/// </summary>
		public const string FieldsPostfix = "Fields";

		/// <summary>
		/// Toolbox data.
		/// </summary>
		public const string ToolboxData = "<{0}:ExpressionControl Width = 150px runat = server ></{0}:ExpressionControl>";

		/// <summary>
		/// GALVATECExpressionPanel constants.
		/// </summary>
		public static class GALVATECExpressionPanel
		{
			/// <summary>
			/// Callback read formula.
			/// </summary>
			public const string CallBackReadFormula = "ReadFormula";

			/// <summary>
			/// Field regex.
			/// </summary>
			public static readonly Regex FieldRegex = new Regex(
				@"^\[(\w*)[.]{1}([.\w]*)\]",
				RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

			/// <summary>
			/// Js keys.
			/// </summary>
			public static class JsKeys
			{
				/// <summary>
				/// Template to register js script.
				/// </summary>
				public const string Template = "window.{0} = '{1}';";

				/// <summary>
				/// Hours Per Year fields js key.
				/// </summary>
				public const string HoursPerYearFields = "__hoursPerYearFields";

				/// <summary>
				/// Budget Bonus fields js key.
				/// </summary>
				public const string BudgetBonusFields = "__budgetBonusFields";

				/// <summary>
				/// Pay Rate fields js key.
				/// </summary>
				public const string PayRateFields = "__payRateFields";

				/// <summary>
				/// Variable Assumption fields js key.
				/// </summary>
				public const string VariableAssumptionFields = "__variableAssumptionFields";

				/// <summary>
				/// Employee fields js key.
				/// </summary>
				public const string EmployeeFields = "__employeeFields";

				/// <summary>
				/// Employee Budget fields js key.
				/// </summary>
				public const string EmployeeBudgetFields = "__employeeBudgetFields";

				/// <summary>
				/// Master Fin Period fields js key.
				/// </summary>
				public const string MasterFinPeriodFields = "__masterFinPeriodFields";
			}

			/// <summary>
			/// Parameters.
			/// </summary>
			public static class Parameters
			{
				/// <summary>
				/// At symbol.
				/// </summary>
				public const string At = "@";

				/// <summary>
				/// And symbol.
				/// </summary>
				public const string And = "&";

				/// <summary>
				/// Equal symbol.
				/// </summary>
				public const string Equal = "=";
			}
		}

		/// <summary>
		/// The category.
		/// </summary>
		public static class Category
		{
			/// <summary>
			/// Behavior category.
			/// </summary>
			public const string Behavior = "Behavior";

			/// <summary>
			/// Data category.
			/// </summary>
			public const string Data = "Data";

			/// <summary>
			/// Default value.
			/// </summary>
			public const string DefaultValue = "";
		}

		/// <summary>
		/// Descriptions.
		/// </summary>
		public static class Descriptions
		{
			/// <summary>
			/// Parameters.
			/// </summary>
			public const string Parameters = "The comma separated parameters list to show in formula editor.";

			/// <summary>
			/// Hours Per Year fields.
			/// </summary>
			public const string HoursPerYearFields = "The comma separated parameters list to show Hours Per Year fields in formula editor.";

			/// <summary>
			/// Budget Bonus fields.
			/// </summary>
			public const string BudgetBonusFields = "The comma separated parameters list to show Budget Bonus fields in formula editor.";

			/// <summary>
			/// Pay Rate fields.
			/// </summary>
			public const string PayRateFields = "The comma separated parameters list to show Pay Rate fields in formula editor.";

			/// <summary>
			/// Variable Assumption fields.
			/// </summary>
			public const string VariableAssumptionFields = "The comma separated parameters list to show Variable Assumption fields in formula editor.";

			/// <summary>
			/// Employee fields.
			/// </summary>
			public const string EmployeeFields = "The comma separated parameters list to show Employee fields in formula editor.";

			/// <summary>
			/// Employee Subledger Budget fields.
			/// </summary>
			public const string EmployeeBudgetFields = "The comma separated parameters list to show Employee Subledger Budget fields in formula editor.";

			/// <summary>
			/// Master Fin Period fields.
			/// </summary>
			public const string MasterFinPeriodFields = "The comma separated parameters list to show Master Fin Period fields in formula editor.";

			/// <summary>
			/// Data source id.
			/// </summary>
			public const string DataSourceId = "The control ID that will be used as the data source.";
		}

		#endregion
	}
}
