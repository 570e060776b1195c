// Stand-in for the report engine's client document (the real engine, a renderer with a native
// runtime, can't be had). ReportModel is one loaded report or subreport; rendered, it is plain text.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportAppServer.Controllers;
using CrystalDecisions.ReportAppServer.DataDefModel;
using CrystalDecisions.ReportAppServer.ReportDefModel;
using Database = CrystalDecisions.ReportAppServer.DataDefModel.Database;
using DataDefinition = CrystalDecisions.ReportAppServer.DataDefModel.DataDefinition;
using Table = CrystalDecisions.ReportAppServer.DataDefModel.Table;

namespace CrystalDecisions.ReportAppServer.ClientDoc
{
	public interface ISCDReportClientDocument
	{
		DataDefinition DataDefinition { get; }

		DataDefController DataDefController { get; }

		PrintOutputController PrintOutputController { get; }

		DatabaseController DatabaseController { get; }

		SubreportController SubreportController { get; }

		Database Database { get; }

		object ReportSource { get; }
	}

	/// <summary>
	/// This stub's subreport document offers only a database controller, while the library's also
	/// offers others, such as a data definition controller.
	/// </summary>
	public class SubreportClientDocument
	{
		internal SubreportClientDocument(ReportModel subreport)
		{
			DatabaseController = new DatabaseController(subreport);
		}

		public DatabaseController DatabaseController { get; }
	}

	internal class ReportModel : ISCDReportClientDocument
	{
		private ReportDocument _document;

		internal string Name;
		internal string RecordSelectionFormula = "";
		internal PrintOptions PrintOptions = new PrintOptions();
		internal readonly List<ReportModel> Subreports = new List<ReportModel>();

		public DataDefinition DataDefinition { get; } = new DataDefinition();

		public Database Database { get; } = new Database();

		public DataDefController DataDefController
		{
			get { return new DataDefController(this); }
		}

		public PrintOutputController PrintOutputController
		{
			get { return new PrintOutputController(this); }
		}

		public DatabaseController DatabaseController
		{
			get { return new DatabaseController(this); }
		}

		public SubreportController SubreportController
		{
			get { return new SubreportController(this); }
		}

		public object ReportSource
		{
			get { return this; }
		}

		/// <summary>
		/// The Engine view of this report, one for the life of the report.
		/// </summary>
		internal ReportDocument Document
		{
			get { return _document ?? (_document = new ReportDocument(this)); }
		}

		/// <summary>
		/// Throws for a name the report has no subreport of.
		/// </summary>
		internal ReportModel Subreport(string name)
		{
			return Subreports.First(s => s.Name == name);
		}

		internal string Render()
		{
			StringBuilder text = new StringBuilder();
			Render(text, "");
			return text.ToString();
		}

		private void Render(StringBuilder text, string indent)
		{
			text.AppendLine(indent + "Report: " + Name);
			foreach (ParameterField parameter in DataDefinition.ParameterFields)
			{
				text.AppendLine(indent + "Parameter " + parameter.Name + " = " + string.Join(", ", parameter.CurrentValues.Select(v => v.DisplayText(CeLocale.ceLocaleUserDefault))));
			}
			foreach (FormulaField formula in DataDefinition.FormulaFields)
			{
				text.AppendLine(indent + "Formula " + formula.Name + " = " + formula.Text);
			}
			foreach (Table table in Database.Tables)
			{
				PropertyBag attributes = table.ConnectionInfo.Attributes;
				text.AppendLine(string.Format("{0}Table {1} ({2}) at {3} on {4} / {5} via {6}, user {7}", indent, table.Name, table.Alias, table.QualifiedName,
					attributes["QE_ServerDescription"], attributes["QE_DatabaseName"], attributes["Database DLL"], table.ConnectionInfo.UserName));
			}
			text.AppendLine(indent + "Record selection: " + RecordSelectionFormula);
			foreach (ReportModel subreport in Subreports)
			{
				text.AppendLine(indent + "Subreport " + subreport.Name);
				subreport.Render(text, indent + "  ");
			}
		}
	}
}
