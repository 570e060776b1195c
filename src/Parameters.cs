using System;
using System.Windows.Forms;

using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.ReportAppServer.Controllers;
using CrystalDecisions.ReportAppServer.DataDefModel;
using CrystalDecisions.Shared;
using Sage.Diagnostics;

namespace Sage.Business.Reporting
{
	/// <summary>
	/// This defines the Parameters class, which contains methods for accessing
	/// and editing Parameters.
	/// </summary>
	public class Parameters
	{
		/// <summary>
		/// An enumeration of the valid Parameter Types.
		/// </summary>
		public enum ParameterType
		{
			Discrete,
			Range
		}

		/// <summary>
		/// An enumeration of the valid value types.
		/// </summary>
		public enum ValueType
		{
			Boolean,
			String,
			Number,
			Date,
			DateTime,
			Time,
			Currency
		}

		ISCDReportClientDocument _parent;
		Fields _parameterFields;

		/// <summary>
		/// This is an internal constructor that cannot be accessed outside
		/// this solution.
		/// </summary>
		/// <param name="report">Current client document that has been opened.</param>
		internal Parameters( ISCDReportClientDocument report ) : base()
		{                          
			_parent = report;
			_parameterFields = _parent.DataDefinition.ParameterFields;
               
		}
		 
		/// <summary>
		/// Get whether a prompt is required for a parameter.
		/// </summary>
		/// <param name="index">Index of the parameter in question</param>
		/// <returns>True if a user response is required, false otherwise</returns>
		public bool GetNeedsCurrentValue( int index )
		{
			ParameterField param = GetParameter( index, "Reporting-GetNeedsCurrentValue" );
			// Usage is a bit set, as in GetInUse: a value is needed until the ParameterIsCurrentValue
			// bit is on, whatever other bits are set.
			return ((ParameterFieldUsage)param.Usage & ParameterFieldUsage.ParameterIsCurrentValue) != ParameterFieldUsage.ParameterIsCurrentValue; 
		}

		/// <summary>
		/// Get the name of the parameter field.
		/// </summary>
		/// <param name="index">Index of the parameter in question</param>
		/// <returns>Name of the parameter.</returns>
		public string GetParameterName( int index )
		{
			return GetParameter( index, "Reporting-GetParameterName").Name;
		}

		/// <summary>
		/// Get the prompt (textual description) associated with the parameter.
		/// </summary>
		/// <param name="index">Index of the parameter in question</param>
		/// <returns>Text associated with the parameter name.</returns>
		public string GetParameterPrompt( int index )
		{
			return GetParameter( index, "Reporting-GetParameterPrompt").Description;
		}

		/// <summary>
		/// Get the value type associated with the parameter.
		/// </summary>
		/// <param name="index">Index of the parameter in question</param>
		/// <returns>String-level type of the parameter</returns>
		public ValueType GetParameterValueType( int index )
		{
			ParameterField param = GetParameter( index, "Reporting-GetParameterValueType" );
			switch( param.Type )
			{
				case CrFieldValueTypeEnum.crFieldValueTypeBooleanField:
					return ValueType.Boolean;
				case CrFieldValueTypeEnum.crFieldValueTypeCurrencyField:
					return ValueType.Currency;
				case CrFieldValueTypeEnum.crFieldValueTypeDateField:
					return ValueType.Date;
				case CrFieldValueTypeEnum.crFieldValueTypeDateTimeField:
					return ValueType.DateTime;
				case CrFieldValueTypeEnum.crFieldValueTypeNumberField:
					return ValueType.Number;
				case CrFieldValueTypeEnum.crFieldValueTypeStringField:
					return ValueType.String;
				case CrFieldValueTypeEnum.crFieldValueTypeTimeField:
					return ValueType.Time;
				// Any field type not listed, such as an unknown or newer one, is reported as
				// String.
				default:
					return ValueType.String;
			}
		}

