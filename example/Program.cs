/*
 * Loads a report file, applies name=value or name=start..end parameter settings, configures its
 * data in the data folder with a user and password, exports it in a format picked by the output
 * file's extension and, with --preview, shows it. Run returns 0 on success, 2 for too few
 * arguments and 1 when loading fails, and Main also gives 1 for a ReportException or
 * ApplicationException.
 */
using System;
using System.IO;
using System.Linq;
using Sage.Business.Reporting;

namespace Example
{
	/// <summary>
	/// The calling program's part: load a report, set its parameters, configure its data, export it
	/// and, with --preview, show it.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			try
			{
				return Run(args);
			}
			catch (Exception e) when (e is ReportException || e is ApplicationException)
			{
				// The library refused what it was given.
				Console.Error.WriteLine(e.Message);
				return 1;
			}
		}

		private static int Run(string[] args)
		{
			bool preview = args.Contains("--preview");
			// The flag may stand anywhere, so it is dropped before the positional arguments are
			// counted and indexed.
			args = args.Where(a => a != "--preview").ToArray();
			if (args.Length < 5)
			{
				Console.Error.WriteLine("usage: Example.exe reportFile dataFolder user password outputFile [name=value | name=start..end ...] [--preview]");
				return 2;
			}
			// Paths are made absolute before the current directory changes, so relative ones still
			// name the files they named at start.
			string reportFile = Path.GetFullPath(args[0]);
			string dataFolder = Path.GetFullPath(args[1]);
			string outputFile = Path.GetFullPath(args[4]);
			// A calling program works in its data folder.
			Directory.SetCurrentDirectory(dataFolder);

			using (Report report = new Report())
			{
				if (!report.Load(reportFile))
				{
					Console.Error.WriteLine("Cannot load " + reportFile);
					return 1;
				}
				Console.WriteLine("Loaded report " + report.Document.Name + " from " + reportFile);

				foreach (string setting in args.Skip(5))
				{
					// Splitting into at most two parts keeps later '=' signs in the value:
					// Title=a=b gives name Title and value a=b.
					string[] parts = setting.Split(new[] { '=' }, 2);
					// For Amount=10..20 the first '..' is at index 2, so the range runs from 10 to
					// 20.
					int range = parts[1].IndexOf("..", StringComparison.Ordinal);
					if (range >= 0)
					{
						report.Parameters.SetParameterRange(parts[0], parts[1].Substring(0, range), parts[1].Substring(range + 2));
					}
					else
					{
						report.Parameters.SetParameterValue(parts[0], parts[1]);
					}
					Console.WriteLine("Set parameter " + setting);
				}

				report.Configure(dataFolder, args[2], args[3]);
				Console.WriteLine("Configured its data in " + dataFolder);

				ReportPrintOptions.ExportFormat format;
				// Matching ignores case, and any other extension, or none, exports as text.
				switch (Path.GetExtension(outputFile).ToLowerInvariant())
				{
					case ".pdf": format = ReportPrintOptions.ExportFormat.PDF; break;
					case ".rtf": format = ReportPrintOptions.ExportFormat.RTF; break;
					case ".doc": format = ReportPrintOptions.ExportFormat.WORD; break;
					case ".htm":
					case ".html": format = ReportPrintOptions.ExportFormat.HTML; break;
					case ".xls": format = ReportPrintOptions.ExportFormat.EXCEL; break;
					case ".xlsx": format = ReportPrintOptions.ExportFormat.XLSX; break;
					default: format = ReportPrintOptions.ExportFormat.TEXT; break;
				}
				report.Export(format, outputFile);
				Console.WriteLine("Exported it as " + format + " to " + outputFile);

				if (preview)
				{
					report.Preview();
				}
			}
			return 0;
		}
	}
}
