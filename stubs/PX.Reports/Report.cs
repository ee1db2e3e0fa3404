// Stand-in for the ERP host: the report model (tables, fields, parameters) the formula checker looks names up in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PX.Reports.Controls
{
    /// <summary>
    /// This stub holds only a name, tables and parameters; the real report model also has sections,
    /// items and layout settings, which are absent here.
    /// </summary>
    public class Report
    {
        public string Name { get; set; }
        public ReportTableCollection Tables { get; } = new ReportTableCollection();
        public ReportParameterCollection Parameters { get; } = new ReportParameterCollection();
    }

    public class ReportTable
    {
        public ReportTable() { }
        public ReportTable(string name) { Name = name; }
        public string Name { get; set; }
        public ReportFieldCollection Fields { get; } = new ReportFieldCollection();
    }

    public class ReportField
    {
        public ReportField() { }
        public ReportField(string name) { Name = name; }
        public string Name { get; set; }
    }

    public class ReportParameter
    {
        public ReportParameter() { }
        public ReportParameter(string name) { Name = name; }
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ReportTableCollection : List<ReportTable>
    {
        public ReportTable this[string name] => this.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public class ReportFieldCollection : List<ReportField>
    {
        public ReportField this[string name] => this.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public class ReportParameterCollection : List<ReportParameter>
    {
        public ReportParameter this[string name] => this.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
