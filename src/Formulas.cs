using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.ReportAppServer.Controllers;
using CrystalDecisions.ReportAppServer.DataDefModel;
using Sage.Diagnostics;

namespace Sage.Business.Reporting
{
	/// <summary>
	/// This defines the Formulas class, which provides the ability to get and set
	/// formulas in a Crystal Report.
	/// </summary>
	public class Formulas 
	{
		private ISCDReportClientDocument _parent;
		private Fields _formulaFields;

		/// <summary>
		/// This is an internal constructor that cannot be accessed outside
		/// this solution.
		/// </summary>
		/// <param name="parent">The client document that has been opened.</param>
		internal Formulas( ISCDReportClientDocument parent ) : base() 
		{
			_parent = parent;
			// The formula field collection is read once here, so the count, index and name lookups
			// all work against this one collection for the life of the object.
			_formulaFields = _parent.DataDefinition.FormulaFields;
		}

		/// <summary>
		/// Retrieve the number of formulas in the report.
		/// </summary>
		/// <returns>The number of formula fields in the report.</returns>
		public int GetFormulaCount()
		{
			return _formulaFields.Count;
		}

		/// <summary>
		/// Retrieve the name of a formula in the report using an index.
		/// </summary>
		/// <param name="index">The position of the requested formula field.</param>
		/// <returns>The name of the formula field.</returns>
		public string GetFormulaName( int index )
		{
			// An index outside 0 to Count - 1 is not checked here and surfaces as whatever the
			// collection throws.
			return _formulaFields[index].Name;
		}

		/// <summary>
		/// Retrieve the formula text associated with the given name
		/// </summary>
		/// <param name="name">Name of an existing formula field </param>
		/// <returns>text of the formula, null if the name is not found</returns>
		public string GetFormulaText( string name )
		{
			FormulaField ffield = _formulaFields.FindField( name ) as FormulaField;
			// A name that is missing or names a field that is not a formula both give null, as
			// does a formula with no text.
			if (ffield == null || ffield.Text == null )
			{
				return null;
			}
			// The text comes back as it stands, quotes included, so it can be written back unchanged.
			return ffield.Text;
		}

		/// <summary>
		/// Set the text for the formula field with the given name.
		/// </summary>
		/// <param name="name">Name of an existing formula field.</param>
		/// <param name="text">Text of the formula for the field.</param>
		public void SetFormulaText( string name, string text )
		{
			FormulaField origField = _formulaFields.FindField(name) as FormulaField;

			if (origField == null)
				throw new FormulaException( name, "formula not found" );

			// The formula is changed by handing the controller an edited deep clone next to the
			// original, so the report's field is only replaced through Modify and never edited in
			// place.
			FormulaField newField = origField.Clone( true ) as FormulaField;
			newField.Text = text;

			FormulaFieldController controller = _parent.DataDefController.FormulaFieldController;
			controller.Modify( origField, newField );
		}

	}
}
