/*
 * Runs a TN5250 Telnet session over the inherited Telnet transport. Outgoing emulator bytes
 * collect in comSendBuffer behind a ten-byte record header, and comEndSignal sends them as one
 * record ending in IAC EOR. fillComBuffer reads incoming bytes in blocks and feeds them one at a
 * time through a Telnet option state machine keyed by optionCount. Plain data bytes go to
 * verify5250, which uses the record header to set commsFC1, commsFC2 and ccSendLength.
 * Subnegotiation requests are answered by sendsbmsg2 or sendDeviceType. onWorkerStart must run
 * local5250Init before any traffic, because it resets the negotiation flags and sets
 * ccReceiveLength to 7 so the first header gets parsed.
 */
using System;
using Glink.Internal;
using no.gallavo.glink.utils;

namespace no.gallavo.glink.com
{
	public class ComTN5250 : Telnet
	{
		internal const int StateIdle = 0;
		internal const int StateNegotiating = 1;
		internal const int StateActive = 2;

		// IBM 5250 Telnet Terminal Definitions

		private const int WILL = 251;
		private const int WONT = 252;
		private const int DO = 253;
		private const int DONT = 254;
		private const int IAC = 255;
		private const int SE = 240;
		private const int SB = 250;
		private const int END_OF_RECORD = 239;
		private const int ABORT_OUTPUT = 245;

		private const int OPT_BINARY = 0;
		private const int OPT_SGA = 3;
		private const int TERM_TYPE = 24;
		private const int NEG_EOR = 25;
		private const int TN5250E = 39;

		private const int TN5250E_IS = 0;
		private const int ENV_VAR = 0;
		private const int ENV_VALUE = 1;
		private const int ENV_ESC = 2;
		private const int ENV_USERVAR = 3;

		/// <summary>
		/// realComSendChar stops accepting bytes at index 8189. The last byte, a possibly doubled
		/// IAC and the two-byte IAC EOR mark then fill the buffer to exactly 8192.
		/// </summary>
		private const int COMSEND_BUFSIZE = 8192;
		private const int COMRECV_BUFSIZE = 1024;

		private static string[] tn5250eKeyWords = {
			StringTable.GetString2(39984),
			StringTable.GetString2(39999),
			StringTable.GetString2(40016),
			StringTable.GetString2(40031),
			StringTable.GetString2(40054),
			StringTable.GetString2(40075),
			StringTable.GetString2(40090),
			StringTable.GetString2(40113),
			StringTable.GetString2(40140),
			StringTable.GetString2(40165)
		};

		/// <summary>
		/// Holds 0, 1 or 2 once a record header has been parsed. At IAC EOR, fillComBuffer hands
		/// the caller 3 when this is 2, 23 when it is 1, and nothing when it is 0.
		/// </summary>
		private int ccSendLength;
		/// <summary>
		/// The next write position in comSendBuffer. 0 means no record has been started yet and is
		/// treated as 10, so data always lands after the header slots.
		/// </summary>
		private int ccSendIndex;
		/// <summary>
		/// The number of IAC bytes that were doubled in the send buffer. It is subtracted so that
		/// the record length counts each IAC once.
		/// </summary>
		private int ccSendIACLength;
		/// <summary>
		/// The number of header bytes verify5250 expects. It starts at 7, grows once byte 6 is
		/// read, and drops to 0 when the header is complete.
		/// </summary>
		private int ccReceiveLength;
		/// <summary>
		/// The number of header bytes stored since the last IAC EOR. When this exceeds
		/// ccReceiveLength, the header is done and later bytes pass to the caller as data.
		/// </summary>
		private int ccReceiveEOR;
		private bool ccSendChecked;
		private bool ccIAC;
		/// <summary>
		/// Set when received header bytes 4 and 5 are not both zero. It selects the 1,2 flag pair
		/// in outgoing headers and routes the finished header to computemtdState.
		/// </summary>
		private bool mtdData;
		/// <summary>
		/// Recomputed by getMtdState during option negotiation, and read by getTn5250eStr to decide
		/// which values are offered.
		/// </summary>
		private bool mtd;
		private string device;
		private byte[] comSendBuffer = new byte[COMSEND_BUFSIZE];
		private byte[] comReceiveBuffer = new byte[COMRECV_BUFSIZE];

		internal override int defaultPort()
		{
			// Port 992 is used with SSL; otherwise the port is 23.
			if (glinkMain.config.com.useSSL == true)
				return 992;
			return 23;
		}

