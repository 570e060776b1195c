// Stand-in for the larger program's Sage.Configuration (not in this repository): its folder
// settings and the replicator's password store and data-folder value.
using System.Configuration;
using System.Data.SqlClient;
using System.IO;

namespace Sage.Configuration
{
	public static class Paths
	{
		public static class Accounting
		{
			/// <summary>
			/// The calling program's appSettings value MiscellaneousFolder.
			/// </summary>
			public static string MiscellaneousFolder
			{
				get { return ConfigurationManager.AppSettings["MiscellaneousFolder"]; }
			}
		}
	}

	public class Replicator
	{
		/// <summary>
		/// The password kept for the user in ReplicatorPasswords.txt (lines user=password) in the
		/// miscellaneous folder, empty when none. This plain store has no use for the key.
		/// </summary>
		public string GetPasswordForUser(string userName, string key)
		{
			string path = Path.Combine(Paths.Accounting.MiscellaneousFolder, "ReplicatorPasswords.txt");
			if (File.Exists(path))
			{
				foreach (string line in File.ReadAllLines(path))
				{
					if (line.StartsWith(userName + "="))
					{
						return line.Substring(userName.Length + 1);
					}
				}
			}
			return string.Empty;
		}

		public string BuildDataFolderValueWithConnectionInfo(string server, string database, string userName, string password)
		{
			return new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = database, UserID = userName, Password = password }.ConnectionString;
		}
	}
}
