namespace Calbedor.Cydevio.PumpControl
{
	/// <summary>
	/// This class can be used to return various pieces of data that can be
	/// associated with a particular language.  This class is set up to be
	/// used for a bit flag style enumeration.
	/// </summary>
	public class Result
	{
		/// <summary>
		/// The index value, which can be used to retrieve a resource string 
		/// value from the language manager.
		/// </summary>
		public readonly int LanguageIndex;

		/// <summary>
		/// Constructs a result object by sending it an index integer label.
		/// </summary>
		/// <param name="languageIndex">Language index used to retrieve strings from language manager.</param>
		public Result(int languageIndex)
		{
			// The index is stored as given with no range check, so a value that matches no
			// resource string only fails later, when the language manager looks it up.
			LanguageIndex = languageIndex;
		}
	}
}
