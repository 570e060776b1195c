using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.ReportAppServer.ReportDefModel;
using CrystalDecisions.ReportAppServer.Controllers;

namespace Sage.Business.Reporting
{
	/// <summary>
	/// This class permits the user to control the print options for the report.
	/// 
	/// Notes:
	/// Use the ExportHelper to actually export the report to external format file.
	/// </summary>
	public class ReportPrintOptions 
	{
		public enum ExportFormat
		{
			EXCEL,
			TEXT,
			RTF,
			WORD,
			HTML,
			PDF,
			XLSX
		};

		private ISCDReportClientDocument _parent;
		// conversion into 1/20th Point
		private const int i_2_twip = 1440;

        /// <summary>
		/// This is an internal constructor that cannot be accessed outside
		/// this solution; it is used by the Report class.
		/// </summary>
		/// <param name="parent">Current client document that has been opened.</param>
		internal ReportPrintOptions( ISCDReportClientDocument parent ) : base()
		{
			_parent = parent;                    
		}
        
		/// <summary>
		/// Retrieve the document margins in units of inches.
		/// </summary>
		/// <param name="top">Length of top margin</param>
		/// <param name="bottom">Length of bottom margin</param>
		/// <param name="left">Length of left margin</param>
		/// <param name="right">Length of right margin</param>
		public void GetPageMargins( out double top, out double bottom, out double left, out double right )
		{
			PrintOptions outOptions = _parent.PrintOutputController.GetPrintOptions();
            
			top = (double)outOptions.PageMargins.Top / i_2_twip;
			bottom = (double)outOptions.PageMargins.Bottom / i_2_twip;
			left = (double)outOptions.PageMargins.Left / i_2_twip;
			right = (double)outOptions.PageMargins.Right / i_2_twip;
		}

		/// <summary>
		/// Set the document margins in units of inches.
		/// </summary>
		/// <param name="top">Desired top margin length</param>
		/// <param name="bottom">Desired bottom margin length</param>
		/// <param name="left">Desired left margin length</param>
		/// <param name="right">Desired right margin length</param>
		public void SetPageMargins( double top, double bottom, double left, double right )
		{
			// Each margin is rounded to the nearest twip, so 0.7 inch is 1008 twips, although
			// 0.7 * 1440 lands just below 1008 in floating point.
			int twiptop = (int)System.Math.Round(top * i_2_twip);
			int twipbottom = (int)System.Math.Round(bottom * i_2_twip);
			int twipleft = (int)System.Math.Round(left * i_2_twip);
			int twipright = (int)System.Math.Round(right * i_2_twip);
           
			// The controller takes the margins in left, right, top, bottom order, unlike this
			// method's top, bottom, left, right.
			_parent.PrintOutputController.ModifyPageMargins( twipleft, twipright, twiptop, twipbottom );
		}

        /// <summary>
		/// Modifies printer details during printing.
		/// </summary>
		/// <param name="name">New printer name</param>
		/// <param name="port">Port to use</param>
		/// <param name="driver">Driver to use</param>
		public void SetPrinter( string name, string port, string driver )
		{
			// The printer name is set on its own first, then again inside a cloned copy of the
			// print options together with driver and port, which are applied as a whole by
			// ModifyPrintOptions.
			_parent.PrintOutputController.ModifyPrinterName( name );

			PrintOptions printOutputOptions = _parent.PrintOutputController.GetPrintOptions().Clone( true );                                             
			printOutputOptions.DriverName = driver;       
			printOutputOptions.PortName = port;
			printOutputOptions.PrinterName = name;
			_parent.PrintOutputController.ModifyPrintOptions( printOutputOptions );
		               
		}
	}
}
