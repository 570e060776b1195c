// Stand-in for the larger program's Sage.Data and Sage.Data.CRE (not in this repository): the
// description modes, the DBQ hand-off to the ODBC driver and the session with its sign-in stand-in.
using System;
using System.IO;

namespace Sage.Data
{
	public enum DescriptionModeEnum
	{
		Standard,
		Dictionary,
		Custom,
		Unknown
	}

	/// <summary>
	/// Hands the data folder, description mode and keep-files-open flag to the ODBC driver through a
	/// temporary file whose path is the DBQ.
	/// </summary>
	public class DbqCrystalData : IDisposable
	{
		private string _file;

		public string DataFolder { get; set; }

		public DescriptionModeEnum DescriptionMode { get; set; }

		public bool KeepFilesOpen { get; set; }

		public string Send()
		{
			_file = Path.GetTempFileName();
			File.WriteAllLines(_file, new[] { "DataFolder=" + DataFolder, "DescriptionMode=" + DescriptionMode, "KeepFilesOpen=" + KeepFilesOpen });
			return _file;
		}

		public void Dispose()
		{
			if (_file != null)
			{
				File.Delete(_file);
				_file = null;
			}
		}
	}
}

namespace Sage.Data.CRE
{
	public class CRESession
	{
		public string UserName { get; set; }

		public string Password { get; set; }
	}

	public static class ConnectionProvider
	{
		/// <summary>
		/// Plain sign-in stand-in: the session gets the current system user and an empty password.
		/// </summary>
		public static void EstablishCoreConnection(CRESession session)
		{
			session.UserName = Environment.UserName;
			session.Password = string.Empty;
		}
	}
}
