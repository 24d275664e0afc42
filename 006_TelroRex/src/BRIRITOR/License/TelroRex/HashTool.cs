/*
 * Builds and checks salted MD5 digests as strings. The salt is a value that RandomNumber looks up
 * by product code or serial. That salt is hashed, appended to the input and hashed again, so the
 * result is H(input + H(salt)).
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using static System.StringComparer;

namespace BRIRITOR.License.TelroRex;

public class HashTool
{
	private Hashtable cache;

	public string GetHashValue(string input)
	{
		return ComputeHashHex(input);
	}

	public string GetHashValueByProductCode(string input, string productCode)
	{
		return ComputeHashHex(input + ComputeHashHex(RandomNumber.GetProductCodeRandomNumber(productCode)));
	}

	public string GetHashValue(string input, string serialNumber)
	{
		return ComputeHashHex(input + ComputeHashHex(RandomNumber.GetProductSerialRandomNumber(serialNumber)));
	}

	public bool VerifyHashValue(string input, string hash, string serialNumber)
	{
		// Rebuilds the same salted string as GetHashValue(input, serialNumber), so that method's
		// output matches here whatever its letter case. An unknown serial gives a null salt, and
		// ComputeHashHex then throws ArgumentNullException instead of returning false.
		return MatchesHash(input + ComputeHashHex(RandomNumber.GetProductSerialRandomNumber(serialNumber)), hash);
	}

	private static string ComputeHashHex(string q)
	{
		// MD5 gives 16 bytes, so the loop appends 16 pieces, each byte formatted with the decoded
		// format string. Encoding.Default depends on the platform and runtime, so non-ASCII input
		// can give different bytes and digests across environments.
		byte[] array = MD5.Create().ComputeHash(Encoding.Default.GetBytes(q));
		StringBuilder stringBuilder = new StringBuilder();
		for (int num = 0; num < array.Length; num++)
		{
			stringBuilder.Append(array[num].ToString(StringUtil.DecodeBase64Unicode("eAAyAA==")));
		}
		return stringBuilder.ToString();
	}

	private static bool MatchesHash(string q, string r)
	{
		string value = ComputeHashHex(q);
		StringComparer ordinalIgnoreCase = OrdinalIgnoreCase;
		if (ordinalIgnoreCase.Compare(value, r) == 0)
		{
			return true;
		}
		return false;
	}
}
