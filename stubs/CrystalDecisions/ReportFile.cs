// Stand-in for the report engine's report file (the real binary format can't be had): the form of
// this stand-in's own plain XML report file, read into a ReportModel. README.md shows an example.
//
// <Report Name="" RecordSelection="">                      (a Subreport element holds the same)
//   <Print Printer="" Port="" Driver="" Left="" Right="" Top="" Bottom="" />   margins in twips
//   <Formula Name="">formula text</Formula>
//   <Parameter Name="" Prompt="" Type="String|Number|Currency|Boolean|Date|DateTime|Time"
//              Kind="Discrete|Range" InUse="true" AllowCustom="true" AllowNull="false"
//              AllowMulti="false" Length="0" Minimum="" Maximum="">
//     <Default>value</Default> or <Default Start="" End="" />   (Current likewise)
//   </Parameter>
//   <Table Name="" Alias="" QualifiedName="" Class="Table|Command" Server="" Database=""
//          Dll="crdb_odbc.dll" User="" />
//   <Subreport Name="">...</Subreport>
// </Report>
using System;
using System.Xml.Linq;
using CrystalDecisions.ReportAppServer.DataDefModel;
using CrystalDecisions.ReportAppServer.ReportDefModel;

namespace CrystalDecisions.ReportAppServer.ClientDoc
{
	internal static class ReportFile
	{
		internal static ReportModel Read(string fileName)
		{
			XElement root = XDocument.Load(fileName).Root;
			if (root.Name != "Report")
			{
				throw new FormatException("The root element is not Report.");
			}
			return ReadReport(root);
		}

		private static ReportModel ReadReport(XElement report)
		{
			ReportModel model = new ReportModel
			{
				Name = (string)report.Attribute("Name"),
				RecordSelectionFormula = (string)report.Attribute("RecordSelection") ?? ""
			};
			foreach (XElement element in report.Elements())
			{
				switch (element.Name.LocalName)
				{
					case "Print":
						model.PrintOptions = new PrintOptions
						{
							PrinterName = (string)element.Attribute("Printer"),
							PortName = (string)element.Attribute("Port"),
							DriverName = (string)element.Attribute("Driver"),
							PageMargins = new PageMargins
							{
								Left = (int?)element.Attribute("Left") ?? 0,
								Right = (int?)element.Attribute("Right") ?? 0,
								Top = (int?)element.Attribute("Top") ?? 0,
								Bottom = (int?)element.Attribute("Bottom") ?? 0
							}
						};
						break;
					case "Formula":
						model.DataDefinition.FormulaFields.Add(new FormulaField { Name = (string)element.Attribute("Name"), Text = element.Value });
						break;
					case "Parameter":
						model.DataDefinition.ParameterFields.Add(ReadParameter(element));
						break;
					case "Table":
						model.Database.Tables.Add(ReadTable(element));
						break;
					case "Subreport":
						model.Subreports.Add(ReadReport(element));
						break;
					default:
						throw new FormatException("Unknown element " + element.Name + ".");
				}
			}
			return model;
		}

		private static ParameterField ReadParameter(XElement element)
		{
			ParameterField parameter = new ParameterField
			{
				Name = (string)element.Attribute("Name"),
				Description = (string)element.Attribute("Prompt"),
				Type = (CrFieldValueTypeEnum)Enum.Parse(typeof(CrFieldValueTypeEnum), "crFieldValueType" + ((string)element.Attribute("Type") ?? "String") + "Field"),
				ValueRangeKind = (CrParameterValueRangeKindEnum)Enum.Parse(typeof(CrParameterValueRangeKindEnum), "crParameterValueRangeKind" + ((string)element.Attribute("Kind") ?? "Discrete")),
				Usage = ((bool?)element.Attribute("InUse") ?? true) ? (int)ParameterFieldUsage2.UsedInReport : 0,
				AllowCustomCurrentValues = (bool?)element.Attribute("AllowCustom") ?? true,
				AllowNullValue = (bool?)element.Attribute("AllowNull") ?? false,
				AllowMultiValue = (bool?)element.Attribute("AllowMulti") ?? false,
				Length = (int?)element.Attribute("Length") ?? 0
			};
			parameter.MinimumValue = ReadBound(parameter, element.Attribute("Minimum"));
			parameter.MaximumValue = ReadBound(parameter, element.Attribute("Maximum"));
			foreach (XElement value in element.Elements("Default"))
			{
				parameter.DefaultValues.Add(parameter.MakeValue(ReadValue(value)));
			}
			foreach (XElement value in element.Elements("Current"))
			{
				parameter.CurrentValues.Add(parameter.MakeValue(ReadValue(value)));
				parameter.Usage |= (int)ParameterFieldUsage.ParameterIsCurrentValue;
			}
			return parameter;
		}

		private static Value ReadBound(ParameterField parameter, XAttribute bound)
		{
			return bound == null ? null : new ParameterFieldDiscreteValue { Value = parameter.Convert(bound.Value) };
		}

		private static object ReadValue(XElement value)
		{
			if (value.Attribute("Start") == null && value.Attribute("End") == null)
			{
				return value.Value;
			}
			return new ParameterFieldRangeValue
			{
				BeginValue = (string)value.Attribute("Start"),
				EndValue = (string)value.Attribute("End"),
				LowerBoundType = value.Attribute("Start") == null ? CrRangeValueBoundTypeEnum.crRangeValueBoundTypeNoBound : CrRangeValueBoundTypeEnum.crRangeValueBoundTypeInclusive,
				UpperBoundType = value.Attribute("End") == null ? CrRangeValueBoundTypeEnum.crRangeValueBoundTypeNoBound : CrRangeValueBoundTypeEnum.crRangeValueBoundTypeInclusive
			};
		}

		private static Table ReadTable(XElement element)
		{
			Table table = (string)element.Attribute("Class") == "Command" ? new CommandTable() : new Table();
			table.Name = (string)element.Attribute("Name");
			table.Alias = (string)element.Attribute("Alias") ?? table.Name;
			table.QualifiedName = (string)element.Attribute("QualifiedName") ?? table.Name;
			table.ConnectionInfo.Kind = CrConnectionInfoKindEnum.crConnectionInfoKindCRQE;
			table.ConnectionInfo.UserName = (string)element.Attribute("User");
			table.ConnectionInfo.Attributes.Add("Database DLL", (string)element.Attribute("Dll"));
			table.ConnectionInfo.Attributes.Add("QE_ServerDescription", (string)element.Attribute("Server"));
			table.ConnectionInfo.Attributes.Add("QE_DatabaseName", (string)element.Attribute("Database"));
			table.ConnectionInfo.Attributes.Add("QE_LogonProperties", new PropertyBag());
			return table;
		}
	}
}
