/*
 * Checks how Report handles table names. The tests cover listing tables and aliases across the
 * main report and its subreports, splitting a name into file type, file name and record type by
 * description mode and joining the parts again, and pointing the tables of one file type at
 * another file. They also cover reading ask files from the tsAskFile formula, listing ask-file
 * tables in a data folder, explaining why a data file cannot be opened, and qualifying tables for
 * an ODBC server. Small documents are built inline with LoadReport and DesignMode, and the other
 * tests use the prepared report from Load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sage.Data;
using Xunit;

namespace Sage.Business.Reporting.Tests
{
	/// <summary>
	/// Table names and their parts, relocating tables, ask files and data files.
	/// </summary>
	public class TableTests : ReportTestBase
	{
		[Fact]
		public void TableNamesAndAliasesOfTheReportAndItsSubreports()
		{
			Report report = LoadReport("<Table Name='AP_VENDOR__MASTER' Alias='Vendor' /><Table Name='Totals' />"
				+ "<Subreport Name='S'><Table Name='Invoices' Alias='Inv' /></Subreport>");

			// Totals appears in neither list, and the subreport's Invoices joins the list only
			// when subreports are included.
			Assert.Equal(new[] { "AP_VENDOR__MASTER" }, report.GetTableNames(false));
			Assert.Equal(new[] { "AP_VENDOR__MASTER", "Invoices" }, report.GetTableNames(true));
			Assert.Equal("Vendor", report.GetTableAliasForTableName("AP_VENDOR__MASTER"));
			Assert.Equal("Inv", report.GetTableAliasForTableName("Invoices"));
			// A name with no matching table comes back unchanged as its own alias.
			Assert.Equal("NO_SUCH__TABLE", report.GetTableAliasForTableName("NO_SUCH__TABLE"));
		}

		[Theory]
		[InlineData("Timberline Data Source", 3)]
		[InlineData("Timberline SM Data", 3)]
		[InlineData("Timberline SQL Data", 3)]
		[InlineData("timberline data source", 0)]
		public void OnlyTablesOnTheProductsDataSourcesAreTimberlineTables(string server, int count)
		{
			// The data source name must match exactly, case included, so the lowercase variant
			// yields no tables.
			Assert.Equal(count, new TimberlineTableCollection(Load(server: server).Documents).Count);
		}

		/// <summary>
		/// Standard names read FILETYPE_NAME__RECORD and Dictionary names read
		/// NAME_FILETYPE_RECORD; the record part may hold further underscores, as MASTER_2 shows.
		/// </summary>
		[Theory]
		[InlineData(DescriptionModeEnum.Standard, "AP_VENDOR__MASTER", "AP", "VENDOR", "MASTER")]
		[InlineData(DescriptionModeEnum.Dictionary, "VENDOR_AP_MASTER_2", "AP", "VENDOR", "MASTER_2")]
		public void TableNamesSplitIntoTheirPartsAndJoinAgain(DescriptionModeEnum mode, string table, string fileType, string fileName, string recordType)
		{
			Assert.Equal(fileType, Report.GetFileType(table, mode));
			Assert.Equal(fileName, Report.GetFileNamePart(table, mode));
			Assert.Equal(recordType, Report.GetRecordType(table, mode));
			Assert.Equal(table, Report.SetTableName(fileType, fileName, recordType, mode));
		}

		[Fact]
		public void TableNamePartsFollowTheReportsDescriptionMode()
		{
			Report report = Load("Dictionary");

			// With tsDesignMode set to Dictionary, the instance methods split by that mode without
			// being given one.
			Assert.Equal("AP", report.GetFileType("VENDOR_AP_MASTER"));
			Assert.Equal("VENDOR", report.GetFileNamePart("VENDOR_AP_MASTER"));
			Assert.Equal("MASTER", report.GetRecordType("VENDOR_AP_MASTER"));
			// Unknown mode yields empty strings in both directions, while a Standard name too
			// short to split throws ArgumentOutOfRangeException.
			Assert.Equal("", Report.GetFileType("AP_VENDOR__MASTER", DescriptionModeEnum.Unknown));
			Assert.Equal("", Report.SetTableName("AP", "VENDOR", "MASTER", DescriptionModeEnum.Unknown));
			Assert.Throws<ArgumentOutOfRangeException>(() => Report.GetFileNamePart("VENDOR", DescriptionModeEnum.Standard));
		}

		[Fact]
		public void SetTableLocationPointsTheTablesOfAFileTypeAtAnotherFile()
		{
			Report report = LoadReport(DesignMode("SDesc") + "<Table Name='AP_VENDOR__MASTER' QualifiedName='Co.Std.AP_VENDOR__MASTER' />"
				+ "<Table Name='AR_CUSTOMER__MASTER' /><Subreport Name='S'><Table Name='AP_INVOICE__MASTER' /></Subreport>");

			// For "archive.ap", the part before the dot is upper-cased and becomes the file name
			// of each AP table in the main report and the subreport, keeping each table's record
			// part; a location without a dot leaves the AR table as it was.
			report.SetTableLocation("AP", "archive.ap", "jdoe", "pw");
			report.SetTableLocation("AR", "nodot", "jdoe", "pw");

			Assert.Equal(new[] { "AP_ARCHIVE__MASTER", "AR_CUSTOMER__MASTER", "AP_ARCHIVE__MASTER" }, report.GetTableNames(true));
			// The qualified location keeps its prefix and replaces only the table name.
			Assert.Equal("Co.Std.AP_ARCHIVE__MASTER", report.Document.Database.Tables[0].Location);
			// Relocated tables receive the credentials, while the untouched AR table keeps a null
			// user.
			Assert.Equal("jdoe", report.Documents[1].Database.Tables[0].LogOnInfo.ConnectionInfo.UserID);
			Assert.Null(report.Document.Database.Tables[1].LogOnInfo.ConnectionInfo.UserID);
		}

		[Fact]
		public void AskFilesComeFromTheTsAskFileFormula()
		{
			Array files;
			Load().GetAskFileList(out files);

			// Entries read extension(types); the extension matches in any case, the types come
			// back lower-cased, no match gives null, and an empty extension throws.
			Assert.Equal(new[] { "ap(Vendor, Invoice)", "ar(Customer)" }, files);
			Assert.Equal(new List<string> { "vendor", "invoice" }, Report.GetFileTypesInReportFromExtension(files, "AP"));
			Assert.Equal(new List<string> { "customer" }, Report.GetFileTypesInReportFromExtension(files, "ar"));
			Assert.Null(Report.GetFileTypesInReportFromExtension(files, "JC"));
			Assert.Null(Report.GetFileTypesInReportFromExtension(new string[0], "AP"));
			Assert.Throws<ArgumentNullException>(() => Report.GetFileTypesInReportFromExtension(files, ""));

			// An empty literal yields a null list, and single-quoted text is accepted as well as
			// double-quoted.
			LoadReport("<Formula Name='tsAskFile'>\"\"</Formula>").GetAskFileList(out files);
			Assert.Null(files);
			LoadReport("<Formula Name='tsAskFile'>'ap(Vendor)'</Formula>").GetAskFileList(out files);
			Assert.Equal(new[] { "ap(Vendor)" }, files);
		}

		[Fact]
		public void AskFileTablesAreListedFromTheDatabaseOfTheDataFolder()
		{
			WriteSqlInstance();
			File.WriteAllText("Archive.ap", "archived vendors");
			Report report = Load();

			// The extension matches in any case, and the optional third argument narrows the list
			// by file name, also ignoring case.
			Assert.Equal(new[] { "Archive.ap", "Invoice.AP", "Vendor.AP" }, report.GetAskFileTableList(DataFolder, "AP").OrderBy(f => f));
			Assert.Equal(new[] { "Vendor.AP" }, report.GetAskFileTableList(DataFolder, "ap", "VENDOR"));
			// A data folder that does not exist raises ApplicationException.
			Assert.Throws<ApplicationException>(() => report.GetAskFileTableList(Path.Combine(DataFolder, "Missing"), "AP"));
		}

		[Theory]
		[InlineData("Vendor.AP", true, "")]
		[InlineData("Missing.AP", false, "AP Missing file not found.")]
		[InlineData("Empty.AP", false, "AP Empty file may be corrupt.\r\nError: Use File Doctor.")]
		[InlineData("Locked.AP", false, "AP Locked file in use.")]
		[InlineData("misc", false, "AP misc file access is restricted.")]
		public void TestDataFileTellsWhyAFileCannotBeOpened(string file, bool opened, string message)
		{
			// Each case recreates Empty.AP, and Locked.AP is held with FileShare.None until the
			// using block ends, so the Locked.AP case finds it in use.
			File.WriteAllText("Empty.AP", "");
			using (File.Open("Locked.AP", FileMode.Create, FileAccess.ReadWrite, FileShare.None))
			{
				string errorText = "unchanged";
				// The description passed in starts each failure message, and success replaces
				// "unchanged" with an empty string; a name without an extension is reported as
				// restricted.
				Assert.Equal(opened, Track(new Report()).TestDataFile(file, "AP " + Path.GetFileNameWithoutExtension(file), ref errorText));
				Assert.Equal(message, errorText);
			}
		}

		/// <summary>
		/// With SDesc the owner becomes Std, and without it the existing owner is kept. The short
		/// JC_R12 expands into a Dict location, and a name with no record part goes under dbo. Each
		/// location is prefixed with the bracketed database name.
		/// </summary>
		[Theory]
		[InlineData("SDesc", "AP_VENDOR__MASTER", "Old.Own.AP_VENDOR__MASTER", "[Co].Std.AP_VENDOR__MASTER")]
		[InlineData(null, "AP_VENDOR__MASTER", "Old.Own.AP_VENDOR__MASTER", "[Co].Own.AP_VENDOR__MASTER")]
		[InlineData(null, "JC_R12", "JC_R12", "[Co].Dict.JC_RECORD_12")]
		[InlineData(null, "AP_VENDOR", "AP_VENDOR", "[Co].dbo.AP_VENDOR")]
		public void TheOdbcTableConfigurerQualifiesTablesInTheDatabase(string designMode, string table, string qualifiedName, string expected)
		{
			Report report = LoadReport(DesignMode(designMode) + "<Table Name='" + table + "' QualifiedName='" + qualifiedName + "' />");

			new SQLServerODBCTableConfigurer(report.Document).ModifyTableDBConnections("SQLHOST", "Co", "jdoe", "pw");

			Assert.Equal(expected, report.Document.Database.Tables[0].Location);
			// The server name is also written into each table's connection info.
			Assert.Equal("SQLHOST", report.Document.Database.Tables[0].LogOnInfo.ConnectionInfo.ServerName);
		}
	}
}
