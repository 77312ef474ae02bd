using System;

namespace no.gallavo.glink.utils
{
	/// <summary>
	/// Conversions between terminal data (8-bit ISO-8859-1 bytes, 16-bit screen chars) and strings.
	/// </summary>
	public class GByteStringConv
	{
		public const string isoEncodingName = "ISO-8859-1";

		/// <returns>one byte per char, ISO-8859-1 (unmappable chars become '?'); null for null</returns>
		public static byte[] stringToByteArray(string s)
		{
			return s == null ? null : System.Text.Encoding.Latin1.GetBytes(s);
		}

		public static string byteArrayToString(byte[] b)
		{
			return b == null ? null : byteArrayToString(b, 0, b.Length);
		}

		/// <returns>one char per byte, ISO-8859-1; null for null</returns>
		public static string byteArrayToString(byte[] b, int offset, int length)
		{
			return b == null ? null : System.Text.Encoding.Latin1.GetString(b, offset, length);
		}

		public static string shortArrayToString(short[] s)
		{
			return s == null ? null : shortArrayToString(s, 0, s.Length);
		}

		/// <returns>one char per 16-bit screen/print char; null for null</returns>
		public static string shortArrayToString(short[] s, int offset, int length)
		{
			if (s == null)
			{
				return null;
			}
			char[] c = new char[length];
			for (int i = 0; i < length; i++)
			{
				c[i] = (char) s[offset + i];
			}
			return new string(c);
		}
	}
}
