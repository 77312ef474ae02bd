/*
 * Collects emulator debug output in a locked 4096-byte buffer and sends it either to a file
 * through the server or to a StreamWriter. debugStart builds the Advanced or Simple subclass based
 * on configuration and sets the output mode. Writes go through writeByte, which flushes the buffer
 * when it is full. DebugAdvanced writes timestamped hex dumps and messages. DebugSimple logs raw
 * bytes and inserts a label each time the data direction changes.
 */
using System;
using System.IO;

using no.gallavo.glink.Emulation2;
using no.gallavo.glink.config;
using no.gallavo.glink.utils;

namespace no.gallavo.glink.debug
{
	public abstract class Debug
	{
		public const int E_NONE = 0;
		public const int E_SEGMENT = 1;
		public const int E_MESSAGE = 2;
		public const int E_TURN = 3;
		public const int E_GROUP = 4;
		public const int E_ATTMSG = 5;

		/// <summary>
		/// Output modes stored in level: NONE drops all writes, FILE goes through server.fileWrite
		/// to fullPath, SCREEN goes to dbPw.
		/// </summary>
		private const int NONE = 0;
		private const int FILE = 1;
		private const int SCREEN = 2;
		public const int BUFFER_SIZE = 4096;

        public string fullPath;
        public System.IO.StreamWriter dbPw;

		private int buffer_count;
		private byte[] debug_buf;
		private Main EmulatorHost;
		internal bool useEbcdic;
		private int level;

		private object lockObject=new object();
	
		public abstract void commsMessage(string s);
		public abstract void commsInput(int b);
		public abstract void commsOutput(int b);
		public abstract void trace(byte[] buf, int len, bool input);
		

		public virtual void init(Main m)
		{
			debug_buf = new byte[BUFFER_SIZE];
			buffer_count = 0;
			EmulatorHost = m;
		}

		public static Debug debugStart(Main glmain, String path)
		{
			Debug debug;
			try
			{				
				// If the class name does not resolve, Type.GetType returns null and CreateInstance
				// throws, so the catch falls back to DebugSimple.
				Type theType = Type.GetType("no.gallavo.glink.debug.Debug" + (glmain.config.com.debugAdvanced ? "Advanced" : "Simple"));
				debug = (Debug)System.Activator.CreateInstance(theType);
			}
			catch (Exception)
			{
				debug = new DebugSimple();
			}
			
			// save connection path and open connection
            debug.fullPath = path ?? glmain.server.fileDebugPath();
            debug.dbPw = null;

			debug.init(glmain);
			// level must be set before the header writes, because writeByte discards everything
			// while level is NONE.
			debug.level = FILE;
			debug.writeString(glmain.server.getLicenseInfoString());
			debug.writeChar('\n');
			debug.writeString(debug.getDebugHeaderString());
			debug.writeChar('\n');
			
			return debug;
		}

        public static Debug debugStart(Main glmain, System.IO.StreamWriter outStream)
		{
			Debug debug;
			try
			{
				Type theType = Type.GetType("no.gallavo.glink.debug.Debug" + (glmain.config.com.debugAdvanced ? "Advanced" : "Simple"));
				debug = (Debug)System.Activator.CreateInstance(theType);
			}
			catch (Exception)
			{
				debug = new DebugSimple();
			}

			debug.dbPw = outStream;
            debug.fullPath = null;

			debug.init(glmain);
			// A null writer leaves debugging off, and the header is not written.
			debug.level = outStream == null ? NONE : SCREEN;

			if (outStream != null)
			{
				outStream.WriteLine(glmain.server.getLicenseInfoString());
				outStream.WriteLine(debug.getDebugHeaderString());
			}
			
			return debug;
		}

		private String getDebugHeaderString()
		{
			return GlinkVersion.copyright + " " + GlinkVersion.releaseNumber + " Debugging " + DateTime.Now + GlinkVersion.extraInfo;
		}

		public void startDebug(System.IO.StreamWriter p)
		{
            // Skips re-attaching the same writer so the license line is not repeated.
            if ((p == dbPw) && (level == SCREEN))
                return;

			dbPw = p;
			level = p == null ? NONE : SCREEN; 
			if (p != null)
			{
				p.WriteLine(EmulatorHost.server.getLicenseInfoString());
			}
		}

		public void stopDebug()
		{
			flush();
			level = NONE;
		}

		public bool isDebugging()
		{
			return level != NONE;
		}

		internal void writeByte(byte c)
		{
			lock (lockObject)
			{
				if (debug_buf == null || level == NONE)
					return;

				// A full buffer is written out first. If the file write fails, debugFlush leaves
				// buffer_count unchanged, and the check below discards the buffer instead.
				if (buffer_count >= BUFFER_SIZE)
					debugFlush();

				// discard the buffer if it could not be written out
				if (buffer_count >= BUFFER_SIZE)
					buffer_count = 0;

				debug_buf[buffer_count++] = c;
			}
		}

		internal void writeChar(char c)
		{
			// The cast keeps only the low 8 bits, so characters above 255 are stored truncated.
			writeByte((byte)c);
		}

		internal void writeString(String s)
		{
			for (int i = 0; i < s.Length; i++)
				writeChar(s[i]);
		}

