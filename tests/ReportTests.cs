/*
 * Exercises the Report wrapper through xUnit facts and theories: each test gets a Report from the
 * base class, either an empty one passed through Track or a prepared document from Load. It then
 * drives one area (loading, formulas, parameters, record selection or control formulas) and
 * asserts on the wrapper's accessors, the underlying Crystal document or the text that Export
 * returns. A Report whose Load failed must refuse its work, so the tests that read data start from
 * a successful Load. The description mode theory writes SQL instance data before calling Configure
 * with the data folder and credentials.
 */
using System;
using System.IO;
using System.Linq;
using CrystalDecisions.CrystalReports.Engine;
using Xunit;

namespace Sage.Business.Reporting.Tests
{
	/// <summary>
	/// Loading, formulas, parameters, record selection and the control formulas.
	/// </summary>
	public class ReportTests : ReportTestBase
	{
		[Fact]
		public void LoadRaisesInitReportAndOpensTheSubreports()
		{
			Report report = Track(new Report());
			bool raised = false;
			// The handler only sets a flag, so the later assertion shows that a successful Load
			// raised InitReport.
			report.InitReport += (s, e) => raised = true;
			string file = Path.Combine(DataFolder, "report.xml");
			// The main report and its two subreports must come back from Documents in file order,
			// with the main report first.
			File.WriteAllText(file, "<Report Name='R'><Subreport Name='S1' /><Subreport Name='S2' /></Report>");

			Assert.True(report.Load(file));
			Assert.True(raised);
			Assert.Equal(file, report.ReportFilePath);
			Assert.Equal(new[] { "R", "S1", "S2" }, report.Documents.Cast<ReportDocument>().Select(d => d.Name));
		}

		[Fact]
		public void LoadFailsWhenTheFileIsMissingOrInitReportThrows()
		{
			Report report = Track(new Report());
			// A missing file makes Load return false rather than throw.
			Assert.False(report.Load(Path.Combine(DataFolder, "missing.xml")));

			File.WriteAllText("good.xml", "<Report Name='R' />");
			// The file exists and parses, so the false result below comes only from the exception
			// thrown inside the InitReport handler.
			report.InitReport += (s, e) => { throw new InvalidOperationException("handler failed"); };
			Assert.False(report.Load("good.xml"));
		}

		[Fact]
		public void AReportThatIsNotLoadedRefusesItsJobs()
		{
			Report report = Track(new Report());
			// The return value is ignored because the report only needs to stay unloaded.
			report.Load("missing.xml");

			// Configure signals the unloaded state with an ApplicationException carrying this
			// exact message, while the accessors below throw ReportInitializeException.
			Assert.Equal("Report not loaded!", Assert.Throws<ApplicationException>(() => report.Configure(DataFolder, "jdoe", "pw")).Message);
			Assert.Throws<ReportInitializeException>(() => report.Parameters);
			Assert.Throws<ReportInitializeException>(() => report.Formulas);
			Assert.Throws<ReportInitializeException>(() => report.ReportPrintOptions);
			Assert.Throws<ReportInitializeException>(() => report.ReportViewer);
			Assert.Throws<ReportInitializeException>(() => report.GetTableNames(true));
			Assert.Throws<ReportInitializeException>(() => report.GetTableAliasForTableName("AP_VENDOR__MASTER"));
			Assert.Throws<ReportInitializeException>(() => report.Preview());
		}

		[Fact]
		public void FormulasAreReadAndChanged()
		{
			Report report = Load();
			Formulas formulas = report.Formulas;

			// The prepared report defines eight formulas, with tsDesignMode at index 0.
			Assert.Equal(8, formulas.GetFormulaCount());
			Assert.Equal("tsDesignMode", formulas.GetFormulaName(0));
			Assert.Equal("'Pervasive'", formulas.GetFormulaText("tsReportType"));
			// An unknown formula name reads as null, but setting one throws a FormulaException
			// that names it, as the last assertion shows.
			Assert.Null(formulas.GetFormulaText("tsMissing"));

			formulas.SetFormulaText("tsApp", "\"JC\"");
			Assert.Equal("\"JC\"", formulas.GetFormulaText("tsApp"));
			// tsApp evaluates the formula text, so the quoted literal comes back without its
			// quotes.
			Assert.Equal("JC", tsFormulas.tsApp(report.Document));
			Assert.Equal("tsMissing", Assert.Throws<FormulaException>(() => formulas.SetFormulaText("tsMissing", "1")).FormulaName);
		}

