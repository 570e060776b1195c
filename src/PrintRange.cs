namespace Sage.Business.Reporting
{
	/// <summary>
	/// This class is used in conjuction with the PrintToPrintersRange method.
	/// As of CR XI, there's no good way to pass a multiple page ranges to CR to print.
	/// OpenWindowReport keeps a list of these objects, so when the user chooses
	/// certain pages to print in print-preview, we can later pass that range list to CR.
	/// </summary>
	public class PrintRange 
	{
		/// <summary>
		/// These are internal so only this assembly reads the bounds; nothing here checks that
		/// start is not past end or that either is positive.
		/// </summary>
		internal int start;
		internal int end;

        /// <summary>
        /// Constructor that takes start and end page info
        /// </summary>
        /// <param name="spage">start page to be printed</param>
        /// <param name="epage">end page to be printed</param>
		public PrintRange( int spage, int epage ) : base()
		{
			// The pages are taken as given, with no ordering or range check.
			start = spage;
			end = epage;
		}
	}
}
