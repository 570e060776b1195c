/*
 * Wraps a Crystal Reports document so that a report file can be loaded, pointed at its data, and
 * then previewed, printed or exported. Load attaches InitEvent, which captures the Report
 * Application Server client document and the table collections. Any Configure overload needs that
 * to have happened first. Configure reads the report's type formula and the driver of its tables,
 * then takes one of three paths: SQL through ADO, SQL through ODBC, or an ODBC DSN built from the
 * data folder. Each path writes the data folder, server and database into report formulas and
 * applies logon details to the tables. Static helpers split and rebuild table names by description
 * mode; SetTableLocation and the data-file check run before Export both rely on them.
 */
using System;
using System.Diagnostics;
using System.Globalization;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;

using Microsoft.Win32;

using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.ReportAppServer.Controllers;

using CrystalDecisions.ReportAppServer.DataDefModel;

using Database = CrystalDecisions.ReportAppServer.DataDefModel.Database;
using Table = CrystalDecisions.ReportAppServer.DataDefModel.Table;
using Tables = CrystalDecisions.ReportAppServer.DataDefModel.Tables;
using ConnectionInfo = CrystalDecisions.ReportAppServer.DataDefModel.ConnectionInfo;

namespace Sage.Business.Reporting
{
	/// <summary>
	/// Summary description for Report.
	/// </summary>
	public class Report : IDisposable
	{
		#region Constants

		/// <summary>
		/// Written as the "Provider" entry of the logon property bag that BuildConnectionInfo
		/// builds for ADO connections.
		/// </summary>
		private static readonly string SQLDatabaseProvider = "SQLNCLI11";
		/// <summary>
		/// Configure compares this with the driver DLL of the report's tables to choose the ADO
		/// path over the ODBC one, and BuildConnectionInfo writes it as the "Database DLL"
		/// attribute.
		/// </summary>
		private static readonly string CrystalADODriver = "crdb_ado.dll";
		private static readonly string CrystalADODatabaseType = "OLE DB (ADO)";
		/// <summary>
		/// Passed with the user name to the replicator's password lookup in both SQL configure
		/// paths.
		/// </summary>
		private const string _strGetPasswordForUserKey = "YOUR_PASSWORD_LOOKUP_KEY"; //GetPasswordForUser(userName, key)

		#endregion

		#region Member Fields

		/// <summary>
		/// Created in the constructor, filled by Load, and closed in Dispose when it holds a loaded
		/// report.
		/// </summary>
		private ReportDocument _doc = null;
		/// <summary>
		/// Built by InitEvent from the loaded document; the formula setters for data folder, server
		/// and database write through it.
		/// </summary>
		private ReportDocumentCollection _docs = null;
		/// <summary>
		/// Built by InitEvent from the document collection. Configure reads the report's DSN name
		/// and driver DLL from it, and ConfigureODBCDatabase applies logon details to each of its
		/// tables.
		/// </summary>
		private TimberlineTableCollection _tsTables = null;
		/// <summary>
		/// Temporary DSN created by ConfigureDSN or ConfigureSQLDSN. Any earlier one is disposed
		/// before it is replaced, and Dispose releases it.
		/// </summary>
		private TimberlineTempDSN _dsn = null;
		/// <summary>
		/// Set only by InitEvent and cleared at the start of each Load; the four-argument Configure
		/// throws while it is false.
		/// </summary>
		private bool _bLoaded = false;
		/// <summary>
		/// Captured by InitEvent. The lazily built wrappers, the table queries, Print, Export and
		/// Preview all depend on it, and most of them throw ReportInitializeException while it is
		/// null.
		/// </summary>
		private ISCDReportClientDocument _rasDoc = null;
		/// <summary>
		/// Lazily built wrappers over the client document, cached until Dispose clears them.
		/// </summary>
		private Parameters _parameters = null;
		private Formulas _formulas = null;
		private ReportPrintOptions _ReportPrintOptions = null;
		private ReportViewer _reportViewer = null;
		private string _strFilePath = null;

		/// <summary>
		/// Copied into the temporary DSN's KeepFilesOpen setting when ConfigureDSN builds one.
		/// </summary>
		private bool _bKeepFilesOpen = true;
		/// <summary>
		/// Recorded by Configure; GetDescriptionMode compares it with a fixed DSN name when it has
		/// to pick a default mode.
		/// </summary>
		private string _strOriginalDSNName = string.Empty;

		/// <summary>
		/// Cleared at the start of each SQL configure path and of ConfigureDatabase, and set only
		/// when that path finishes without throwing.
		/// </summary>
		private bool _bDataConfigured = false;
		/// <summary>
		/// Configure ORs this with the report's own SQL indicators, so a true value from an earlier
		/// call stays true.
		/// </summary>
		private bool _bUseSQLConnection = false;
		/// <summary>
		/// Set only by the seven-argument Configure when both a SQL connection and credentials are
		/// requested. While true, SQL logons use the stored user ID and password instead of
		/// integrated security.
		/// </summary>
		private bool _bUseSQLCredentials = false;
		private string _strSQLUserID = string.Empty;
		private string _strSQLPassword = string.Empty;

		#endregion

		/// <summary>
		/// Raised at the end of InitEvent, after the loaded flag is set, with this wrapper as the
		/// sender.
		/// </summary>
		public event EventHandler InitReport;

		#region Constructors and Destructors

		public Report()
		{
			// Engine event logging is switched off before the first document is created.
			ReportDocument.EnableEventLog(EventLogLevel.Off);
			_doc = new ReportDocument();
		}

		~Report()
		{
			Dispose();
		}

		#endregion

		#region Release Resources

		/// <summary>
		/// Releases the temporary DSN and the cached viewer and closes the loaded document. The
		/// cached wrappers are dropped, so they would be rebuilt from the client document if used
		/// again.
		/// </summary>
		public void Dispose()
		{
			if (_dsn != null)
			{
				_dsn.Dispose();
				_dsn = null;
			}
			if (_parameters != null)
			{
				_parameters = null;
			}
			if (_formulas != null)
			{
				_formulas = null;
			}
			if (_ReportPrintOptions != null)
			{
				_ReportPrintOptions = null;
			}
			if (_doc != null && _doc.IsLoaded)
			{
				_doc.Close();
			}
			if (_reportViewer != null)
			{
				_reportViewer.Dispose();
				_reportViewer = null;
			}
		}

		#endregion

