/*
 * Maps product codes, product keys and serials to fixed strings decoded from Base64 UTF-16
 * literals, and returns null for null or unknown input. The code and serial lookups build a
 * string-to-index dictionary once, store it in the shared LookupTables fields, and then switch on
 * the index. The product-key lookup instead compares the input against each literal in turn.
 * HashTool uses the code and serial results as salts.
 */
using System.Collections.Generic;

namespace BRIRITOR.License.TelroRex;

public class RandomNumber
{
	/// <summary>
	/// Returns the string for one of the eight product codes. The match is exact and case-sensitive
	/// because the dictionary uses the default string comparer.
	/// </summary>
	public static string GetProductCodeRandomNumber(string productCode)
	{
		string text = productCode;
		if (text != null)
		{
			// The table is built on the first call with a non-null code and then reused from the
			// static field by every later call.
			if (LookupTables.ProductCodeIndex == null)
			{
				// Capacity 8 equals the number of entries added below. If two literals decoded to
				// the same key, Add would throw before the field is set, so every call would
				// rebuild and throw again.
				Dictionary<string, int> dictionary = new Dictionary<string, int>(8);
				dictionary.Add(StringUtil.DecodeBase64Unicode("VwBIAEEAQwBDAA=="), 0);
				dictionary.Add(StringUtil.DecodeBase64Unicode("QwBLAEIASQBMAA=="), 1);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQBHAFAATwBTAA=="), 2);
				dictionary.Add(StringUtil.DecodeBase64Unicode("QwAyAFAAQQBZAA=="), 3);
				dictionary.Add(StringUtil.DecodeBase64Unicode("QQBPAEEAQwBUAA=="), 4);
				dictionary.Add(StringUtil.DecodeBase64Unicode("SgBEAEEAQwBDAA=="), 5);
				dictionary.Add(StringUtil.DecodeBase64Unicode("SQBTAEIASQBMAA=="), 6);
				dictionary.Add(StringUtil.DecodeBase64Unicode("QgAwAFAAQQBZAA=="), 7);
				LookupTables.ProductCodeIndex = dictionary;
			}
			// TryGetValue leaves value at 0 when the code is absent, so this guard is what keeps
			// an unknown code from falling into case 0.
			if (LookupTables.ProductCodeIndex.TryGetValue(text, out var value))
			{
				switch (value)
				{
				// Indexes 0 and 4 return the same literal, so those two codes yield the same salt.
				case 0:
					return StringUtil.DecodeBase64Unicode("OQA0ADEAOQBEAEEAQwAzAC0ANwAwADkANwAtADQANgAyADQALQBBAEMARQA2AC0AMABEADgAQwAzAEUANgBDADcARgA3ADMA");
				case 1:
					return StringUtil.DecodeBase64Unicode("QQBDADQAQwA5ADkARgAyAC0AMgBDADgAQgAtADQAYgA4AGYALQBBAEEARQAwAC0AMwAwAEQANQAwAEIANgA4AEMANAAzADEA");
				case 2:
					return StringUtil.DecodeBase64Unicode("MQA4AEYAMwA3ADgAMQBCAC0AQwA5ADkAMwAtADQAMAA0AGEALQBBADIARQAzAC0ANQA4ADAANQBFAEIARABCADUAQQA5AEIA");
				case 3:
					return StringUtil.DecodeBase64Unicode("NgA0ADIARAA0ADQAOQBGAC0AMAAyADYARAAtADQAYwBkADkALQA4ADUAQQA5AC0AMQA2AEMAQgA3ADkAMABGADEANQAxAEMA");
				case 4:
					return StringUtil.DecodeBase64Unicode("OQA0ADEAOQBEAEEAQwAzAC0ANwAwADkANwAtADQANgAyADQALQBBAEMARQA2AC0AMABEADgAQwAzAEUANgBDADcARgA3ADMA");
				case 5:
					return StringUtil.DecodeBase64Unicode("MQA4AEYANQA5ADQANQA4AC0ANQA1AEYAMQAtADQANABjADMALQA5AEUARAA1AC0AMgA5ADUAQgBCAEEAQQBBADEARAA5AEMA");
				case 6:
					return StringUtil.DecodeBase64Unicode("MAAxADMAQQA0AEUAMwA2AC0AQgBFADYAQwAtADQAZgBiADUALQA4ADcAQgBCAC0AQwA4AEQARQA3AEEARQA3ADkAQwBEADQA");
				case 7:
					return StringUtil.DecodeBase64Unicode("NgAzAEEARQBGADMANwAxAC0AMgBEADcAQwAtADQAZQAwADEALQA5ADcANAAwAC0AQgBEADYANABGADgAMwAxADkAQQAwADIA");
				}
			}
		}
		// Reached for a null productCode or one that is not in the table.
		return null;
	}

