/*
 * Exercises the ways a loaded report's tables are pointed at their data: Configure with a data
 * folder and credentials, ConfigureDatabase with the session kept in the thread's working set, and
 * the temporary DSN class used on its own. Each test loads a report from the base class's template
 * in a fresh data folder. It calls one configuring method, then reads back table logons, table
 * locations and the control formulas. The system DSN list is read by running odbcinst, so
 * registering and removing a DSN is seen outside the process.
 */
using System;
using System.IO;
using CrystalDecisions.Shared;
using Microsoft.Win32;
using Sage.AOF;
using Sage.Data.CRE;
using Xunit;

namespace Sage.Business.Reporting.Tests
{
	/// <summary>
	/// Pointing a report's tables at its data: a temporary ODBC DSN, SQL Server through ADO or ODBC,
	/// or the signed-in session.
	/// </summary>
	public class DataTests : ReportTestBase
	{
		/// <summary>
		/// Document 0 is the main report and 1 the subreport. In the main report, table 0 is the
		/// vendor table and table 1 the command table, in the template's order.
		/// </summary>
		private static ConnectionInfo Logon(Report report, int document = 0, int table = 0)
		{
			return report.Documents[document].Database.Tables[table].LogOnInfo.ConnectionInfo;
		}

		[Fact]
		public void ConfigureRegistersATemporaryDsnThatDisposeRemoves()
		{
			Report report = Load();
			TimberlineTableCollection tables = new TimberlineTableCollection(report.Documents);

			report.Configure(DataFolder, "jdoe", "pw");

			// Three tables are expected: the main report's two and the subreport's one, so
			// tables[2] is the subreport's table.
			Assert.Equal(3, tables.Count);
			ConnectionInfo logon = tables[2].LogOnInfo.ConnectionInfo;
			Assert.StartsWith("Timberline_Temp_", logon.ServerName);
			Assert.Equal("jdoe", logon.UserID);
			// DatabaseName is expected to be the path of the DBQ file, whose lines include
			// DataFolder= followed by the folder.
			Assert.Contains("DataFolder=" + DataFolder, File.ReadAllText(logon.DatabaseName));
			Assert.Contains("[" + logon.ServerName + "]", Odbcinst("-q -s"));
			Assert.Equal("\"" + DataFolder + "\"", report.Formulas.GetFormulaText("tsDataFolder"));

			report.Dispose();
			// Dispose must both unregister the DSN and delete its DBQ file.
			Assert.DoesNotContain("[" + logon.ServerName + "]", Odbcinst("-q -s"));
			Assert.False(File.Exists(logon.DatabaseName));
		}

		[Fact]
		public void ConfigureInCustomModeSetsTheDatabaseLogonInstead()
		{
			// With tsDesignMode Custom no temporary DSN is expected. The subreport table keeps the
			// template's server name and takes the typed user and password.
			Report report = Load("Custom");

			report.Configure(DataFolder, "jdoe", "pw");

			Assert.Equal("Timberline Data Source", Logon(report, 1).ServerName);
			Assert.Equal("jdoe", Logon(report, 1).UserID);
			Assert.Equal("pw", Logon(report, 1).Password);
		}

		[Fact]
		public void TheTemporaryDsnIsKeptForTheSameFolderAndModeOnly()
		{
			Report report = Load();
			report.Configure(DataFolder, "jdoe", "pw");
			string first = Logon(report).ServerName;

			// A folder that differs only in case counts as the same folder, so the DSN name is
			// kept.
			report.Configure(DataFolder.ToUpperInvariant(), "jdoe", "pw");
			Assert.Equal(first, Logon(report).ServerName);

			// Changing the design mode to Dictionary must give a new DSN, and the old one must no
			// longer be registered.
			report.Formulas.SetFormulaText("tsDesignMode", "\"Dictionary\"");
			report.Configure(DataFolder, "jdoe", "pw");
			Assert.NotEqual(first, Logon(report).ServerName);
			Assert.DoesNotContain("[" + first + "]", Odbcinst("-q -s"));
		}

		[Theory]
		[InlineData("SQL", "crdb_odbc.dll", "Timberline Data Source", "[Company].Std.AP_VENDOR__MASTER")]
		[InlineData("Pervasive", "crdb_odbc.dll", "Timberline SQL Data", "[Company].Std.AP_VENDOR__MASTER")]
		[InlineData("Pervasive", "crdb_ado.dll", "Timberline Data Source", "AP_VENDOR__MASTER")]
		public void ConfigureChoosesSqlFromTheReportTypeOrTheDataSourceName(string reportType, string dll, string server, string location)
		{
			// SQL needs the instance file, which the refusal test shows by leaving it out.
			WriteSqlInstance();
			Report report = Load("SDesc", reportType, dll, server);

			report.Configure(DataFolder, "jdoe", "pw");

			Assert.Equal(location, report.Document.Database.Tables[0].Location);
		}