		public ComTN5250()
		{
		}

		private void transmit5250(byte[] buf)
		{
			// Each byte is logged only when advanced debugging is on. The whole array is then
			// written in a single call.
			int i = 0;
			if (glinkMain.isDebugging())
				if (glinkMain.config.com.debugAdvanced == true)
					for (i = 0; i < buf.Length; i++)
						glinkMain.debug.protocolOutput(buf[i], 1);
			writeBytes(buf, buf.Length);
		}

		public override void comEndSignal()
		{
			// Does nothing while disconnected. Otherwise the inherited flush runs first, so any
			// bytes it pushes through realComSendChar are part of this record.
			if (isComGoing() == false)
				return;
			comBFlush();
			transmitEORmark();
		}

		internal override void SetComGoing(bool isComGoing)
		{
			// Initial turn 0 or 2 locks the keyboard on connect. Any other value sends API
			// notification 7 after notification 3.
			bool lockKeyboard = isComGoing && (glinkMain.config.com.initialTurn == 2 || glinkMain.config.com.initialTurn == 0);
			comGoing = isComGoing;
			if (comGoing == false && glinkMain.emu != null)
				glinkMain.emu.printStop();
			if (isComGoing && lockKeyboard)
				glinkMain.emu.setKeybLocked(true, false);
			glinkMain.notifyGlinkApi(isComGoing ? 3 : 4);
			if (isComGoing && !lockKeyboard)
				glinkMain.notifyGlinkApi(7);
			if (glinkMain.status != null)
				glinkMain.status.setComGoing(isComGoing);
		}

		/// <summary>
		/// Frames the buffered data as one record. Bytes 0–1 hold the length, big-endian, then come
		/// 0x12 0xA0, two flag bytes (1,2 when mtdData, else 0,0), 4, commsFC1, 0 and commsFC2. IAC
		/// EOR is appended after the data. Example: 5 data bytes including one IAC make ccSendIndex
		/// 16, so the length is 16−1 = 15 and 18 bytes are written.
		/// </summary>
		private void transmitEORmark()
		{
			int dataLength = 0;
			int headerIndex = 0;
			int localComSendIndex = 0;

			// With no data buffered, an empty record is still sent. Its length is 10, the header
			// alone.
			if (ccSendIndex == 0)
				ccSendIndex = 10;

			dataLength = ccSendIndex - ccSendIACLength;

			comSendBuffer[ccSendIndex++] = IAC;
			comSendBuffer[ccSendIndex++] = END_OF_RECORD;

			comSendBuffer[headerIndex++] = (byte)((dataLength >> 8) & 0xFF);
			comSendBuffer[headerIndex++] = (byte)(dataLength & 0xFF);
			// A length whose low byte is 255 is doubled in the header so it is not read as IAC.
			// The data is moved right by one to make room.
			if ((dataLength & 0xFF) == IAC)
			{
				comSendBuffer[headerIndex++] = (byte)(dataLength & 0xFF);
				Array.Copy(comSendBuffer, 10, comSendBuffer, 11, ccSendIndex);
				ccSendIndex++;
			}
			comSendBuffer[headerIndex++] = 0x12;
			comSendBuffer[headerIndex++] = 0xA0;
			if (mtdData)
			{
				comSendBuffer[headerIndex++] = 1;
				comSendBuffer[headerIndex++] = 2;
			}
			else
			{
				comSendBuffer[headerIndex++] = 0;
				comSendBuffer[headerIndex++] = 0;
			}
			comSendBuffer[headerIndex++] = 4;
			comSendBuffer[headerIndex++] = commsFC1;
			comSendBuffer[headerIndex++] = 0;
			comSendBuffer[headerIndex++] = commsFC2;

			if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
			{
				for (localComSendIndex = 0; localComSendIndex < headerIndex; localComSendIndex++)
					glinkMain.debug.protocolOutput(comSendBuffer[localComSendIndex], 1);
				for (localComSendIndex = headerIndex; localComSendIndex < ccSendIndex; localComSendIndex++)
					glinkMain.debug.commsOutput(comSendBuffer[localComSendIndex]);
			}

			writeBytes(comSendBuffer, ccSendIndex);
			// Leaves the buffer ready for the next record, right after the header slots.
			ccSendIndex = 10;
			ccSendIACLength = 0;
		}