	/// <summary>
	/// Unlike the other lookups, this one matches the key with a chain of ordinal comparisons and
	/// decodes each candidate literal on every call, so nothing is cached. The first equal
	/// candidate decides the result.
	/// </summary>
	public static string GetProductRandomNumber(string productKey)
	{
		string text = productKey;
		if (text != null)
		{
			if (text == StringUtil.DecodeBase64Unicode("NQBtAHIASQB0AEkAagBFADgASgBGAE8AWAA5ADkAYQBNAEgAZQA5AG0AVABPAHcANwA4AHgARQBZAHYAbgBZAEgAbABPAGcASQA5AFEAVQA="))
			{
				return StringUtil.DecodeBase64Unicode("NQBBAFAAaAB0AHUAcgBuAGcAagBVAFQAYwBRAGEAeQB0AFYATQBwAFQAWQAxAEIAYQA2AEEAbABlAEwANwB0AEYAcwB4AGIARQAzAGkAeQA=");
			}
			if (text == StringUtil.DecodeBase64Unicode("NwA1AGkAVABwAGYAOQBvAEQANQBDAHEAdABpADcAQwBCAG4AYgAyAFEAeAAxAG4AcgBPAEkAUQA5AHAAeQBZAGUANgBwAGQAYQB0AGUAcQA="))
			{
				return StringUtil.DecodeBase64Unicode("ZABzAEYAQwA5AFAARQBiAHQARwAwAHYAcQBXAEMAUwBnADQAVQBKAHQASABLADYAVgBkAGQAVwBlAGoAaQBKAEYASABnAHoAQgBxAG0AZgA=");
			}
			if (text == StringUtil.DecodeBase64Unicode("cQAwAGoAVAB5AEgANABZAGQAOQBXAGwASABhADIASQBqAFYAVABiAE8AdgBkAHIANQBXAGkAdgBQADUASAA0ADMAMgBMAFIAMwBmAE0ARAA="))
			{
				return StringUtil.DecodeBase64Unicode("dABwAGYAOQBvAEQANQBDAHEAdABpADcAQwBCAG4AYgAyAFEAeAAxAG4AcgBPAEkAUQA5AHAAeQBZAGUANgBwAGQAYQB0AGUAcQA=");
			}
			// This candidate is compared as written rather than decoded first.
			if (text == "9kejnMyC7BpnrXI43aSX0qV3jHhuPm2oW6RzlYrS")
			{
				return StringUtil.DecodeBase64Unicode("UQBrAGUAagBuAE0AeQBrAEMARAA3AGkAegBTAFEAOQAxAFgAUQBlAEcAdQB0AFEAeQBpAFMASwBoAG4AVQBMAFoAdwBXAEwAdABHADMAYQA=");
			}
		}
		// Null and unmatched keys both end here.
		return null;
	}

