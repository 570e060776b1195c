// Stand-in for the larger program's Sage.Business.CRE data file opener (not in this repository):
// it opens the data file as a plain file and reports what it found.
using System;
using System.IO;

namespace Sage.Business.CRE
{
	public enum PervasiveFileOpenerStatus
	{
		Ahead,
		NotFoundWhenLookingForAsk,
		NotFoundWhenNotRequiredForAsk,
		FileInUse,
		FileMayBeCorrupt,
		FileIsIncompatible,
		FileAccessIsRestricted
	}

	public class PervasiveFileOpener
	{
		private readonly bool _readOnly;

		public PervasiveFileOpener(bool readOnly)
		{
			_readOnly = readOnly;
		}

		/// <summary>
		/// A relative name is taken in the current directory, the program's data folder. The file
		/// is opened for this caller alone, so a file that another holds open is in use, and an
		/// empty one may be corrupt.
		/// </summary>
		public PervasiveFileOpenerStatus OpenDataFile(string fileName, bool notRequired)
		{
			try
			{
				using (FileStream stream = File.Open(fileName, FileMode.Open, _readOnly ? FileAccess.Read : FileAccess.ReadWrite, FileShare.None))
				{
					return stream.Length == 0 ? PervasiveFileOpenerStatus.FileMayBeCorrupt : PervasiveFileOpenerStatus.Ahead;
				}
			}
			catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
			{
				return notRequired ? PervasiveFileOpenerStatus.NotFoundWhenNotRequiredForAsk : PervasiveFileOpenerStatus.NotFoundWhenLookingForAsk;
			}
			catch (UnauthorizedAccessException)
			{
				return PervasiveFileOpenerStatus.FileAccessIsRestricted;
			}
			catch (IOException)
			{
				return PervasiveFileOpenerStatus.FileInUse;
			}
		}
	}
}
