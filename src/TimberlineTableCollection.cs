using System;
using System.Collections;
using CrystalDecisions.CrystalReports.Engine;

namespace Sage.Business.Reporting
{
	/// <summary>
	/// Provides access to main and subreports tables.
	/// Tables accessible via this collection might only include those associated
	/// with a Report object of type Timberline.
	/// </summary>
	public class TimberlineTableCollection : System.Collections.ReadOnlyCollectionBase
	{
		/// <summary>
		/// Collects, in document order, the tables of every report in docs whose server name is one
		/// of the three product ODBC data source names.
		/// </summary>
		public TimberlineTableCollection(ReportDocumentCollection docs)
		{
			foreach (ReportDocument doc in docs)
			{
				LoadTables(doc);
			}
		}

		void LoadTables(ReportDocument doc)
		{
			//loop through the tables in report document
			//and populate a list of tables derived from Timberline data sources
			foreach (Table t in doc.Database.Tables)
			{
				// Matching is exact and case-sensitive on the server (DSN) name; any other table
				// is left out.
				if (t.LogOnInfo.ConnectionInfo.ServerName == "Timberline Data Source" || 
					t.LogOnInfo.ConnectionInfo.ServerName == "Timberline SM Data" ||
					t.LogOnInfo.ConnectionInfo.ServerName == "Timberline SQL Data")
				{
					InnerList.Add(t);
				}
			}

		}

		/// <summary>
		/// Returns the DSN name used by the report's first table when it
		/// connects through ODBC.
		/// </summary>
		/// <param name="doc">A ReportDocument object</param>
		/// <returns></returns>
		public string ConnectionDSNName(ReportDocument doc)
		{
			// Returns an empty string when the report has no tables or its first table does not
			// use the ODBC driver DLL.
			string dllName = ConnectionDriverDLLName(doc);
			if (dllName == "crdb_odbc.dll")
				return doc.Database.Tables[0].LogOnInfo.ConnectionInfo.ServerName;
			else
				return string.Empty;
		}

		/// <summary>
		/// get the DB type of the report, crdb_odbc for Timberline, otherwise you don't have this second basedata
		/// defined as a data source in your report.
		/// </summary>
		/// <returns></returns>
		public string ConnectionDriverDLLName(ReportDocument doc)
		{
			// Only the first table is checked, so a report mixing drivers is judged by that table
			// alone.
			if (doc.Database.Tables.Count > 0)
			{
				CrystalDecisions.Shared.NameValuePair2 dllNameObj = doc.Database.Tables[0].LogOnInfo.ConnectionInfo.Attributes.Collection.LookupNameValuePair("Database DLL");
				// An empty string means the first table's connection has no "Database DLL"
				// attribute.
				string dllName = (dllNameObj == null) ? "" : (string) dllNameObj.Value;
				return dllName;
			}
			else
				return string.Empty;
		}

		/// <summary>
		/// Access a Table by index.
		/// </summary>
		public Table this[int index]
		{
			get
			{
				return (Table) InnerList[index];
			}
		}

		/// <summary>
		/// Returns the location of a given Table within
		/// the collection.
		/// </summary>
		public int IndexOf(Table t)
		{
			return InnerList.IndexOf(t);
		}

		/// <summary>
		/// Checks whether the given Table lives in the
		/// collection.
		/// </summary>
		public bool Contains(Table t)
		{
			return InnerList.Contains(t);
		}
	}

}