		public override void realComSendBuf(byte[] s, int l)
		{
			int i = 0;
			// Each byte is masked to 0..255 before buffering.
			for (i = 0; i < l; i++)
				realComSendChar(s[i] & 0xFF);
		}

		private void realComSendChar(int c)
		{
			if (ccSendIndex == 0)
				ccSendIndex = 10;
			// While comms are busy or the buffer is full, bytes are dropped without notice.
			if (!isBusyComms() && ccSendIndex < (COMSEND_BUFSIZE - 3))
			{
				comSendBuffer[ccSendIndex++] = (byte)c;
				// A data byte of 255 is doubled. Only the extra copy is counted in
				// ccSendIACLength.
				if (c == IAC)
				{
					comSendBuffer[ccSendIndex++] = (byte)c;
					ccSendIACLength++;
				}
			}
		}

		private void sendsbmsg(string msg)
		{
			string str = StringTable.GetString2(39785) + msg;
			SendSubnegotiation(0, str.ToCharArray());
		}

		private void sendsbmsg2()
		{
			string model = string.Empty;
			// Models 0–11 each map to a fixed string. Any other value leaves model empty, so only
			// the prefix is sent.
			switch (glinkMain.config.com.ibm5250Model)
			{
			case 0: model = StringTable.GetString2(6293); break;
			case 1: model = StringTable.GetString2(39794); break;
			case 2: model = StringTable.GetString2(39807); break;
			case 3: model = StringTable.GetString2(39822); break;
			case 4: model = StringTable.GetString2(39837); break;
			case 5: model = StringTable.GetString2(39852); break;
			case 6: model = StringTable.GetString2(39867); break;
			case 7: model = StringTable.GetString2(39880); break;
			case 8: model = StringTable.GetString2(6267); break;
			case 9: model = StringTable.GetString2(39893); break;
			case 10: model = StringTable.GetString2(39910); break;
			case 11: model = StringTable.GetString2(39923); break;
			}
			sendsbmsg(model);
			// Sets the debugger's EBCDIC flag after the terminal type reply. local5250Init clears
			// the flag again when a connection starts.
			if (glinkMain.isDebugging())
				if (glinkMain.config.com.debugAdvanced == true)
					glinkMain.debug.setEbcdicFlag(true);
		}

		/// <summary>
		/// Reads the whole string as one hexadecimal number and returns it as a single char. For
		/// example, "41" gives char 0x41. Null, empty or non-hex input returns an empty string.
		/// </summary>
		private string hex2string(string s)
		{
			string res = string.Empty;
			if (s != null)
				if (s.Length > 0)
					try
					{
						res += (char)Convert.ToInt32(s, 16);
					}
					catch (FormatException)
					{
					}
			return res;
		}