		/// <summary>
		/// Get the type of the parameter field (Discrete or Range).
		/// </summary>
		/// <param name="index">Index of the parameter in question</param>
		/// <returns>ParameterType associatd with the index value</returns>
		public ParameterType GetParameterType( int index )
		{
			ParameterField param = GetParameter( index, "Reporting-GetParameterType" );
			// Only the Range kind maps to Range; every other kind, including any not named here,
			// is treated as Discrete.
			if( param.ValueRangeKind == CrParameterValueRangeKindEnum.crParameterValueRangeKindRange )
			{
				return ParameterType.Range;
			}
			return ParameterType.Discrete;
		}

		/// <summary>
		/// Get the type of the parameter field (Discrete or Range).
		/// </summary>
		/// <param name="name">Name of the parameter in question</param>
		/// <returns>ParameterType associated with the name</returns>
		public ParameterType GetParameterType( string name )
		{
			int index = GetParameterIndex( name );
			return GetParameterType( index );
		}

		/// <summary>
		/// Get the total number of parameters.
		/// </summary>
		/// <returns>Number of parameters</returns>
		public int GetParameterCount()
		{
			return _parameterFields.Count;
		}

		/// <summary>
		/// Get the current value of a discrete parameter.
		/// </summary>
		/// <param name="index">Index of the parameter in question</param>
		/// <returns>Current value of the parameter</returns>
		public string GetParameterCurrentValue( int index )
		{
            ParameterField param = GetDiscreteParameter(index, "Reporting-GetParameterCurrentValue");
            // A discrete parameter with no current value gives null rather than an error.
            if (param.CurrentValues.Count < 1)
            {
                return null;
            }
            // Only the first current value is returned, so for a multi-value parameter the rest
            // are ignored; the text is formatted for the user's default locale.
            return param.CurrentValues[0].DisplayText(CeLocale.ceLocaleUserDefault);
		}

		/// <summary>
		/// Get the current value of a discrete parameter.
		/// </summary>
		/// <param name="name">Name of the parameter in question</param>
		/// <returns>Current value of the parameter</returns>
		public string GetParameterCurrentValue( string name )
		{
			int index = GetParameterIndex( name );
			return GetParameterCurrentValue( index );
		}

		/// <summary>
		/// Get the current value of a range parameter.
		/// </summary>
		/// <param name="index">Index of the parameter in question</param>
		/// <param name="start">Lower bound of the current range</param>
		/// <param name="end">Upper bound of the current range</param>
		public void GetParameterCurrentRange( int index, out object start, out object end )
		{
            ParameterField param = GetRangeParameter(index, "Reporting-GetParameterCurrentRange");
            GetRangeParameterValue(param.CurrentValues, out start, out end);
		}

		/// <summary>
		/// Get the current value of a range parameter.
		/// </summary>
		/// <param name="name">Name of the parameter in question</param>
		/// <param name="start">Lower bound of the current range</param>
		/// <param name="end">Upper bound of the current range</param>
		public void GetParameterCurrentRange( string name, out object start, out object end )
		{
			int index = GetParameterIndex( name );
			GetParameterCurrentRange( index, out start, out end );
		}

		/// <summary>
		/// Get the default value of a discrete parameter.
		/// </summary>
		/// <param name="paramIndex">Index of the parameter in question</param>
		/// <param name="defaultValues">The parameter's default values (as string arrays), if any.
        /// If the parameter does not has no default values, null is returned.</param>
		public void GetParameterDefaultValues( int paramIndex, out System.Array defaultValues )
		{
            ParameterField param = GetDiscreteParameter(paramIndex, "Reporting-GetParameterDefaultValues");
            if (param.DefaultValues.Count < 1)
            {
                defaultValues = null;
                return;
            }
            ValueType type = GetParameterValueType(paramIndex);
            // The array is sized to all defaults, but a Boolean parameter stops after the first,
            // so its later slots stay null; with three Boolean defaults the result is one string
            // followed by two nulls.
            defaultValues = new string[param.DefaultValues.Count];
            int i = 0;
            foreach (Value value in param.DefaultValues)
            {
                defaultValues.SetValue(value.DisplayText(CeLocale.ceLocaleUserDefault), i++);
                if (type == ValueType.Boolean)
                    break;
            }
		}

