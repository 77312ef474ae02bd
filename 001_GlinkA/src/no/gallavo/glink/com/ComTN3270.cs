/*
 * Runs a TN3270/TN3270E client over the Telnet base class. fillComBuffer reads socket chunks and
 * parses them byte by byte: it answers Telnet option negotiation and the TN3270E device-type and
 * functions subnegotiations, and strips the 5-byte TN3270E header from each record. For each data
 * byte it places the byte in receiveBuffer and returns. Each end-of-record is delivered as an ETX
 * and its header is copied into sendHeader. The send methods prefix outgoing data with that saved
 * header, double each 255 byte, and end the record with IAC EOR in comEndSignal.
 */
using System;
using no.gallavo.glink.Emulation2;
using no.gallavo.glink.ui;

namespace no.gallavo.glink.com
{
	public class ComTN3270 : Telnet
	{

		internal override int defaultPort()
		{
			// Port 992 is the usual port for Telnet over TLS and 23 is the plain Telnet port.
			if (glinkMain.config.com.useSSL)
				return 992;
			else
				return 23;
		}

		internal const int
			OptionOff = 0,
				OptionOn = 1,

			StateIdle = 0,
				StateIacSeen = 1,
				StateCommandSeen = 2,
				StateSubnegStart = 3,
				StateSubnegOption = 4,
				StateSubnegData = 5,
				StateSubnegIac = 6,
				StateSubnegEnd = 7,
				StateSubnegDone = 8,

			SeqIdle = 0,
				SeqWill = 1,
				SeqWont = 2,
				SeqDo = 3,
				SeqDont = 4,

			Aid0 = 0,
				Aid1 = 1,
				Aid2 = 2,
				Aid3 = 3,
				Aid4 = 4,
				Aid5 = 5,
				Aid6 = 6,
				Aid7 = 7,

			Pf0 = 0,
				Pf1 = 1,
				Pf2 = 2,
				Pf3 = 3,
				Pf4 = 4,
				Pf5 = 5,
				Pf6 = 6,
				Pf7 = 7,

			Attr0 = 0,
				Attr1 = 1,
				Attr2 = 2,
				Attr3 = 3,
				Attr4 = 4,
				Attr5 = 5,
				Attr6 = 6,
				Attr7 = 7,
				Attr8 = 8;

		/// <summary>
		/// These use the same numbering as the Regime constants, so callers can compare
		/// getTN3270Regime() against them.
		/// </summary>
		public const int
			TR_NONE = 0,
			TR_TN3270 = 1,
			TR_TN3270E = 2;

		internal const int
			RegimeNone = 0,
				RegimeTn3270 = 1,
				RegimeTn3270E = 2;

		/// <summary>
		/// tn3270Regime moves from 0 to 1 through checkRegime, or to 2 when the host sends DO 40
		/// and extended mode is configured. pendingVerb holds the WILL/WONT/DO/DONT byte until its
		/// option byte arrives. headerLength counts the header bytes received in the current
		/// record. savedHeaderLength is nonzero once a record header has been stored in sendHeader.
		/// </summary>
		private int
			tn3270Regime,
			pendingVerb,
			headerLength,
			savedHeaderLength;

		/// <summary>
		/// headerSent stops the saved header from being prefixed twice within one outgoing record.
		/// realEtx is set only while the ETX just delivered came from a real end-of-record.
		/// </summary>
		private bool
			headerSent,
			realEtx;

		private string deviceName;

		/// <summary>
		/// Each of the five function codes is 0 when not wanted, 1 when requested, or 2 once
		/// updateFunctions finds it in the host's list.
		/// </summary>
		private int[] functions = new int[5];

		/// <summary>
		/// Only the first five positions are used, matching the five-byte TN3270E header: data
		/// type, request flag, response flag and a two-byte sequence number.
		/// </summary>
		private char[]
			receivedHeader = new char[6],
			sendHeader = new char[6];

		/// <summary>
		/// Nine bytes is the longest response: 5 header bytes, 1 doubled sequence byte, 1 status
		/// byte and IAC EOR.
		/// </summary>
		private byte[] responseBuffer = new byte[9];

		/// <summary>
		/// In the Telnet standard these are IAC IP (255 244) and IAC AO (255 245).
		/// </summary>
		internal readonly byte[]
			breakSequence = {255, 244},
			sysReqSequence = {255, 245};