	/// <summary>
	/// Uses the same lookup-then-switch scheme as GetProductCodeRandomNumber, over 37 serials, and
	/// keeps its table in LookupTables.SerialCodeIndex.
	/// </summary>
	public static string GetProductSerialRandomNumber(string productSerial)
	{
		string text = productSerial;
		if (text != null)
		{
			if (LookupTables.SerialCodeIndex == null)
			{
				// Capacity 37 matches entries 0 through 36 added below. A repeated decoded key
				// would make Add throw on every call, since the field is set only after all Adds
				// succeed.
				Dictionary<string, int> dictionary = new Dictionary<string, int>(37);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAyADUALQBBAEMAQwAtADYAMwBEAEUAOQA="), 0);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAzADAALQBBAEMAQwAtADAAWQBCAFkAUwA="), 1);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAzADAALQBBAEMAQwAtAEwARQBLAE8ASgA="), 2);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAzADAALQBBAEMAQwAtADcARABMAE0ATAA="), 3);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAzADAALQBBAEMAQwAtAFMATwBUAFQAVwA="), 4);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAzADAALQBCAEkATAAtAE0AWAA5AE8ATgA="), 5);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAzADAALQBCAEkATAAtAEYAMAAxADQAQwA="), 6);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAyADUALQBCAEkATAAtAEUARABBADAAMgA="), 7);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAzADAALQBQAE8AUwAtAFYARwBDADUANQA="), 8);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAzADAALQBQAE8AUwAtAEMASwBDADkATgA="), 9);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAzADAALQBQAE8AUwAtAFQAOQA2AEkAOQA="), 10);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAzADAALQBQAE8AUwAtAE4ATQBWAFYAVgA="), 11);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAzADAALQBQAEEAWQAtADgAUwBDAEwARAA="), 12);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAzADAALQBQAEEAWQAtAEsASgBSAE8ATQA="), 13);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAzADAALQBQAEEAWQAtAEUAOQBSAEcATwA="), 14);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAzADAALQBQAEEAWQAtAFYASQBQAFYAQwA="), 15);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAzADUALQBBAEMAQwAtAEsAUQBKADIAUwA="), 16);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAzADUALQBCAEkATAAtAFgATABQAEgARgA="), 17);
				dictionary.Add(StringUtil.DecodeBase64Unicode("OQAzADUALQBQAEEAWQAtAE4ANgBFAEkATgA="), 18);
				dictionary.Add(StringUtil.DecodeBase64Unicode("QQBDAEMALQBLAFEASgAyAFMA"), 19);
				dictionary.Add(StringUtil.DecodeBase64Unicode("QgBJAEwALQBYAEwAUABIAEYA"), 20);
				dictionary.Add(StringUtil.DecodeBase64Unicode("UABBAFkALQBOADYARQBJAE4A"), 21);
				dictionary.Add(StringUtil.DecodeBase64Unicode("QQBDAEMALQAwAFkAQgBZAFMA"), 22);
				dictionary.Add(StringUtil.DecodeBase64Unicode("QQBDAEMALQBMAEUASwBPAEoA"), 23);
				dictionary.Add(StringUtil.DecodeBase64Unicode("QQBDAEMALQA3AEQATABNAEwA"), 24);
				dictionary.Add(StringUtil.DecodeBase64Unicode("QQBDAEMALQBTAE8AVABUAFcA"), 25);
				dictionary.Add(StringUtil.DecodeBase64Unicode("QgBJAEwALQBNAFgAOQBPAE4A"), 26);
				dictionary.Add(StringUtil.DecodeBase64Unicode("QgBJAEwALQBGADAAMQA0AEMA"), 27);
				dictionary.Add(StringUtil.DecodeBase64Unicode("UABPAFMALQBWAEcAQwA1ADUA"), 28);
				dictionary.Add(StringUtil.DecodeBase64Unicode("UABPAFMALQBDAEsAQwA5AE4A"), 29);
				dictionary.Add(StringUtil.DecodeBase64Unicode(""), 30);
				dictionary.Add(StringUtil.DecodeBase64Unicode("UABPAFMALQBOAE0AVgBWAFYA"), 31);
				dictionary.Add(StringUtil.DecodeBase64Unicode("UABBAFkALQA4AFMAQwBMAEQA"), 32);
				dictionary.Add(StringUtil.DecodeBase64Unicode("UABBAFkALQBLAEoAUgBPAE0A"), 33);
				dictionary.Add(StringUtil.DecodeBase64Unicode("UABBAFkALQBFADkAUgBHAE8A"), 34);
				dictionary.Add(StringUtil.DecodeBase64Unicode("UABBAFkALQBWAEkAUABWAEMA"), 35);
				dictionary.Add(StringUtil.DecodeBase64Unicode("QQBDAFQALQAwAFkAQgBZAFMA"), 36);
				LookupTables.SerialCodeIndex = dictionary;
			}
			// A serial must match a key exactly, letter case included; anything else skips the
			// switch and returns null.
			if (LookupTables.SerialCodeIndex.TryGetValue(text, out var value))
			{
				switch (value)
				{
				// Every index from 0 to 36 has a case, so a key found in the table always yields a
				// non-null string.
				case 0:
					return StringUtil.DecodeBase64Unicode("QwBBAEYANQBGAEUAMwBCAC0AMwA4ADYAOQAtADQAMgBjAGEALQBBAEEAQQA1AC0AMwBCAEYAQQAxAEEAMABEADEANAAxADQA");
				case 1:
					return StringUtil.DecodeBase64Unicode("NQA3AEEARAAwADYAMwBFAC0ARAAzADcAMgAtADQAOQAzAGEALQBBAEEAQQA2AC0ANAA2AEIAMwBBADgAQQBEAEYARQA0ADAA");
				case 2:
					return StringUtil.DecodeBase64Unicode("MQBEADQANAA4ADcARgBEAC0ANwAyADEANQAtADQAMwAzADIALQBBADEAQQBBAC0AQgBBADcAQwBBADUAOAA3AEUAQgA3ADUA");
				case 3:
					return StringUtil.DecodeBase64Unicode("NAA2ADYAQwBCADMAQQBFAC0AMwA4AEIAQQAtADQANQBmAGEALQBCADgAQQA4AC0ANgBBADMAOQBEADQANgBCADYAMgAxADAA");
				case 4:
					return StringUtil.DecodeBase64Unicode("RQA2AEUANQBBAEMANQA4AC0ANQA0AEYAMQAtADQAMAA2AGIALQA5AEEAQQA0AC0AQwA4ADUANQA4AEUAMQAxADIANgA4ADcA");
				case 5:
					return StringUtil.DecodeBase64Unicode("MAAxAEEAQQAyAEYAMQBCAC0AQQA1ADgAOAAtADQAOQA0ADQALQBBAEIAQgA4AC0AQwBFADEARgAxAEMAQwBBADQAOQAyADAA");
				case 6:
					return StringUtil.DecodeBase64Unicode("OQA3AEYAQgBFADUARgBEAC0ARQBCADEAMwAtADQAZgA0ADkALQBBADIAQgAyAC0ARQA4AEIAMAAxAEQAQwBFADQAMgBBADkA");
				case 7:
					return StringUtil.DecodeBase64Unicode("MABCADAAMwAyAEEAOABCAC0AMABBADgANwAtADQAOQA5AGMALQA5AEQANwA2AC0AQwA2ADUANABGAEYANgA0AEMAQQBEAEYA");
				case 8:
					return StringUtil.DecodeBase64Unicode("QQBCADcANQBEAEMAQQA0AC0AQgA3ADcAOAAtADQAZAA3ADYALQBCAEYARAA5AC0ANgAyADAAQgBBAEIANABGAEIAMgBGADQA");
				case 9:
					return StringUtil.DecodeBase64Unicode("OAAyADkANQBEAEIAQQAzAC0ARgBCAEUAMQAtADQANQBlADcALQA4ADMAMABBAC0AQgA0ADIAMQAzADMANQA5ADIAQQAzADUA");
				case 10:
					return StringUtil.DecodeBase64Unicode("NwAwADIANQBGAEQAMwBEAC0AOQA3AEUAMwAtADQAZQAwADgALQA4ADkAMAAwAC0AQQAyAEYAMABGADQAOAA3ADcAOQA2AEYA");
				case 11:
					return StringUtil.DecodeBase64Unicode("NAA5ADMANQA2ADYAQwBBAC0ANABEAEMAOQAtADQAMQBmAGIALQBCAEQAQgAwAC0AMABCADkARgA2ADgAOQBEADgARABEADMA");
				case 12:
					return StringUtil.DecodeBase64Unicode("QgBCAEUANgAxADUAQgAxAC0AOQBBAEMANwAtADQANwBmAGIALQA5ADYANgA4AC0AQwBEADcAQQBGADQAQgBFAEUAOABFADkA");
				case 13:
					return StringUtil.DecodeBase64Unicode("NAA3ADgARABFADIAMQAyAC0AQwBGADgAMQAtADQAOQBmAGUALQBBAEUARQA1AC0ANAAwADkANwA5ADkAQgA3AEYANQA2AEYA");
				case 14:
					return StringUtil.DecodeBase64Unicode("NwBCADIANwAxAEMAQgBEAC0AMQAyAEEAMwAtADQAMwBhADIALQBBAEMAOAAzAC0ANwBDADgAOQBDAEEARgA3ADIAQgA3ADQA");
				case 15:
					return StringUtil.DecodeBase64Unicode("NwBEAEEAQwA5ADcAMAA3AC0AQgAxAEIAOQAtADQANgAwADgALQBBAEIAMAA2AC0AQQA0ADMARQAxADcAMQAwADcAOQAxADUA");
				case 16:
					return StringUtil.DecodeBase64Unicode("RAA2AEMARAAyADkARAAwAC0AMgA4AEUANwAtADQAMwA3AGEALQBBAEMARQBCAC0AQgBGAEMAOABCADIAQwBEAEUAMQA2AEMA");
				case 17:
					return StringUtil.DecodeBase64Unicode("NgBDAEMAQwBBADEAQQA4AC0ARgAzADYAQQAtADQAYgBiADEALQBCADAAOAA4AC0AQgBGADMAMAA2AEYAMAA2ADgANwBBAEUA");
				case 18:
					return StringUtil.DecodeBase64Unicode("NgA1AEQAOQBGAEIARAA4AC0AMwA3AEEAQQAtADQANgBhADEALQBCAEMANQA1AC0ANwBCAEMAQgAyADQAMAAyAEMAMwA5ADgA");
				// From here on, results repeat earlier ones: 19, 20 and 21 return the same
				// literals as 16, 17 and 18.
				case 19:
					return StringUtil.DecodeBase64Unicode("RAA2AEMARAAyADkARAAwAC0AMgA4AEUANwAtADQAMwA3AGEALQBBAEMARQBCAC0AQgBGAEMAOABCADIAQwBEAEUAMQA2AEMA");
				case 20:
					return StringUtil.DecodeBase64Unicode("NgBDAEMAQwBBADEAQQA4AC0ARgAzADYAQQAtADQAYgBiADEALQBCADAAOAA4AC0AQgBGADMAMAA2AEYAMAA2ADgANwBBAEUA");
				case 21:
					return StringUtil.DecodeBase64Unicode("NgA1AEQAOQBGAEIARAA4AC0AMwA3AEEAQQAtADQANgBhADEALQBCAEMANQA1AC0ANwBCAEMAQgAyADQAMAAyAEMAMwA5ADgA");
				// Index 22 and index 36 share the literal of 1, and 23 to 27 repeat 2 to 6.
				// Distinct serials can therefore produce the same salt and so the same HashTool
				// digest.
				case 22:
					return StringUtil.DecodeBase64Unicode("NQA3AEEARAAwADYAMwBFAC0ARAAzADcAMgAtADQAOQAzAGEALQBBAEEAQQA2AC0ANAA2AEIAMwBBADgAQQBEAEYARQA0ADAA");
				case 23:
					return StringUtil.DecodeBase64Unicode("MQBEADQANAA4ADcARgBEAC0ANwAyADEANQAtADQAMwAzADIALQBBADEAQQBBAC0AQgBBADcAQwBBADUAOAA3AEUAQgA3ADUA");
				case 24:
					return StringUtil.DecodeBase64Unicode("NAA2ADYAQwBCADMAQQBFAC0AMwA4AEIAQQAtADQANQBmAGEALQBCADgAQQA4AC0ANgBBADMAOQBEADQANgBCADYAMgAxADAA");
				case 25:
					return StringUtil.DecodeBase64Unicode("RQA2AEUANQBBAEMANQA4AC0ANQA0AEYAMQAtADQAMAA2AGIALQA5AEEAQQA0AC0AQwA4ADUANQA4AEUAMQAxADIANgA4ADcA");
				case 26:
					return StringUtil.DecodeBase64Unicode("MAAxAEEAQQAyAEYAMQBCAC0AQQA1ADgAOAAtADQAOQA0ADQALQBBAEIAQgA4AC0AQwBFADEARgAxAEMAQwBBADQAOQAyADAA");
				case 27:
					return StringUtil.DecodeBase64Unicode("OQA3AEYAQgBFADUARgBEAC0ARQBCADEAMwAtADQAZgA0ADkALQBBADIAQgAyAC0ARQA4AEIAMAAxAEQAQwBFADQAMgBBADkA");
				// Indexes 28 to 35 repeat 8 to 15 one for one, which leaves 0 and 7 as the only
				// indexes whose literal no other index returns.
				case 28:
					return StringUtil.DecodeBase64Unicode("QQBCADcANQBEAEMAQQA0AC0AQgA3ADcAOAAtADQAZAA3ADYALQBCAEYARAA5AC0ANgAyADAAQgBBAEIANABGAEIAMgBGADQA");
				case 29:
					return StringUtil.DecodeBase64Unicode("OAAyADkANQBEAEIAQQAzAC0ARgBCAEUAMQAtADQANQBlADcALQA4ADMAMABBAC0AQgA0ADIAMQAzADMANQA5ADIAQQAzADUA");
				case 30:
					return StringUtil.DecodeBase64Unicode("NwAwADIANQBGAEQAMwBEAC0AOQA3AEUAMwAtADQAZQAwADgALQA4ADkAMAAwAC0AQQAyAEYAMABGADQAOAA3ADcAOQA2AEYA");
				case 31:
					return StringUtil.DecodeBase64Unicode("NAA5ADMANQA2ADYAQwBBAC0ANABEAEMAOQAtADQAMQBmAGIALQBCAEQAQgAwAC0AMABCADkARgA2ADgAOQBEADgARABEADMA");
				case 32:
					return StringUtil.DecodeBase64Unicode("QgBCAEUANgAxADUAQgAxAC0AOQBBAEMANwAtADQANwBmAGIALQA5ADYANgA4AC0AQwBEADcAQQBGADQAQgBFAEUAOABFADkA");
				case 33:
					return StringUtil.DecodeBase64Unicode("NAA3ADgARABFADIAMQAyAC0AQwBGADgAMQAtADQAOQBmAGUALQBBAEUARQA1AC0ANAAwADkANwA5ADkAQgA3AEYANQA2AEYA");
				case 34:
					return StringUtil.DecodeBase64Unicode("NwBCADIANwAxAEMAQgBEAC0AMQAyAEEAMwAtADQAMwBhADIALQBBAEMAOAAzAC0ANwBDADgAOQBDAEEARgA3ADIAQgA3ADQA");
				case 35:
					return StringUtil.DecodeBase64Unicode("NwBEAEEAQwA5ADcAMAA3AC0AQgAxAEIAOQAtADQANgAwADgALQBBAEIAMAA2AC0AQQA0ADMARQAxADcAMQAwADcAOQAxADUA");
				case 36:
					return StringUtil.DecodeBase64Unicode("NQA3AEEARAAwADYAMwBFAC0ARAAzADcAMgAtADQAOQAzAGEALQBBAEEAQQA2AC0ANAA2AEIAMwBBADgAQQBEAEYARQA0ADAA");
				}
			}
		}
		// HashTool passes this null straight into hashing, where it throws instead of producing a
		// digest.
		return null;
	}
}
