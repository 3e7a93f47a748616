/*
 * Turns a byte array into lowercase hexadecimal text, two characters per byte, written either into
 * a new buffer or into one the caller supplies.
 */
using UnityEngine;

public static class HexEncoder {
	
	private static readonly char[] hexdigits = new char[] {
		'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b',
		'c', 'd', 'e', 'f'
	};
	
	public static string HexDigits(byte[] digest)
	{
		char[] str = new char[digest.Length * 2];
		
		for (int i = 0, istr = 0;
		     i < digest.Length;
		     i++, istr += 2) {
			// The high nibble comes first, so the byte 0xA7 gives 'a' and then '7'.
			str[istr] = hexdigits[(digest[i] >> 4) & 0xf];
			str[istr + 1] = hexdigits[digest[i] & 0xf];
		}
		return new string(str);
	}
	
	/// <summary>
	/// The caller's buffer must hold at least twice the digest length, and the returned string
	/// covers the whole buffer.
	/// </summary>
	public static string HexDigits(byte[] digest, char[] tempHexString)
	{

		for (int i = 0, istr = 0;
		     i < digest.Length;
		     i++, istr += 2) {
			tempHexString[istr] = hexdigits[(digest[i] >> 4) & 0xf];
			tempHexString[istr + 1] = hexdigits[digest[i] & 0xf];
		}
		return new string(tempHexString);
	}
}
