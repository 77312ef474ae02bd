namespace no.gallavo.glink.utils
{
	/// <summary>
	/// Reversible scrambling of stored passwords and transferred buffers: applying it twice gives the original.
	/// </summary>
	public class EncryptB
	{
		private static readonly byte[] key = { 0x17, 0x0B, 0x1D, 0x05, 0x13, 0x0E, 0x1A, 0x09 };

		/// <summary>
		/// Scrambles (or unscrambles) length bytes of buf from offset, in place.
		/// </summary>
		public static void XorBuffer(byte[] buf, int offset, int length)
		{
			for (int i = 0; i < length; i++)
			{
				buf[offset + i] ^= key[i % key.Length];
			}
		}

		/// <summary>
		/// Scrambles (or unscrambles) a string. Only the low five bits of each char change, so printable
		/// text stays printable and holds no line breaks (it is kept in profile files).
		/// </summary>
		/// <returns>the other form; null for null</returns>
		public static string XorString(string s)
		{
			if (s == null)
			{
				return null;
			}
			char[] c = s.ToCharArray();
			for (int i = 0; i < c.Length; i++)
			{
				if (c[i] >= ' ')
				{
					c[i] = (char) (c[i] ^ key[i % key.Length]);
				}
			}
			return new string(c);
		}
	}
}
