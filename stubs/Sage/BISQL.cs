// Stand-in for SQL Server and the larger program's Sage.BISQL catalogue of company databases (not
// to be had here): the database of a data folder is that folder's own name, and the server lists
// the files of the folder that a database came from.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Sage.SQL;

namespace Sage.SQL
{
	public class Server : IDisposable
	{
		internal Server(string name)
		{
			Name = name;
		}

		internal string Name { get; }

		/// <summary>
		/// The data folder of each database this server resolved.
		/// </summary>
		internal Dictionary<string, string> DataFolders { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public void Dispose()
		{
			DataFolders.Clear();
		}
	}
}

namespace Sage.BISQL
{
	public static class Reporting
	{
		public static SqlConnectionStringBuilder GetConnectionInformation_NoCache_AnyUser(string server, string dataFolder, string userName, string password)
		{
			SqlConnectionStringBuilder builder = GetConnectionInformation_NoCache(new Server(server), dataFolder);
			if (builder != null)
			{
				builder.UserID = userName;
				builder.Password = password;
			}
			return builder;
		}

		/// <summary>
		/// Null for a data folder that does not exist.
		/// </summary>
		public static SqlConnectionStringBuilder GetConnectionInformation_NoCache(Server server, string dataFolder)
		{
			if (!Directory.Exists(dataFolder))
			{
				return null;
			}
			string database = new DirectoryInfo(dataFolder).Name;
			server.DataFolders[database] = dataFolder;
			return new SqlConnectionStringBuilder { DataSource = server.Name, InitialCatalog = database };
		}
	}

	public class NamedFileWithDefault
	{
		public string FileName { get; set; }
	}

	public static class Table_Source_Extensions
	{
		/// <summary>
		/// The files of the database's folder with the extension, kept to the default names (file
		/// names without extension, any case) when any are given.
		/// </summary>
		public static IEnumerable<NamedFileWithDefault> GetNamedFilesByExtensionAndDefaultNames(this Server server, string database, string extension, params string[] defaultNames)
		{
			return Directory.GetFiles(server.DataFolders[database])
				.Where(f => string.Equals(Path.GetExtension(f), "." + extension, StringComparison.OrdinalIgnoreCase))
				.Where(f => defaultNames == null || defaultNames.Length == 0 || defaultNames.Contains(Path.GetFileNameWithoutExtension(f), StringComparer.OrdinalIgnoreCase))
				.Select(f => new NamedFileWithDefault { FileName = Path.GetFileName(f) })
				.ToList();
		}
	}
}

namespace Sage.BISQL.SecuredAccounts
{
	public static class SecuredAccountManager
	{
		public static Server GetServerForRemotePrint(string instance)
		{
			return new Server(instance);
		}
	}
}