		/// <summary>
		/// Get the default value of a discrete parameter.
		/// </summary>
		/// <param name="name">Name of the parameter in question</param>
		/// <param name="defaultValues">The parameter's default values (as string arrays), if any.
        /// If the parameter does not has no default values, null is returned.</param>
        public void GetParameterDefaultValues(string name, out System.Array defaultValues)
		{
			int index = GetParameterIndex( name );    
			GetParameterDefaultValues( index, out defaultValues );
		}

		/// <summary>
		/// Get the default value of a range parameter.
		/// </summary>
		/// <param name="index">Index of the parameter in question</param>
		/// <param name="start">Lower bound of the default range</param>
		/// <param name="end">Upper bound of the default range</param>
		public void GetParameterDefaultRange( int index, out object start, out object end )
		{
            ParameterField param = GetRangeParameter(index, "Reporting-GetParameterDefaultRange");
            GetRangeParameterValue(param.DefaultValues, out start, out end);    
		}

		/// <summary>
		/// Get the default value of a range parameter.
		/// </summary>
		/// <param name="name">Name of the parameter in question</param>
		/// <param name="start">Lower bound of the default range</param>
		/// <param name="end">Upper bound of the default range</param>
		public void GetParameterDefaultRange( string name, out object start, out object end )
		{
			int index = GetParameterIndex( name );
			GetParameterDefaultRange( index, out start, out end );
		}

        /// <summary>
        /// Get start and end values of a range parameter.
        /// Both are null if the parameter holds no values.
        /// </summary>
        /// <param name="values">range values</param>
        /// <param name="start">Lower bound of the range</param>
        /// <param name="end">Upper bound of the range</param>
        private void GetRangeParameterValue(Values values, out object start, out object end)
        {
            // Null or empty values give a null start and end rather than an error.
            if (values == null || values.Count < 1)
            {
                start = null;
                end = null;
                return;
            }
            // Only the first value is read, and it is assumed to be a range value; any other value
            // type makes rangeValue null and the next line throws.
            ParameterFieldRangeValue rangeValue = values[0] as ParameterFieldRangeValue;
            start = rangeValue.BeginValue;
            end = rangeValue.EndValue;
        }


		/// <summary>
		/// Get the index of a parameter given its name
		/// </summary>
		/// <param name="name">name to get index of.</param>
		/// <returns>integer index of the parameter</returns>
		private int GetParameterIndex( string name )
		{
			// Find returns a negative index when no parameter has that name.
			int index = _parameterFields.Find( name );
			if( index < 0 )
			{
				// determine if this is a range parameter...
				string paraName = name;
				// A name such as "Period Start" or "Period End" resolves to the range parameter
				// "Period", so callers may address either bound by its own name; the suffix only
				// decides the lookup and is otherwise ignored.
				if( name.EndsWith( " Start" ) )
				{
					int pos = name.LastIndexOf( " Start" );
					paraName = name.Remove( pos );
				}
				else if( name.EndsWith( " End" ) )
				{
					int pos = name.LastIndexOf( " End" );
					paraName = name.Remove( pos );
				}
				// A name with neither suffix is looked up again unchanged, so it fails a second
				// time and throws below.
				index = _parameterFields.Find( paraName );
				if( index < 0 )
				{
                    // The exception carries the name as the caller gave it, suffix included.
                    throw new ParameterException(name, "Parameter " + name + " does not exist.");     
				}
			}
			return index;
		}

		/// <summary>
		/// Returns the parameter corresponding to the given index, if it is a 
		/// discrete parameter. Otherwise, an ParameterException is thrown.
		/// </summary>
		/// <param name="paramIndex">Index of the parameter in question</param>
		/// <param name="callingFunctionName">Name of the function calling this method</param>
		/// <returns>The appropriate ParameterField object, if the parameter is discrete</returns>
		private ParameterField GetDiscreteParameter( int paramIndex, string callingFunctionName )
		{
			ParameterField param = GetParameter( paramIndex, callingFunctionName );
			// Anything other than the Discrete kind is rejected here, while GetRangeParameter
			// rejects only Discrete, so a kind that is neither passes as a range.
			if( param.ValueRangeKind != CrParameterValueRangeKindEnum.crParameterValueRangeKindDiscrete )
			{
				throw new ParameterException( param.Name, "This parameter is a range parameter, use the corresponding \"Range\"function instead.");
			}
			return param;
		}
        