		public void clear(bool addInfoText)
		{
			buffer_count = 0;
			if (level != NONE)
			{
                if (level == FILE)
                {
                    // Calls fileWrite with a zero count and mode 1, unlike debugFlush, which uses
                    // mode 2. If the call fails, no header is written.
                    if (!EmulatorHost.server.fileWrite(fullPath, debug_buf, 0, 1)) return;
                    
                    if (addInfoText)
                    {
                        writeString(EmulatorHost.server.getLicenseInfoString());
                        writeChar('\n');
                        writeString(getDebugHeaderString());
                        writeChar('\n');
                        debugFlush();
                    }
                }
                else
                {
                    dbPw.Write(String.Empty);
			        dbPw.Flush();
			    }
			}
		}

		public void flush()
		{
			lock (lockObject)
			{
				debugFlush();
			}
		}

		private void debugFlush()
		{
			// Callers hold lockObject. When level is NONE the buffered bytes are dropped by
			// resetting the count.
			if (buffer_count <= 0)
				return;
			if (level != NONE)
			{
                if (level == FILE)
				{
					// optimize using core function (minimun of file I/O operations)
                    if (!EmulatorHost.server.fileWrite(fullPath, debug_buf, buffer_count, 2)) return;
				}
				else
				{
					// use string representation
					String s = GByteStringConv.byteArrayToString(debug_buf, 0, buffer_count);
					dbPw.Write(s);
					dbPw.Flush();
				}
			}
			buffer_count = 0;
		}

		public void stop()
		{
			flush();
			level = NONE;
		}

		public void protocolInput(int b, int l)
		{
		}

		public void protocolOutput(int b, int l)
		{
		}
		public void setEbcdicFlag(Emu emu)
		{
			useEbcdic = emu.isEbcdicSession();
		}
		public void setEbcdicFlag(bool ebcdic)
		{
			useEbcdic = ebcdic;
		}
	}

	public class DebugAdvanced : Debug
	{
		private String line_separator = "\r\n";

		public DebugAdvanced()
		{
		}

		public override void init(Main m)
		{
			base.init(m);
		}

		private String getDebugTimeStamp()
		{
			DateTime calendar = DateTime.Now;
            return calendar.ToString("HH:mm:ss.fff");
		}

		public override void trace(byte[] buf, int len, bool input)
		{
			// Locks on this rather than lockObject, and each writeByte still takes lockObject.
			lock (this)
			{
				String charLine = String.Empty;
				int i = 0;
				// Header such as "R (20)" for received or "S (20)" for sent, preceded by a
				// timestamp.
				writeString(line_separator + getDebugTimeStamp() + " " + (input ? "R " : "S ") + "(" + len + ")" + line_separator);

				if (len > 0)
					writeString("00000  ");
				while (i < len)
				{
					// Each byte becomes two hex digits and a space, and its character is gathered
					// into charLine.
					int b = (buf[i++]) & 0xff;
					// Hex value
					debugPutHex((b >> 4) & 0x0f);
					debugPutHex(b & 0x0f);
					writeChar(' ');
					// The lookup table is applied only to the character column, so the hex column
					// still shows raw bytes.
					if (useEbcdic)
						b = Emulation.ebcdicAscii[b & 0xff];
					// Char value
					if (b >= 32 && b < 255)
						charLine += (char)b;
					else
						charLine += '.';
					// A row ends every 16 bytes or at the last byte. With len 20, the first row
					// ends at i=16 and the next offset prints as "0001"+"0" = "00010". The final
					// row ends at i=20 and is padded for j=20..31, twelve times three spaces, so "
					// *" lines up.
					if (i % 16 == 0 || i >= len)
					{
						// need some space if less than 16 bytes in last row
						for (int j = i; j % 16 != 0; j++)
							writeString ("   ");
						writeString(" *");
						writeString(charLine + line_separator);
						if (i < len)
						{
							writeString((i >> 4).ToString("X4"));
							writeString ("0  ");
						}
						charLine = String.Empty;
					}
				}
				flush();
			}

		}
		public override void commsInput(int b)
		{
		}

		public override void commsOutput(int b)
		{
		}

		
		/// <summary>
		/// Writes the timestamp, "C" and the text. An empty string writes only a line break. Both
		/// cases flush at once.
		/// </summary>
		public override void commsMessage(string s)
        {
			if ((s.Length>0))
			{
				writeString(this.getDebugTimeStamp() + " " + "C " + s + this.line_separator);
			}
			else
			{
				writeString(this.line_separator);
			}
			flush();			
		}

		private void debugPutHex(int c)
		{
			// Values 0–9 print as digits and 10–15 as 'A'–'F'.
			if (c <= 9)
			{
				writeString("" + c);
			}
			else
			{
				writeChar((char)('A' + (c - 10)));
			}
		}
	}

	public class DebugSimple : Debug
	{
		/// <summary>
		/// Starts true after init, so the first input byte gets no label and the first output byte
		/// gets "Output:".
		/// </summary>
		private bool dataInFlag;
		private string BINPUT = "Input:";
		private string BOUTPUT = "Output:";

		public DebugSimple()
		{
		}

		public override void init(Main m)
		{
			base.init(m);
			dataInFlag = true;
		}

		public override void commsInput(int b)
		{
			// A label is written only when the direction switches, and no line break is added.
			if (!dataInFlag)
			{
				for (int i = 0; i < BINPUT.Length; i++)
					writeChar(BINPUT[i]);
				dataInFlag = true;
			}
			writeByte((byte)b);
		}

		public override void commsOutput(int b)
		{
			if (dataInFlag)
			{
				for (int i = 0; i < BOUTPUT.Length; i++)
					writeChar(BOUTPUT[i]);
				dataInFlag = false;
			}
			writeByte((byte)b);
		}

		public override void commsMessage(string s)
		{ }

		public override void trace(byte[] buf, int len, bool input)
		{ }
	}
}
