using System;
using CrystalDecisions.CrystalReports.Engine;

namespace Sage.Business.Reporting
{
	/// <summary>
	/// Reads and writes the report's control formulas; every setter silently does nothing when the
	/// formula is missing.
	/// </summary>
	public class tsFormulas
	{
		/// <summary>
		/// Set the tsDataFolder formula for all reports
		/// </summary>
		/// <param name="docs"></param>
		/// <param name="dataFolder"></param>
		public static void tsDataFolder(ReportDocumentCollection docs, string dataFolder)
		{
			foreach (ReportDocument doc in docs)
			{
				tsDataFolder(doc, dataFolder);
			}
		}

		/// <summary>
		/// Set the tsDataFolder formula for a specific report
		/// </summary>
		public static void tsDataFolder(ReportDocument doc, string dataFolder)
		{
			try
			{
				// The value is wrapped in double quotes to form a string literal; a value that
				// itself holds a quote is not escaped.
				doc.DataDefinition.FormulaFields["tsDataFolder"].Text = 
					string.Format("\"{0}\"", dataFolder);
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Set the overall SQL Server name for all reports
		/// </summary>
		public static void tsSQLServerName(ReportDocumentCollection docs, string serverName)
		{
			foreach (ReportDocument doc in docs)
			{
				tsSQLServerName(doc, serverName);
			}
		}

		/// <summary>
		/// Set the overall SQL Server name for a specific report
		/// </summary>
		public static void tsSQLServerName(ReportDocument doc, string serverName)
		{
			try
			{
				doc.DataDefinition.FormulaFields["tsSQLServer"].Text = 
					string.Format("\"{0}\"", serverName);
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Set the overall Database name for all reports
		/// </summary>
		public static void tsSQLDatabaseName(ReportDocumentCollection docs, string databaseName)
		{
			foreach (ReportDocument doc in docs)
			{
				tsSQLDatabaseName(doc, databaseName);
			}
		}

		/// <summary>
		/// Set the overall Database name for a specific report
		/// </summary>
		public static void tsSQLDatabaseName(ReportDocument doc, string databaseName)
		{
			try
			{
				doc.DataDefinition.FormulaFields["tsSQLDatabase"].Text = 
					string.Format("\"{0}\"", databaseName);
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Returns the report DescriptionMode as defined by a formula in the given document.
		/// The formula MUST be associated with the server running the report logic.
		/// </summary>
		public static Sage.Data.DescriptionModeEnum tsDesignMode(ReportDocument doc)
		{
			try
			{
				// A missing formula throws and lands in the catch, giving Unknown.
				string formula = doc.DataDefinition.FormulaFields["tsDesignMode"].Text;
				char[] trimChars = {'\"',' ','\r','\n','\t'};
				// Surrounding quotes and whitespace are removed, so "\"Dictionary\"\r\n" matches
				// Dictionary, ignoring case.
				formula = formula.Trim(trimChars);
				if (String.Compare(formula, "SDesc", true) == 0)
				{
					return Sage.Data.DescriptionModeEnum.Standard;
				}
				else if (String.Compare(formula, "Dictionary", true) == 0)
				{
					return Sage.Data.DescriptionModeEnum.Dictionary;
				}
				else
				{
					// Any other text, including an empty formula, counts as Custom.
					return Sage.Data.DescriptionModeEnum.Custom;
				}
			}
			catch (Exception)
			{
				//Field is not there - older report style.
				return Sage.Data.DescriptionModeEnum.Unknown;
			}
		}

		/// <summary>
		/// Sets the desktop id formula in the report.
		/// </summary>
		public static void tsDesktopId(ReportDocument doc, string desktopId)
		{
			try
			{
				doc.DataDefinition.FormulaFields["tsDesktopId"].Text = 
					string.Format("\"{0}\"", desktopId );
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Gets the name of the app as defined by tsApp.
		/// </summary>
		public static string tsApp(ReportDocument doc)
		{
			try
			{
				// A missing formula yields an empty string, the same result as an empty one.
				string app = doc.DataDefinition.FormulaFields["tsApp"].Text;
				char[] trimChars = {'\"',' ','\r','\n','\t'};
				app = app.Trim(trimChars);
				return app;
			}
			catch (Exception)
			{
				//Field is not there - older report style.
				return string.Empty;
			}
		}
	}

}