		/// <summary>
		/// Returns the value to send for keyword index num, or null to leave that keyword out. Most
		/// entries apply only when mtd is true. Entries 10–14 also need ibmTransform.
		/// </summary>
		private string getTn5250eStr(int num)
		{
			string res = null;
			switch (num)
			{
			case 0:
				// A configured main device is always sent. Without one, an mtd session sends an
				// empty value and other sessions send nothing.
				if (glinkMain.config.com.tn5250MainDevice != null)
					res = glinkMain.config.com.tn5250MainDevice;
				else if (mtd == true)
					res = string.Empty;
				break;
			case 1:
				if (mtd == false)
					res = glinkMain.config.emu.ibmCodePage;
				break;
			case 2:
				if (mtd == false)
					res = StringTable.GetString2(39940);
				break;
			case 3:
				if (mtd == true && glinkMain.config.com.ibm5250IBMMSGQNAME != null)
					res = glinkMain.config.com.ibm5250IBMMSGQNAME;
				break;
			case 4:
				if (mtd == true && glinkMain.config.com.ibm5250IBMMSGQLIB != null)
					res = glinkMain.config.com.ibm5250IBMMSGQLIB;
				break;
			case 5:
				if (mtd == true)
				{
					int num2 = glinkMain.config.com.ibm5250IBMFONT;
					// Values outside 0..255 fall back to 11 before formatting.
					if (num2 < 0 || num2 > 0xFF)
						num2 = 11;
					res = num2.ToString(StringTable.GetString2(39947));
				}
				break;
			case 6:
				if (mtd == true && glinkMain.config.com.ibm5250IBMFORMFEED != null)
					res = glinkMain.config.com.ibm5250IBMFORMFEED;
				break;
			case 7:
				if (mtd == true && glinkMain.config.com.ibm5250IBMBUFFERSIZE != null)
					res = glinkMain.config.com.ibm5250IBMBUFFERSIZE;
				break;
			case 8:
				if (mtd == true)
				{
					string transform;
					if (glinkMain.config.com.ibmTransform)
						transform = StringTable.GetString2(23866);
					else
						transform = StringTable.GetString2(23863);
					res = transform;
				}
				break;
			case 9:
				if (glinkMain.config.com.ibm5250SUBSPW != null)
					if (glinkMain.config.com.ibm5250SUBSPW.Length > 0)
						res = EncryptB.XorString(glinkMain.config.com.ibm5250SUBSPW);
				break;
			case 10:
				if (mtd == true && glinkMain.config.com.ibmTransform && glinkMain.config.com.ibm5250IBMMFRTYPMDL != null)
					res = glinkMain.config.com.ibm5250IBMMFRTYPMDL;
				break;
			case 11:
				if (mtd == true && glinkMain.config.com.ibmTransform && glinkMain.config.com.ibm5250IBMPPRSRC1 != null)
					res = glinkMain.config.com.ibm5250IBMPPRSRC1;
				break;
			case 12:
				if (mtd == true && glinkMain.config.com.ibmTransform && glinkMain.config.com.ibm5250IBMPPRSRC2 != null)
					res = glinkMain.config.com.ibm5250IBMPPRSRC2;
				break;
			case 13:
				if (mtd == true && glinkMain.config.com.ibmTransform && glinkMain.config.com.ibm5250IBMENVELOPE != null)
					res = hex2string(glinkMain.config.com.ibm5250IBMENVELOPE);
				break;
			case 14:
				if (mtd == true && glinkMain.config.com.ibmTransform && glinkMain.config.com.ibm5250IBMASCII899 != null)
					res = hex2string(glinkMain.config.com.ibm5250IBMASCII899);
				break;
			}
			return res;
		}

		/// <summary>
		/// Grows to whichever is larger, needed or double the current size. Example: a 1024-byte
		/// array with needed 1030 becomes 2048. Returning buf lets the caller replace its
		/// reference.
		/// </summary>
		private static byte[] ensureCapacity(byte[] buf, int needed)
		{
			if (needed > buf.Length)
				Array.Resize(ref buf, Math.Max(needed, buf.Length * 2));
			return buf;
		}

