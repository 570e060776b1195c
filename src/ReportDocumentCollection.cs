using System;
using System.Collections;
using CrystalDecisions.CrystalReports.Engine;
using Sage.Business.Reporting;

namespace Sage.Business.Reporting
{
	/// <summary>
	/// Read-only list of a report and the subreports placed directly on its main report, with the
	/// main report always at index 0.
	/// </summary>
	public class ReportDocumentCollection:System.Collections.ReadOnlyCollectionBase
	{

		public ReportDocumentCollection(ReportDocument doc)
		{
			// The main report goes in first, so index 0 is always the document passed in.
			InnerList.Add(doc);
			foreach (ReportObject obj in doc.ReportDefinition.ReportObjects)
			{
				SubreportObject subObj = obj as SubreportObject;
				if (subObj != null)
				{
					// Only subreport objects on the main report's own definition are opened; a
					// subreport nested inside another subreport is not reached.
					InnerList.Add(subObj.OpenSubreport(subObj.SubreportName));
				}
			}
		}

		/// <summary>
		/// Access a ReportDocument by index.
		/// </summary>
		public ReportDocument this[int index]
		{
			get
			{
				return (ReportDocument) InnerList[index];
			}
		}

		/// <summary>
		/// Returns the location of a given ReportDocument within
		/// the collection.
		/// </summary>
		public int IndexOf(ReportDocument doc)
		{
			return InnerList.IndexOf(doc);
		}

		/// <summary>
		/// Checks whether the given ReportDocument lives in the
		/// collection.
		/// </summary>
		public bool Contains(ReportDocument doc)
		{
			return InnerList.Contains(doc);
		}
	}
}
