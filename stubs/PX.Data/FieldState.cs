// Stand-in for the ERP host: field states (what FieldSelecting returns for display: value, caption, enabled, lists).
using System;

namespace PX.Data
{
    public class PXFieldState
    {
        public virtual object Value { get; set; }
        public virtual Type DataType { get; set; }
        public virtual string Name { get; set; }
        public virtual string DisplayName { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual bool Visible { get; set; } = true;
        public virtual bool IsReadOnly { get; set; }
        public virtual bool? Required { get; set; }
        public virtual bool IsKey { get; set; }
        public virtual bool Nullable { get; set; } = true;
        public virtual int Length { get; set; } = -1;
        public virtual int Precision { get; set; } = -1;
        public virtual object DefaultValue { get; set; }
        public virtual string Error { get; set; }
        public virtual PXErrorLevel ErrorLevel { get; set; }
        public virtual PXUIVisibility Visibility { get; set; } = PXUIVisibility.Visible;
        public virtual string DescriptionName { get; set; }
        public virtual string ViewName { get; set; }

        protected PXFieldState() { }
        protected PXFieldState(object value) { CopyFrom(value); }

        protected void CopyFrom(object value)
        {
            if (value is PXFieldState s)
            {
                Value = s.Value; DataType = s.DataType; Name = s.Name; DisplayName = s.DisplayName; Enabled = s.Enabled;
                Visible = s.Visible; IsReadOnly = s.IsReadOnly; Required = s.Required; IsKey = s.IsKey; Nullable = s.Nullable;
                Length = s.Length; Precision = s.Precision; DefaultValue = s.DefaultValue; Error = s.Error; ErrorLevel = s.ErrorLevel;
                Visibility = s.Visibility; DescriptionName = s.DescriptionName; ViewName = s.ViewName;
            }
            else Value = value;
        }

        /// <summary>
        /// fieldList and headerList are ignored in this stub, so the returned state never carries
        /// them, unlike the framework, which stores both lists on the state it builds.
        /// </summary>
        public static PXFieldState CreateInstance(object value, Type dataType, bool? isKey = null, bool? nullable = null, int? required = null,
            int? precision = null, int? length = null, object defaultValue = null, string fieldName = null, string descriptionName = null,
            string displayName = null, string error = null, PXErrorLevel errorLevel = PXErrorLevel.Undefined, bool? enabled = null,
            bool? visible = null, bool? readOnly = null, PXUIVisibility visibility = PXUIVisibility.Undefined, string viewName = null,
            string[] fieldList = null, string[] headerList = null)
        {
            var s = new PXFieldState(value);
            s.Apply(dataType, isKey, nullable, required, precision, length, defaultValue, fieldName, descriptionName, displayName, error, errorLevel, enabled, visible, readOnly, visibility, viewName);
            return s;
        }

        protected void Apply(Type dataType, bool? isKey, bool? nullable, int? required, int? precision, int? length, object defaultValue,
            string fieldName, string descriptionName, string displayName, string error, PXErrorLevel errorLevel, bool? enabled, bool? visible,
            bool? readOnly, PXUIVisibility visibility, string viewName)
        {
            if (dataType != null) DataType = dataType;
            if (isKey != null) IsKey = isKey.Value;
            if (nullable != null) Nullable = nullable.Value;
            if (required != null) Required = required > 0 ? true : required < 0 ? (bool?)null : false;
            if (precision != null) Precision = precision.Value;
            if (length != null) Length = length.Value;
            if (defaultValue != null) DefaultValue = defaultValue;
            if (fieldName != null) Name = fieldName;
            if (descriptionName != null) DescriptionName = descriptionName;
            if (displayName != null) DisplayName = displayName;
            if (error != null) { Error = error; ErrorLevel = errorLevel; }
            if (enabled != null) Enabled = enabled.Value;
            if (visible != null) Visible = visible.Value;
            if (readOnly != null) IsReadOnly = readOnly.Value;
            if (visibility != PXUIVisibility.Undefined) Visibility = visibility;
            if (viewName != null) ViewName = viewName;
        }

        public override string ToString() => Value?.ToString() ?? "";
    }

    public class PXStringState : PXFieldState
    {
        protected PXStringState(object value) : base(value) { DataType = typeof(string); if (value is PXStringState ss) { AllowedValues = ss.AllowedValues; AllowedLabels = ss.AllowedLabels; InputMask = ss.InputMask; IsUnicode = ss.IsUnicode; } }
        public virtual string[] AllowedValues { get; set; }
        public virtual string[] AllowedLabels { get; set; }
        public virtual bool ExclusiveValues { get; set; }
        public virtual string InputMask { get; set; }
        public virtual bool IsUnicode { get; set; }

