// Stand-in for the report engine's Windows Forms viewer (the real engine, a renderer with a native
// runtime, can't be had): it shows its report source rendered as read-only text.
using System.Drawing;
using System.Windows.Forms;
using CrystalDecisions.ReportAppServer.ClientDoc;

namespace CrystalDecisions.Windows.Forms
{
	public class CrystalReportViewer : TextBox
	{
		private object _reportSource;

		public CrystalReportViewer()
		{
			Multiline = true;
			ReadOnly = true;
			WordWrap = false;
			ScrollBars = ScrollBars.Both;
			Font = new Font(FontFamily.GenericMonospace, 9f);
		}

		public int ActiveViewIndex { get; set; }

		public object ReportSource
		{
			get { return _reportSource; }
			set
			{
				_reportSource = value;
				Text = ((ReportModel)value)?.Render().Replace("\n", "\r\n");
				Select(0, 0);
			}
		}
	}
}