		/// <summary>
		/// Writes the bytes straight to the socket, bypassing sendBuffer, so the command is neither
		/// IAC-doubled nor given a header.
		/// </summary>
		void sendSequence(byte[] sequence)
		{
			if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
				for (int i = 0; i < sequence.Length; i++)
					glinkMain.debug.protocolOutput(sequence[i], 1);
			writeBytes(sequence, sequence.Length);
		}

		public override void comEndSignal()
		{
			// A record with no data bytes still needs its header, so the header is written raw
			// into the empty buffer. The request and response flags are cleared first.
			if (bufferedCount == 0)
				if (tn3270Regime == RegimeTn3270E && savedHeaderLength != 0 && headerSent == false)
				{
					sendHeader[1] = '\0';
					sendHeader[2] = '\0';
					for (int i = 0; i < 5; i++)
						sendBuffer[bufferedCount++] = (byte)sendHeader[i];
					headerSent = true;
				}
			// Flushing here keeps room for both bytes of IAC EOR, so the pair is not split across
			// the check that putByte would do.
			if (bufferedCount >= sendBuffer.Length - 1)
				comBFlush();
			sendBuffer[bufferedCount++] = (byte)255;
			sendBuffer[bufferedCount++] = (byte)239;
			comBFlush();
			// Clearing headerSent makes the next record carry the saved header again.
			headerSent = false;
		}

		public override void realComSendBuf(byte[] buf, int len)
		{
			if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
				for (int i = 0; i < len; i++)
					glinkMain.debug.commsOutput(buf[i]);
			writeBytes(buf, len);
		}

		void putByte(int value)
		{
			// Flushes when the buffer is full, so any amount of data can be queued.
			if (bufferedCount >= sendBuffer.Length)
				comBFlush();
			sendBuffer[bufferedCount++] = (byte)value;
		}

		void putDataByte(int value)
		{
			putByte(value);
			// Doubles 255 so that a data byte is not read as a Telnet IAC. For example, the value
			// 255 goes out as 255 255.
			if (value == 255)
				putByte(value);
		}

		public override void comBSend(int ch)
		{
			// The first data byte of each record is preceded by the saved header, with the request
			// and response flags zeroed. Header bytes go through putDataByte, so a sequence byte
			// of 255 is doubled as well.
			if (tn3270Regime == RegimeTn3270E && savedHeaderLength != 0 && headerSent == false)
			{
				sendHeader[1] = '\0';
				sendHeader[2] = '\0';
				for (int i = 0; i < 5; i++)
					putDataByte(sendHeader[i]);
				headerSent = true;
			}
			putDataByte(ch);
		}

		/// <summary>
		/// Returns true when receiveBuffer[receiveReadIndex] holds a byte for the caller. It
		/// returns false for header bytes, for dropped line feeds and for records of an unhandled
		/// data type.
		/// </summary>
		bool handleDataByte(char ch)
		{
			bool isData = false;
			if (tn3270Regime == RegimeTn3270E)
			{
				// The first five bytes of each TN3270E record are collected into receivedHeader. A
				// first byte of 8 stops printing.
				if (headerLength < 5)
				{
					receivedHeader[headerLength++] = ch;
					if (headerLength == 1 && ch == 8)
						glinkMain.emu.printStop();
					// Once the header is complete, an NVT record (type 5), or a record whose type
					// differs from the last saved header, clears the very-unformatted state.
					if (savedHeaderLength != 0 && headerLength == 5)
						if (receivedHeader[0] == 5 || receivedHeader[0] != sendHeader[0])
							((Emu3270)glinkMain.emu).setVeryUnformatted(false);
					return isData;
				}
				int dataType = receivedHeader[0];
				switch (dataType)
				{
				// Type 5 is NVT data. A carriage return becomes 21, a line feed is dropped, and
				// every other byte is converted with unicodeToHost and written back over the raw
				// byte.
				case 5:
					int code = (int)ch;
					switch (code)
					{
					case 13:
						receiveBuffer[receiveReadIndex] = 21;
						ch = '\u0015';
						break;
					case 10:
						return isData;
					default:
						ch = (char)glinkMain.config.emu.unicodeToHost(ch);
						receiveBuffer[receiveReadIndex] = (byte)ch;
						break;
					}
					break;
				// Type 1 switches the emulator into print state. Types 0 and 7 pass through
				// unchanged, and any other type is discarded.
				case 1:
					if (glinkMain.emu is Emu3270)
						((Emu3270)glinkMain.emu).setPrintState();
					break;
				case 0:
				case 7:
					break;
				default:
					return isData;
				}
			}
			// Both branches restart the emulator with a configured type when the current emulator
			// is not Emu3270. Only the StringTable entry used differs.
			if (tn3270Regime == 0)
			{
				if (glinkMain.emu is Emu3270 == false)
				{
					glinkMain.config.emu.type = Glink.Internal.StringTable.GetString2(5857);
					glinkMain.emu = Emulator.emuStart(glinkMain);
				}
			}
			else if (glinkMain.emu is Emu3270 == false)
			{
				glinkMain.config.emu.type = Glink.Internal.StringTable.GetString2(1287);
				glinkMain.emu = Emulator.emuStart(glinkMain);
			}
			return true;
		}

