// Stand-in for the report engine's controllers (the real engine, a renderer with a native runtime,
// can't be had). They change the report model in place; printing goes to a text file, since there
// is no printer.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.ReportAppServer.CommonObjectModel;
using CrystalDecisions.ReportAppServer.DataDefModel;
using CrystalDecisions.ReportAppServer.ReportDefModel;

namespace CrystalDecisions.ReportAppServer.Controllers
{
	public class DataDefController
	{
		internal DataDefController(ReportModel model)
		{
			FormulaFieldController = new FormulaFieldController(model);
			ParameterFieldController = new ParameterFieldController(model);
		}

		public FormulaFieldController FormulaFieldController { get; }

		public ParameterFieldController ParameterFieldController { get; }
	}

	public class FormulaFieldController
	{
		private readonly ReportModel _model;

		internal FormulaFieldController(ReportModel model)
		{
			_model = model;
		}

		/// <summary>
		/// Gives the report's formula of that name the new field's text.
		/// </summary>
		public void Modify(FormulaField oldField, FormulaField newField)
		{
			((FormulaField)_model.DataDefinition.FormulaFields.FindField(oldField.Name)).Text = newField.Text;
		}
	}

	public class ParameterFieldController
	{
		private readonly ReportModel _model;

		internal ParameterFieldController(ReportModel model)
		{
			_model = model;
		}

		/// <summary>
		/// Sets the one current value, discrete or range, of a parameter of the main report (empty
		/// reportName) or of the named subreport; the parameter then no longer needs a current value.
		/// </summary>
		public void SetCurrentValue(string reportName, string parameterName, object value)
		{
			ReportModel report = string.IsNullOrEmpty(reportName) ? _model : _model.Subreport(reportName);
			ParameterField parameter = report.DataDefinition.ParameterFields.FindField(parameterName) as ParameterField;
			if (parameter == null)
			{
				throw new ArgumentException("Parameter " + parameterName + " not found.", nameof(parameterName));
			}
			Value current = parameter.MakeValue(value);
			parameter.CurrentValues.Clear();
			parameter.CurrentValues.Add(current);
			parameter.Usage |= (int)ParameterFieldUsage.ParameterIsCurrentValue;
		}
	}

	public class PrintReportOptions
	{
		internal readonly List<string> PageRanges = new List<string>();

		public int NumberOfCopies { get; set; } = 1;

		public void AddPrinterPageRange(int startPage, int endPage)
		{
			PageRanges.Add(startPage + "-" + endPage);
		}
	}

	public class PrintOutputController
	{
		private readonly ReportModel _model;

		internal PrintOutputController(ReportModel model)
		{
			_model = model;
		}

		public PrintOptions GetPrintOptions()
		{
			return _model.PrintOptions.Clone(true);
		}

		public void ModifyPageMargins(int left, int right, int top, int bottom)
		{
			_model.PrintOptions.PageMargins = new PageMargins { Left = left, Right = right, Top = top, Bottom = bottom };
		}

		public void ModifyPrinterName(string printerName)
		{
			_model.PrintOptions.PrinterName = printerName;
		}

		public void ModifyPrintOptions(PrintOptions printOptions)
		{
			_model.PrintOptions = printOptions.Clone(true);
		}

		/// <summary>
		/// Writes the job to a new text file in the temp folder and its path to Trace.
		/// </summary>
		public void PrintReport(PrintReportOptions options)
		{
			PrintOptions printer = _model.PrintOptions;
			string path = Path.Combine(Path.GetTempPath(), "print-job-" + Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(path, string.Format("Printer: {1}{0}Port: {2}{0}Driver: {3}{0}Copies: {4}{0}Pages: {5}{0}{0}", Environment.NewLine,
				printer.PrinterName, printer.PortName, printer.DriverName, options.NumberOfCopies,
				options.PageRanges.Count == 0 ? "all" : string.Join(", ", options.PageRanges)) + _model.Render());
			Trace.WriteLine(path, "Print job");
		}

		/// <summary>
		/// The report rendered as text, after a first line naming the format.
		/// </summary>
		public ByteArray Export(CrReportExportFormatEnum format)
		{
			return new ByteArray(Encoding.UTF8.GetBytes(format + Environment.NewLine + _model.Render()));
		}
	}

	public class DatabaseController
	{
		private readonly ReportModel _model;

		internal DatabaseController(ReportModel model)
		{
			_model = model;
		}

		public DataDefModel.Database Database
		{
			get { return _model.Database; }
		}

		public void SetTableLocation(ISCRTable oldTable, ISCRTable newTable)
		{
			_model.Database.Tables.SetLocation(oldTable, newTable);
		}

		/// <summary>
		/// The distinct servers (ODBC data source names) of the report's tables.
		/// </summary>
		public string[] GetServerNames()
		{
			return _model.Database.Tables.Select(t => t.ConnectionInfo.Attributes["QE_ServerDescription"] as string).Distinct().ToArray();
		}
	}

	public class SubreportController
	{
		private readonly ReportModel _model;

		internal SubreportController(ReportModel model)
		{
			_model = model;
		}

		public string[] GetSubreportNames()
		{
			return _model.Subreports.Select(s => s.Name).ToArray();
		}

		public string[] QuerySubreportNames()
		{
			return GetSubreportNames();
		}

		public SubreportClientDocument GetSubreport(string name)
		{
			return new SubreportClientDocument(_model.Subreport(name));
		}

		public DataDefModel.Database GetSubreportDatabase(string name)
		{
			return _model.Subreport(name).Database;
		}

		public void SetTableLocation(string name, ISCRTable oldTable, ISCRTable newTable)
		{
			_model.Subreport(name).Database.Tables.SetLocation(oldTable, newTable);
		}
	}
}