		[Fact]
		public void ParameterDefinitionsAndValuesAreRead()
		{
			Parameters parameters = Load().Parameters;
			object start, end;
			Array defaults;

			Assert.Equal(4, parameters.GetParameterCount());
			Assert.Equal("Vendor", parameters.GetParameterName(0));
			Assert.Equal("Vendor id", parameters.GetParameterPrompt(0));
			Assert.Equal(Parameters.ValueType.Date, parameters.GetParameterValueType(1));
			Assert.Equal(Parameters.ParameterType.Range, parameters.GetParameterType("Period"));
			Assert.Equal(Parameters.ParameterType.Discrete, parameters.GetParameterType("Paid"));
			Assert.Equal(10, parameters.GetLength(0));
			Assert.Equal("A", parameters.GetMinimumValue(0));
			Assert.Equal("ZZZ", parameters.GetMaximumValue(0));
			Assert.False(parameters.GetAllowCustomValue(2));
			Assert.True(parameters.GetAllowNullValue(2));
			Assert.True(parameters.GetAllowMultiValue(3));
			Assert.True(parameters.GetInUse(0));
			Assert.False(parameters.GetInUse(2));

			// Default values come back through an out Array; a parameter with no defaults, such as
			// Amount, yields null rather than an empty array.
			parameters.GetParameterDefaultValues("Vendor", out defaults);
			Assert.Equal(new[] { "ACME", "BOLT" }, defaults);
			// A Boolean parameter stops after its first default.
			parameters.GetParameterDefaultValues("Paid", out defaults);
			Assert.Equal(new[] { "True", null }, defaults);
			parameters.GetParameterDefaultValues("Amount", out defaults);
			Assert.Null(defaults);
			parameters.GetParameterDefaultRange(1, out start, out end);
			Assert.Equal(new DateTime(2026, 12, 31), end);

			// Current values read back as text; a parameter with no current value reads as null,
			// and GetNeedsCurrentValue is true for it.
			Assert.Equal("12", parameters.GetParameterCurrentValue("Amount"));
			Assert.False(parameters.GetNeedsCurrentValue(3));
			Assert.Null(parameters.GetParameterCurrentValue("Vendor"));
			Assert.True(parameters.GetNeedsCurrentValue(0));
			// A range parameter with no current range gives null bounds.
			parameters.GetParameterCurrentRange("Period", out start, out end);
			Assert.Null(start);
		}

		[Fact]
		public void DiscreteAndRangeValuesAreSet()
		{
			Report report = Load();
			Parameters parameters = report.Parameters;
			object start, end;

			parameters.SetParameterValue("Vendor", "BOLT");
			parameters.SetParameterValue(2, "false");
			// The text date is parsed, so the end bound reads back as a DateTime, and the null
			// start stays null.
			parameters.SetParameterRange("Period End", null, "2026-03-31");

			Assert.Equal("BOLT", parameters.GetParameterCurrentValue(0));
			Assert.False(parameters.GetNeedsCurrentValue(0));
			Assert.True(parameters.GetInUse(0));
			Assert.False(parameters.GetNeedsCurrentValue(2));
			Assert.False(parameters.GetInUse(2));
			// Reading through "Period Start" returns the end set through "Period End", so both
			// suffixed names reach the same range.
			parameters.GetParameterCurrentRange("Period Start", out start, out end);
			Assert.Null(start);
			Assert.Equal(new DateTime(2026, 3, 31), end);
			// Export writes each parameter as a "Parameter name = value" line, which shows the
			// value reached the document.
			Assert.Contains("Parameter Vendor = BOLT", Export(report));
		}