		private string terminalType()
		{
			// Models 0 to 14 each map to their own string entry. Any other value falls back to the
			// model 0 entry.
			switch (glinkMain.config.com.ibm3270Model)
			{
			case 0:
				return Glink.Internal.StringTable.GetString2(39576);
			case 1:
				return Glink.Internal.StringTable.GetString2(39585);
			case 2:
				return Glink.Internal.StringTable.GetString2(39594);
			case 3:
				return Glink.Internal.StringTable.GetString2(39603);
			case 4:
				return Glink.Internal.StringTable.GetString2(39612);
			case 5:
				return Glink.Internal.StringTable.GetString2(39621);
			case 6:
				return Glink.Internal.StringTable.GetString2(39630);
			case 7:
				return Glink.Internal.StringTable.GetString2(39639);
			case 8:
				return Glink.Internal.StringTable.GetString2(39648);
			case 9:
				return Glink.Internal.StringTable.GetString2(39661);
			case 10:
				return Glink.Internal.StringTable.GetString2(39674);
			case 11:
				return Glink.Internal.StringTable.GetString2(39687);
			case 12:
				return Glink.Internal.StringTable.GetString2(39700);
			case 13:
				return Glink.Internal.StringTable.GetString2(39713);
			case 14:
				return Glink.Internal.StringTable.GetString2(39726);
			default:
				return Glink.Internal.StringTable.GetString2(39576);
			}
		}

		/// <summary>
		/// Starts at index 2 to skip the two subnegotiation command bytes. For example, if
		/// functions is {0,0,1,0,1} and the host lists only 2, function 2 becomes 2 and function 4
		/// is reset to 0.
		/// </summary>
		private void updateFunctions()
		{
			int index, function;
			for (index = 2; index < optionBufferLength; index++)
			{
				function = optionBuffer[index];
				if (function >= 0 && function <= 4)
					if (functions[function] == 1)
						functions[function] = 2;
			}
			for (function = 0; function <= 4; function++)
				if (functions[function] == 1)
					functions[function] = 0;
		}

		/// <summary>
		/// Builds a request byte of 7 followed by the code of every function that is not 0.
		/// </summary>
		private void sendFunctions()
		{
			int function;
			string request = string.Empty;
			request += '\u0007';
			for (function = 0; function <= 4; function++)
				if (functions[function] != 0)
					request += (char)function;
			SendSubnegotiation(3, request.ToCharArray());
		}

		private void sendResponse(int status)
		{
			// Builds a positive response (data type 2, status 0) that echoes the two sequence
			// bytes of the received header. Only the low byte is checked for 255 before it is
			// doubled.
			responseBuffer[0] = 2;
			responseBuffer[1] = 0;
			responseBuffer[2] = 0;
			responseBuffer[3] = (byte)receivedHeader[3];
			responseBuffer[4] = (byte)receivedHeader[4];
			int length = 5;
			if (responseBuffer[4] == 255)
				responseBuffer[length++] = (byte)255;
			responseBuffer[length++] = (byte)status;
			responseBuffer[length++] = (byte)255;
			responseBuffer[length++] = (byte)239;
			if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
				for (int i = 0; i < length; i++)
					glinkMain.debug.protocolOutput(responseBuffer[i], 1);
			writeBytes(responseBuffer, length);
		}

		private string luName()
		{
			// A null configured name becomes empty, so callers can test Length directly.
			string name = glinkMain.config.com.tn3270LuName;
			if (name == null)
				name = string.Empty;
			// When prompting is configured, the configured name is offered as the default.
			// Cancelling the prompt (a null result) keeps the configured name.
			if (glinkMain.config.com.tn3270LuNameIa)
			{
				string input;
				input = UI.genericInput(glinkMain, -1, -1, Texts.getText(4145), Texts.getText(Glink.Internal.StringTable.GetString2(39739)) + Glink.Internal.StringTable.GetString2(11458), name, 255, false, false, false);
				if (input != null)
					return input;
				return name;
			}
			return name;
		}