		/// <summary>
		/// Builds the IAC SB TN5250E IS reply to a SEND request. Index 0 of optionBuffer holds the
		/// subcommand that fillComBuffer already checked, so the walk starts at index 1. The reply
		/// ends with IAC SE and then IAC WILL TERM_TYPE, which is offered here because the DO
		/// TERM_TYPE handler declines while getMtdState is true.
		/// </summary>
		private void sendDeviceType()
		{
			byte[] buf = new byte[COMRECV_BUFSIZE];
			int locBufIdx = 0;
			buf[locBufIdx++] = IAC;
			buf[locBufIdx++] = SB;
			buf[locBufIdx++] = TN5250E;
			buf[locBufIdx++] = TN5250E_IS;
			int i = 1;
			while (i < optionBufferLength)
				switch (optionBuffer[i])
				{
				case ENV_VAR:
					// A bare VAR is one followed by nothing or by a control byte. It is answered
					// with USER and the configured user name, or with nothing if no name is set.
					if ((i == optionBufferLength - 1) || (optionBuffer[i + 1] < 32))
					{
						i++;
						if (glinkMain.config.com.ibm5250User != null)
						{
							if (glinkMain.config.com.ibm5250User.Length > 0)
							{
								buf = ensureCapacity(buf, locBufIdx + 6 + glinkMain.config.com.ibm5250User.Length);
								buf[locBufIdx++] = ENV_VAR;
								buf[locBufIdx++] = (byte)('U');
								buf[locBufIdx++] = (byte)('S');
								buf[locBufIdx++] = (byte)('E');
								buf[locBufIdx++] = (byte)('R');
								buf[locBufIdx++] = ENV_VALUE;
								// Each char of the user name is cut to its low byte with no
								// escaping.
								for (int mLenght = ((glinkMain.config.com.ibm5250User != null) ? glinkMain.config.com.ibm5250User.Length : 0), mIdx = 0; mIdx < mLenght; mIdx++)
									buf[locBufIdx++] = (byte)(glinkMain.config.com.ibm5250User[mIdx] & 0xFF);
							}
						}

					}
					else
					{
						i++;
						string cmp = string.Empty;
						// Room is reserved for the echoed name plus the user name, which is
						// appended only when the name matches the table string.
						buf = ensureCapacity(buf, locBufIdx + 2 + (optionBufferLength - i) + ((glinkMain.config.com.ibm5250User != null) ? glinkMain.config.com.ibm5250User.Length : 0));
						buf[locBufIdx++] = ENV_VAR;
						// Copies printable ASCII request bytes as the name and stops at the first
						// control byte, such as the next VAR or USERVAR code.
						for (; i < optionBufferLength; i++)
							if ((optionBuffer[i] >= 32) && (optionBuffer[i] < 127))
							{
								cmp += (char)optionBuffer[i];
								buf[locBufIdx++] = (byte)optionBuffer[i];
							}
							else
								break;
						if (cmp.Equals(StringTable.GetString2(39952)) && glinkMain.config.com.ibm5250User != null)
						{
							buf[locBufIdx++] = ENV_VALUE;
							for (int mLenght = ((glinkMain.config.com.ibm5250User != null) ? glinkMain.config.com.ibm5250User.Length : 0), mIdx = 0; mIdx < mLenght; mIdx++)
								buf[locBufIdx++] = (byte)(glinkMain.config.com.ibm5250User[mIdx] & 0xFF);
						}
					}

					break;
				case ENV_USERVAR:
					if ((i == optionBufferLength - 1) || (optionBuffer[i + 1] < 32))
					{
						// A bare USERVAR answers with every keyword whose getTn5250eStr value is
						// not null.
						for (int idx = 0; idx < tn5250eKeyWords.Length; idx++)
						{
							string str = getTn5250eStr(idx);
							if (str != null)
							{
								// Each value byte may take two output bytes, so twice the value
								// length is reserved.
								buf = ensureCapacity(buf, locBufIdx + 2 + tn5250eKeyWords[idx].Length + 2 * str.Length);
								buf[locBufIdx++] = ENV_USERVAR;
								for (int ii = 0; ii < tn5250eKeyWords[idx].Length; ii++)
									buf[locBufIdx++] = (byte)(tn5250eKeyWords[idx][ii] & 0xFF);
								buf[locBufIdx++] = ENV_VALUE;
								byte bv;
								int k = 0;
								while (k < str.Length)
								{
									bv = (byte)(str[k] & 0xFF);
									// Value bytes 0–3 collide with the VAR/VALUE/ESC/USERVAR
									// codes, so they get an ENV_ESC prefix. A 255 byte is doubled.
									// Example: value byte 0x01 becomes 02 01.
									if (bv <= ENV_USERVAR)
										buf[locBufIdx++] = ENV_ESC;
									else if (bv == IAC)
										buf[locBufIdx++] = IAC;
									buf[locBufIdx++] = bv;
									k++;
								}
							}
						}
						i++;
					}
					else
					{
						i++;
						string cmp1 = string.Empty;
						buf = ensureCapacity(buf, locBufIdx + 3 + (optionBufferLength - i));
						buf[locBufIdx++] = ENV_USERVAR;
						for (; i < optionBufferLength; i++)
						{
							if ((optionBuffer[i] >= 32) && (optionBuffer[i] <= 127))
							{
								cmp1 += (char)optionBuffer[i];
								buf[locBufIdx++] = (byte)optionBuffer[i];
								// When the name matches this table string, ENV_VALUE is written
								// and the next nine request bytes are skipped rather than parsed.
								if (cmp1.Equals(StringTable.GetString2(39961)))
								{
									buf[locBufIdx++] = ENV_VALUE;
									i += 9;
									cmp1 = string.Empty;
									break;
								}
							}
							else
								break;
						}
						for (int idx = 0; idx < tn5250eKeyWords.Length; idx++)
						{
							// A named USERVAR gets ENV_VALUE followed by its escaped value. When
							// getTn5250eStr returns null, ENV_VALUE is still sent with no value.
							if (tn5250eKeyWords[idx].Equals(cmp1))
							{
								buf[locBufIdx++] = ENV_VALUE;
								string str = getTn5250eStr(idx);
								if (str == null)
								{
									break;
								}
								else
								{
									buf = ensureCapacity(buf, locBufIdx + 2 * str.Length);
									byte bv1;
									int k1 = 0;
									while (k1 < str.Length)
									{
										bv1 = (byte)(str[k1] & 0xFF);
										if (bv1 <= ENV_USERVAR)
											buf[locBufIdx++] = ENV_ESC;
										else if (bv1 == IAC)
											buf[locBufIdx++] = IAC;
										buf[locBufIdx++] = bv1;
										k1++;
									}
								}
								break;
							}
						}
					}
					break;
				default:
					i++;
					break;
				}
			buf = ensureCapacity(buf, locBufIdx + 5);
			// IAC SE closes the subnegotiation.
			buf[locBufIdx++] = IAC;
			buf[locBufIdx++] = SE;
			buf[locBufIdx++] = IAC;
			buf[locBufIdx++] = WILL;
			buf[locBufIdx++] = TERM_TYPE;
			if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
				for (i = 0; i < locBufIdx; i++)
					glinkMain.debug.protocolOutput(buf[i], 1);
			writeBytes(buf, locBufIdx);
		}

