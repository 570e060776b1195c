// Stand-in for the report engine's shared logon types (the real engine, a renderer with a native
// runtime, can't be had). A TableLogOnInfo is a copy of a table's logon that
// Engine.Table.ApplyLogOnInfo writes back.
using CrystalDecisions.ReportAppServer.DataDefModel;
using RasConnectionInfo = CrystalDecisions.ReportAppServer.DataDefModel.ConnectionInfo;

namespace CrystalDecisions.Shared
{
	/// <summary>
	/// This stand-in keeps no event log, whatever the level.
	/// </summary>
	public enum EventLogLevel
	{
		Off
	}

	public class TableLogOnInfo
	{
		public TableLogOnInfo() : this(new RasConnectionInfo())
		{
		}

		internal TableLogOnInfo(RasConnectionInfo connection)
		{
			ConnectionInfo = new ConnectionInfo(connection);
		}

		public ConnectionInfo ConnectionInfo { get; }
	}

	public class ConnectionInfo
	{
		internal ConnectionInfo(RasConnectionInfo connection)
		{
			ServerName = connection.Attributes["QE_ServerDescription"] as string;
			DatabaseName = connection.Attributes["QE_DatabaseName"] as string;
			UserID = connection.UserName;
			Password = connection.Password;
			IntegratedSecurity = (LogonProperties(connection)["Integrated Security"] as bool?) ?? false;
			Attributes = new DbConnectionAttributes(connection.Attributes);
		}

		public string ServerName { get; set; }

		public string DatabaseName { get; set; }

		public string UserID { get; set; }

		public string Password { get; set; }

		public bool IntegratedSecurity { get; set; }

		public DbConnectionAttributes Attributes { get; }

		internal void ApplyTo(RasConnectionInfo connection)
		{
			connection.Attributes["QE_ServerDescription"] = ServerName;
			connection.Attributes["QE_DatabaseName"] = DatabaseName;
			connection.UserName = UserID;
			connection.Password = Password;
			LogonProperties(connection)["Integrated Security"] = IntegratedSecurity;
		}

		private static PropertyBag LogonProperties(RasConnectionInfo connection)
		{
			PropertyBag bag = connection.Attributes["QE_LogonProperties"] as PropertyBag;
			if (bag == null)
			{
				connection.Attributes["QE_LogonProperties"] = bag = new PropertyBag();
			}
			return bag;
		}
	}

	public class DbConnectionAttributes
	{
		internal DbConnectionAttributes(PropertyBag attributes)
		{
			Collection = new NameValuePairs2(attributes);
		}

		public NameValuePairs2 Collection { get; }
	}

	public class NameValuePairs2
	{
		private readonly PropertyBag _attributes;

		internal NameValuePairs2(PropertyBag attributes)
		{
			_attributes = attributes;
		}

		/// <summary>
		/// Null when the connection has no attribute of that name.
		/// </summary>
		public NameValuePair2 LookupNameValuePair(string name)
		{
			return _attributes.ContainsKey(name) ? new NameValuePair2(_attributes[name]) : null;
		}
	}

	public class NameValuePair2
	{
		internal NameValuePair2(object value)
		{
			Value = value;
		}

		public object Value { get; }
	}
}
