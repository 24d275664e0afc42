/*
 * Holds the helpers that RandomNumber and HashTool use to decode Base64 UTF-16 literals at run
 * time, plus a character inverter and a few constant or empty helpers.
 */
using System;
using System.Text;
using static System.Convert;

internal class StringUtil
{
	private static bool i;

	private static bool f = false;

	private static bool g = false;

	private static bool h = false;

	internal static void ApplyFlag(bool q)
	{
	}

	/// <summary>
	/// Maps each char to 255 minus its low byte, so 'A' (65) becomes 190. Applying it twice
	/// restores chars below 256, while higher chars lose their upper byte.
	/// </summary>
	internal static string InvertChars(string q)
	{
		string text = "";
		for (int i = 0; i < q.Length; i++)
		{
			text += (char)(255 - (byte)q[i]);
		}
		return text;
	}

	internal static string DecodeBase64Unicode(string q)
	{
		// Throws FormatException on malformed Base64; the bytes are read as UTF-16 little-endian,
		// two per character.
		byte[] bytes = FromBase64String(q);
		return Encoding.Unicode.GetString(bytes, 0, bytes.Length);
	}

	internal static int GetZero()
	{
		return 0;
	}

	internal static object GetNull()
	{
		return null;
	}

	internal static void Reset()
	{
	}
}
