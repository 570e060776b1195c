/*
 * Gives each test a fresh data folder and reports built from one XML template. The constructor
 * makes a unique temporary folder ending in Company and a misc subfolder. It makes that folder the
 * current directory and writes the two data files there. Dispose disposes every tracked report,
 * then restores the directory and deletes the folder tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

// The tests change the current directory, which the whole process shares.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sage.Business.Reporting.Tests
{
	/// <summary>
	/// Each test works in a data folder of its own ("Company", holding Vendor.AP and Invoice.AP), as
	/// a calling program does, and loads report files that it writes there.
	/// </summary>
	public abstract class ReportTestBase : IDisposable
	{
		/// <summary>
		/// String.Format fills {0} with the design mode formula, {1} the report type, {2} the DLL
		/// and {3} the server. Doubled braces keep {Vendor.Status} in the selection formula.
		/// Margins are twips, 1440 to the inch.
		/// </summary>
		private const string Template = @"<Report Name='Vendor List' RecordSelection='{{Vendor.Status}} = 1'>
  <Print Printer='Office' Port='LPT1:' Driver='winspool' Left='720' Right='720' Top='1440' Bottom='1440' />
  {0}
  <Formula Name='tsReportType'>'{1}'</Formula>
  <Formula Name='tsAskFile'>""ap(Vendor, Invoice)ar(Customer)""</Formula>
  <Formula Name='tsDataFolder' />
  <Formula Name='tsSQLServer' />
  <Formula Name='tsSQLDatabase' />
  <Formula Name='tsDesktopId' />
  <Formula Name='tsApp'>""AP""</Formula>
  <Parameter Name='Vendor' Prompt='Vendor id' Length='10' Minimum='A' Maximum='ZZZ'><Default>ACME</Default><Default>BOLT</Default></Parameter>
  <Parameter Name='Period' Type='Date' Kind='Range'><Default Start='2026-01-01' End='2026-12-31' /></Parameter>
  <Parameter Name='Paid' Type='Boolean' InUse='false' AllowCustom='false' AllowNull='true'><Default>true</Default><Default>false</Default></Parameter>
  <Parameter Name='Amount' Type='Number' AllowMulti='true'><Current>12</Current></Parameter>
  <Table Name='AP_VENDOR__MASTER' Alias='Vendor' Server='{3}' Dll='{2}' />
  <Table Name='AP_VENDOR__TOTALS' Class='Command' Server='{3}' Dll='{2}' />
  <Subreport Name='Invoices'>
    <Formula Name='tsDataFolder' />
    <Table Name='AP_INVOICE__MASTER' Alias='Invoice' Server='{3}' Dll='{2}' />
  </Subreport>
</Report>";

		/// <summary>
		/// Captured before the constructor changes the current directory.
		/// </summary>
		private readonly string _previousDirectory = Environment.CurrentDirectory;
		private readonly List<Report> _reports = new List<Report>();
		protected readonly string DataFolder;

		protected ReportTestBase()
		{
			// The Guid keeps each test's parent folder unique. The last part, Company, is the
			// database name the SQL tests expect.
			DataFolder = Path.Combine(Path.GetTempPath(), "reporting-tests-" + Guid.NewGuid().ToString("N"), "Company");
			Directory.CreateDirectory(Path.Combine(DataFolder, "misc"));
			Environment.CurrentDirectory = DataFolder;
			// Relative names land in the data folder, which is now the current directory. The same
			// holds for the misc paths in tests.
			File.WriteAllText("Vendor.AP", "vendor records");
			File.WriteAllText("Invoice.AP", "invoice records");
		}

		public void Dispose()
		{
			// Reports are disposed first, so DSNs and DBQ files made by Configure go away even
			// when a test fails.
			_reports.ForEach(r => r.Dispose());
			Environment.CurrentDirectory = _previousDirectory;
			// Deletes the Guid parent, not just Company.
			Directory.Delete(Path.GetDirectoryName(DataFolder), true);
		}

		/// <summary>
		/// A report with two main tables (one a command table), a subreport with one table, four
		/// parameters and the control formulas; a null designMode leaves out tsDesignMode.
		/// </summary>
		protected Report Load(string designMode = "SDesc", string reportType = "Pervasive", string dll = "crdb_odbc.dll", string server = "Timberline Data Source")
		{
			return LoadReport(string.Format(Template, DesignMode(designMode), reportType, dll, server));
		}

		protected static string DesignMode(string mode)
		{
			// A null mode leaves the {0} slot empty, so no tsDesignMode formula is written.
			return mode == null ? "" : "<Formula Name='tsDesignMode'>\"" + mode + "\"</Formula>";
		}

		protected Report LoadReport(string xml)
		{
			// Naming by the count of tracked reports gives each load its own file: report0.xml,
			// then report1.xml after Track.
			string file = Path.Combine(DataFolder, "report" + _reports.Count + ".xml");
			// A fragment that doesn't start with <Report is wrapped in a report named Small.
			File.WriteAllText(file, xml.StartsWith("<Report") ? xml : "<Report Name='Small'>" + xml + "</Report>");
			Report report = Track(new Report());
			// A false result from Load fails the test here.
			Assert.True(report.Load(file));
			return report;
		}

		protected Report Track(Report report)
		{
			_reports.Add(report);
			return report;
		}

		protected static void WriteSqlInstance()
		{
			// The name is written quoted, with a trailing space and line break. The SQL tests
			// still expect tsSQLServer to read "SQLHOST" in quotes.
			File.WriteAllText("misc/ReplicatorInstanceName.txt", "\"SQLHOST\" \r\n");
		}

		protected static string Export(Report report)
		{
			// Always writes export.txt in the data folder, overwriting the last export.
			report.Export(ReportPrintOptions.ExportFormat.TEXT, "export.txt");
			return File.ReadAllText("export.txt");
		}

		protected static string Odbcinst(string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("odbcinst", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process process = Process.Start(start))
			{
				// Output and errors are returned as one text for the assertions to search.
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}
	}
}
