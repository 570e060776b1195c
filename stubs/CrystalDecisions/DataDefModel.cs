// Stand-in for the report engine's data definition model (the real engine, a renderer with a
// native runtime, can't be had). These objects are the one model of a loaded report: the Engine
// view (CrystalDecisions.CrystalReports.Engine) reads and changes the same objects in place.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CrystalDecisions.ReportAppServer.DataDefModel
{
	public enum CrFieldValueTypeEnum
	{
		crFieldValueTypeBooleanField,
		crFieldValueTypeCurrencyField,
		crFieldValueTypeDateField,
		crFieldValueTypeDateTimeField,
		crFieldValueTypeNumberField,
		crFieldValueTypeStringField,
		crFieldValueTypeTimeField
	}

	public enum CrParameterValueRangeKindEnum
	{
		crParameterValueRangeKindDiscrete,
		crParameterValueRangeKindRange
	}

	public enum CrRangeValueBoundTypeEnum
	{
		crRangeValueBoundTypeNoBound,
		crRangeValueBoundTypeInclusive
	}

	public enum CeLocale
	{
		ceLocaleUserDefault
	}

	[Flags]
	public enum ParameterFieldUsage
	{
		ParameterIsCurrentValue = 2
	}

	[Flags]
	public enum ParameterFieldUsage2
	{
		UsedInReport = 1
	}

	public enum CrConnectionInfoKindEnum
	{
		crConnectionInfoKindCRQE
	}

	public class DataDefinition
	{
		public Fields FormulaFields { get; } = new Fields();

		public Fields ParameterFields { get; } = new Fields();
	}

	public class Field
	{
		public string Name { get; set; }
	}

	public class Fields : List<Field>
	{
		public Field FindField(string name)
		{
			return Find(f => f.Name == name);
		}

		/// <summary>
		/// The index of the named field, -1 when there is none.
		/// </summary>
		public int Find(string name)
		{
			return FindIndex(f => f.Name == name);
		}
	}

	public class FormulaField : Field
	{
		public string Text { get; set; }

		public FormulaField Clone(bool deep)
		{
			return (FormulaField)MemberwiseClone();
		}
	}

	public class ParameterField : Field
	{
		public int Usage { get; set; }

		public string Description { get; set; }

		public CrFieldValueTypeEnum Type { get; set; }

		public CrParameterValueRangeKindEnum ValueRangeKind { get; set; }

		public Values CurrentValues { get; } = new Values();

		public Values DefaultValues { get; } = new Values();

		public bool AllowCustomCurrentValues { get; set; }

		public bool AllowNullValue { get; set; }

		public bool AllowMultiValue { get; set; }

		public int Length { get; set; }

		public Value MinimumValue { get; set; }

		public Value MaximumValue { get; set; }

		/// <summary>
		/// A value of this parameter's kind, converted to its value type; a value of the other kind
		/// or one that does not convert throws.
		/// </summary>
		internal Value MakeValue(object value)
		{
			ParameterFieldRangeValue range = value as ParameterFieldRangeValue;
			if ((range != null) != (ValueRangeKind == CrParameterValueRangeKindEnum.crParameterValueRangeKindRange))
			{
				throw new ArgumentException("Parameter " + Name + " does not take a value of that kind.");
			}
			if (range == null)
			{
				return new ParameterFieldDiscreteValue { Value = Convert(value) };
			}
			return new ParameterFieldRangeValueClass
			{
				BeginValue = Convert(range.BeginValue),
				EndValue = Convert(range.EndValue),
				LowerBoundType = range.LowerBoundType,
				UpperBoundType = range.UpperBoundType
			};
		}

		internal object Convert(object value)
		{
			if (value == null)
			{
				return null;
			}
			CultureInfo culture = CultureInfo.InvariantCulture;
			switch (Type)
			{
				case CrFieldValueTypeEnum.crFieldValueTypeBooleanField:
					return System.Convert.ToBoolean(value, culture);
				case CrFieldValueTypeEnum.crFieldValueTypeCurrencyField:
					return System.Convert.ToDecimal(value, culture);
				case CrFieldValueTypeEnum.crFieldValueTypeNumberField:
					return System.Convert.ToDouble(value, culture);
				case CrFieldValueTypeEnum.crFieldValueTypeStringField:
					return System.Convert.ToString(value, culture);
				default:
					return System.Convert.ToDateTime(value, culture);
			}
		}
	}

	public class Values : List<Value>
	{
	}

	public abstract class Value
	{
		/// <summary>
		/// The value as text in the user's culture.
		/// </summary>
		public abstract string DisplayText(CeLocale locale);
	}

	public class ParameterFieldDiscreteValue : Value
	{
		public object Value { get; set; }

		public override string DisplayText(CeLocale locale)
		{
			return System.Convert.ToString(Value, CultureInfo.CurrentCulture);
		}
	}

	public class ParameterFieldRangeValue : Value
	{
		public object BeginValue { get; set; }

		public object EndValue { get; set; }

		public CrRangeValueBoundTypeEnum LowerBoundType { get; set; }

		public CrRangeValueBoundTypeEnum UpperBoundType { get; set; }

		public override string DisplayText(CeLocale locale)
		{
			return System.Convert.ToString(BeginValue, CultureInfo.CurrentCulture) + ".." + System.Convert.ToString(EndValue, CultureInfo.CurrentCulture);
		}
	}

	public class ParameterFieldRangeValueClass : ParameterFieldRangeValue
	{
	}

	public class Database
	{
		public Tables Tables { get; } = new Tables();
	}

	public class Tables : List<Table>
	{
		/// <summary>
		/// Moves a table of this collection, in place, to the new table's names and connection; the
		/// new connection's attributes are laid over the old ones.
		/// </summary>
		internal void SetLocation(ISCRTable oldTable, ISCRTable newTable)
		{
			Table table = this.Single(t => ReferenceEquals(t, oldTable));
			ConnectionInfo connection = newTable.ConnectionInfo;
			table.Name = newTable.Name;
			table.Alias = newTable.Alias;
			table.QualifiedName = newTable.QualifiedName;
			table.ConnectionInfo.UserName = connection.UserName;
			table.ConnectionInfo.Password = connection.Password;
			table.ConnectionInfo.Kind = connection.Kind;
			foreach (KeyValuePair<string, object> attribute in connection.Attributes.ToList())
			{
				table.ConnectionInfo.Attributes[attribute.Key] = attribute.Value;
			}
		}
	}

	public interface ISCRTable
	{
		string Name { get; set; }

		string Alias { get; set; }

		string QualifiedName { get; set; }

		ConnectionInfo ConnectionInfo { get; set; }
	}

	public class Table : ISCRTable
	{
		private CrystalReports.Engine.Table _engineTable;

		public string Name { get; set; }

		public string Alias { get; set; }

		public string QualifiedName { get; set; }

		public ConnectionInfo ConnectionInfo { get; set; } = new ConnectionInfo();

		public virtual string ClassName
		{
			get { return "CrystalReports.Table"; }
		}

		public Table Clone(bool deep)
		{
			Table table = (Table)MemberwiseClone();
			table._engineTable = null;
			table.ConnectionInfo = new ConnectionInfo
			{
				UserName = ConnectionInfo.UserName,
				Password = ConnectionInfo.Password,
				Kind = ConnectionInfo.Kind,
				Attributes = ConnectionInfo.Attributes.Clone(deep)
			};
			return table;
		}

		/// <summary>
		/// The Engine view of this table, one for the life of the table.
		/// </summary>
		internal CrystalReports.Engine.Table EngineTable
		{
			get { return _engineTable ?? (_engineTable = new CrystalReports.Engine.Table(this)); }
		}
	}

	public class CommandTable : Table
	{
		public override string ClassName
		{
			get { return "CrystalReports.CommandTable"; }
		}
	}

	/// <summary>
	/// The attributes "QE_ServerDescription", "QE_DatabaseName" and "Database DLL" are the server,
	/// database and driver that the Engine view shows.
	/// </summary>
	public class ConnectionInfo
	{
		public string UserName { get; set; }

		public string Password { get; set; }

		public CrConnectionInfoKindEnum Kind { get; set; }

		public PropertyBag Attributes { get; set; } = new PropertyBag();
	}

	public class PropertyBag : Dictionary<string, object>
	{
		/// <summary>
		/// Null for a name that is not in the bag.
		/// </summary>
		public new object this[string name]
		{
			get
			{
				object value;
				return TryGetValue(name, out value) ? value : null;
			}
			set { base[name] = value; }
		}

		public PropertyBag Clone(bool deep)
		{
			PropertyBag bag = new PropertyBag();
			foreach (KeyValuePair<string, object> item in this)
			{
				PropertyBag inner = item.Value as PropertyBag;
				bag.Add(item.Key, deep && inner != null ? inner.Clone(true) : item.Value);
			}
			return bag;
		}
	}
}