		private bool getMtdState()
		{
			// Models 10 and 11 set mtd. A configured main device also makes the result true
			// without setting mtd.
			mtd = glinkMain.config.com.ibm5250Model == 10 || glinkMain.config.com.ibm5250Model == 11;
			return mtd || glinkMain.config.com.tn5250MainDevice != null;
		}

		/// <summary>
		/// Handles a completed header when mtdData is set. Bytes 4–5 equal to 0x90 0x00 switch the
		/// emulator to print state. Otherwise the result comes from header bit 8 of byte 7 and
		/// opcode byte 9, and a reply record goes out at once.
		/// </summary>
		private void computemtdState()
		{
			ccSendLength = 0;
			if ((comReceiveBuffer[4] & 0xFF) == 0x90 && comReceiveBuffer[5] == 0x00)
			{
				glinkMain.emu.setPrintState();
				glinkMain.status.resetComError();
			}
			else
			{
				if ((comReceiveBuffer[7] & 8) != 0)
					ccSendLength = 2;
				commsFC1 = 0;
				commsFC2 = comReceiveBuffer[9];
				comEndSignal();
			}
		}

		/// <summary>
		/// Consumes record header bytes and returns true once the header is complete. The true
		/// result makes fillComBuffer hand this byte to its caller as data.
		/// </summary>
		private bool verify5250(int ch)
		{
			if (ccReceiveEOR > ccReceiveLength)
				return true;
			if (ccReceiveEOR < ccReceiveLength)
				comReceiveBuffer[ccReceiveEOR++] = (byte)ch;
			if (ccReceiveEOR == ccReceiveLength)
			{
				// After 7 bytes, byte 6 sets the full header length as 6 plus its value. Example:
				// byte 6 = 4 gives a 10-byte header. The special 0x90 0x00 header is read as 73
				// bytes instead.
				if (ccReceiveEOR == 7)
				{
					ccReceiveLength = ccReceiveEOR - 1 + (comReceiveBuffer[6] & 0xFF);
					if (comReceiveBuffer[4] != 0 || comReceiveBuffer[5] != 0)
					{
						mtdData = true;
						if ((comReceiveBuffer[4] & 0xFF) == 0x90 && comReceiveBuffer[5] == 0x00)
							ccReceiveLength = 73;
					}
				}
				else if (ccReceiveEOR == ccReceiveLength)
				{
					ccReceiveLength = 0;
					if (mtdData)
						computemtdState();
					else
					{
						// Opcode 10 gets an immediate reply record and nothing at EOR. Opcodes 1
						// and 3 yield 3 at EOR, and any other opcode yields 23.
						if (comReceiveBuffer[9] == 10)
							ccSendLength = 0;
						else if (comReceiveBuffer[9] == 1 || comReceiveBuffer[9] == 3)
							ccSendLength = 2;
						else
							ccSendLength = 1;
						if (comReceiveBuffer[9] == 10)
						{
							commsFC1 = 0;
							commsFC2 = 10;
							comEndSignal();
						}
						else
						{
							commsFC1 = comReceiveBuffer[7];
							commsFC2 = comReceiveBuffer[9];
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns once a byte sits in receiveBuffer[0] for the caller, or when the connection
		/// stops. With mayBlock false, it also returns once the block already read has run out.
		/// </summary>
		public override void fillComBuffer(bool mayBlock)
		{
			while (true)
			{
				ccSendChecked = false;
				if (!isComGoing())
					return;
				// lastCommand serves as the read position in receiveBuffer3 and sequenceNumber as
				// the count readBytes returned. A new block is read only after the previous one is
				// used up.
				if (lastCommand >= sequenceNumber)
				{
					if (mayBlock == false)
						return;
					lastCommand = 0;
					sequenceNumber = readBytes(receiveBuffer3, receiveBuffer3.Length);
					if (isComGoing() == false || sequenceNumber == -1)
						return;
				}
				while (sequenceNumber > lastCommand)
				{
					// Each byte is placed alone at receiveBuffer[0] with the write index at 1, so
					// a return leaves exactly one byte pending.
					receiveReadIndex = 0;
					receiveWriteIndex = 1;

					receiveBuffer[receiveReadIndex] = receiveBuffer3[lastCommand++];
					int rch = receiveBuffer[receiveReadIndex] & 0xFF;
					if (glinkMain.isDebugging())
						if (glinkMain.config.com.debugAdvanced == true)
							glinkMain.debug.commsInput(rch);

					// State 0 is plain data and 1 follows IAC. State 2 follows WILL, WONT, DO or
					// DONT. States 3, 4 and 5 handle the subnegotiation option code, its body, and
					// an IAC inside it.
					switch (optionCount)
					{
					case 0:
						if (rch == IAC)
							optionCount = 1;
						else if (verify5250(rch))
							return;
						break;
					case 1:
						switch (rch)
						{
						case ABORT_OUTPUT:
							optionCount = 0;
							// Abort output is passed to the caller as byte 14.
							receiveBuffer[receiveReadIndex] = 14;
							return;
						case END_OF_RECORD:
							optionCount = 0;
							// Resets header parsing so the next record's header is read from its
							// first byte.
							ccReceiveLength = 7;
							ccReceiveEOR = 0;
							if (ccSendLength != 0)
							{
								// The terminator is marked in ccSendChecked, which isThisARealETX
								// reports.
								receiveBuffer[receiveReadIndex] = (byte)(ccSendLength == 2 ? 3 : 23);
								ccSendChecked = true;
								if (ccSendLength == 2 && glinkMain.glinkApi != null && glinkMain.glinkApi.isMessageModeOn())
									glinkMain.emu.setKeybLocked(false);
								return;
							}
							if (mtdData)
								receiveReadIndex++;
							break;
						case SB:
							optionBuffer[0] = 255;
							optionBufferLength = 0;
							optionCount = 3;
							break;
						case WILL:
						case WONT:
						case DO:
						case DONT:
							optionIndex = rch;
							optionCount = 2;
							break;
						// IAC IAC stands for one literal 255 data byte.
						case IAC:
							optionCount = 0;
							if (verify5250(rch))
								return;
							break;
						default:
							optionCount = 0;
							break;
						}
						break;
					case 2:
						optionCount = 0;
						comState = rch;
						// Each option has its own flag, and a reply goes out only when that flag
						// changes, so a repeated request is not acknowledged again. Unknown WILL
						// and WONT options are refused with DONT.
						switch (optionIndex)
						{
						case WILL:
							switch (comState)
							{
							case OPT_BINARY:
								if (windowSizeSent == false)
								{
									windowSizeSent = true;
									SendCommand(DO);
								}
								break;
							case NEG_EOR:
								if (environmentSent == false)
								{
									environmentSent = true;
									SendCommand(DO);
								}
								break;
							case OPT_SGA:
								if (authenticationSent == false)
								{
									authenticationSent = true;
									SendCommand(DO);
								}
								break;

							default:
								SendCommand(DONT);
								break;
							}
							break;
						case WONT:
							switch (comState)
							{
							case OPT_BINARY:
								if (windowSizeSent == true)
								{
									windowSizeSent = false;
									SendCommand(DONT);
								}
								break;
							case NEG_EOR:
								if (environmentSent == true)
								{
									environmentSent = false;
									SendCommand(DONT);
								}
								break;
							case OPT_SGA:
								if (authenticationSent == true)
								{
									authenticationSent = false;
									SendCommand(DONT);
								}
								break;

							default:
								SendCommand(DONT);
								break;
							}
							break;
						case DO:
							switch (comState)
							{
							case OPT_BINARY:
								if (echoEnabled == false)
								{
									echoEnabled = true;
									SendCommand(WILL);
								}
								break;
							case TERM_TYPE:
								// Accepted only when getMtdState is false. Otherwise WILL
								// TERM_TYPE is sent at the end of sendDeviceType.
								if (getMtdState() == false && suppressGoAhead == false)
								{
									suppressGoAhead = true;
									SendCommand(WILL);
								}
								break;
							case NEG_EOR:
								if (binaryEnabled == false)
								{
									binaryEnabled = true;
									SendCommand(WILL);
								}
								break;
							case OPT_SGA:
								if (endOfRecordEnabled == false)
								{
									endOfRecordEnabled = true;
									SendCommand(WILL);
								}
								break;
							case TN5250E:
								if (ccIAC == false)
								{
									// TN5250E is accepted only for an mtd model or a configured
									// main device; otherwise it is refused with WONT.
									if (getMtdState())
									{
										ccIAC = true;
										SendCommand(WILL);
									}
									else
										SendCommand(WONT);
								}
								break;
							default:
								OnSecurityRequest();
								break;
							}
							break;
						case DONT:
							switch (comState)
							{
							case OPT_BINARY:
								if (echoEnabled == true)
								{
									echoEnabled = false;
									SendCommand(WONT);
								}
								break;
							case TERM_TYPE:
								if (suppressGoAhead == true)
								{
									suppressGoAhead = false;
									SendCommand(WONT);
								}
								break;
							case NEG_EOR:
								if (binaryEnabled == true)
								{
									binaryEnabled = false;
									SendCommand(WONT);
								}
								break;
							case OPT_SGA:
								if (endOfRecordEnabled == true)
								{
									endOfRecordEnabled = false;
									SendCommand(WONT);
								}
								break;
							case TN5250E:
								if (ccIAC == true)
								{
									ccIAC = false;
									SendCommand(WONT);
								}
								break;
							default:
								OnSecurityReset();
								break;
							}
							break;
						}
						break;
					case 3:
						comState = rch;
						optionCount = 4;
						break;
					case 4:
						if (rch == IAC)
							optionCount = 5;
						else
							StoreOption(rch);
						break;
					case 5:
						// A SEND request (subcommand 1) is answered only for TERM_TYPE and
						// TN5250E. ProcessOptions then runs for every byte that ends a
						// subnegotiation.
						if (rch == SE)
							switch (comState)
							{
							case TERM_TYPE:
								if (optionBuffer[0] == 1)
									sendsbmsg2();
								break;
							case TN5250E:
								if (optionBuffer[0] == 1)
									sendDeviceType();
								break;
							}
						ProcessOptions();
						break;
					}
				}
				// Clears the pending byte count when a whole block produced nothing for the
				// caller, before the next read.
				receiveWriteIndex = 0;
			}
		}

		public override void comSendBreak()
		{
			// Sends ESC followed by a fixed table string through the emulator input path. The same
			// is done for SysReq below.
			glinkMain.emu.eStringC('\u001B' + StringTable.GetString2(39978));
		}

		public override void comSendSysReq()
		{
			glinkMain.emu.eStringC('\u001B' + StringTable.GetString2(39981));
		}

		private void local5250Init()
		{
			if (glinkMain.isDebugging())
				if (glinkMain.config.com.debugAdvanced == true)
					glinkMain.debug.setEbcdicFlag(false);
			// Flag resets run only after a successful Connect, and a failed connect returns early.
			Connect();
			if (isComGoing() == false)
				return;
			glinkMain.status.resetComError();
			echoEnabled = binaryEnabled = suppressGoAhead = windowSizeSent = environmentSent = authenticationSent = endOfRecordEnabled = ccIAC = false;
			mtdData = false;
			ccSendLength = 0;
			ccReceiveLength = 7;
			ccReceiveEOR = 0;
			// ccSendIndex 0 makes the first send start after the ten header slots. charMask 255
			// keeps all eight bits of each byte.
			ccSendIndex = 0;
			ccSendIACLength = 0;
			charMask = 255;
		}

		internal override void onWorkerStart()
		{
			turnKnown = true;
			commsNeedETX = true;
			// device is cleared here, so getDevice returns null for this connection.
			device = null;
			local5250Init();
		}

		public override bool canTellARealETX()
		{
			return true;
		}

		public override bool isThisARealETX()
		{
			// True only after an EOR that produced a terminator byte. fillComBuffer clears it at
			// the start of each pass.
			return ccSendChecked;
		}

		public override string getDevice()
		{
			return device;
		}
	}
}
