/*
 * Each method hashes the UTF-8 bytes of its text and passes the digest to HexEncoder.HexDigits.
 * The hash object is disposed by its using block after every call.
 */
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Lower-case hex digests of a string's UTF-8 bytes.
/// </summary>
public static class SecurityUtils
{
	public static string MD5(string text)
	{
		using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
		{
			return HexEncoder.HexDigits(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
		}
	}

	public static string SHA1(string text)
	{
		using (System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create())
		{
			return HexEncoder.HexDigits(sha1.ComputeHash(Encoding.UTF8.GetBytes(text)));
		}
	}
}
