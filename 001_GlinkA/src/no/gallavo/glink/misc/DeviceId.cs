/*
 * Builds and checks device identifier strings. getDeviceIdSting fixes the raw id to 16 characters,
 * adds a fixed prefix, appends a two-character CRC-16 and encodes the whole with the 32-symbol
 * LegalBase32 alphabet. crcOk reverses that encoding and compares the trailing checksum with one
 * recomputed by the same crc2. Encoder and decoder share LegalBase32, so ids made with a different
 * alphabet no longer decode.
 */
using System;

namespace no.gallavo.glink.misc
{
	public class DeviceId
	{
        private static String agent = String.Empty;
		private static String LegalBase32 = "123456789ABCDEFGHJKLMNOPQRSTUVWXYZ";

        public static String getAgent()
        {
            return agent;
        }

		public static String getDeviceIdSting(String id)
		{
			// Shorter ids are left-padded with 'X' and longer ones keep their last 16 characters,
			// so "123" becomes thirteen X's followed by "123".
			while (id.Length < 16) {
				id = 'X' + id;
			}
			if (id.Length > 16) {
				id = id.Substring(id.Length - 16);
			}
			id = "GALLAVO" + id;
			// The 7-character prefix plus 16 gives 23, and the CRC makes 25, a multiple of 5, so
			// toBase32 emits exactly 40 symbols.
			id += crc2(id);
			id = toBase32(id);
			id = encodeURL(id);
			return id;
		}

		public static String encodeURL(String s)
		{
			String res = String.Empty;
			for (int i = 0; i < s.Length; i++) {
				if (s[i] == '+') {
					res += "%2B";
				} else if (s[i] == '=') {
					res += "%3D";
				} else {
					res += s[i];
				}
			}
			return res;
		}

		/// <summary>
		/// Feeds one byte into a CRC-16 with reflected polynomial 0xA001, taking bits least
		/// significant first.
		/// </summary>
		static int updcrc(int c, int crc)
		{
			for (int i = 0; i < 8; i++) {
				if ((c & 1) != (crc & 1)) {
					crc = crc >> 1;
					crc = crc ^ 0xa001;
				} else {
					crc = crc >> 1;
				}
				c = c >> 1;
			}
			return crc;
		}

		static String crc2(String data)
		{
			int m = 0;
			for (int i = 0, n = data.Length; i < n; i++) {
				m = updcrc(data[i], m);
			}
			// High byte first, as two chars; crcOk compares against this exact form.
			return String.Empty + (char)((m >> 8) & 0xff) + (char)(m & 0xff);
		}

		static char gf(int a)
		{
			return LegalBase32[31 & a];
		}

		static String toBase32(String data)
		{
			int len = data.Length;
			String res = String.Empty;
			if ((len % 5) != 0) {
				data += (Char)0;
			}
			// Each 5-character group yields 8 five-bit symbols; characters are treated as bytes,
			// and gf masks away the extra bits.
			for (int i = 0; i < len; i += 5) {
				res += gf(data[i] >> 3);
				res += gf(data[i] << 2 | data[i + 1] >> 6);
				if (i + 1 >= len) {
					break;
				}
				res += gf(data[i + 1] >> 1);
				res += gf(data[i + 1] << 4 | data[i + 2] >> 4);
				if (i + 2 >= len) {
					break;
				}
				res += gf(data[i + 2] << 1 | data[i + 3] >> 7);
				if (i + 3 >= len) {
					break;
				}
				res += gf(data[i + 3] >> 2);
				res += gf(data[i + 3] << 3 | data[i + 4] >> 5);
				if (i + 4 >= len) {
					break;
				}
				res += gf(data[i + 4]);
			}
			return res;
		}

		static String fromBase32(String base32)
		{
			int len = base32.Length;
			String res = String.Empty;
			base32 = base32.ToUpper();
			// Any character outside the alphabet, checked after upper-casing, makes the result
			// null.
			for (int i = 0; i < len; i++) {
				if (LegalBase32.IndexOf(base32[i]) < 0) {
					return null;
				}
			}
			// Each 8-symbol group rebuilds 5 bytes, each masked to 255.
			for (int i = 0; i < len; i += 8) {
				if (i + 1 >= len) {
					break;
				}
				res += (char)(((LegalBase32.IndexOf(base32[i]) << 3 | LegalBase32.IndexOf(base32[i + 1]) >> 2)) & 255);
				if (i + 3 >= len) {
					break;
				}
				res += (char)(((LegalBase32.IndexOf(base32[i + 1]) << 6 | LegalBase32.IndexOf(base32[i + 2]) << 1 | LegalBase32.IndexOf(base32[i + 3]) >> 4)) & 255);
				if (i + 4 >= len) {
					break;
				}
				res += (char)(((LegalBase32.IndexOf(base32[i + 3]) << 4 | LegalBase32.IndexOf(base32[i + 4]) >> 1)) & 255);
				if (i + 6 >= len) {
					break;
				}
				res += (char)(((LegalBase32.IndexOf(base32[i + 4]) << 7 | LegalBase32.IndexOf(base32[i + 5]) << 2 | LegalBase32.IndexOf(base32[i + 6]) >> 3)) & 255);
				if (i + 7 >= len) {
					break;
				}
				res += (char)(((LegalBase32.IndexOf(base32[i + 6]) << 5 | LegalBase32.IndexOf(base32[i + 7]))) & 255);
			}
			return res;
		}

		public static Boolean crcOk(String base32)
		{
			if (base32 == null || base32.Length < 3) {
				return false;
			}
			String data = fromBase32(base32);
			if (data == null) {
				return false;
			}
			// The last two decoded characters are the stored checksum, so a 40-symbol id decodes
			// to 23 data characters plus 2.
			String payCrc = data.Substring(data.Length - 2);
			data = data.Substring(0, data.Length - 2);
			String crc = crc2(data);
			return payCrc.Equals(crc);
		}
	}
}
