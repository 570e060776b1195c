// Stand-in for the larger program's Sage.AOF working set (not in this repository): named values
// kept per thread, where a calling program hands in its session.
using System.Collections.Generic;

namespace Sage.AOF
{
	public enum WorkingSetScope
	{
		ThreadLocal
	}

	public static class Constants
	{
		public const string Session = "Session";
	}

	public class WorkingSet
	{
		[System.ThreadStatic]
		private static Dictionary<string, object> s_values;

		private static Dictionary<string, object> Values
		{
			get { return s_values ?? (s_values = new Dictionary<string, object>()); }
		}

		public bool Contains(string key)
		{
			return Values.ContainsKey(key);
		}

		public object GetValue(string key, WorkingSetScope scope)
		{
			return Values[key];
		}

		public void SetValue(string key, object value, WorkingSetScope scope)
		{
			Values[key] = value;
		}
	}
}
