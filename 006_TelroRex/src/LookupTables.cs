/*
 * Holds the two lazily built lookup dictionaries that RandomNumber fills on first use; both stay
 * null until then.
 */
using System.Collections.Generic;

internal class LookupTables
{
	internal static Dictionary<string, int> ProductCodeIndex;

	internal static Dictionary<string, int> SerialCodeIndex;
}
