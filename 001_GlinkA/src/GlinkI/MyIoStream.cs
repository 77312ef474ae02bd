using System.IO;
using no.gallavo.glink.utils;

namespace GlinkI
{
    /// <summary>
    /// Byte-line reader and writer over a stream, with one byte of lookahead in peekByte.
    /// </summary>
    public class MyIoStream
    {
		private Stream stream;
		/// <summary>
		/// When true, lines end in LF only; otherwise they end in CR LF.
		/// </summary>
		private bool internalFormat;
		private int peekByte = -1;

		/// <summary>
		/// Initializes a new instance of the <see cref="GlinkI.MyIoStream"/> class.
		/// </summary>
		/// <param name="stream">Stream.</param>
        public MyIoStream(Stream stream, bool internalFormat)
        {
			this.stream = stream;
            this.internalFormat = internalFormat;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="GlinkI.MyIoStream"/> class.
		/// </summary>
		/// <param name="stream">Stream.</param>
		public MyIoStream(Stream stream)
		{
			this.stream = stream;
			this.internalFormat = false;
		}

		/// <summary>
		/// Close this instance.
		/// </summary>
		public void Close()
		{
            stream.Flush();
			stream.Close();
		}

		/// <summary>
		/// Reads a line from the file.
		/// </summary>
		/// <returns>Line if a line was read, otherwise null.</returns>
		public byte[] readLine()
		{
			MemoryStream resultStream = new MemoryStream(128);
			int tempByte = (peekByte != -1) ? peekByte : stream.ReadByte();
			peekByte = -1;
			bool eat = false;

			// null is returned only at end of stream.
			if (tempByte == -1) return null;	// No data

            // Skip NewLine characters
			while (tempByte == 13 || tempByte == 10) {
				tempByte = stream.ReadByte();
				eat = true; 
			}
			if (eat) {
				if (tempByte != -1) peekByte = tempByte;
				return new byte[0];
			}

			while (tempByte != -1 && tempByte != 13 && tempByte != 10) {
				resultStream.WriteByte((byte)tempByte);
				tempByte = stream.ReadByte();
			}
			while (tempByte == 13) {
				tempByte = stream.ReadByte();
			}
			// Keeps the byte after a bare CR, so "a\rb" reads as "a" then "b".
			if (tempByte != -1 && tempByte != 13 && tempByte != 10) peekByte = tempByte;

			return resultStream.ToArray();
		}

		public void writeByteLine(byte[] line, bool withNewLine)
		{
			// A null line writes only the terminator.
			if (line != null) {
				for (int i = 0; i < line.Length; i++)
					stream.WriteByte(line[i]);
			}
			if (withNewLine) {
                if (!internalFormat) stream.WriteByte((byte) 13);
				stream.WriteByte((byte) 10);
			}
		}

		public void writeByteLine(byte[] line)
		{
			writeByteLine(line, true);
		}

		public void writeStringLine(string line)
		{
			writeByteLine (GByteStringConv.stringToByteArray(line));
		}
    }
}
