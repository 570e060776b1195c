/*
 * Repoints every table of a report and its subreports at one SQL Server database reached through
 * the ODBC (RDO) driver. ModifyTableDBConnections handles the subreports first and then the main
 * report. For each table, GetNewTable builds a replacement that keeps the old name and alias and
 * takes its connection properties from BuildRDOConnectionInfo. The middle part of the
 * replacement's qualified name, the scope, is worked out from the old qualified name and the
 * report's tsDesignMode formula.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportAppServer.Controllers;
using CrystalDecisions.ReportAppServer.DataDefModel;
using Sage.Business.Reporting.Logging;
using Table = CrystalDecisions.ReportAppServer.DataDefModel.Table;
using Database = CrystalDecisions.ReportAppServer.DataDefModel.Database;

namespace Sage.Business.Reporting
{
	/// <summary>
	/// A table configurer to configure table connection information for SQL Server RDO.
	/// </summary>
	public class SQLServerODBCTableConfigurer
	{
		/// <summary>
		/// Create an instance of SQLServerODBCTableConfigurer
		/// </summary>
		/// <param name="document">ReportDocument object.</param>
		public SQLServerODBCTableConfigurer(ReportDocument document)
		{
			this.ReportDocument = document;
		}

		private ReportDocument ReportDocument { get; set; }

		/// <summary>
		/// Modify table conneciton information for a SQL Server ODBC (RDO) configuration.
		/// </summary>
		/// <param name="server">SQL Server server name.</param>
		/// <param name="database">Database used in report.</param>
		/// <param name="user">SQL Server logon user id.</param>
		/// <param name="passwd">SQL Server logon password.</param>
		public void ModifyTableDBConnections(string server, string database, string user,
											 string passwd)
		{
			DatabaseController dbController =
				this.ReportDocument.ReportClientDocument.DatabaseController;
			SubreportController subController =
				this.ReportDocument.ReportClientDocument.SubreportController;

			// A failure in one subreport is swallowed, so the remaining subreports and the main
			// report still get configured. Only failures in the main report reach the caller.
			foreach (ReportDocument subdoc in this.ReportDocument.Subreports)
			{
				try
				{
					ModifySubReportTableDBConnection(subController, server, database,
													 user, passwd, subdoc.Name);
				}
				catch { 
					// Do nothing
				}
			}

			ModifyTableDBConnection(dbController, server, database, user, passwd);
		}

		private void ModifyTableDBConnection(DatabaseController controller, string server,
											 string database,
										   string user, string passwd)
		{
			if (controller != null)
			{
				Database crDatabase = controller.Database;

				foreach (Table t in crDatabase.Tables)
				{
					var newTable = GetNewTable(server, database, user,
											   passwd, t);
					try
					{
						// A failure is logged and rethrown as an ApplicationException naming the
						// table, which stops work on the remaining tables.
						controller.SetTableLocation(t, newTable);
					}
					catch (Exception)
					{
						string msg = string.Format("Unable to configure the table {0}.",
																	t.Name);
						ReportingEventSource.Log.Error("SQLServerODBCTableConfigurer",
																	"ModifyTableDBConnection", msg);
						throw new ApplicationException(msg);
					}
					finally
					{
						newTable = null;
					}
				}
			}
		}

		private void ModifySubReportTableDBConnection(SubreportController controller, string server,
											 string database,
										   string user, string passwd, string reportName)
		{
			if (controller != null)
			{
				// Subreport tables are looked up and relocated by subreport name through the main
				// document's subreport controller.
				Database crDatabase = controller.GetSubreportDatabase(reportName);

				foreach (Table t in crDatabase.Tables)
				{
					var newTable = GetNewTable(server, database, user,
											   passwd, t);
					try
					{
						controller.SetTableLocation(reportName, t, newTable);
					}
					catch (Exception)
					{
						string msg = string.Format("Unable to configure the table {0}.",
																	t.Name);
						ReportingEventSource.Log.Error("SQLServerODBCTableConfigurer",
																	"ModifyTableDBConnection", msg);
						throw new ApplicationException(msg);
					}
					finally
					{
						newTable = null;
					}
				}
			}
		}

		private Table GetNewTable(string server, string database, string user,
									string passwd,
									Table table)
		{
			if (table == null)
			{
				//Nothing to do 
				return null;
			}

			Table newTable = new Table();

			newTable.ConnectionInfo.UserName = user;
			newTable.ConnectionInfo.Password = passwd;
			newTable.ConnectionInfo.Kind = table.ConnectionInfo.Kind;
			newTable.Name = table.Name;
			newTable.Alias = table.Alias;
			
			// This qualified name is replaced at the end of the method, so only the bracketed
			// format built there is kept.
			newTable.QualifiedName = String.Format("{0}.dbo.{1}", database, newTable.Name);
			// The new ConnectionInfo replaces the user, password and kind set just above; it
			// carries its own user, password and CRQE kind.
			newTable.ConnectionInfo = BuildRDOConnectionInfo(server, database, false, user, passwd);
			string scope = "dbo";

			if (!string.IsNullOrEmpty(table.QualifiedName))
			{
				string[] scopeInfo = table.QualifiedName.Split('.');
				// A three-part name keeps its middle part as the scope, e.g. "db.Std.JOB" gives
				// "Std".
				if (scopeInfo.Length == 3)
				{
					scope = scopeInfo[1];
				}
				else
				{
					// For names that are not three-part, a table name ending in an underscore, R
					// and digits is renamed. For example, "JC_R12" becomes "JC_RECORD_12" with
					// scope "Dict".
					System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(newTable.Name, @"^(.*[_])R([0-9]+)$");
					if (match.Success)
					{
						scope = "Dict";
						newTable.Name = match.Groups[1].Value + "RECORD_" + match.Groups[2].Value;
					}
				}
			}

			// HACK: This is a Business Specific hack that trys to set the scope
			// by reading an r4w formula
			var formulaFields = new List<FormulaFieldDefinition>();
			foreach (FormulaFieldDefinition f in this.ReportDocument.DataDefinition.FormulaFields)
			{
				formulaFields.Add(f);
			}
			// The formula name is matched without regard to case. When the formula's value is one
			// of the three known modes, it overrides any scope found above.
			FormulaFieldDefinition desc = formulaFields
						.Where(f => f.Name.ToLower() == "tsdesignmode")
						.FirstOrDefault();

			if (desc != null)
			{
				// Trailing line breaks and every double quote are removed before matching, so
				// "\"Dictionary\"\r\n" selects "Dict". Any other value leaves the scope unchanged.
				switch (desc.Text.TrimEnd('\r', '\n').Replace("\"", "").ToLower())
				{
					case "sdesc":
						scope = "Std";
						break;
					case "dictionary":
						scope = "Dict";
						break;
					case "custom":
						scope = "Custom";
						break;
				}
			}

			// For example, database "Co1", scope "Std" and name "JOB" give "[Co1].Std.JOB".
			newTable.QualifiedName = String.Format("[{0}].{1}.{2}", database, scope, newTable.Name);

			return newTable;
		}

		private static ConnectionInfo BuildRDOConnectionInfo(string strServerName, string strDatabaseName,
															bool bUseIntegratedSecurity,
															string strUserName, string strPassword)
		{
			ConnectionInfo cinfo = new ConnectionInfo();
			cinfo.Kind = CrConnectionInfoKindEnum.crConnectionInfoKindCRQE;

			// The only caller passes false for integrated security, so the user id and password
			// are always appended.
			string strConnStr = "Driver=SQL Server Native Client 11.0;Server=" + strServerName + ";Database=" + strDatabaseName;
			if (!bUseIntegratedSecurity)
				strConnStr += ";UID=" + strUserName + ";PWD=" + strPassword;


			PropertyBag innerProps = new PropertyBag();
			innerProps.Add("Connection String", strConnStr);
			innerProps.Add("UseDSNProperties", false);

			PropertyBag props = new PropertyBag();
			// The connection string sits in a nested bag under QE_LogonProperties. The driver DLL,
			// database name, type and server description sit at the top level.
			props.Add("QE_LogonProperties", innerProps);

			props.Add("Database DLL", "crdb_odbc.dll");
			props.Add("QE_DatabaseName", strDatabaseName);
			props.Add("QE_DatabaseType", "ODBC (RDO)");
			props.Add("QE_ServerDescription", strServerName);
			props.Add("QE_SQLDB", true);
			props.Add("SSO Enabled", false);

			cinfo.Attributes = props;

			if (!bUseIntegratedSecurity)
			{
				cinfo.UserName = strUserName;
				cinfo.Password = strPassword;
			}

			return cinfo;
		}
	}
}
