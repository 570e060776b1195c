// Stand-in for the report engine's document object model (the real engine, a renderer with a
// native runtime, can't be had). Every object here is a view of the report model that the
// ReportAppServer classes hold, so what one view changes the other reads.
using System;
using System.Collections.Generic;
using System.Linq;
using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.Shared;
using RasTable = CrystalDecisions.ReportAppServer.DataDefModel.Table;
using FormulaField = CrystalDecisions.ReportAppServer.DataDefModel.FormulaField;

namespace CrystalDecisions.CrystalReports.Engine
{
	public class LoadSaveReportException : Exception
	{
		internal LoadSaveReportException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	public class ReportDocument
	{
		private ReportModel _model;

		public ReportDocument()
		{
		}

		internal ReportDocument(ReportModel model)
		{
			_model = model;
			IsLoaded = true;
		}

		public event EventHandler InitReport;

		public static void EnableEventLog(EventLogLevel level)
		{
		}

		/// <summary>
		/// A missing or malformed file throws LoadSaveReportException; a good one raises InitReport.
		/// </summary>
		public void Load(string fileName)
		{
			try
			{
				_model = ReportFile.Read(fileName);
			}
			catch (Exception e)
			{
				throw new LoadSaveReportException("Cannot load report " + fileName + ": " + e.Message, e);
			}
			IsLoaded = true;
			InitReport?.Invoke(this, EventArgs.Empty);
		}

		public bool IsLoaded { get; private set; }

		public void Close()
		{
			IsLoaded = false;
		}

		public string Name
		{
			get { return _model.Name; }
		}

		public string RecordSelectionFormula
		{
			get { return _model.RecordSelectionFormula; }
			set { _model.RecordSelectionFormula = value; }
		}

		public ReportDefinition ReportDefinition
		{
			get { return new ReportDefinition(_model); }
		}

		public Database Database
		{
			get { return new Database(_model); }
		}

		public DataDefinition DataDefinition
		{
			get { return new DataDefinition(_model); }
		}

		public ISCDReportClientDocument ReportClientDocument
		{
			get { return _model; }
		}

		public List<ReportDocument> Subreports
		{
			get { return _model.Subreports.Select(s => s.Document).ToList(); }
		}

		/// <summary>
		/// Gives every table of the report and its subreports this user and password.
		/// </summary>
		public void SetDatabaseLogon(string user, string password)
		{
			SetDatabaseLogon(_model, user, password, null, null, true);
		}

		/// <summary>
		/// Gives every table this logon, server and database, those of the subreports too when
		/// includeSubreports is set.
		/// </summary>
		public void SetDatabaseLogon(string user, string password, string server, string database, bool includeSubreports)
		{
			SetDatabaseLogon(_model, user, password, server, database, includeSubreports);
		}

		private static void SetDatabaseLogon(ReportModel model, string user, string password, string server, string database, bool includeSubreports)
		{
			foreach (RasTable table in model.Database.Tables)
			{
				table.ConnectionInfo.UserName = user;
				table.ConnectionInfo.Password = password;
				if (server != null)
				{
					table.ConnectionInfo.Attributes["QE_ServerDescription"] = server;
					table.ConnectionInfo.Attributes["QE_DatabaseName"] = database;
				}
			}
			if (includeSubreports)
			{
				foreach (ReportModel subreport in model.Subreports)
				{
					SetDatabaseLogon(subreport, user, password, server, database, true);
				}
			}
		}
	}

	public class ReportDefinition
	{
		private readonly ReportModel _model;

		internal ReportDefinition(ReportModel model)
		{
			_model = model;
		}

		/// <summary>
		/// The subreports placed on the report.
		/// </summary>
		public List<ReportObject> ReportObjects
		{
			get { return _model.Subreports.Select(s => (ReportObject)new SubreportObject(_model, s.Name)).ToList(); }
		}
	}

	public abstract class ReportObject
	{
	}

	public class SubreportObject : ReportObject
	{
		private readonly ReportModel _parent;

		internal SubreportObject(ReportModel parent, string name)
		{
			_parent = parent;
			SubreportName = name;
		}

		public string SubreportName { get; }

		public ReportDocument OpenSubreport(string name)
		{
			return _parent.Subreport(name).Document;
		}
	}

	public class Database
	{
		private readonly ReportModel _model;

		internal Database(ReportModel model)
		{
			_model = model;
		}

		public Tables Tables
		{
			get { return new Tables(_model.Database.Tables.Select(t => t.EngineTable)); }
		}
	}

	public class Tables : List<Table>
	{
		internal Tables(IEnumerable<Table> tables) : base(tables)
		{
		}
	}

	public class Table
	{
		private readonly RasTable _table;

		internal Table(RasTable table)
		{
			_table = table;
		}

		public string Name
		{
			get { return _table.Name; }
		}

		public string Location
		{
			get { return _table.QualifiedName; }
		}

		public TableLogOnInfo LogOnInfo
		{
			get { return new TableLogOnInfo(_table.ConnectionInfo); }
		}

		public void ApplyLogOnInfo(TableLogOnInfo logOnInfo)
		{
			logOnInfo.ConnectionInfo.ApplyTo(_table.ConnectionInfo);
		}

		/// <summary>
		/// True when the table's logon names a server and a database.
		/// </summary>
		public bool TestConnectivity()
		{
			ConnectionInfo connection = LogOnInfo.ConnectionInfo;
			return !string.IsNullOrEmpty(connection.ServerName) && !string.IsNullOrEmpty(connection.DatabaseName);
		}
	}

	public class DataDefinition
	{
		private readonly ReportModel _model;

		internal DataDefinition(ReportModel model)
		{
			_model = model;
		}

		public FormulaFieldDefinitions FormulaFields
		{
			get { return new FormulaFieldDefinitions(_model.DataDefinition.FormulaFields.Cast<FormulaField>().Select(f => new FormulaFieldDefinition(f))); }
		}
	}

	public class FormulaFieldDefinitions : List<FormulaFieldDefinition>
	{
		internal FormulaFieldDefinitions(IEnumerable<FormulaFieldDefinition> formulas) : base(formulas)
		{
		}

		/// <summary>
		/// Throws for a name the report has no formula of.
		/// </summary>
		public FormulaFieldDefinition this[string name]
		{
			get { return Find(f => f.Name == name) ?? throw new ArgumentException("Formula " + name + " not found.", nameof(name)); }
		}
	}

	public class FormulaFieldDefinition
	{
		private readonly FormulaField _field;

		internal FormulaFieldDefinition(FormulaField field)
		{
			_field = field;
		}

		public string Name
		{
			get { return _field.Name; }
		}

		public string Text
		{
			get { return _field.Text; }
			set { _field.Text = value; }
		}
	}
}
