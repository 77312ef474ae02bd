using System;
using System.Security.Cryptography;

namespace no.gallavo.glink.utils
{
	/// <summary>
	/// One-way password hashing; a password is checked by hashing the try and comparing the hashes.
	/// </summary>
	public class Crypt
	{
		/// <returns>"$" and the SHA-256 of the password's UTF-8 bytes in hex (no ':' or line break,
		/// fit for the users file); "" for an empty password, null for null</returns>
		public static string encrypt(string s)
		{
			if (s == null || s.Length == 0)
			{
				return s;
			}
			return "$" + Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
		}
	}
}
