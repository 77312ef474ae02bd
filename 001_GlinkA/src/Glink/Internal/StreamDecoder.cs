/*
 * Strips a four-byte header from the stream and returns the remaining bytes, inverting each one
 * when the header's inverted first byte has bit 32 set.
 */
namespace Glink.Internal
{
	class StreamDecoder
	{
		internal static byte[] DecodePayload(long length, System.IO.Stream stream)
		{
			byte flags = (byte)stream.ReadByte();
			flags = (byte)~flags;
			for (int i = 1; i < 4; i++) {
				stream.ReadByte();
			}
			byte[] data = new byte[stream.Length - stream.Position];
			stream.Read(data, 0, data.Length);
			// Example: a stored first byte of 0xDF inverts to 0x20, so the payload bytes are
			// inverted.
			if ((flags & 32) != 0) {
				for (int j = 0; j < data.Length; j++) {
					data[j] = (byte)~data[j];
				}
			}
			return data;
		}
	}
}