		private void sendTerminalType(string type)
		{
			string reply = Glink.Internal.StringTable.GetString2(39772) + type;
			string lu = luName();
			// The separator and LU name are appended only when a name exists.
			if (lu.Length > 0)
				reply = reply + Glink.Internal.StringTable.GetString2(11455) + lu;
			SendSubnegotiation(0, reply.ToCharArray());
		}

		private void sendDeviceType(string type)
		{
			char connectCode;
			if (glinkMain.config.com.tn3270AssociateLU)
				connectCode = '\0';
			else
				connectCode = '\u0001';
			string request = '\u0007' + Glink.Internal.StringTable.GetString2(39772) + type;
			string lu = luName();
			if (lu.Length > 0)
				request = request + Glink.Internal.StringTable.GetString2(11455) + lu;
			char[] data = request.ToCharArray();
			int position;
			// Only the first '@' in the request is replaced, with 0 when associating an LU or 1
			// otherwise. If there is no '@', the data is sent unchanged.
			if ((position = request.IndexOf('@')) >= 0)
				data[position] = connectCode;
			SendSubnegotiation(2, data);
		}

		private void checkRegime()
		{
			// TN3270E mode stays on and can be left only through DONT 40. Otherwise the regime is
			// reset and becomes 1 only when all five flags below are set.
			if (tn3270Regime == RegimeTn3270E)
				return;
			tn3270Regime = 0;
			if (!echoEnabled)
				return;
			if (!binaryEnabled)
				return;
			if (!suppressGoAhead)
				return;
			if (!windowSizeSent)
				return;
			if (!environmentSent)
				return;
			tn3270Regime = RegimeTn3270;
		}

		private void resetHeader()
		{
			for (int i = 0; i < receivedHeader.Length; i++)
				receivedHeader[i] = '\0';
			headerLength = 0;
		}

