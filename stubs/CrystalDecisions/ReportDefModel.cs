// Stand-in for the report engine's report definition model and its exported document (the real
// engine, a renderer with a native runtime, can't be had).
using System.IO;

namespace CrystalDecisions.ReportAppServer.ReportDefModel
{
	public enum CrReportExportFormatEnum
	{
		crREFExcel97,
		crReFExceLongS,
		crREFHTML32,
		crREFWord,
		crREFPDF,
		crREFRTF,
		crREFText
	}

	/// <summary>
	/// Margins in twips.
	/// </summary>
	public struct PageMargins
	{
		public int Left;
		public int Right;
		public int Top;
		public int Bottom;
	}

	public class PrintOptions
	{
		public PageMargins PageMargins { get; set; }

		public string DriverName { get; set; }

		public string PortName { get; set; }

		public string PrinterName { get; set; }

		public PrintOptions Clone(bool deep)
		{
			return (PrintOptions)MemberwiseClone();
		}
	}
}

namespace CrystalDecisions.ReportAppServer.CommonObjectModel
{
	/// <summary>
	/// An exported report.
	/// </summary>
	public class ByteArray
	{
		private readonly byte[] _bytes;

		internal ByteArray(byte[] bytes)
		{
			_bytes = bytes;
		}

		/// <summary>
		/// Refuses an existing file unless overwriteExisting is set.
		/// </summary>
		public void Save(string filePath, bool overwriteExisting)
		{
			using (FileStream stream = new FileStream(filePath, overwriteExisting ? FileMode.Create : FileMode.CreateNew))
			{
				stream.Write(_bytes, 0, _bytes.Length);
			}
		}
	}
}