		/// <summary>
		/// Returns the parameter corresponding to the given index, if it is a 
		/// range parameter. Otherwise, an ParameterException is thrown.
		/// </summary>
		/// <param name="paramIndex">Index of the parameter in question</param>
		/// <param name="callingFunctionName">Name of the function calling this method</param>
		/// <returns>The appropriate ParameterField object, if the parameter is a range</returns>
		private ParameterField GetRangeParameter( int paramIndex, string callingFunctionName )
		{
			ParameterField param = GetParameter( paramIndex, callingFunctionName );
			if( param.ValueRangeKind == CrParameterValueRangeKindEnum.crParameterValueRangeKindDiscrete )
			{
				throw new ParameterException( param.Name, "This parameter is a discrete parameter, use the corresponding non-Range function instead.");
			}
			return param;
		}

		/// <summary>
		/// Returns the parameter corresponding to the given index,
		/// if it is a valid index. Otherwise, an ArgumentOutOfRangeException is thrown.
		/// </summary>
		/// <param name="paramIndex">Index of the parameter in question</param>
		/// <param name="callingFunctionName">Name of the function calling this method</param>
		/// <returns>The appropriate ParameterField object</returns>
		private ParameterField GetParameter( int paramIndex, string callingFunctionName )
		{
			// Validate parameter index
			ArgumentValidator.ValidateIntegerRange( paramIndex, "index", callingFunctionName, 0, _parameterFields.Count );

			ParameterField param = _parameterFields[paramIndex] as ParameterField;
			return param;
		}
            
		/// <summary>
		/// Get whether custom values are allowed for this parameter
		/// </summary>
		/// <param name="index">Index of the parameter to check</param>
		/// <returns>True if custom values are allowed; false otherwise</returns>
		public bool GetAllowCustomValue( int index )
		{
			return GetParameter( index, "Reporting-GetAllowCustomValue").AllowCustomCurrentValues;
		}

		/// <summary>
		/// Get whether null values are allowed for this parameter
		/// </summary>
		/// <param name="index">Index of the parameter to check</param>
		/// <returns>True if null values are allowed; false otherwise</returns>
		public bool GetAllowNullValue( int index )
		{
			return GetParameter( index, "Reporting-GetAllowNullValue").AllowNullValue;
		}

		/// <summary>
		/// Get whether multiple values can be selected for this parameter
		/// </summary>
		/// <param name="index">Index of the parameter to check</param>
		/// <returns>True if multiple values can be selected; false otherwise</returns>
		public bool GetAllowMultiValue( int index )
		{
			return GetParameter( index, "Reporting-GetAllowMultiValue").AllowMultiValue;
		}

		/// <summary>
		/// Get the maximum length of the string (for string parameters)
		/// </summary>
		/// <param name="index">Index of the parameter to check</param>
		/// <returns>Maximum string length</returns>
		public int GetLength( int index )
		{
            return GetParameter(index, "Reporting-GetLength").Length;
		}

		/// <summary>
		/// Get the minimum value of the parameter (for numeric parameters)
		/// </summary>
		/// <param name="index">Index of the parameter to check</param>
		/// <returns>Minimum value</returns>
		public object GetMinimumValue( int index )
		{
			// The cast assumes the minimum is held as a discrete value; a null or other value type
			// throws here.
			return ( (ParameterFieldDiscreteValue)GetParameter( index, "Reporting-GetMinimumValue" ).MinimumValue ).Value;
		}

		/// <summary>
		/// Get the maximum value of the parameter (for numeric parameters)
		/// </summary>
		/// <param name="index">Index of the parameter to check</param>
		/// <returns>Maximum value</returns>
		public object GetMaximumValue( int index )
		{
			// Same assumption as the minimum: the maximum must be a discrete value.
			return ( (ParameterFieldDiscreteValue)GetParameter( index, "Reporting-GetMaximumValue" ).MaximumValue ).Value;
		}