		[Fact]
		public void ConfigureSqlOverOdbcPointsTheTablesAtTheDatabaseOfTheDataFolder()
		{
			WriteSqlInstance();
			// jdoe has a stored password, so the typed one is replaced by kept.
			File.WriteAllText("misc/ReplicatorPasswords.txt", "other=x\njdoe=kept\n");
			Report report = Load("SDesc", "SQL");

			report.Configure(DataFolder, "jdoe", "typed");

			Assert.True(report.IsDataConfigured);
			Assert.Equal("\"SQLHOST\"", report.Formulas.GetFormulaText("tsSQLServer"));
			Assert.Equal("\"Company\"", report.Formulas.GetFormulaText("tsSQLDatabase"));
			Assert.Contains("Password=kept", report.Formulas.GetFormulaText("tsDataFolder"));
			string text = Export(report);
			// Each table is listed with its alias and schema-qualified location. Company is the
			// data folder's name, used as the database.
			Assert.Contains("Table AP_VENDOR__MASTER (Vendor) at [Company].Std.AP_VENDOR__MASTER on SQLHOST / Company via crdb_odbc.dll, user jdoe", text);
			Assert.Contains("Table AP_INVOICE__MASTER (Invoice) at [Company].Std.AP_INVOICE__MASTER on SQLHOST / Company", text);

			// A user with no line in the password file keeps the typed password.
			report.Configure(DataFolder, "a-user-id-of-21-chars", "typed");
			Assert.Contains("Password=typed", report.Formulas.GetFormulaText("tsDataFolder"));
			// A data folder that doesn't exist yields no connection information, which Configure
			// turns into this error.
			Assert.Equal("SQL Database not found. Report cannot be configured.",
				Assert.Throws<ApplicationException>(() => report.Configure(Path.Combine(DataFolder, "Missing"), "jdoe", "pw")).Message);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ConfigureSqlOverAdoGivesEveryTableTheServerAndDatabase(bool useCredentials)
		{
			WriteSqlInstance();
			Report report = Load("SDesc", "SQL", "crdb_ado.dll");

			// Only the last flag is varied. It decides between the typed credentials and
			// integrated security with no user.
			report.Configure(DataFolder, "jdoe", "pw", true, true, useCredentials);

			Assert.True(report.IsDataConfigured);
			Assert.Equal("\"Company\"", report.Formulas.GetFormulaText("tsSQLDatabase"));
			Assert.Equal("SQLHOST", Logon(report, 1).ServerName);
			Assert.Equal("Company", Logon(report, 1).DatabaseName);
			Assert.Equal(!useCredentials, Logon(report).IntegratedSecurity);
			Assert.Equal(useCredentials ? "jdoe" : null, Logon(report).UserID);
		}

		[Fact]
		public void ConfigureRefusesEmptyCredentialsAndAMissingInstanceName()
		{
			Report report = Load("SDesc", "SQL");

			// Neither call has the instance file, so the first message shows credentials are
			// checked before the instance name.
			Assert.Equal("Invalid credentials used with report.",
				Assert.Throws<ApplicationException>(() => report.Configure(DataFolder, "", "pw", true, true, true)).Message);
			Assert.Equal("Could not determine SQL instance name. Report cannot be configured to use SQL.",
				Assert.Throws<ApplicationException>(() => report.Configure(DataFolder, "jdoe", "pw")).Message);
		}

		[Fact]
		public void ConfigureDatabaseGivesTheTablesTheSessionsLogon()
		{
			// The working set's values are thread-static, so this new instance puts the session
			// where ConfigureDatabase will find it on this thread.
			WorkingSet workingSet = new WorkingSet();
			workingSet.SetValue(Constants.Session, new CRESession { UserName = "session-user", Password = "session-pw" }, WorkingSetScope.ThreadLocal);
			Report report = Load();
			report.Formulas.SetFormulaText("tsReportType", "\"SQL\"");

			report.ConfigureDatabase();

			Assert.True(report.IsDataConfigured);
			Assert.Equal("session-user", Logon(report, 1).UserID);
			Assert.Equal("AP_INVOICE__MASTER", report.Documents[1].Database.Tables[0].Location);
			// Even the command table, table 1 of the main report, gets the ADO DLL.
			Assert.Equal("crdb_ado.dll", Logon(report, 0, 1).Attributes.Collection.LookupNameValuePair("Database DLL").Value);

			// With no session, ConfigureDatabase must throw and leave the report marked as not
			// configured.
			workingSet.SetValue(Constants.Session, null, WorkingSetScope.ThreadLocal);
			Assert.Throws<ReportException>(() => report.ConfigureDatabase());
			Assert.False(report.IsDataConfigured);
		}

		[Fact]
		public void TheTemporaryDsnOnItsOwn()
		{
			TimberlineTempDSN dsn = new TimberlineTempDSN();
			dsn.DbqData.DataFolder = DataFolder;
			dsn.Configure();
			string dbq = dsn.Dbq;
			Assert.Contains("Driver=Timberline Data", Odbcinst("-q -s -n " + dsn.Name));
			Assert.True(File.Exists(dbq));

			// Dispose must unregister the DSN and delete its DBQ file.
			dsn.Dispose();
			Assert.DoesNotContain("[" + dsn.Name + "]", Odbcinst("-q -s"));
			Assert.False(File.Exists(dbq));

			using (TimberlineTempDSN sql = new TimberlineTempDSN())
			{
				// A SQL DSN uses the native client driver and writes no DBQ file.
				sql.ConfigureSQL("SQLHOST", true);
				Assert.Contains("Driver=SQL Server Native Client 11.0", Odbcinst("-q -s -n " + sql.Name));
				Assert.Null(sql.Dbq);
			}
		}

		[Fact]
		public void TheDataFolderOfTheReportsDsnComesFromTheRegistry()
		{
			// The key name matches the server given to Load, the DSN whose DBQ is read back.
			string key = @"Software\ODBC\ODBC.INI\Registry Test Data";
			Report report = Load(server: "Registry Test Data");
			Assert.Equal("", report.GetDataFolderForReportDSN());

			using (RegistryKey dsn = Registry.CurrentUser.CreateSubKey(key))
			{
				dsn.SetValue("DBQ", DataFolder);
			}
			try
			{
				Assert.Equal(DataFolder, report.GetDataFolderForReportDSN());
			}
			finally
			{
				// Deleted in finally so a failed assertion leaves no DSN key for later runs.
				Registry.CurrentUser.DeleteSubKeyTree(key);
			}
		}
	}
}