		/// <summary>
		/// Each pass reads up to receiveBuffer3.Length bytes. lastCommand is the read position and
		/// sequenceNumber is the count read. optionCount holds the parser state: 0 for data, 1
		/// after IAC, 2 after a verb, 3 after SB, 4 inside subnegotiation data, and 5 after IAC
		/// inside a subnegotiation.
		/// </summary>
		public override void fillComBuffer(bool mayBlock)
		{
			while (true)
			{
				realEtx = false;
				if (isComGoing() == false)
					return;
				if (lastCommand >= sequenceNumber)
				{
					// When the chunk is used up and the caller cannot block, the method returns
					// without reading.
					if (mayBlock == false)
						return;
					lastCommand = 0;
					sequenceNumber = readBytes(receiveBuffer3, receiveBuffer3.Length);
					if (isComGoing() == false || sequenceNumber == -1)
						return;
				}
				while (sequenceNumber > lastCommand)
				{
					// Each byte is exposed as a one-byte buffer (read 0, write 1), so every return
					// hands exactly one byte to the caller.
					receiveWriteIndex = 1;
					receiveReadIndex = 0;
					receiveBuffer[receiveReadIndex] = receiveBuffer3[lastCommand++];
					int data = receiveBuffer[receiveReadIndex] & 255;
					switch (optionCount)
					{
					case 0:
						if (data == 255)
							optionCount = 1;
						else if (handleDataByte((char)data))
						{
							if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
								glinkMain.debug.commsInput(data);
							return;
						}
						break;
					case 1:
						switch (data)
						{
						// IAC 245 is delivered to the caller as byte 14.
						case 245:
							optionCount = 0;
							receiveBuffer[receiveReadIndex] = 14;
							if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
								glinkMain.debug.commsInput(14);
							return;
						// IAC EOR ends a record. Unless the header type is 8, it is delivered as
						// ETX (3) with realEtx set.
						case 239:
							optionCount = 0;
							if (receivedHeader[0] != 8)
							{
								receiveBuffer[receiveReadIndex] = 3;
								realEtx = true;
								int headerType = receivedHeader[0];
								switch (headerType)
								{
								case 5:
									glinkMain.emu.setKeybLocked(false);
									break;
								case 0:
									if (glinkMain.glinkApi != null)
										if (glinkMain.glinkApi.isMessageModeOn())
											glinkMain.emu.setKeybLocked(false);
									// A response flag of 2 in the header requests a response,
									// which this code answers with a positive status.
									if (receivedHeader[2] == 2)
										sendResponse(0);
									break;
								case 1:
									if (receivedHeader[2] == 2)
										sendResponse(0);
									break;
								}
								// The received header becomes the template for outgoing records,
								// so replies reuse its type and sequence number.
								Array.Copy(receivedHeader, 0, sendHeader, 0, headerLength);
								savedHeaderLength = headerLength;
							}
							resetHeader();
							if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
								glinkMain.debug.commsInput(data);
							return;
						case 250:
							optionBufferLength = 0;
							optionCount = 3;
							break;
						case 251:
						case 252:
						case 253:
						case 254:
							pendingVerb = data;
							optionCount = 2;
							break;
						// IAC IAC is an escaped 255 and is treated as ordinary data.
						case 255:
							optionCount = 0;
							if (handleDataByte((char)data))
							{
								if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
									glinkMain.debug.commsInput(data);
								return;
							}
							break;
						default:
							optionCount = 0;
							break;
						}
						break;
					// Each flag changes only when its state changes, and a reply is sent only
					// then. This keeps the client from looping with a host that repeats an option.
					case 2:
						optionCount = 0;
						comState = data;
						switch (pendingVerb)
						{
						case 251:
							switch (comState)
							{
							case 0:
								if (windowSizeSent == false)
								{
									windowSizeSent = true;
									SendCommand(253);
								}
								break;
							case 25:
								if (environmentSent == false)
								{
									environmentSent = true;
									SendCommand(253);
								}
								break;
							case 3:
								if (authenticationSent == false)
								{
									authenticationSent = true;
									SendCommand(253);
								}
								break;
							default:
								SendCommand(254);
								break;
							}
							break;
						case 252:
							switch (comState)
							{
							case 0:
								if (windowSizeSent)
								{
									windowSizeSent = false;
									SendCommand(254);
								}
								break;
							case 25:
								if (environmentSent)
								{
									environmentSent = false;
									SendCommand(254);
								}
								break;
							case 3:
								if (authenticationSent)
								{
									authenticationSent = false;
									SendCommand(254);
								}
								break;
							}
							break;
						case 253:
							switch (comState)
							{
							case 0:
								if (echoEnabled == false)
								{
									echoEnabled = true;
									SendCommand(251);
								}
								break;
							case 24:
								if (suppressGoAhead == false)
								{
									suppressGoAhead = true;
									SendCommand(251);
								}
								break;
							case 25:
								if (binaryEnabled == false)
								{
									binaryEnabled = true;
									SendCommand(251);
								}
								break;
							case 3:
								if (endOfRecordEnabled == false)
								{
									endOfRecordEnabled = true;
									SendCommand(251);
								}
								break;
							// Accepting option 40 sets all five flags that checkRegime requires
							// and moves straight to TN3270E mode.
							case 40:
								if (glinkMain.config.com.tn3270Extended)
								{
									echoEnabled = suppressGoAhead = binaryEnabled = windowSizeSent = environmentSent = true;
									tn3270Regime = RegimeTn3270E;
									SendCommand(251);
								} else
									SendCommand(252);
								break;
							default:
								OnSecurityRequest();
								break;
							}
							break;
						case 254:
							switch (comState)
							{
							case 0:
								if (echoEnabled)
								{
									echoEnabled = false;
									SendCommand(252);
								}
								break;
							case 24:
								if (suppressGoAhead)
								{
									suppressGoAhead = false;
									SendCommand(252);
								}
								break;
							case 25:
								if (binaryEnabled)
								{
									binaryEnabled = false;
									SendCommand(252);
								}
								break;
							case 3:
								if (endOfRecordEnabled)
								{
									endOfRecordEnabled = false;
									SendCommand(252);
								}
								break;
							case 40:
								if (tn3270Regime == RegimeTn3270E)
								{
									echoEnabled = suppressGoAhead = binaryEnabled = windowSizeSent = environmentSent = false;
									tn3270Regime = 0;
									SendCommand(252);
								}
								break;
							default:
								OnSecurityReset();
								break;
							}
							break;
						}
						// Runs after every negotiation reply, so the regime follows the flags as
						// soon as they change.
						checkRegime();
						break;
					case 3:
						comState = data;
						optionBufferLength = 0;
						optionCount = 4;
						break;
					case 4:
						if (data == 255)
							optionCount = 5;
						else
							StoreOption(data);
						break;
					case 5:
						// Any byte after IAC other than 240 returns to data collection without
						// being stored.
						if (data != 240)
						{
							optionCount = 4;
							break;
						}
						optionCount = 0;
						if (comState == 24)
						{
							// A terminal-type request answers with the configured model, but only
							// when the first subnegotiation byte is 1.
							if (optionBufferLength > 0 && optionBuffer[0] == 1)
								sendTerminalType(terminalType());
						} else if (comState == 40 && optionBufferLength > 1)
							switch (optionBuffer[0])
							{
							case 8:
								if (optionBuffer[1] == 2)
									sendDeviceType(terminalType());
								break;
							case 2:
								switch (optionBuffer[1])
								{
								// The device name is taken from the bytes after the last 1 in the
								// buffer. If there is no 1, it stays empty. A functions request
								// always follows.
								case 4:
									deviceName = string.Empty;
									int position;
									for (position = optionBufferLength - 1; position >= 0 && optionBuffer[position] != 1; position--);
									if (position > -1)
									{
										position++;
										for (; position < optionBufferLength; position++)
											deviceName += (char)optionBuffer[position];
									}
									sendFunctions();
									break;
								// A rejection stops the connection and discards the current byte.
								// Reasons 0 to 7 map to errors 980 to 987, and anything else maps
								// to 986.
								case 6:
									comStop();
									receiveReadIndex = receiveWriteIndex;
									int reason = optionBuffer[3];
									if (reason >= 0 && reason <= 7)
										glinkMain.status.setComError(reason + 980, false);
									else
										glinkMain.status.setComError(986, false);
									break;
								}
								break;
							// Case 4 only applies the host's list of functions, while case 7
							// applies it and then sends the updated request back.
							case 3:
								switch (optionBuffer[1])
								{
								case 4:
									updateFunctions();
									break;
								case 7:
									updateFunctions();
									sendFunctions();
									break;
								}
								break;
							}
						break;
					default:
						break;
					}
					if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
						glinkMain.debug.protocolInput(data, 0);
				}
				// Resetting the write index means that no stale byte appears readable while the
				// next chunk is fetched.
				receiveWriteIndex = 0;
			}
		}

