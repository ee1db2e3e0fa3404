/*
 * Gathers the module's string and numeric constants in nested static classes by area. One nested
 * class also wraps a value as a BQL constant for use in queries.
 */
using PX.Data.BQL;

namespace AdvancedBudget.Common.Descriptor
{
    public static class Constants
    {
        public const string Ok = "Ok";
        public const string Copy = "Copy";
        public const string Clipboard = "Clipboard";
        public const string PeriodPrefix = "Period";
        public const string SalarySplitPeriodPrefix = "Split";
        public const string OvertimeSplitPeriodPrefix = "Hours";
        public const string RatePostfix = "Rate";
        public const string QtyPostfix = "Qty";
        public const string ExtPostfix = "Ext.";
        public const string EventTotal = "Total";
        /// <summary>
        /// These are format strings. With "Period" and 3, ColumnDisplayName gives "Period 3" and
        /// ColumnDataField gives "Period3", while PeriodDisplayName pads the number to give "Period
        /// 03".
        /// </summary>
        public const string ColumnDisplayName = "{0} {1}";
        public const string ColumnDataField = "{0}{1}";
        public const string PeriodDisplayName = "{0} {1:00}";

        public static class CWABCopyBudgetProcess
        {
            public const string UsdCurrency = "USD";
            /// <summary>
            /// Lets BQL queries compare fields against the UsdCurrency string.
            /// </summary>
            public class usdCurrency : BqlString.Constant<usdCurrency>
            {
                public usdCurrency() : base(UsdCurrency) { }
            }
        }

        public static class AttributeProperties
        {
            public const string DisplayName = "DisplayName";
            public const string Visible = "Visible";
            public const string Enabled = "Enabled";
            public const string DescriptionField = "DescriptionField";
            public const string IsKey = "IsKey";
            public const string Headers = "Headers";
        }

        public static class BudgetNameNode
        {
            public const string AttributeView = "_Attributes";
            public const char Dot = '.';
            public const char LeftBracket = '[';
            public const char RightBracket = ']';
        }

        public static class CWABBusinessAccountAttribute
        {
            public const string DimensionName = "BIZACCT";
        }

        public static class CWABDistributionListAttribute
        {
            public const string Evenly = "Evenly";
        }

        public static class CWABEmployeeBudgetDistributionType
        {
            public const string Salary = "CWABEmployeeBudgetSalarySplit";
            public const string Overtime = "CWABEmployeeBudgetOvertimeSplit";
            public const string Bonus = "CWABEmployeeBudgetBonusSplit";
            public const string Evenly = "CWABEmployeeBudgetEvenlySplit";
        }

        public static class CWABEmployeeBudget
        {
            public const string OvertimeEntity = "Overtime";
            public const string BonusEntity = "Bonus";
            public const string SalaryEntity = "PayRate";
            public const string TotalSalary = "TotalSalary";
            /// <summary>
            /// Holds the same string as TotalSalary, so a comparison against either value matches
            /// the same text.
            /// </summary>
            public const string TotalIncomeAmount = "TotalSalary";
        }

        public static class CWABEvent
        {
            /// <summary>
            /// A March 2024 date formatted with PeriodFormat gives "202403". That is six
            /// characters, the same as EventCdLength.
            /// </summary>
            public const string PeriodFormat = "yyyyMM";
            public const int EventCdLength = 6;
        }

        public static class NumberingSequence
        {
            public const string NewSymbol = "<NEW>";
            /// <summary>
            /// DefaultYear, DefaultMonth and DefaultDay are the parts of a single default date.
            /// </summary>
            public const int DefaultYear = 1900;
            public const int DefaultMonth = 1;
            public const int DefaultDay = 1;
            
            public static class Prefix
            {
                /// <summary>
                /// Each format takes a prefix. With "A", StartNumber and LastNumber give "A000000",
                /// WarnNumber gives "A999990" and EndNumber gives "A999999", so the warning point
                /// is nine below the end.
                /// </summary>
                public const string StartNumber = "{0}000000";
                public const string LastNumber = "{0}000000";
                public const string WarnNumber = "{0}999990";
                public const string EndNumber = "{0}999999";
            }
        }
        public const string ExecutedMethod = "UpdateAlloc";

        public static class Screens
        {
            public const string GlBudgetLineScreen = "CWAB7010";
        }

        /// <summary>
        /// Statuses of a GL budget line (CWABGLBudgetLineExt.UsrCWABStatus), the stored values of
        /// CWABBudgetLineStatusAttribute: PendingApproval is its Open ("Pending Approval").
        /// </summary>
        public static class BudgetLineStatus
        {
            public const string OnHold = "On Hold";
            public const string PendingApproval = "Pending Approval";
            public const string Rejected = "Rejected";
            public const string Approved = "Approved";
            public const string Released = "Released";
        }
    }
}