		/// <summary>
		/// Parses ask-file entries of the form "KEY(a, b, c)" and returns the lower-cased, trimmed
		/// items of the first entry whose KEY matches tableExtension, ignoring case. For example,
		/// "AB(X1, x2)" with extension "ab" gives ["x1","x2"]. The result is null when the list is
		/// null or empty or when no entry matches.
		/// </summary>
		public static List<string> GetFileTypesInReportFromExtension(Array askFileList, string tableExtension)
		{
			if (string.IsNullOrEmpty(tableExtension))
			{
				throw new ArgumentNullException("tableExtension");
			}

			if (askFileList != null && askFileList.GetLength(0) > 0)
			{
				for (int j = 0; j < askFileList.GetLength(0); j++)
				{
					string s = askFileList.GetValue(j).ToString();
					int index = s.IndexOf('(');
					// An entry needs at least one character before "(" to be considered; entries
					// with no "(" are skipped.
					if (index > 0)
					{
						string sTemp = s.Substring(0, index);

						if (string.Equals(sTemp, tableExtension, StringComparison.InvariantCultureIgnoreCase))
						{
							s = s.Substring(index + 1);
							index = s.IndexOf(',');

							List<string> extensionTypes = new List<string>();

							// Each comma-separated item is taken off the front of the remaining
							// text; whatever is left after the last comma still carries the
							// closing parenthesis.
							while (index > 0)
							{
								sTemp = s.Substring(0, index);
								sTemp = sTemp.Trim();
								extensionTypes.Add(sTemp.ToLower());

								s = s.Remove(0, index + 1);
								index = s.IndexOf(',');
							}
							// The closing parenthesis is stripped before trimming, so "x2)"
							// becomes "x2".
							s = s.TrimEnd(new char[] { ')' });
							s = s.Trim();
							extensionTypes.Add(s.ToLower());

							return extensionTypes;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns true only when the engine accepted the file. Load/save exceptions are swallowed
		/// and return false; any other exception is written to the event log and also returns
		/// false.
		/// </summary>
		public bool Load(string file)
		{
			bool bRet = false;
			// InitEvent runs during _doc.Load and is what sets _rasDoc, the collections and
			// _bLoaded. The handler therefore has to be attached before Load, and only once however
			// often Load is called.
			_doc.InitReport -= new EventHandler(InitEvent);
			_doc.InitReport += new EventHandler(InitEvent);
			// Cleared so that only a load whose init event fires marks the report as loaded.
			_bLoaded = false;
			try
			{
				_doc.Load(file);
				// The path is remembered only after a successful load and is exposed through
				// ReportFilePath.
				_strFilePath = file;
				bRet = true;
			}
			catch (LoadSaveReportException)
			{
			}
			catch (Exception ex)
			{
				// Log a message to the EventLog that it could not find the report.
				Sage.Diagnostics.EventLogger.WriteMessage("Crystal Report Exception", ex.Message, Sage.Diagnostics.MessageType.Error);
			}
			return bRet;
		}

		/// <summary>
		/// Records the SQL request and defers to the four-argument overload. The OR there keeps any
		/// earlier true value.
		/// </summary>
		public void Configure(string strDataFolder, string strUserID, string strPassword, bool bTestConnectivity, bool bUseSQLConnection)
		{
			_bUseSQLConnection = bUseSQLConnection;
			Configure(strDataFolder, strUserID, strPassword, bTestConnectivity);
		}


		/// <summary>
		/// Credentials are stored for SQL use only when both bUseSQLConnection and bUseCredentials
		/// are true. A request for credentials without a user ID throws before any state changes.
		/// </summary>
		public void Configure(string strDataFolder, string strUserID, string strPassword, bool bTestConnectivity, bool bUseSQLConnection, bool bUseCredentials, bool bKeepFilesOpen = true)
		{
			if (bUseCredentials && string.IsNullOrEmpty(strUserID))
			{
				throw new ApplicationException("Invalid credentials used with report.");
			}

			_bUseSQLConnection = bUseSQLConnection;
			_bKeepFilesOpen = bKeepFilesOpen;
			if (bUseSQLConnection == true && bUseCredentials == true)
			{
				_bUseSQLCredentials = true;
				_strSQLUserID = strUserID;
				_strSQLPassword = strPassword;
			}

			Configure(strDataFolder, strUserID, strPassword, bTestConnectivity);
		}

		/// <summary>
		/// Chooses the data path after loading. SQL is used when it was requested earlier, when the
		/// tsReportType formula reads "sql" (quotes removed, any case), or when the report's DSN is
		/// the named SQL data source. Within SQL, the ADO driver DLL selects ConfigureSQLDatabase
		/// and any other driver selects the ODBC variant. Otherwise the DSN path is taken.
		/// </summary>
		public void Configure(string strDataFolder, string strUserID, string strPassword, bool bTestConnectivity)
		{
			if (_bLoaded == false)
			{
				throw new ApplicationException("Report not loaded!");
			}

			string sType = Formulas.GetFormulaText("tsReportType");
			// A formula text of "'SQL'" or "\"sql\"" both count, because quotes are removed and
			// case is ignored before comparing.
			bool bReportTypeSQLFormula = (sType != null && sType.Replace("\"", "").Replace("'", "").ToLower() == "sql");


			// need the report to have the table location information otherwise we can not check the driver.
			_strOriginalDSNName = _tsTables.ConnectionDSNName(_doc);
			bool bTypeSQLDriver = _tsTables.ConnectionDriverDLLName(_doc) == CrystalADODriver;

			_bUseSQLConnection = (_bUseSQLConnection || (bTypeSQLDriver && bReportTypeSQLFormula)
				|| bReportTypeSQLFormula //will default to SQL
				|| (_strOriginalDSNName == "Timberline SQL Data")
				);


			if (_bUseSQLConnection)
			{
				if (bTypeSQLDriver)
				{
					// will configure with SQL driver crdb_ado 
					ConfigureSQLDatabase(strDataFolder, strUserID, strPassword, bTestConnectivity);
				}
				else
				{
					// will configure with SQL ODBC driver crdb_odbc 
					ConfigureSQLODBCDatabase(strDataFolder, strUserID, strPassword, bTestConnectivity);
				}
			}
			else
			{
				// will configure with ODBC driver crdb_odbc using the DSN
				ConfigureODBCDatabase(strDataFolder, strUserID, strPassword, bTestConnectivity);
			}
		}

		/// <summary>
		/// Same as the four-argument overload with connectivity testing turned on.
		/// </summary>
		public void Configure(string strDataFolder, string strUserID, string strPassword)
		{
			Configure(strDataFolder, strUserID, strPassword, true);
		}

		///////////////////////////////////////////////////////////////////////////
		#region -- Properties --
		///////////////////////////////////////////////////////////////////////////

		public ReportDocument Document
		{
			get
			{
				return _doc;
			}
		}

		public ReportDocumentCollection Documents
		{
			get
			{
				return _docs;
			}
		}

		public Parameters Parameters
		{
			get
			{
				// Built on first use from the client document and cached, so it needs Load to have
				// run InitEvent.
				if (_parameters == null)
				{
					if (_rasDoc == null)
					{
						throw new ReportInitializeException();
					}
					_parameters = new Parameters(_rasDoc);
				}
				return _parameters;
			}
		}

		/// <summary>
		/// Read from the document's design-mode formula on each call; it can be Unknown.
		/// </summary>
		public Sage.Data.DescriptionModeEnum DescriptionMode
		{
			get
			{
				return tsFormulas.tsDesignMode(_doc);
			}
		}

		/// <summary>
		/// With bSetDefault, an Unknown mode becomes Standard only when the report's original DSN
		/// is the specific data source checked here and SQL is in use. Every other Unknown case
		/// becomes Custom. Without bSetDefault, Unknown is returned as is.
		/// </summary>
		public Sage.Data.DescriptionModeEnum GetDescriptionMode(bool bSetDefault)
		{
			Sage.Data.DescriptionModeEnum mode = this.DescriptionMode;

			if (mode == Sage.Data.DescriptionModeEnum.Unknown && bSetDefault == true)
			{
				string sDataSource = this._strOriginalDSNName;
				if (sDataSource == "Timberline Data Source" && this._bUseSQLConnection == true)
				{
					mode = Sage.Data.DescriptionModeEnum.Standard;
				}
				else
				{
					// Non-SQL database always use Custom description mode.
					mode = Sage.Data.DescriptionModeEnum.Custom;
				}
			}
			return mode;
		}

		/// <summary>
		/// Main report tables are kept only when their names contain an underscore; all subreport
		/// tables are added when requested. Duplicates across reports are not removed. Throws
		/// ReportInitializeException before Load.
		/// </summary>
		public string[] GetTableNames(bool includeSubreports)
		{
			List<string> tableList = new List<string>();

			if (_rasDoc == null)
			{
				throw new ReportInitializeException();
			}

			// Main report.
			Database db = _rasDoc.Database;
			if (db != null)
			{
				Tables tables = db.Tables;
				if (tables != null)
				{
					foreach (CrystalDecisions.ReportAppServer.DataDefModel.Table table in tables)
					{
						if (table.Name.Contains("_"))
						{
							tableList.Add(table.Name);
						}
					}
				}

				// Subreports.
				if (includeSubreports == true)
				{
					foreach (string sReportName in _rasDoc.SubreportController.GetSubreportNames())
					{
						SubreportClientDocument srcDoc = _rasDoc.SubreportController.GetSubreport(sReportName);
						Database srdb = srcDoc.DatabaseController.Database;
						if (srdb != null)
						{
							Tables srtables = srdb.Tables;
							if (srtables != null)
							{
								foreach (CrystalDecisions.ReportAppServer.DataDefModel.Table table in srtables)
								{
									tableList.Add(table.Name);
								}
							}
						}
					}
				}
			}

			return tableList.ToArray<string>();
		}

		/// <summary>
		/// Searches the main report and then each subreport for an exact, case-sensitive name match
		/// and returns the first alias found. When nothing matches, or when the main database is
		/// null, the name itself is returned.
		/// </summary>
		public string GetTableAliasForTableName(string tableName)
		{
			if (_rasDoc == null)
			{
				throw new ReportInitializeException();
			}

			Database db = _rasDoc.Database;
			if (db != null)
			{
				Tables tables = db.Tables;
				if (tables != null)
				{
					foreach (CrystalDecisions.ReportAppServer.DataDefModel.Table table in tables)
					{
						if (table.Name == tableName)
						{
							return table.Alias;
						}
					}
				}

				foreach (string sReportName in _rasDoc.SubreportController.GetSubreportNames())
				{
					SubreportClientDocument srcDoc = _rasDoc.SubreportController.GetSubreport(sReportName);
					Database srdb = srcDoc.DatabaseController.Database;
					if (srdb != null)
					{
						Tables srtables = srdb.Tables;
						if (srtables != null)
						{
							foreach (CrystalDecisions.ReportAppServer.DataDefModel.Table table in srtables)
							{
								if (table.Name == tableName)
								{
									return table.Alias;
								}
							}
						}
					}
				}
			}

			return tableName;
		}

		public Formulas Formulas
		{
			get
			{
				// Built on first use and cached; Configure and ConfigureDatabase read the
				// tsReportType formula through it.
				if (_formulas == null)
				{
					if (_rasDoc == null)
					{
						throw new ReportInitializeException();
					}
					_formulas = new Formulas(_rasDoc);
				}
				return _formulas;
			}
		}

		public ReportViewer ReportViewer
		{
			get
			{
				// The cached viewer is separate from the one Preview creates and disposes for each
				// call.
				if (_reportViewer == null)
				{
					if (_rasDoc == null)
					{
						throw new ReportInitializeException();
					}
					_reportViewer = new ReportViewer(_rasDoc);
				}
				return _reportViewer;
			}
		}

		public string ReportFilePath
		{
			get { return _strFilePath; }
		}

		public ReportPrintOptions ReportPrintOptions
		{
			get
			{
				if (_ReportPrintOptions == null)
				{
					if (_rasDoc == null)
					{
						throw new ReportInitializeException();
					}
					_ReportPrintOptions = new ReportPrintOptions(_rasDoc);
				}
				return _ReportPrintOptions;
			}
		}

		///////////////////////////////////////////////////////////////////////////
		#endregion
		///////////////////////////////////////////////////////////////////////////

		public bool IsDataConfigured
		{
			get
			{
				return _bDataConfigured;
			}
		}

		/// <summary>
		/// Opens the data file and treats only the Ahead status as success, which also clears
		/// errorText. Every other status leaves a message that begins with dataFileDescription, and
		/// unlisted statuses get a generic message.
		/// </summary>
		public bool TestDataFile(string dataFileName, string dataFileDescription, ref string errorText)
		{
			bool bRet = false;
			var pfo = new Sage.Business.CRE.PervasiveFileOpener(false);
			var status = pfo.OpenDataFile(dataFileName, false);
			if (status == Sage.Business.CRE.PervasiveFileOpenerStatus.Ahead)
			{
				bRet = true;
				errorText = string.Empty;
			}
			else
			{
				switch (status)
				{
					case Sage.Business.CRE.PervasiveFileOpenerStatus.NotFoundWhenLookingForAsk:
						errorText = dataFileDescription + " file not found.";
						break;
					case Sage.Business.CRE.PervasiveFileOpenerStatus.NotFoundWhenNotRequiredForAsk:
						errorText = dataFileDescription + " file not found but the file was not required.";
						break;
					case Sage.Business.CRE.PervasiveFileOpenerStatus.FileInUse:
						errorText = dataFileDescription + " file in use.";
						break;
					case Sage.Business.CRE.PervasiveFileOpenerStatus.FileMayBeCorrupt:
						errorText = dataFileDescription + " file may be corrupt.\r\nError: Use File Doctor.";
						break;
					case Sage.Business.CRE.PervasiveFileOpenerStatus.FileIsIncompatible:
						errorText = dataFileDescription + " file is incompatible.\r\nRun Upgrade Files from TS-Main to use this file.";
						break;
					case Sage.Business.CRE.PervasiveFileOpenerStatus.FileAccessIsRestricted:
						errorText = dataFileDescription + " file access is restricted.";
						break;
					default:
						errorText = dataFileDescription + " file could not be opened.";
						break;
				}
			}

			return bRet;
		}

		/// <summary>
		/// Looks up the DBQ value for the report's first ODBC server name under
		/// Software\ODBC\ODBC.INI, first in the machine hive and then in the user hive. Registry
		/// errors are ignored, and an empty string is returned when no value is found.
		/// </summary>
		public string GetDataFolderForReportDSN()
		{
			string sDataFolder = "";

			// There will only be one DSN for the report so just find the first one.
			string odbcDSN = _doc.ReportClientDocument.DatabaseController.GetServerNames()[0];

			if (!string.IsNullOrEmpty(odbcDSN))
			{
				try
				{
					//Check Machine first
					RegistryKey regLoc = Registry.LocalMachine.OpenSubKey("Software");
					if (regLoc != null)
					{
						regLoc = regLoc.OpenSubKey("ODBC");
						if (regLoc != null)
						{
							regLoc = regLoc.OpenSubKey("ODBC.INI");
							if (regLoc != null)
							{
								regLoc = regLoc.OpenSubKey(odbcDSN);

								if (regLoc != null)
								{
									sDataFolder = regLoc.GetValue("DBQ") as string;
								}
							}
						}
					}

					if (string.IsNullOrEmpty(sDataFolder))
					{
						//Check User second
						regLoc = Registry.CurrentUser.OpenSubKey("Software");
						if (regLoc != null)
						{
							regLoc = regLoc.OpenSubKey("ODBC");
							if (regLoc != null)
							{
								regLoc = regLoc.OpenSubKey("ODBC.INI");
								if (regLoc != null)
								{
									regLoc = regLoc.OpenSubKey(odbcDSN);

									if (regLoc != null)
									{
										sDataFolder = regLoc.GetValue("DBQ") as string;
									}
								}
							}
						}
					}
				}
				catch {}
			}

			// A DBQ value that is missing or not a string comes back as null from the "as" cast
			// and is normalised to empty.
			if (sDataFolder == null)
			{
				sDataFolder = "";
			}
			return sDataFolder;
		}

		/// <summary>
		/// Adds to an existing selection formula instead of replacing it. For example, existing
		/// "{A}=1" plus "{B}=2" becomes "({A}=1) and {B}=2". Only an empty existing formula is
		/// replaced outright.
		/// </summary>
		public void SetRecordSelectionFormula(string selectionFormula)
		{
			if (_doc.RecordSelectionFormula != "")
			{
				_doc.RecordSelectionFormula = "(" + _doc.RecordSelectionFormula + ") and " + selectionFormula;
			}
			else
			{
				_doc.RecordSelectionFormula = selectionFormula;
			}
		}

		/// <summary>
		/// As in Configure, the tsReportType text is compared in any case, quotes removed.
		/// Server and database are passed empty with connection type Unknown, so tables get only the
		/// session credentials and keep their names. IsDataConfigured stays false if anything
		/// throws.
		/// </summary>
		public void ConfigureDatabase()
		{
			_bDataConfigured = false;

			string sType = Formulas.GetFormulaText("tsReportType");
			if (sType != null && sType.Replace("\"", "").Replace("'", "").ToLower() == "sql")
			{
				// Reuses the thread's session when one exists; otherwise a new connection is
				// established.
				Sage.Data.CRE.CRESession oCRESession = GetSession();
				if (oCRESession != null)
				{
					string mServer = string.Empty;
					string mDatabase = string.Empty;
					string mUser = oCRESession.UserName;
					string mPwd = oCRESession.Password;
					CrystalDecisions.ReportAppServer.Controllers.DatabaseController mainController = _rasDoc.DatabaseController;
					ModifyTableDBConnection(mainController, mServer, mDatabase, mUser, mPwd, DatabaseConnectionType.Unknown);
					CrystalDecisions.ReportAppServer.Controllers.SubreportController subController = _rasDoc.SubreportController;
					// Each subreport's tables get the same credentials-only rebuild as the main
					// report.
					foreach (string name in subController.QuerySubreportNames())
					{
						ModifySubReportTableDBConnection(subController, mServer, mDatabase, mUser, mPwd, name, DatabaseConnectionType.Unknown);
					}
				}
				else
				{
					throw new ReportException("Not able to create dynamic DSN: session is not valid.");
				}
				// Reached only for SQL-type reports, so for any other report type the flag stays
				// false.
				_bDataConfigured = true;
			}
		}

		/// <summary>
		/// Splits the tsAskFile formula text into entries that each end at ")", dropping one
		/// leading quote before each entry. For example, "\"AB(x1)CD(y2)\"" gives "AB(x1)" and
		/// "CD(y2)", and the trailing quote empties the text. fileList is null when nothing is
		/// found.
		/// </summary>
		public void GetAskFileList(out Array fileList)
		{
			ArrayList fileListArray = new ArrayList();
			string s = Formulas.GetFormulaText("tsAskFile");
			while (!string.IsNullOrEmpty(s))
			{
				if (s[0] == '"' || s[0] == '\'')
				{
					s = s.Substring(1);
				}
				int index = s.IndexOf(')');
				// A ")" at position 0, or none at all, ends the scan, and any remaining text is
				// discarded.
				if (index > 0)
				{
					fileListArray.Add(s.Substring(0, index + 1));
					if (index < s.Length)
					{
						s = s.Substring(index + 1);
					}
					else
					{
						s = "";
					}
				}
				else
				{
					s = "";
				}
			}

			fileList = null;
			if (fileListArray.Count > 0)
			{
				fileList = new string[fileListArray.Count];
				for (int i = 0; i < fileListArray.Count; i++)
				{
					fileList.SetValue(fileListArray[i], i);
				}
			}
		}

		#region -- Private Functions --

		/// <summary>
		/// SQL over ODBC. A user ID longer than 20 characters uses the supplied password; shorter
		/// IDs get a password from the replicator lookup. The server, database and a
		/// connection-bearing data folder are written to the formulas before the table configurer
		/// repoints the tables. Any existing temporary DSN is released first.
		/// </summary>
		private void ConfigureSQLODBCDatabase(string dataFolder, string uid, string pwd, bool bTestConnectivity)
		{
			if (_dsn != null)
			{
				_dsn.Dispose();
				_dsn = null;
			}

			_bDataConfigured = false;

			// Retrive DataSource Connection Information
			Sage.Configuration.Replicator replicator = new Sage.Configuration.Replicator();

			string strServerInstanceName = GetInstanceName(dataFolder);

			bool useProvidedPassword = uid.Length > 20;
			string password = useProvidedPassword ? pwd : replicator.GetPasswordForUser(uid, _strGetPasswordForUserKey);

			string strDatabase = GetDatabaseNameForDataFolder(strServerInstanceName, dataFolder, uid, password);
			// An empty database name means the data folder has no matching database, so
			// configuration stops here.
			if (string.IsNullOrEmpty(strDatabase))
			{
				throw new ApplicationException("SQL Database not found. Report cannot be configured.");
			}

			SetSQLServerName(strServerInstanceName);
			SetSQLDatabaseName(strDatabase);

			// Set DataFolder
			string strNewDataFolder = replicator.BuildDataFolderValueWithConnectionInfo(strServerInstanceName, strDatabase, uid, password);
			SetDataFolder(strNewDataFolder);

			SQLServerODBCTableConfigurer sqlServerODBCTableConfigurer = new SQLServerODBCTableConfigurer(_doc);
			sqlServerODBCTableConfigurer.ModifyTableDBConnections(strServerInstanceName, strDatabase, uid, password);
			_bDataConfigured = true;
		}
		/// <summary>
		/// DSN path. Writes the data folder formula and then builds or reuses a DSN through
		/// ConfigureDSN. Each table is pointed at that DSN's name and DBQ. When ConfigureDSN only
		/// sets a document logon (Unknown or Custom mode), _dsn is null and the table loop changes
		/// nothing.
		/// </summary>
		private void ConfigureODBCDatabase(string strDataFolder, string strUserID, string strPassword, bool bTestConnectivity)
		{
			Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "start ConfigureODBCDatabase, before SetDataFolder, dataFolder: {0}, uid: {1}", strDataFolder, strUserID));
			SetDataFolder(strDataFolder);
			Trace.TraceInformation("ConfigureODBCDatabase, after SetDatFolder");
			ConfigureDSN(strDataFolder, strUserID, strPassword);
			Trace.TraceInformation("ConfigureODBCDatabase, after ConfigureDSN");
			foreach (CrystalDecisions.CrystalReports.Engine.Table t in _tsTables)
			{
				string testLocation = t.Location;
				string testName = t.Name;
				Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "ConfigureODBCDatabase, Table info, t.Location: {0}, t.Name: {1}", testLocation, testName));
				if (_dsn != null)
				{
					TableLogOnInfo li = t.LogOnInfo;
					li.ConnectionInfo.ServerName = _dsn.Name;
					li.ConnectionInfo.DatabaseName = _dsn.Dbq;
					li.ConnectionInfo.UserID = strUserID;
					li.ConnectionInfo.Password = strPassword;
					t.ApplyLogOnInfo(li);
					if (bTestConnectivity)
					{
						try
						{
							Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "ConfigureODBCDatabase, before TestConnectivity"));
							// A false result and any exception from the test both end up as an
							// ApplicationException carrying the message and the stack trace.
							if (t.TestConnectivity() == false)
							{
								throw new ApplicationException("TestConnectivity in Report.Configure failed");
							}
							Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "ConfigureODBCDatabase, TestConnectivity succeeded"));
						}
						catch (System.Exception ex)
						{
							throw new ApplicationException(ex.Message + "\r\n\r\n" + ex.StackTrace);
						}
					}
				}
			}
		}

		/// <summary>
		/// SQL over ADO. Resolves the instance and database from the data folder and writes them,
		/// plus a data folder built by the replicator, into the formulas. It then applies one
		/// logon, integrated or stored credentials, to every table and finally to the whole
		/// document.
		/// </summary>
		private void ConfigureSQLDatabase(string dataFolder, string uid, string pwd, bool bTestConnectivity)
		{
			_bDataConfigured = false;

			string strServerName = GetInstanceName(dataFolder);

			string sDatabase = GetDatabaseNameForDataFolder(strServerName, dataFolder);
			if (string.IsNullOrEmpty(sDatabase))
			{
				throw new ApplicationException("SQL Database not found. Report cannot be configured.");
			}

			SetSQLServerName(strServerName);
			SetSQLDatabaseName(sDatabase);

			Sage.Configuration.Replicator replicator = new Sage.Configuration.Replicator();

			// This password is only used to build the data folder value; table logons use pwd or
			// integrated security.
			string sPassword = replicator.GetPasswordForUser(uid, _strGetPasswordForUserKey);

			string sNewDataFolder = replicator.BuildDataFolderValueWithConnectionInfo(strServerName, sDatabase, uid, sPassword);
			SetDataFolder(sNewDataFolder);

			TableLogOnInfo tableLogOnInfo = new TableLogOnInfo();
			tableLogOnInfo.ConnectionInfo.ServerName = strServerName;
			tableLogOnInfo.ConnectionInfo.DatabaseName = sDatabase;

			// Credentials are used only when the seven-argument Configure stored them; otherwise
			// the tables log on with integrated security.
			if (_bUseSQLCredentials == true)
			{
				tableLogOnInfo.ConnectionInfo.UserID = uid;
				tableLogOnInfo.ConnectionInfo.Password = pwd;
			}
			else
			{
				tableLogOnInfo.ConnectionInfo.IntegratedSecurity = true;
			}

			foreach (CrystalDecisions.CrystalReports.Engine.Table t in _doc.Database.Tables)
			{
				t.ApplyLogOnInfo(tableLogOnInfo);
				if (bTestConnectivity)
				{
					try
					{
						if (t.TestConnectivity() == false)
						{
							throw new ApplicationException("TestConnectivity in Report.Configure failed");
						}
					}
					catch (System.Exception ex)
					{
						throw new ApplicationException(ex.Message + "\r\n\r\n" + ex.StackTrace);
					}
				}
			}

			// Under integrated security the user ID and password passed here are whatever the
			// fresh TableLogOnInfo holds, because they were never set.
			_doc.SetDatabaseLogon(tableLogOnInfo.ConnectionInfo.UserID,
				tableLogOnInfo.ConnectionInfo.Password,
				tableLogOnInfo.ConnectionInfo.ServerName,
				tableLogOnInfo.ConnectionInfo.DatabaseName, true);

			_bDataConfigured = true;
		}

		/// <summary>
		/// Rebuilds each table of one controller. Plain tables go through GetNewTable. Command
		/// tables keep their command but get a freshly built connection. Any failure becomes an
		/// ApplicationException naming the table and, when known, its qualified name, and it stops
		/// the remaining tables.
		/// </summary>
		private void ModifyTableDBConnection(CrystalDecisions.ReportAppServer.Controllers.DatabaseController controller,
			string server, string database, string user, string passwd, DatabaseConnectionType connectionType)
		{
			if (controller != null)
			{
				Database db = controller.Database;
				foreach (Table table in db.Tables)
				{
					ISCRTable newTable = null;
					try
					{
						if (table.ClassName == "CrystalReports.Table")
						{
							newTable = GetNewTable(server, database, user, passwd, table, connectionType);
						}
						else if (table.ClassName == "CrystalReports.CommandTable")
						{
							CommandTable ct = table as CommandTable;
							newTable = ct.Clone(true);
							ConnectionInfo connInfo = BuildConnectionInfo(server, database, !_bUseSQLCredentials, user, passwd);
							newTable.ConnectionInfo = connInfo;
						}

						controller.SetTableLocation(table, newTable);

						newTable = null;
					}
					catch (System.Exception)
					{
						string strError = String.Format("Unable to configure the table {0}.", table.Name);
						if (newTable != null && !string.IsNullOrEmpty(newTable.QualifiedName))
						{
							strError += string.Format(" ({0})", newTable.QualifiedName);
						}
						if (newTable != null) newTable = null;
						throw new ApplicationException(strError);
					}
				}
			}
		}

		/// <summary>
		/// Subreport counterpart that sends every table through GetNewTable and repoints it by
		/// subreport name. The first failure throws with the table name.
		/// </summary>
		private void ModifySubReportTableDBConnection(CrystalDecisions.ReportAppServer.Controllers.SubreportController controller,
			string server, string database, string user, string passwd, string reportName, DatabaseConnectionType connectionType)
		{
			if (controller != null)
			{
				Database db = controller.GetSubreportDatabase(reportName);
				foreach (Table table in db.Tables)
				{
					ISCRTable newTable = GetNewTable(server, database, user, passwd, table, connectionType);
					try
					{
						controller.SetTableLocation(reportName, table, newTable);
						newTable = null;
					}
					catch (System.Exception)
					{
						string strError = String.Format("Unable to configure the table {0}.", table.Name);
						if (newTable != null) newTable = null;
						throw new ApplicationException(strError);
					}
				}
			}
		}

		/// <summary>
		/// Copies name, alias, qualified name and connection kind, and sets user and password.
		/// BestChance also clones the attributes and, for CRQE connections, rewrites Data Source
		/// and Initial Catalog. SQL replaces the connection with an ADO one and regenerates the
		/// qualified name. SQLODBC regenerates the qualified name with the current description
		/// mode. Unknown stops after the copy.
		/// </summary>
		private ISCRTable GetNewTable(string server, string database, string user, string passwd, Table table,
			DatabaseConnectionType connectionType)
		{
			if (table == null)
			{
				return null;
			}
			ISCRTable newTable = new Table();
			newTable.ConnectionInfo.UserName = user;
			newTable.ConnectionInfo.Password = passwd;
			newTable.ConnectionInfo.Kind = table.ConnectionInfo.Kind;
			newTable.Name = table.Name;
			newTable.Alias = table.Alias;
			newTable.QualifiedName = table.QualifiedName;
			if (connectionType == DatabaseConnectionType.BestChance)
			{
				newTable.ConnectionInfo.Attributes = table.ConnectionInfo.Attributes.Clone(true);
				if (newTable.ConnectionInfo.Kind == CrConnectionInfoKindEnum.crConnectionInfoKindCRQE)
				{
					PropertyBag subPropertyBag = newTable.ConnectionInfo.Attributes["QE_LogonProperties"] as PropertyBag;
					if (subPropertyBag != null)
					{
						subPropertyBag["Data Source"] = server;
						subPropertyBag["Initial Catalog"] = database;
					}
				}
			}
			else if (connectionType == DatabaseConnectionType.SQL)
			{
				ConnectionInfo connInfo = BuildConnectionInfo(server, database, !_bUseSQLCredentials, user, passwd);
				newTable.ConnectionInfo = connInfo;
				// Unknown mode keeps the schema taken from the original three-part name, or "dbo"
				// when there is none.
				string qualifiedName = GenerateQualifiedName(table.Name, table.QualifiedName, database, Sage.Data.DescriptionModeEnum.Unknown);
				newTable.QualifiedName = qualifiedName;
			}
			if (connectionType == DatabaseConnectionType.SQLODBC)
			{
				Sage.Data.DescriptionModeEnum mode = GetDescriptionMode(true);
				string qualifiedName = GenerateQualifiedName(table.Name, table.QualifiedName, database, mode);
				newTable.QualifiedName = qualifiedName;
			}

			return newTable;
		}

		/// <summary>
		/// Builds a CRQE connection for the ADO driver. Server, database, provider and security go
		/// into a nested QE_LogonProperties bag. Under integrated security the user and password
		/// are left out of both the bag and the connection.
		/// </summary>
		private static ConnectionInfo BuildConnectionInfo(string server, string database, bool useIntegratedSecurity, string user, string pwd)
		{
			// Table ConnectionInfo.
			ConnectionInfo connInfo = new ConnectionInfo();
			connInfo.Kind = CrConnectionInfoKindEnum.crConnectionInfoKindCRQE;

			PropertyBag subPropertyBag = new PropertyBag();
			subPropertyBag.Add("Data Source", server);
			subPropertyBag.Add("Initial Catalog", database);
			subPropertyBag.Add("Provider", SQLDatabaseProvider);
			subPropertyBag.Add("Use DSN Default Properties", false);
			subPropertyBag.Add("Integrated Security", useIntegratedSecurity);
			if (useIntegratedSecurity == false)
			{
				subPropertyBag.Add("User", user);
				subPropertyBag.Add("Password", pwd);
			}

			PropertyBag subPropertyBag2 = new PropertyBag();
			subPropertyBag2.Add("QE_LogonProperties", subPropertyBag);
			subPropertyBag2.Add("Database DLL", CrystalADODriver);      // "crdb_ado.dll"
			subPropertyBag2.Add("QE_DatabaseName", database);
			subPropertyBag2.Add("QE_DatabaseType", CrystalADODatabaseType);   // "OLE DB (ADO)"
			subPropertyBag2.Add("QE_ServerDescription", server);
			subPropertyBag2.Add("QE_SQLDB", true);
			subPropertyBag2.Add("SSO Enabled", false);

			connInfo.Attributes = subPropertyBag2;
			if (useIntegratedSecurity == false)
			{
				connInfo.UserName = user;
				connInfo.Password = pwd;
			}

			return connInfo;
		}

		/// <summary>
		/// Produces "[database].schema.table". The schema is the middle part of a three-part
		/// original name, or "dbo"; Custom, Dictionary and Standard modes override it. For example,
		/// table "T", original "[X].s.T", database "D" gives "[D].s.T" in Unknown mode and
		/// "[D].Std.T" in Standard mode.
		/// </summary>
		private string GenerateQualifiedName(string tableName, string originalQualifiedName, string database, Sage.Data.DescriptionModeEnum mode)
		{
			string sUserName = "dbo";

			if (!string.IsNullOrEmpty(originalQualifiedName))
			{
				string[] parts = originalQualifiedName.Split(new char[] { '.' });
				if (parts.Length == 3)
				{
					sUserName = parts[1];
				}
			}

			switch (mode)
			{
				case Sage.Data.DescriptionModeEnum.Custom:
					sUserName = "Custom";
					break;
				case Sage.Data.DescriptionModeEnum.Dictionary:
					sUserName = "Dict";
					break;
				case Sage.Data.DescriptionModeEnum.Standard:
					sUserName = "Std";
					break;
			}
			string qualifiedName = "[" + database + "]." + sUserName + "." + tableName;
			return qualifiedName;
		}

		/// <summary>
		/// Runs inside _doc.Load. It captures the client document, builds the document and table
		/// collections, marks the report loaded and then forwards the event. Failing to get the
		/// client document becomes a ReportException, and the loaded flag stays false.
		/// </summary>
		private void InitEvent(object o, EventArgs e)
		{
			try
			{
				_rasDoc = _doc.ReportClientDocument;
			}
			catch (System.Exception)
			{
				throw new ReportException("Report cannot be loaded.");
			}
			_docs = new ReportDocumentCollection(_doc);
			_tsTables = new TimberlineTableCollection(_docs);
			_bLoaded = true;
			if (InitReport != null)
			{
				InitReport(this, e);
			}
		}

		/// <summary>
		/// The data folder, server and database setters write into formulas across the document
		/// collection, so they need InitEvent to have run.
		/// </summary>
		private void SetDataFolder(string dataFolder)
		{
			tsFormulas.tsDataFolder(_docs, dataFolder);
		}

		private void SetSQLServerName(string serverName)
		{
			tsFormulas.tsSQLServerName(_docs, serverName);
		}

		private void SetSQLDatabaseName(string databaseName)
		{
			tsFormulas.tsSQLDatabaseName(_docs, databaseName);
		}

		/// <summary>
		/// Reuses the existing DSN when both the data folder (case-insensitive) and the description
		/// mode are unchanged. Unknown and Custom modes only set the document logon and create no
		/// DSN. Other modes build a temporary DSN from the data folder, the mode and the
		/// keep-files-open setting.
		/// </summary>
		private void ConfigureDSN(string strDataFolder, string strUserID, string strPassword)
		{
			Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "start ConfigureDSN, before tsDesignMode, dataFolder: {0}, username: {1}", strDataFolder, strUserID));
			Sage.Data.DescriptionModeEnum mode = GetDescriptionMode(true);

			if (_dsn != null)
			{
				if (string.Compare(strDataFolder, _dsn.DbqData.DataFolder, true) == 0 &&
					 mode == _dsn.DbqData.DescriptionMode)
				{
					Trace.TraceInformation("ConfigureODBCDatabase, before return after compare");
					return;   // don't need to recreate the same DSN.
				}

				_dsn.Dispose();
				_dsn = null;
			}

			switch (mode)
			{
				case Sage.Data.DescriptionModeEnum.Unknown:
				case Sage.Data.DescriptionModeEnum.Custom:
					// Before SetDatabaseLogon()
					Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "ConfigureODBCDatabase, before SetDatabaseLogon"));
					_doc.SetDatabaseLogon(strUserID, strPassword);

					// After SetDatabaseLogon()
					Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "ConfigureODBCDatabase, after SetDatabaseLogon"));
					break;
				default:
					Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "ConfigureODBCDatabase, before new TimberlineTempDSN"));
					_dsn = new TimberlineTempDSN();
					_dsn.DbqData.DataFolder = strDataFolder;
					_dsn.DbqData.DescriptionMode = mode;
					_dsn.DbqData.KeepFilesOpen = _bKeepFilesOpen;

					Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "ConfigureODBCDatabase, before _dsn.Configure"));
					_dsn.Configure();

					Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "ConfigureODBCDatabase, after _dsn.Configure"));
					break;
			}
		}

		/// <summary>
		/// Builds a temporary SQL DSN when the report's app formula is "SM" or the mode is known;
		/// integrated security is requested unless SQL credentials were stored. Otherwise it only
		/// sets the document logon.
		/// </summary>
		private void ConfigureSQLDSN(string strServerName, string strUserID, string strPassword)
		{
			Sage.Data.DescriptionModeEnum mode = GetDescriptionMode(true);

			// One case of not doing SetDatabaseLogon is for SM reports with SQL versions
			// the other case is if there is already a DSN set up for the report.
			string sTempProgram = tsFormulas.tsApp(_doc);
			if (sTempProgram == "SM" || mode != Sage.Data.DescriptionModeEnum.Unknown)
			{
				_dsn = new TimberlineTempDSN();
				_dsn.ConfigureSQL(strServerName, _bUseSQLCredentials == false);
			}
			else
			{
				// Configure the Logon Information for the report (UserID & Password).
				_doc.SetDatabaseLogon(strUserID, strPassword);
			}
		}

		#endregion

		public string DesktopId
		{
			// Write-only; the value goes straight into the report's desktop-id formula.
			set { tsFormulas.tsDesktopId(_doc, value); }
		}

		/// <summary>
		/// A negative copy count keeps the default. Null ranges, ranges with a negative start, and
		/// ranges whose end is before their start are skipped. Printing goes through the client
		/// document's print controller.
		/// </summary>
		public void Print(int nCopy, List<PrintRange> ranges)
		{
			PrintReportOptions options = new PrintReportOptions();
			if (nCopy >= 0)
			{
				options.NumberOfCopies = nCopy;
			}

			if (ranges != null)
			{
				foreach (PrintRange r in ranges)
				{
					if (r != null)
						if (r.start >= 0 && r.end >= r.start)
							options.AddPrinterPageRange(r.start, r.end);
				}
			}

			this._rasDoc.PrintOutputController.PrintReport(options);
		}

		/// <summary>
		/// Maps the wrapper's format to the RAS export format, with anything unlisted falling back
		/// to text. Reports that are not on SQL have every data file checked first, so a missing or
		/// unusable file throws ReportException before the export runs.
		/// </summary>
		public void Export(ReportPrintOptions.ExportFormat f, string filePath)
		{
			CrystalDecisions.ReportAppServer.ReportDefModel.CrReportExportFormatEnum eFormat;

			switch (f)
			{
				case Sage.Business.Reporting.ReportPrintOptions.ExportFormat.EXCEL:
					eFormat = CrystalDecisions.ReportAppServer.ReportDefModel.CrReportExportFormatEnum.crREFExcel97;
					break;
				case Sage.Business.Reporting.ReportPrintOptions.ExportFormat.XLSX:
					eFormat = CrystalDecisions.ReportAppServer.ReportDefModel.CrReportExportFormatEnum.crReFExceLongS;
					break;
				case Sage.Business.Reporting.ReportPrintOptions.ExportFormat.HTML:
					eFormat = CrystalDecisions.ReportAppServer.ReportDefModel.CrReportExportFormatEnum.crREFHTML32;
					break;
				case Sage.Business.Reporting.ReportPrintOptions.ExportFormat.WORD:
					eFormat = CrystalDecisions.ReportAppServer.ReportDefModel.CrReportExportFormatEnum.crREFWord;
					break;
				case Sage.Business.Reporting.ReportPrintOptions.ExportFormat.PDF:
					eFormat = CrystalDecisions.ReportAppServer.ReportDefModel.CrReportExportFormatEnum.crREFPDF;
					break;
				case Sage.Business.Reporting.ReportPrintOptions.ExportFormat.RTF:
					eFormat = CrystalDecisions.ReportAppServer.ReportDefModel.CrReportExportFormatEnum.crREFRTF;
					break;
				case Sage.Business.Reporting.ReportPrintOptions.ExportFormat.TEXT:
					eFormat = CrystalDecisions.ReportAppServer.ReportDefModel.CrReportExportFormatEnum.crREFText;
					break;
				default:
					eFormat = CrystalDecisions.ReportAppServer.ReportDefModel.CrReportExportFormatEnum.crREFText;
					break;
			}

			if (this._bUseSQLConnection == false)
			{
				TestAllDataFilesForReport();
			}

			var byteArray = this._rasDoc.PrintOutputController.Export(eFormat);
			byteArray.Save(filePath, true);
		}

		/// <summary>
		/// Instance overloads use the report's description mode, with Unknown turned into a default
		/// as GetDescriptionMode(true) does.
		/// </summary>
		public string GetFileNamePart(string tsTableName)
		{
			return GetFileNamePart(tsTableName, this.GetDescriptionMode(true));
		}

		/// <summary>
		/// Standard names look like "EXT_NAME__REC" and give the part between the first two
		/// underscores, for example "AB_FILE__REC" gives "FILE". Dictionary and Custom names look
		/// like "NAME_EXT_REC" and give the part before the first underscore. Unknown gives an
		/// empty string. A name with too few underscores makes Substring throw.
		/// </summary>
		public static string GetFileNamePart(string tsTableName, Sage.Data.DescriptionModeEnum descMode)
		{
			string sFileNamePart = string.Empty;

			// Get File Ext Part.
			switch (descMode)
			{
				case Sage.Data.DescriptionModeEnum.Standard:
					int iDashPos = tsTableName.IndexOf("_");
					int iAnotherDashPos = tsTableName.IndexOf("_", iDashPos + 1);
					sFileNamePart = tsTableName.Substring(iDashPos + 1, iAnotherDashPos - (iDashPos + 1));
					break;
				case Sage.Data.DescriptionModeEnum.Dictionary:
				case Sage.Data.DescriptionModeEnum.Custom:
					int iUnderScorePos = tsTableName.IndexOf("_");
					sFileNamePart = tsTableName.Substring(0, iUnderScorePos);
					break;
				case Sage.Data.DescriptionModeEnum.Unknown:
					break;
			}
			return sFileNamePart;
		}

		public string GetFileType(string tsTableName)
		{
			return GetFileType(tsTableName, this.GetDescriptionMode(true));
		}

		/// <summary>
		/// Standard gives the text before the first underscore ("AB" from "AB_FILE__REC").
		/// Dictionary and Custom give the text between the first two underscores ("AB" from
		/// "FILE_AB_REC"). Unknown gives an empty string.
		/// </summary>
		public static string GetFileType(string tsTableName, Sage.Data.DescriptionModeEnum descMode)
		{
			string sFileType = string.Empty;

			// Get Report Type.
			switch (descMode)
			{
				case Sage.Data.DescriptionModeEnum.Standard:
					int iDashPos = tsTableName.IndexOf("_");
					sFileType = tsTableName.Substring(0, iDashPos);
					break;
				case Sage.Data.DescriptionModeEnum.Dictionary:
				case Sage.Data.DescriptionModeEnum.Custom:
					int iUnderScorePos = tsTableName.IndexOf("_");
					int iAnotherUnderScorePos = tsTableName.IndexOf("_", iUnderScorePos + 1);
					sFileType = tsTableName.Substring(iUnderScorePos + 1, iAnotherUnderScorePos - (iUnderScorePos + 1));
					break;
				case Sage.Data.DescriptionModeEnum.Unknown:
					break;
			}
			return sFileType;
		}

		public string GetRecordType(string tsTableName)
		{
			return GetRecordType(tsTableName, this.GetDescriptionMode(true));
		}

		/// <summary>
		/// Standard gives everything after the double underscore ("REC" from "AB_FILE__REC").
		/// Dictionary and Custom give everything after the second underscore ("REC" from
		/// "FILE_AB_REC").
		/// </summary>
		public static string GetRecordType(string tsTableName, Sage.Data.DescriptionModeEnum descMode)
		{
			string sRecordType = string.Empty;

			// Get Report Type.
			switch (descMode)
			{
				case Sage.Data.DescriptionModeEnum.Standard:
					int iDash = tsTableName.IndexOf("__");
					sRecordType = tsTableName.Substring(iDash + 2);
					break;
				case Sage.Data.DescriptionModeEnum.Dictionary:
				case Sage.Data.DescriptionModeEnum.Custom:
					int iUnderScorePos = tsTableName.IndexOf("_");
					int iAnotherUnderScorePos = tsTableName.IndexOf("_", iUnderScorePos + 1);
					sRecordType = tsTableName.Substring(iAnotherUnderScorePos + 1);
					break;
				case Sage.Data.DescriptionModeEnum.Unknown:
					break;
			}

			return sRecordType;
		}

		/// <summary>
		/// Inverse of the three splitters. Standard builds "EXT_NAME__REC", Dictionary and Custom
		/// build "NAME_EXT_REC", and Unknown returns an empty string.
		/// </summary>
		public static string SetTableName(string fileExtPart, string fileNamePart, string recTypePart, Sage.Data.DescriptionModeEnum descMode)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder("");

			switch (descMode)
			{
				case Sage.Data.DescriptionModeEnum.Standard:
					sb.AppendFormat(fileExtPart + "_" + fileNamePart + "__" + recTypePart);
					break;
				case Sage.Data.DescriptionModeEnum.Dictionary:
				case Sage.Data.DescriptionModeEnum.Custom:
					sb.AppendFormat(fileNamePart + "_" + fileExtPart + "_" + recTypePart);
					break;
				case Sage.Data.DescriptionModeEnum.Unknown:
					break;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Turns each table name into a "Name.EXT" file name with the name part in title case. For
		/// example, "AB_FILE__REC" in Standard mode becomes "File.AB", tested with the description
		/// "AB File". Each file is tested once, and the first failure throws with the error text
		/// and the file name. The file type needs at least two characters for the description.
		/// </summary>
		private bool TestAllDataFilesForReport()
		{
			string[] tableNames = GetTableNames(true);
			string errorText = "";
			List<string> filesFound = new List<string>();
			foreach (string s in tableNames)
			{
				string sFileNamePart = this.GetFileNamePart(s);
				string sFileType = this.GetFileType(s);

				CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentCulture.LCID);
				sFileNamePart = ci.TextInfo.ToTitleCase(sFileNamePart.ToLower());

				string fileName = sFileNamePart + "." + sFileType;

				if (filesFound.Contains(fileName) == false)
				{
					string sDesc = sFileType.Substring(0, 2) + " " + sFileNamePart;
					if (TestDataFile(fileName, sDesc, ref errorText) == false)
					{
						throw new ReportException(errorText + "\r\n" + fileName);
					}
					filesFound.Add(fileName);
				}
			}
			return true;
		}

		/// <summary>
		/// Shows a new modal viewer over the client document and disposes it when the dialog
		/// closes. The cached ReportViewer property is not used.
		/// </summary>
		public void Preview()
		{
			if (_rasDoc == null)
			{
				throw new ReportInitializeException();
			}
			ReportViewer rv = new ReportViewer(_rasDoc);
			rv.crystalReportViewer1.ReportSource = _rasDoc.ReportSource;
			rv.ShowDialog();
			rv.Dispose();
		}

		#region -- SQL Related Functions --

		/// <summary>
		/// Repoints every table whose file type equals fileExtension at a different file, in the
		/// main report and in each subreport. Stored SQL credentials, when present, replace the
		/// supplied ones.
		/// </summary>
		public void SetTableLocation(string fileExtension, string fileName, string username, string password)
		{
			// Use the stored SQL credentials when they were supplied
			if (_bUseSQLCredentials == true)
			{
				username = _strSQLUserID;
				password = _strSQLPassword;
			}

			// Configure main report.
			CrystalDecisions.ReportAppServer.Controllers.DatabaseController dbController = _rasDoc.DatabaseController;
			Database database = dbController.Database;

			SetTableLocationForController(fileExtension, fileName, username, password, dbController, database, this.GetDescriptionMode(true));

			// Now configure the subreports.
			foreach (string sReportName in _rasDoc.SubreportController.GetSubreportNames())
			{
				SubreportClientDocument srcDoc = _rasDoc.SubreportController.GetSubreport(sReportName);
				Database srdb = srcDoc.DatabaseController.Database;
				SetTableLocationForController(fileExtension, fileName, username, password, srcDoc.DatabaseController, srdb, this.GetDescriptionMode(true));
			}
		}

		/// <summary>
		/// Matching is by ordinal-free CompareTo on the file type. The new file name part is
		/// fileName up to its first ".", upper-cased, so a name with no dot, or starting with one,
		/// leaves the table alone. For example, "AB_FILE__REC" with "other.ab" becomes
		/// "AB_OTHER__REC", and the old name is replaced inside the original qualified name. A
		/// location is set only when the qualified name changes.
		/// </summary>
		private static void SetTableLocationForController(string fileExtension, string fileName, string username, string password, CrystalDecisions.ReportAppServer.Controllers.DatabaseController dbController, Database database, Sage.Data.DescriptionModeEnum descMode)
		{
			foreach (CrystalDecisions.ReportAppServer.DataDefModel.Table table in database.Tables)
			{
				string sFileNamePart = GetFileNamePart(table.Name, descMode);
				string sFileType = GetFileType(table.Name, descMode);
				string sRecordType = GetRecordType(table.Name, descMode);
				if (sFileType.CompareTo(fileExtension) == 0)
				{
					CrystalDecisions.ReportAppServer.DataDefModel.Table originalTable = table;
					CrystalDecisions.ReportAppServer.DataDefModel.Table newTable = (CrystalDecisions.ReportAppServer.DataDefModel.Table)table.Clone(true);

					int fileNameEndPos = fileName.IndexOf(".");
					if (fileNameEndPos > 0 && fileNameEndPos <= fileName.Length)
					{
						string sFile = fileName.Substring(0, fileNameEndPos).ToUpper();
						newTable.Name = SetTableName(sFileType, sFile, sRecordType, descMode);
						newTable.ConnectionInfo = originalTable.ConnectionInfo;
						newTable.ConnectionInfo.UserName = username;
						newTable.ConnectionInfo.Password = password;
						newTable.QualifiedName = newTable.Name;

						if (originalTable.QualifiedName != newTable.QualifiedName)
						{
							string qual = originalTable.QualifiedName.Replace(originalTable.Name, newTable.Name);
							newTable.QualifiedName = qual;

							// Replace the Qualified Name with the new table name
							dbController.SetTableLocation(originalTable, newTable);
						}
					}
				}
			}
		}

		/// <summary>
		/// A session already in the thread-local working set is reused; otherwise a new one is
		/// created and connected.
		/// </summary>
		private Sage.Data.CRE.CRESession GetSession()
		{
			Sage.AOF.WorkingSet workingSet = new Sage.AOF.WorkingSet();
			Sage.Data.CRE.CRESession sRet = null;

			if (workingSet.Contains(Sage.AOF.Constants.Session))
			{
				sRet = workingSet.GetValue(Sage.AOF.Constants.Session, Sage.AOF.WorkingSetScope.ThreadLocal) as Sage.Data.CRE.CRESession;
			}
			else
			{
				sRet = new Sage.Data.CRE.CRESession();
				Sage.Data.CRE.ConnectionProvider.EstablishCoreConnection(sRet);
			}

			return sRet;
		}

		/// <summary>
		/// The instance name is the first line of a fixed text file in the miscellaneous folder,
		/// with quotes and whitespace trimmed. Any read failure, including a missing file, becomes
		/// an ApplicationException.
		/// </summary>
		private string GetInstanceName(string dataFolderPath)
		{
			string folder = Sage.Configuration.Paths.Accounting.MiscellaneousFolder;
			string fileName = "ReplicatorInstanceName.txt";
			string fullPath = System.IO.Path.Combine(folder, fileName);

			string instanceName = string.Empty;

			try
			{
				using (System.IO.StreamReader reader = new System.IO.StreamReader(fullPath))
				{
					string retFileContents = reader.ReadLine();

					// Remove quotes, leading spaces, return, new line, tabs characters
					char[] trimChars = new char[] { '"', ' ', '\r', '\n', '\t' };
					instanceName = retFileContents.Trim(trimChars);
				}
			}
			catch (Exception)
			{
				throw new ApplicationException("Could not determine SQL instance name. Report cannot be configured to use SQL.");
			}

			return instanceName;
		}

		/// <summary>
		/// Returns the initial catalog that the server reports for the data folder, or an empty
		/// string when there is no connection information; callers treat empty as "not found".
		/// Lookup errors are wrapped with the original as the inner exception.
		/// </summary>
		private string GetDatabaseNameForDataFolder(string serverName, string dataFolderPath, string strUserID = "", string strPassword = "")
		{
			string databaseName = string.Empty;
			try
			{
				System.Data.SqlClient.SqlConnectionStringBuilder connectionBuilder = Sage.BISQL.Reporting.GetConnectionInformation_NoCache_AnyUser(serverName, dataFolderPath, strUserID, strPassword);
				if (connectionBuilder != null)
				{
					databaseName = connectionBuilder.InitialCatalog;
				}

			}
			catch (Exception e)
			{
				throw new ApplicationException("Unable to retrieve database name from server. Report cannot be configured to use SQL.", e);
			}

			return databaseName;
		}

		private string GetDatabaseNameForDataFolderForRemotePrint(Sage.SQL.Server server, string dataFolderPath)
		{
			string databaseName = string.Empty;
			try
			{
				System.Data.SqlClient.SqlConnectionStringBuilder connectionBuilder = Sage.BISQL.Reporting.GetConnectionInformation_NoCache(server, dataFolderPath);
				if (connectionBuilder != null)
				{
					databaseName = connectionBuilder.InitialCatalog;
				}
			}
			catch (Exception e)
			{
				throw new ApplicationException("Unable to retrieve database name from server. Report cannot be configured to use SQL.", e);
			}

			return databaseName;
		}

		/// <summary>
		/// Lists the file names the server holds for the extension and filters, found through the
		/// data folder's database. Any failure is wrapped with the folder, instance and database
		/// that had been resolved so far.
		/// </summary>
		public List<string> GetAskFileTableList(string dataFolder, string extention, params string[] filter)
		{
			List<string> tables = new List<string>();

			string instance = string.Empty;
			string sDatabase = string.Empty;

			try
			{
				instance = GetInstanceName(dataFolder);
				using (Sage.SQL.Server sqlServer = Sage.BISQL.SecuredAccounts.SecuredAccountManager.GetServerForRemotePrint(instance))
				{
					sDatabase = this.GetDatabaseNameForDataFolderForRemotePrint(sqlServer, dataFolder);
					IEnumerable<Sage.BISQL.NamedFileWithDefault> files = Sage.BISQL.Table_Source_Extensions.GetNamedFilesByExtensionAndDefaultNames(sqlServer, sDatabase, extention, filter);
					if (files != null)
					{
						tables.AddRange(files.Select(item => item.FileName));
					}
				}
			}
			catch (Exception e)
			{
				throw new ApplicationException("Unable to retrieve AskName table list name from server. DataFolder(" + dataFolder + ") Server(" + instance + ") Database(" + sDatabase + ") " + string.Format("InnerException({0}) ", e.InnerException), e);
			}

			return tables;
		}

		#endregion
	}
}