		/// <summary>
		/// Get whether the parameter is being used (ignored if not)
		/// </summary>
		/// <param name="index">Index of the parameter in question</param>
		/// <returns>true if used, false otherwise</returns>
		public bool GetInUse( int index )
		{
			ParameterField param = GetParameter( index, "Reporting-GetInUse" );
			// Usage is treated as a bit set, so the parameter counts as in use whenever the
			// UsedInReport bit is on, whatever other bits are set.
			return ( (int)param.Usage & (int)ParameterFieldUsage2.UsedInReport ) == ( (int)ParameterFieldUsage2.UsedInReport );
		}
            
		/// <summary>
		/// Set the discrete value for the given parameter
		/// </summary>
		/// <param name="name">Name of the existing discrete parameter</param>
		/// <param name="value">Discrete value to set</param>
		public void SetParameterValue( string name, object value )
		{
			int index = GetParameterIndex(name);
            SetParameterValue(index, value);
		}

        /// <summary>
        /// Set the discrete value for the given parameter
        /// </summary>
        /// <param name="index">Index of an existing discrete parameter</param>
        /// <param name="value">Discrete value to set</param>
        public void SetParameterValue(int index, object value)
        {
            ParameterFieldController controller = _parent.DataDefController.ParameterFieldController; 
            // The empty string is the first argument passed to SetCurrentValue; the parameter is
            // found by name, so it is resolved again from the name even though the index was
            // given.
            controller.SetCurrentValue("", GetDiscreteParameter(index, "Reporting-SetParameterValue").Name, value );
        }

		/// <summary>
		/// Set the range value for the given parameter
		/// </summary>
		/// <param name="name">Name of the existing range parameter</param>
		/// <param name="start">Lower bound of new range</param>
		/// <param name="end">Upper bound of new range</param>
		public void SetParameterRange( string name, object start, object end )
		{
			int index = GetParameterIndex( name );
			SetParameterRange( index, start, end );
		}

		/// <summary>
		/// Set the range value for the given parameter
		/// </summary>
		/// <param name="index">Index of the existing range parameter</param>
		/// <param name="start">Lower bound of new range</param>
		/// <param name="end">Upper bound of new range</param>
		public void SetParameterRange( int index, object start, object end )
		{
			ParameterField param = GetRangeParameter( index, "Reporting-SetParameterRange" );
                
			// A fresh range value is built rather than editing the current one, so the bounds
			// below fully replace whatever range was set before.
			ParameterFieldRangeValue rangeValue = new ParameterFieldRangeValueClass();
			rangeValue.BeginValue = start;
			rangeValue.EndValue = end;

			//Set the Lower and Upper Bound types based on whether Lower and Upper bounds are set
			if(start == null)
			{
				rangeValue.LowerBoundType = CrRangeValueBoundTypeEnum.crRangeValueBoundTypeNoBound;
			}
			else
			{
				rangeValue.LowerBoundType = CrRangeValueBoundTypeEnum.crRangeValueBoundTypeInclusive;
			}
        
			if(end == null)
			{
				//If neither end nor start is set, end will be set to NULL
				//and a check should be done for both of them to be not null
				//before this method is called. If we get this far it means
				//that just the Lower Bound has been set and End value should
				//be unbounded
				if(start == null)
				{
					// At least one bound is required; a range open at both ends is rejected before
					// reaching the controller.
					throw new ParameterException( param.Name, "Both start and end values set for the parameter range are null.");
				}
				rangeValue.UpperBoundType = CrRangeValueBoundTypeEnum.crRangeValueBoundTypeNoBound;
			}
			else
			{
				// Both bounds are inclusive when given, so start 1 and end 10 select 1 through 10.
				rangeValue.UpperBoundType = CrRangeValueBoundTypeEnum.crRangeValueBoundTypeInclusive;
			}
			try
			{
                ParameterFieldController controller = _parent.DataDefController.ParameterFieldController;         
				controller.SetCurrentValue( "" , param.Name, rangeValue );
			}
			catch( Exception e )
			{
				//add some more context for the exception
				throw new ParameterException( param.Name, e.Message );
			}
		}
	}
}
