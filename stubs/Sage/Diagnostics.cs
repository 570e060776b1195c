// Stand-in for the larger program's Sage.Diagnostics (not in this repository): argument checks
// and the event logger, which writes to System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace Sage.Diagnostics
{
	public enum MessageType
	{
		Error
	}

	public static class ArgumentValidator
	{
		/// <summary>
		/// Throws ArgumentOutOfRangeException, naming the argument and the caller, when value is
		/// below min or not below max.
		/// </summary>
		public static void ValidateIntegerRange(int value, string argumentName, string callerName, int min, int max)
		{
			if (value < min || value >= max)
			{
				throw new ArgumentOutOfRangeException(argumentName, value,
					string.Format("{0}: {1} must be at least {2} and less than {3}.", callerName, argumentName, min, max));
			}
		}
	}

	public static class EventLogger
	{
		/// <summary>
		/// Writes the message under its source to Trace as an error, the only message type there is.
		/// </summary>
		public static void WriteMessage(string source, string message, MessageType type)
		{
			Trace.TraceError("{0}: {1}", source, message);
		}
	}
}