		public override void comSendBreak()
		{
			base.comSendBreak();
			sendSequence(breakSequence);
		}

		public override void comSendSysReq()
		{
			// After the command is sent, the header type is set to 7, so the next outgoing record
			// goes out as type 7.
			sendSequence(sysReqSequence);
			sendHeader[0] = '\u0007';
		}

		public override bool canTellARealETX()
		{
			return true;
		}

		public override bool isThisARealETX()
		{
			return realEtx;
		}

		public int getTN3270Regime()
		{
			return tn3270Regime;
		}

		internal override void SetComGoing(bool going)
		{
			// Only initialTurn values 0 and 2 lock the keyboard on connect. Otherwise notification
			// 7 is sent after notification 3.
			bool lockKeyboard = going && (glinkMain.config.com.initialTurn == 2 || glinkMain.config.com.initialTurn == 0);
			comGoing = going;
			if (comGoing == false)
				if (glinkMain.emu != null)
					glinkMain.emu.printStop();
			if (going && lockKeyboard)
				glinkMain.emu.setKeybLocked(true, false);
			glinkMain.notifyGlinkApi(going ? 3 : 4);
			if (going && lockKeyboard == false)
				glinkMain.notifyGlinkApi(7);
			if (glinkMain.status != null)
				glinkMain.status.setComGoing(going);
		}

		private void initSession()
		{
			Connect();
			if (isComGoing() == false)
				return;
			glinkMain.status.resetComError();
			// Every negotiation flag is cleared, so a new connection negotiates from scratch.
			echoEnabled = binaryEnabled = suppressGoAhead = windowSizeSent = environmentSent = authenticationSent = endOfRecordEnabled = false;
			for (int function = 0; function <= 4; function++)
				functions[function] = 0;
			// Functions 2 and 4 are always requested. Functions 1 and 3 are requested only for
			// model 7.
			if (glinkMain.config.com.ibm3270Model == 7)
			{
				functions[1] = 1;
				functions[3] = 1;
			}
			functions[2] = 1;
			functions[4] = 1;
			tn3270Regime = 0;
			charMask = 255;
		}

		internal override void onWorkerStart()
		{
			turnKnown = commsNeedETX = true;
			// getDevice returns null until the host reports a device name.
			deviceName = null;
			initSession();
		}

		public override string getDevice()
		{
			return deviceName;
		}
	}
}
