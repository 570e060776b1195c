using System;
using CrystalDecisions.CrystalReports.Engine;

namespace Sage.Business.Reporting
{
	/// <summary>
	/// Report exception base class
	/// </summary>
	public class ReportException:Exception
	{
		/// <summary>
		/// Message returns this field, so a subclass that never sets it reports a null Message.
		/// </summary>
		protected string errormsg;
		/// <summary>
		/// Create a ReportException instance.
		/// </summary>
		internal ReportException(){}

		/// <summary>
		/// Create a ReportException instance with exception message customized.
		/// </summary>
		internal ReportException(string msg)
		{
			// The message is kept in errormsg rather than passed to the base constructor, because
			// Message is overridden to read this field.
			this.errormsg = msg ;
		}

		/// <summary>
		/// A customized exception message.
		/// </summary>
		public override string Message
		{
			get
			{
				return this.errormsg;
			}
		}
	}


	/// <summary>
	/// Report Initialization Exception
	/// </summary>
	public class ReportInitializeException:ReportException
	{
		/// <summary>
		/// create a ReportInitializeException instance
		/// </summary>
		internal ReportInitializeException()
		{
			// Fixed text; this exception carries no caller-supplied detail.
			this.errormsg = "Report object is not initialized. Make sure Report.Load is invoked before further Report object operation.";
		}
	}

	/// <summary>
	/// Report Parameter Exception
	/// </summary>	
	public class ParameterException:ReportException
	{
		private string _paramName;

		/// <summary>
		/// create a ParameterException instance
		/// </summary>
		internal ParameterException(string name, string msg)
		{
			this.errormsg = msg;
			this._paramName = name;
		}

		/// <summary>
		/// Name of parameter causing the exception
		/// </summary>
		public string ParameterName
		{
			get {return this._paramName;}
		}
	}


	/// <summary>
	/// Report Formula Exception
	/// </summary>
	public class FormulaException : ReportException
	{
		private string _formName;

		/// <summary>
		/// create a FormulaException instance
		/// </summary>
		internal FormulaException(string name, string msg)
		{
			this.errormsg = msg ;
			this._formName = name;
		}

		/// <summary>
		/// Name of formula causing the exception
		/// </summary>
		public string FormulaName
		{
			get{return this._formName;}
		}
	}
}