        /// <summary>
        /// neutralLabels is ignored in this stub, unlike the framework's string state, which keeps
        /// these labels next to the localized AllowedLabels.
        /// </summary>
        public static PXFieldState CreateInstance(object value, int? length, bool? isUnicode, string fieldName, bool? isKey,
            int? required = null, string inputMask = null, string[] allowedValues = null, string[] allowedLabels = null,
            bool? exclusiveValues = null, string defaultValue = null, string[] neutralLabels = null)
        {
            var s = new PXStringState(value);
            s.Apply(typeof(string), isKey, null, required, null, length, defaultValue, fieldName, null, null, null, PXErrorLevel.Undefined, null, null, null, PXUIVisibility.Undefined, null);
            if (isUnicode != null) s.IsUnicode = isUnicode.Value;
            if (inputMask != null) s.InputMask = inputMask;
            if (allowedValues != null) { s.AllowedValues = allowedValues; s.AllowedLabels = allowedLabels ?? allowedValues; }
            if (exclusiveValues != null) s.ExclusiveValues = exclusiveValues.Value;
            return s;
        }
    }

    public class PXIntState : PXFieldState
    {
        protected PXIntState(object value) : base(value) { DataType = typeof(int); if (value is PXIntState s) { AllowedValues = s.AllowedValues; AllowedLabels = s.AllowedLabels; MinValue = s.MinValue; MaxValue = s.MaxValue; } }
        public virtual int[] AllowedValues { get; set; }
        public virtual string[] AllowedLabels { get; set; }
        public virtual int MinValue { get; set; } = int.MinValue;
        public virtual int MaxValue { get; set; } = int.MaxValue;

        public static PXFieldState CreateInstance(object value, string fieldName, bool? isKey, int? required, int? minValue, int? maxValue,
            int[] allowedValues = null, string[] allowedLabels = null, Type dataType = null, int? defaultValue = null, string[] neutralLabels = null)
        {
            var s = new PXIntState(value);
            s.Apply(dataType ?? typeof(int), isKey, null, required, null, null, defaultValue, fieldName, null, null, null, PXErrorLevel.Undefined, null, null, null, PXUIVisibility.Undefined, null);
            if (minValue != null) s.MinValue = minValue.Value;
            if (maxValue != null) s.MaxValue = maxValue.Value;
            if (allowedValues != null) { s.AllowedValues = allowedValues; s.AllowedLabels = allowedLabels; }
            return s;
        }
    }

    public class PXDecimalState : PXFieldState
    {
        protected PXDecimalState(object value) : base(value) { DataType = typeof(decimal); if (value is PXDecimalState s) { MinValue = s.MinValue; MaxValue = s.MaxValue; } }
        public virtual decimal MinValue { get; set; } = decimal.MinValue;
        public virtual decimal MaxValue { get; set; } = decimal.MaxValue;

        public static PXDecimalState CreateInstance(object value, int? precision, string fieldName, bool? isKey, int? required, decimal? minValue, decimal? maxValue)
        {
            var s = new PXDecimalState(value);
            s.Apply(typeof(decimal), isKey, null, required, precision, null, null, fieldName, null, null, null, PXErrorLevel.Undefined, null, null, null, PXUIVisibility.Undefined, null);
            if (minValue != null) s.MinValue = minValue.Value;
            if (maxValue != null) s.MaxValue = maxValue.Value;
            return s;
        }
    }

    public class PXDateState : PXFieldState
    {
        protected PXDateState(object value) : base(value) { DataType = typeof(DateTime); }
        /// <summary>
        /// inputMask, displayMask, minValue and maxValue are ignored in this stub, so the returned
        /// state has none of them, unlike the framework's date state, which exposes these masks and
        /// bounds as properties.
        /// </summary>
        public static PXFieldState CreateInstance(object value, string fieldName, bool? isKey, int? required, string inputMask, string displayMask, DateTime? minValue, DateTime? maxValue)
        {
            var s = new PXDateState(value);
            s.Apply(typeof(DateTime), isKey, null, required, null, null, null, fieldName, null, null, null, PXErrorLevel.Undefined, null, null, null, PXUIVisibility.Undefined, null);
            return s;
        }
    }
}
