/*
 * Translates a product name into a paired string, with every string fetched by numeric id from a
 * shared string table. The chain compares the name against each key string in a fixed order and
 * returns the partner of the first match, or a fallback string when nothing matches.
 */
namespace CommonFiles
{
	public class productNameForReg
	{
		/// <summary>
		/// The string == comparison is ordinal and case-sensitive; a null productName matches no
		/// key unless a lookup itself returns null.
		/// </summary>
		public static string getstring(string productName)
		{
			if (productName == LookupString(5316))
			{
				return LookupString(9562);
			}
			if (productName == LookupString(5172))
			{
				return LookupString(5672);
			}
			if (productName == LookupString(88))
			{
				return LookupString(7470);
			}
			if (productName == LookupString(872))
			{
				return LookupString(9280);
			}
			if (productName == LookupString(5366))
			{
				return LookupString(9840);
			}
			if (productName == LookupString(240))
			{
				return LookupString(7730);
			}
			if (productName == LookupString(782))
			{
				return LookupString(8510);
			}
			if (productName == LookupString(5222))
			{
				return LookupString(6168);
			}
			if (productName == LookupString(712))
			{
				return LookupString(8254);
			}
			if (productName == LookupString(918))
			{
				return LookupString(10124);
			}
			if (productName == LookupString(614))
			{
				return LookupString(6684);
			}
			if (productName == LookupString(162))
			{
				return LookupString(7204);
			}
			if (productName == LookupString(5274))
			{
				return LookupString(9022);
			}
			if (productName == LookupString(830))
			{
				return LookupString(8766);
			}
			if (productName == LookupString(392))
			{
				return LookupString(5412);
			}
			if (productName == LookupString(316))
			{
				return LookupString(7990);
			}
			if (productName == LookupString(16))
			{
				return LookupString(6938);
			}
			if (productName == LookupString(534))
			{
				return LookupString(5908);
			}
			if (productName == LookupString(444))
			{
				return LookupString(6420);
			}
			// Reached for any unmatched name, including empty or null input.
			return LookupString(10390);
		}

		/// <summary>
		/// The cast throws InvalidCastException if the table returns a non-string object.
		/// </summary>
		internal static string LookupString(int id)
		{
			return (string)Resources2.StringTable.nNi4aN9DLJ(id);
		}
	}
}
