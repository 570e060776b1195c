/*
 * Writes the reporting library's log events through one ETW event source. Callers reach the single
 * instance through Log and call Error, Informational, Performance or Warning. Each of these passes
 * its strings, plus a duration for Performance, to WriteEvent with a fixed event id, level and
 * keyword.
 */
using System;
using System.Diagnostics.Tracing;

namespace Sage.Business.Reporting.Logging
{
	/// <summary>
	/// EventBase class deriving from EventSource used to implement an ETW manifest based 
	/// EventProvider.
	/// </summary>
	public class ReportingEventSource : EventSource
	{
		/// <summary>
		/// Lazy defers construction until Log is first read, and it builds only one instance even
		/// when several threads read Log at once.
		/// </summary>
		private static readonly Lazy<ReportingEventSource> log =
			new Lazy<ReportingEventSource>(() => new ReportingEventSource());

		public static ReportingEventSource Log { get { return ReportingEventSource.log.Value; } }

		private ReportingEventSource() { }

		#region EventTasks
		public static class Tasks
		{
			public const EventTask AdditionalInfoTask = (EventTask) 1;
		}
		#endregion

		#region EventIds

		private static class EventId
		{
			/// <summary>
			/// Event ids count up from 100, so Error is 100 and Warning is 103. Each method must
			/// pass the same id to WriteEvent that its Event attribute declares.
			/// </summary>
			private const int Base = 100;

			public const int Error = Base;
			public const int Diagnostic = Base + 1;
			public const int Performance = Base + 2;
			public const int Warning = Base + 3;
		}

		#endregion

		#region Keywords
		public static class Keywords
		{
			/// <summary>
			/// Each keyword is a single bit, so listeners can combine keywords as flags. Warning
			/// events carry the Diagnostic keyword, so a listener filtering on Diagnostic receives
			/// both informational and warning events.
			/// </summary>
			public const EventKeywords Diagnostic = (EventKeywords)1;
			public const EventKeywords Performance = (EventKeywords)2;
			public const EventKeywords Error = (EventKeywords)4;
			public const EventKeywords Warning = (EventKeywords)8;
		}
		#endregion

		#region Messages

		private static class Messages
		{
			public const string Error = "Error";
			public const string Diagnostic = "Diagnostic";
			public const string Performance = "Performance";
			public const string Warning = "Warning";

		}

		#endregion

		#region Event Records

		[Event(EventId.Error, Message = Messages.Error, Level = EventLevel.Error, 
			Keywords = Keywords.Error)]
		public void Error(string className, string methodName,
								string message)
		{
			base.WriteEvent(EventId.Error, className, methodName, message);
		}

		[Event(EventId.Diagnostic, Message = Messages.Diagnostic,
			Level = EventLevel.Informational, Keywords = Keywords.Diagnostic)]
		public void Informational( string className,
				string methodName, string message)
		{
			base.WriteEvent(EventId.Diagnostic, className, methodName, message);
		}

		[Event(EventId.Performance, Message = Messages.Performance,
			Level = EventLevel.Informational, Keywords = Keywords.Performance)]
		public void Performance( string className,
				string methodName, string message, double milliseconds)
		{
			// The trailing double does not fit any of EventSource's typed WriteEvent overloads, so
			// this call goes through the params object array overload.
			base.WriteEvent(EventId.Performance, className, methodName, message, milliseconds);
		}

		[Event(EventId.Warning, Message = Messages.Warning,
			Level = EventLevel.Warning, Keywords = Keywords.Diagnostic)]
		public void Warning(string className,
				string methodName, string message)
		{
			base.WriteEvent(EventId.Warning, className, methodName, message);
		}

		#endregion
	}
}