		[Fact]
		public void ParameterValuesOfTheWrongKindOrTypeAreRefused()
		{
			Parameters parameters = Load().Parameters;

			// A discrete read of a range parameter and a range write to a discrete parameter are
			// both refused.
			Assert.Throws<ParameterException>(() => parameters.GetParameterCurrentValue("Period"));
			Assert.Throws<ParameterException>(() => parameters.SetParameterRange("Vendor", "A", "B"));
			// A range whose bounds are both null, or whose bound does not parse as a date, is
			// refused with the parameter's name on the exception; an unknown name keeps its suffix
			// as given.
			Assert.Equal("Period", Assert.Throws<ParameterException>(() => parameters.SetParameterRange("Period", null, null)).ParameterName);
			Assert.Equal("Period", Assert.Throws<ParameterException>(() => parameters.SetParameterRange("Period", "not a date", null)).ParameterName);
			Assert.Equal("Nobody End", Assert.Throws<ParameterException>(() => parameters.SetParameterValue("Nobody End", "X")).ParameterName);
		}

		[Theory]
		[InlineData(-1)]
		[InlineData(4)]
		public void AParameterIndexOutsideTheListIsRefused(int index)
		{
			// The four parameters occupy indexes 0 to 3, so -1 and 4 fall just outside either end.
			Assert.Throws<ArgumentOutOfRangeException>(() => Load().Parameters.GetParameterName(index));
		}

		[Fact]
		public void RecordSelectionIsAddedToTheReportsOwn()
		{
			Report report = Load();

			// The prepared report already selects on Vendor.Status, so the existing formula is
			// wrapped in parentheses and joined to the new clause with "and".
			report.SetRecordSelectionFormula("{Vendor.Balance} > 0");
			Assert.Equal("({Vendor.Status} = 1) and {Vendor.Balance} > 0", report.Document.RecordSelectionFormula);

			// Once the report's own formula is emptied, the clause is used alone, with no
			// parentheses and no "and".
			report.Document.RecordSelectionFormula = "";
			report.SetRecordSelectionFormula("{Vendor.Balance} > 0");
			Assert.Equal("{Vendor.Balance} > 0", report.Document.RecordSelectionFormula);
		}

		[Fact]
		public void DesktopIdAndControlFormulasAreSetWhereTheReportHasThem()
		{
			Report report = Load();

			// DesktopId is stored as a quoted string literal in the tsDesktopId formula.
			report.DesktopId = "Desk 7";
			// These helpers take the whole Documents collection, so they also reach subreports
			// that define the formula.
			tsFormulas.tsSQLServerName(report.Documents, "SQLHOST");
			tsFormulas.tsDataFolder(report.Documents, "/data/Company");

			Assert.Equal("\"Desk 7\"", report.Formulas.GetFormulaText("tsDesktopId"));
			Assert.Equal("\"SQLHOST\"", report.Formulas.GetFormulaText("tsSQLServer"));
			// Two matching export lines show that the value reached more than one document.
			Assert.Equal(2, Export(report).Split('\n').Count(l => l.Trim() == "Formula tsDataFolder = \"/data/Company\""));
			// A subreport without a tsApp formula evaluates it to an empty string.
			Assert.Equal(string.Empty, tsFormulas.tsApp(report.Documents[1]));
		}

		/// <summary>
		/// "SDesc" maps to Standard and "Dictionary" maps to Dictionary; any other text, including
		/// padded "custom", maps to Custom. Without tsDesignMode, DescriptionMode stays Unknown,
		/// and GetDescriptionMode(true) falls back to Standard for a SQL report and Custom
		/// otherwise.
		/// </summary>
		[Theory]
		[InlineData("SDesc", false, Sage.Data.DescriptionModeEnum.Standard)]
		[InlineData("Dictionary", false, Sage.Data.DescriptionModeEnum.Dictionary)]
		[InlineData(" custom\r\n", false, Sage.Data.DescriptionModeEnum.Custom)]
		[InlineData(null, false, Sage.Data.DescriptionModeEnum.Custom)]
		[InlineData(null, true, Sage.Data.DescriptionModeEnum.Standard)]
		public void DescriptionModeComesFromTsDesignModeOrItsDefault(string designMode, bool sql, Sage.Data.DescriptionModeEnum expected)
		{
			WriteSqlInstance();
			Report report = Load(designMode, sql ? "SQL" : "Pervasive");
			report.Configure(DataFolder, "jdoe", "pw");

			Assert.Equal(designMode == null ? Sage.Data.DescriptionModeEnum.Unknown : expected, report.DescriptionMode);
			Assert.Equal(expected, report.GetDescriptionMode(true));
		}
	}
}
