/*
 * Checks the report's output side: page margins, printing, export to a file, the preview viewer
 * and Dispose. Printing is seen through Trace. PrintJobs listens while Print runs, picks each job
 * file path from the trace text, reads the files and deletes them. The preview test expects
 * Preview to block while the viewer is shown. A Windows Forms timer polls for the visible viewer
 * form, copies its text and closes it so Preview can return.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace Sage.Business.Reporting.Tests
{
	/// <summary>
	/// Print options, printing, export, the viewer and Dispose.
	/// </summary>
	public class OutputTests : ReportTestBase
	{
		/// <summary>
		/// The text of the print jobs that the report writes while printing.
		/// </summary>
		private static string[] PrintJobs(Report report, int copies, List<PrintRange> ranges)
		{
			StringWriter trace = new StringWriter();
			TextWriterTraceListener listener = new TextWriterTraceListener(trace);
			// Flush before removal puts all that Print traced into the StringWriter. The finally
			// removes the listener even when Print throws, so later tests don't trace into it.
			Trace.Listeners.Add(listener);
			try
			{
				report.Print(copies, ranges);
				listener.Flush();
			}
			finally
			{
				Trace.Listeners.Remove(listener);
			}
			// The dot in the pattern stops at a line feed but not at a carriage return, so Trim
			// drops any trailing one from the path.
			string[] jobs = Regex.Matches(trace.ToString(), "Print job: (.*)").Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToArray();
			string[] texts = jobs.Select(File.ReadAllText).ToArray();
			// Job files are deleted once read so they don't pile up.
			jobs.ToList().ForEach(File.Delete);
			return texts;
		}

		[Fact]
		public void MarginsAreChangedAndReadBackInInches()
		{
			ReportPrintOptions options = Load().ReportPrintOptions;
			double top, bottom, left, right;

			options.GetPageMargins(out top, out bottom, out left, out right);
			// The template's margins are in twips, 1440 to the inch: Top 1440 reads as 1 and Left
			// 720 as 0.5.
			Assert.Equal(new[] { 1, 1, 0.5, 0.5 }, new[] { top, bottom, left, right });

			options.SetPageMargins(0.25, 0.75, 1.5, 2);
			options.GetPageMargins(out top, out bottom, out left, out right);
			Assert.Equal(new[] { 0.25, 0.75, 1.5, 2 }, new[] { top, bottom, left, right });
		}

		[Fact]
		public void PrintSendsTheCopiesAndTheValidPageRangesToThePrinterChosen()
		{
			Report report = Load();
			report.ReportPrintOptions.SetPrinter("Laser", "LPT2:", "pcl");

			// Pages 5 to 3 run backwards, the null range and the one starting at -1 are all
			// dropped. Ranges 1-2 and 7-7 are kept.
			string job = PrintJobs(report, 2, new List<PrintRange> { new PrintRange(1, 2), new PrintRange(5, 3), null, new PrintRange(-1, 4), new PrintRange(7, 7) }).Single();

			Assert.StartsWith(string.Join("\n", "Printer: Laser", "Port: LPT2:", "Driver: pcl", "Copies: 2", "Pages: 1-2, 7-7"), job);
			Assert.Contains("Report: Vendor List", job);
			// A copy count of -1 becomes 1, and null ranges mean all pages.
			Assert.Contains("Copies: 1\nPages: all", PrintJobs(report, -1, null).Single());
		}

		[Fact]
		public void ExportWritesTheReportWithItsChanges()
		{
			Report report = Load();
			report.Parameters.SetParameterValue("Vendor", "BOLT");
			report.SetRecordSelectionFormula("{Vendor.Balance} > 0");
			// An older file is written first to show that Export overwrites it.
			File.WriteAllText("out.pdf", "an older export");

			report.Export(ReportPrintOptions.ExportFormat.PDF, "out.pdf");

			string text = File.ReadAllText("out.pdf");
			Assert.StartsWith("crREFPDF\n", text);
			Assert.Contains("Parameter Vendor = BOLT", text);
			// The added formula is joined to the template's selection with and, the template's
			// part in parentheses.
			Assert.Contains("Record selection: ({Vendor.Status} = 1) and {Vendor.Balance} > 0", text);
		}

		[Fact]
		public void ExportRefusesAMissingDataFile()
		{
			File.Delete("Invoice.AP");
			Report report = Load();

			// The data file is checked before anything is written, so no output file is left.
			Assert.Equal("AP Invoice file not found.\r\nInvoice.AP",
				Assert.Throws<ReportException>(() => report.Export(ReportPrintOptions.ExportFormat.TEXT, "out.txt")).Message);
			Assert.False(File.Exists("out.txt"));
		}

		[Fact]
		public void PreviewShowsTheReportInTheViewer()
		{
			Report report = Load();
			string shown = null;
			// The timer ticks on the message loop that runs while Preview shows the viewer. It is
			// stopped before Close so a later tick can't act again.
			Timer timer = new Timer { Interval = 200 };
			timer.Tick += (s, e) =>
			{
				ReportViewer viewer = Application.OpenForms.OfType<ReportViewer>().FirstOrDefault(f => f.Visible);
				if (viewer != null)
				{
					timer.Stop();
					shown = viewer.CrystalViewerControl().Text;
					viewer.Close();
				}
			};
			timer.Start();

			report.Preview();

			Assert.Contains("Report: Vendor List", shown);
			Assert.Contains("Subreport Invoices", report.ReportViewer.CrystalViewerControl().Text);
			// ReportViewer returns the same viewer each time.
			Assert.Same(report.ReportViewer, report.ReportViewer);
		}

		[Fact]
		public void DisposeClosesTheReportAndItsViewer()
		{
			Report report = Load();
			ReportViewer viewer = report.ReportViewer;

			report.Dispose();

			Assert.False(report.Document.IsLoaded);
			Assert.True(viewer.IsDisposed);
			// A second Dispose must not throw.
			report.Dispose();
		}
	}
}
