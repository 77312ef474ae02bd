/*
 * Turns the incoming host byte stream into screen output and terminal state changes for a
 * VT100/VT52 emulator, as one piece of the VtEmulator class. ProcessChar handles printable bytes,
 * maps them through graphics tables or UTF-8 decoding and passes them to PrintCharacter, which
 * writes the attribute and character at the cursor; it also carries out C0 and C1 control codes.
 * ProcessInputChar handles the byte after ESC, either acting at once or setting parseState so that
 * later bytes go to another parser state. ProcessEscapeChar collects a short sequence in
 * escapeBuffer and matches it against fixed sequences. They share parseState, csiParams, the
 * cursor fields and the charset fields.
 */
using System;

namespace no.gallavo.glink.Emulation2
{
	///<summary>
	/// VT100 / VT52 terminal
	///</summary>
	public partial class VtEmulator
		:
		Emulator
	{

		/// <summary>
		/// Acts on the first CSI parameter: 0 sets noStatusLine, calls setStatusLine(true) and
		/// always reports, 1 clears it and calls setStatusLine(false), and 2 clears it and reports
		/// only if hasStatusReport is false. Any other value changes nothing.
		/// </summary>
		private void UpdateStatusLine()
		{
			switch (csiParams[0])
			{
				case 0:

					EmulatorHost.config.emu.noStatusLine = true;

					setStatusLine(true);

					do_csiReport();
					break;

				case 1:

					EmulatorHost.config.emu.noStatusLine = false;

					setStatusLine(false);

					break;

				case 2:

					EmulatorHost.config.emu.noStatusLine = false;

					if (!hasStatusReport())
					{
						do_csiReport();
					}

					setStatusLine(true);
					break;

			}
		}

		// Select 80 or 132 column mode

		private void SendStatusReport()
		{
			// Only 132, 0 or 80 change the column mode, with 0 treated as 80. Any other value is
			// ignored.
			if (csiParams[0] == 132)
			{
				SetColumnMode(132, false);   // Set new screen size
				return;
			}

			if (csiParams[0] == 0 || csiParams[0] == 80)
			{
				SetColumnMode(80, false);    // Set new screen size
				return;
			}
		}
		private void BeginCsi()
		{
			// State 2 starts collecting CSI parameters; paramCount begins at 1, so an empty
			// parameter list still counts as one parameter, which the loop below sets to 0.
			parseState = 2;

			paramCount = 1;
			canRespond = false;
			concealOn = false;
			cursorKeysAppMode = false;
			escapeSeqPending = false;

			// Clears indices 0 to 11, so csiParams must hold at least 12 entries.
			for (int i = 0; i < 12; i++)
			{
				csiParams[i] = 0;
			}
		}

		private void StoreParameter(int ix)
		{
			// bufferTop is the slot chosen by the intermediate byte in ProcessInputChar: '(' gives
			// 0, ')' and '-' give 1, '*' and '.' give 2, '+' and '/' give 3.
			colorTemp[bufferTop] = ix;
		}
		///<summary>
		/// Lookup graphic set specifed with esc(B etc. and place in correct parmset
		///</summary>
		private bool TryMapEscapeCode(int c)
		{

			// Several final bytes share one value, for example 0x35 and 0x43 both store 4, and
			// 0x00 stores 10. An unlisted byte stores nothing and returns false, so the slot keeps
			// its earlier value.
			switch (c)
			{
				case 0x42:                          // ASCII
					{
						StoreParameter(1);
						break;
					}
				case 0x41:                          // UK Set
					{
						StoreParameter(2);
						break;
					}
				case 0x34:
					{
						StoreParameter(3);
						break;
					}
				case 0x35:
				case 0x43:                          // Fin
					{
						StoreParameter(4);
						break;
					}
				case 0x52:
				case 0x66:
					{
						StoreParameter(5);
						break;
					}
				case 0x39:
				case 0x51:                          // Fra
					{
						StoreParameter(6);
						break;
					}
				case 0x4b:                          // Ger
					{
						StoreParameter(7);
						break;
					}
				case 0x59:
					{
						StoreParameter(8);
						break;
					}
				case 0x36:
				case 0x45:                          // Dan
				case 0x60:
					{
						StoreParameter(9);
						break;
					}
				case 0x00:
				case 0x4c:
				case 0x67:
					{
						StoreParameter(10);
						break;
					}
				case 0x5a:                          // Spa
					{
						StoreParameter(11);
						break;
					}
				case 0x48:                          // Swe
				case 0x37:
					{
						StoreParameter(12);
						break;
					}
				case 0x3d:                          // Swi
					{
						StoreParameter(13);
						break;
					}
				default:
					{
						return false;
					}
			}

			return true;
		}
		private void RunAtLineStart()
		{
			// ScrollLinesDown runs with the column at 0, and the saved column is put back
			// afterwards so the cursor keeps its horizontal position.
			int printMerged = cursorLeftMargin;
			cursorLeftMargin = 0;
			ScrollLinesDown();
			cursorLeftMargin = printMerged;
		}
		private void RunAtLineStartWrapped()
		{
			int printMerged = cursorLeftMargin;
			cursorLeftMargin = 0;
			ScrollLinesUp();
			cursorLeftMargin = printMerged;
		}
		private bool MatchEscapeSequence(string sequence, bool keepPrinting)
		{
			// A match anywhere in the buffer sends the parser back to state 0. Unless keepPrinting
			// is true, it also emits 12 through print when auto print is on and turns off printing
			// from the host.
			int pos = escapeBuffer.IndexOf(sequence);
			if (pos >= 0)
			{
				if (!keepPrinting)
				{
					if (autoPrintEnabled)
					{
						this.print(12, 0);
					}
					setPrintFromHost(false);
				}

				parseState = 0;
				return true;
			}

			string fullSequence;
			// 155 is the single-byte CSI introducer, so the full form is built with the same
			// introducer the buffer began with.
			if (escapeBuffer[0] == 155)
			{
				fullSequence = '\u009B' + sequence;
			}
			else
			{
				fullSequence = "\u001B[" + sequence;
			}

			// Returns true while the buffer still occurs inside the full sequence, so collection
			// goes on. For example, a buffer of just ESC [ is contained in ESC [ plus the
			// sequence.
			return fullSequence.IndexOf(escapeBuffer) >= 0;
		}
		private void ProcessEscapeChar(int c)
		{
			if (parseState == 0)
			{
				// In state 0 only ESC or 155 starts a collected sequence; any other byte falls
				// through to UTF-8 decoding at the end.
				if (c == 27 || c == 155)                            // Allow escape as first character
				{
					parseState = 1;
					escapeBuffer = string.Empty + (char)c;
					return;
				}
			}
			if (parseState == 1)
			{
				// Each byte is appended, then the candidates are tried in order. The first one is
				// tried only in VT52 mode.
				escapeBuffer += (char)c;

				if (isVt52Mode)
				{
					if (MatchEscapeSequence(Glink.Internal.StringTable.GetString2(10456), false))
					{
						return;
					}
				}
				if (MatchEscapeSequence(Glink.Internal.StringTable.GetString2(59539), false))
				{
					return;
				}
				if (MatchEscapeSequence(Glink.Internal.StringTable.GetString2(59544), false))
				{
					return;
				}
				// The only candidate matched with keepPrinting true, so it leaves the print state
				// unchanged.
				if (MatchEscapeSequence(Glink.Internal.StringTable.GetString2(59575), true))
				{
					return;
				}
				if (MatchEscapeSequence(Glink.Internal.StringTable.GetString2(59551), false))
				{
					return;
				}

				// No candidate matched or could still match, so the collected bytes are printed as
				// plain characters, masked with dummyChar, and parsing restarts.
				parseState = 0;
				for (int i = 0; i < escapeBuffer.Length; i++)
				{
					this.print(escapeBuffer[i] & dummyChar, 0);
				}
				return;
			}

			// Reached for non-escape bytes in state 0 or any state other than 1. Each character
			// that decodeUTF8 reports is printed.
			short[] cBuf = new short[4];
			int cLen = decodeUTF8(c, cBuf, 0, true);
			for (int i2 = 0; i2 < cLen; i2++)
			{
				this.print(cBuf[i2], 0);
			}
			parseState = 0;
		}
		private void PrintCharacter(int c)
		{
			// A column past rightMargin means a wrap is pending. With autoWrap outside virtual
			// setup mode, insert mode drops the character and flags an invalid command, and
			// otherwise SoftReset(false) runs before printing. Without autoWrap the column is
			// clamped, so the last column is overwritten.
			if (cursorLeftMargin > rightMargin)
			{
				if (autoWrap && !isVirtualSetupMode())
				{
					if (isInsertMode())
					{
						EmulatorHost.status.setInvalidCommand();
						return;
					}
					SoftReset(false);
				}
				else
				{
					cursorLeftMargin = rightMargin;
				}
			}

			int att = EmulatorHost.screen.moveAttFromScreen(cursorTopMargin, cursorLeftMargin);

			// When attribute bit 0x200 is set and the cursor sits at half of logicalXSize, the
			// write moves back one column and the attribute is read again; with logicalXSize 160,
			// column 80 becomes 79.
			if ((att & 0x200) != 0 && cursorLeftMargin == EmulatorHost.screen.logicalXSize / 2)
			{
				cursorLeftMargin = cursorLeftMargin - 1;
				att = EmulatorHost.screen.moveAttFromScreen(cursorTopMargin, cursorLeftMargin);
			}

			// Shifts the cells from the cursor to rightMargin one place right. It reads charCount
			// + 1 cells and writes back charCount of them one column later, so the cell at
			// rightMargin is dropped; with the cursor at 10 and rightMargin 79, 70 cells are read
			// and 69 written to 11..79.
			if (isInsertMode() && cursorLeftMargin < rightMargin)
			{
				/* Move Height One rectangle (one part of a line) */

				int charCount = rightMargin - cursorLeftMargin;
				EmulatorHost.screen.moveCharsFromScreen(cursorTopMargin, cursorLeftMargin, charBuffer2, charCount + 1);
				EmulatorHost.screen.moveAttsFromScreen(cursorTopMargin, cursorLeftMargin, attrBuffer, charCount + 1);
				EmulatorHost.screen.moveCharsToScreen(charBuffer2, 0, cursorTopMargin, cursorLeftMargin + 1, charCount);
				EmulatorHost.screen.moveAttsToScreen(attrBuffer, 0, cursorTopMargin, cursorLeftMargin + 1, charCount);
			}
			// Keeps only bits 0xCB00 of the old attribute and adds currentAttribute.
			att = (att & 0xCB00) | currentAttribute;

			if (boldIntensity)
			{
				att = att | 0x1000 | 0x2000;
			}
			if (blinkAttr)
			{
				// The XOR clears the bit again unless applicationCursorKeys is set, so under
				// blinkAttr 0x8000 ends set only when both flags are true, even if it was kept
				// from the old attribute.
				att = att | 0x8000;
				if (!applicationCursorKeys)
				{
					att = att ^ 0x8000;
				}
			}

			EmulatorHost.screen.moveAttToScreen(att, cursorTopMargin, cursorLeftMargin);
			EmulatorHost.screen.moveCharToScreen((short)c, cursorTopMargin, cursorLeftMargin);

			lastCharacter = c;
			// The column may now be rightMargin + 1, which the next call treats as a pending wrap.
			cursorLeftMargin = cursorLeftMargin + 1;

			EchoCharacterUnlessEchoPlex(c);

			// With vtNo81 the wrap happens right after the last column is written, not when the
			// next character arrives.
			if (autoWrap
					&& cursorLeftMargin > rightMargin && EmulatorHost.config.emu.vtNo81 && !isVirtualSetupMode())
			{
				SoftReset(false);
			}
		}
		private void ProcessChar(int c)
		{
			// Printable bytes are 32..126 and 160..dummyChar; everything else is handled as a
			// control code below.
			if ((c >= 32 && c <= 126) || (c >= 160 && c <= dummyChar))
			{
				short[] cBuf = new short[4];
				int cLen = 1;

				if (isRollModeRequested)
				{
					if (cursorKeysApp)
					{
						// In roll mode the byte is decoded with its high bit set, and
						// cursorKeysApp picks the last decodeUTF8 argument.
						cLen = decodeUTF8(c | 128, cBuf, 0, false);
					}
					else
					{
						cLen = decodeUTF8(c | 128, cBuf, 0, true);
					}
				}
				else if (isGrMode())
				{
					if (isVt52Mode)
					{
						// VT52 graphics maps 94..126 to controlCodeMap entries 0..32.
						if (c >= 94 && c < 127)
						{
							c = csaToChar(controlCodeMap[c - 94]);
						}
					}
					else if (graphicsCharsetMode)
					{
						// Only the listed letters are remapped; other characters pass through
						// unchanged.
						switch (c)
						{
							case 'A':
								c = 127;
								break;
							case 'B':
								c = 159;
								break;
							case 'C':
								c = 13;
								break;
							case 'D':
								c = 10;
								break;
							case 'E':
								c = 6;
								break;
							case 'F':
								c = 7;
								break;
							case 'K':
								c = 5;
								break;
							case 'R':
								c = 148;
								break;
							case 'S':
								c = 149;
								break;
						}
					}
					else if (cursorKeysApp)
					{
						// Maps 32..63 to escapeCodeMap entries 0..31.
						if (c < 64)
						{
							c = csaToChar(escapeCodeMap[c - 32]);
						}
					}
					else if (c >= 96 && c <= 127)
					{
						c = csaToChar(graphicsTableHigh[c - 96]);
					}
					cBuf[0] = (short)c;
				}
				else if (bracketedPaste && c >= 128)
				{
					// Bytes 224..255 use graphicsTableHigh entries 0..31 without UTF-8 decoding.
					if (c >= 224 && c <= 255)
					{
						cBuf[0] = (short)csaToChar(graphicsTableHigh[c - 224]);
					}
					else
					{
						cBuf[0] = (short)c;
					}
				}
				else
				{
					cLen = decodeUTF8(c, cBuf, 0, true);
				}

				for (int i = 0; i < cLen; i++)
				{
					PrintCharacter(cBuf[i]);
				}
			}
			else
			{
				switch (c)
				{
					case 0x00:
					case 0x03:
						{
							break;
						}
					case 0x05:
						{
							// ENQ sends the configured answerback string to the host.
							EmulatorHost.com.comSendIStr(EmulatorHost.config.emu.vtAnswerB);
							break;
						}
					case 0x07:
						{
							soundAlarm();
							break;
						}
					case 0x08:
						{
							if (cursorLeftMargin > 0)
							{
								// ClampCursorColumn runs before the decrement, which happens only
								// when the column is above 0.
								ClampCursorColumn();
								cursorLeftMargin--;

								if (destructiveBackspace && EmulatorHost.config.emu.destructBS)
								{
									if (!isEchoPlex())
									{
										// Overwrites any leftover first parameter with 1 before
										// DeleteLines runs, and only when both backspace flags are
										// set and echoplex is off.
										csiParams[0] = 1;
										DeleteLines();
									}
								}
							}
							break;
						}
					case 0x09:
						{
							AdvanceToTabStop();
							EchoCharacterUnlessEchoPlex(9);
							break;
						}
					case 0x0a:
					case 0x0b:
					case 0x0c:
						{
							LineFeed();
							EchoCharacterUnlessEchoPlex(c);
							break;
						}
					case 0x0d:
						{
							CarriageReturn();
							EchoCharacterUnlessEchoPlex(c);
							break;
						}
					case 0x0e:
						{
							// In cursorKeysApp mode SO and SI call set_csr_char and cancel roll
							// mode rather than switching the GL charset.
							if (cursorKeysApp)
							{
								set_csr_char(true);
								isRollModeRequested = false;
							}
							else
							{
								activeCharset = 1;               // Set GL = G1 set
								ParseModeFlags();
							}
							break;
						}
					case 0x0f:
						{
							if (cursorKeysApp)
							{
								set_csr_char(false);
								isRollModeRequested = false;
							}
							else
							{
								activeCharset = 0;               // Set GL = G0 set
								ParseModeFlags();
							}
							break;
						}
					case 0x10:
						{
							break;
						}
					case 0x19:
						{
							parseState = 3;
							return;
						}
					case 0x1a:
						{
							// SUB is shown as character 191.
							c = 191;
							PrintCharacter(c);
							break;
						}
					case 0x1b:
						{
							parseState = 1;              // ESC detected
							return;
						}
					case 0x7F:
						{
							break;
						}
					default:
						{
							// In cursorKeysApp mode a C1 byte is printed through escapeCodeMap
							// entries 0..31. Otherwise only the listed C1 codes act, and the
							// return statements keep the new parseState.
							if (c >= 0x80 && c <= 0x9F)
							{
								if (cursorKeysApp)
								{
									c = csaToChar(escapeCodeMap[c - 0x80]);
									PrintCharacter(c);
								}
								else
								{
									switch (c)
									{
										case 0x84:              // IND index, move cursor down with scroll
											LineFeed();
											EchoCharacterUnlessEchoPlex(10);
											break;
										case 0x85:              // NEL next line move cursor down(with CR) and scroll
											SoftReset(true);
											break;
										case 0x88:              // HTS horizontal tab set
											SetTabStop();
											break;
										case 0x8D:              // RI reverse index, move cursor up with scroll
											CursorUp();
											break;
										case 0x8E:              // SS2 single shift 2 (begin read G2)
											parseState = 3;
											return;
										case 0x8F:              // SS3 single shift 3 (begin read G3)
											parseState = 4;
											return;
										case 0x90:              // DCS device control string
											cursorRow = 0;
											parseState = 7;
											return;
										case 0x96:
											MarkDirtyRange();
											break;
										case 0x97:
											FlushDirtyAttributes();
											break;
										case 0x9B:              // CSI
											BeginCsi();
											return;
									}
								}
							}
							break;
						}
				}
			}
		}
		private void ProcessInputChar(int c)
		{
			// C0 controls inside an escape sequence are executed by ProcessChar, and parseState is
			// left to whatever that call sets.
			if (c >= 0 && c <= 31)
			{
				ProcessChar(c);
				return;
			}

			// Cases that enter a new state return; all others fall through to the reset to state 0
			// at the end.
			switch (c)
			{
				case '[':
					{
						BeginCsi();
						return;
					}
				case ' ':
					{
						parseState = 20;
						return;
					}
				case '#':
					{
						parseState = 9;
						return;
					}
				case '(':
					{
						parseState = 11;
						bufferTop = 0;
						return;
					}
				case ')':
					{
						parseState = 11;
						bufferTop = 1;
						return;
					}
				case '*':
					{
						parseState = 11;
						bufferTop = 2;
						return;
					}
				case '+':
					{
						parseState = 11;
						bufferTop = 3;
						return;
					}
				// '-', '.' and '/' reuse slots 1 to 3, as ')', '*' and '+' do.
				case '-':
					{
						parseState = 11;
						bufferTop = 1;
						return;
					}
				case '.':
					{
						parseState = 11;
						bufferTop = 2;
						return;
					}
				case '/':
					{
						parseState = 11;
						bufferTop = 3;
						return;
					}
				case '6':
					{
						ScrollRegionUp();
						break;
					}
				case '7':
					{
						SaveCursorState();
						break;
					}
				case '8':
					{
						RestoreCursorState();
						break;
					}
				case '9':
					{
						ScrollRegionDown();
						break;
					}
				case '<':
					{
						isVt52Mode = false;
						break;
					}
				case '=':
					{
						keypadAppMode = true;
						break;
					}
				case '>':
					{
						keypadAppMode = false;
						break;
					}
				// In ANSI mode, cases that act only under isVt52Mode just end the sequence.
				case 'A':
					{
						if (isVt52Mode)
						{
							MoveCursorUp();
						}
						break;
					}
				case 'B':
					{
						if (isVt52Mode)
						{
							MoveCursorDown();
						}
						break;
					}
				case 'C':
					{
						if (isVt52Mode)
						{
							MoveCursorRight();
						}
						break;
					}
				case 'D':
					{
						// In ANSI mode ESC D is handled like C1 IND: a line feed that echoes 10.
						if (isVt52Mode)
						{
							MoveCursorLeft();
						}
						else
						{
							LineFeed();
							EchoCharacterUnlessEchoPlex(10);
						}
						break;
					}
				case 'E':
					{
						SoftReset(true);
						break;
					}
				case 'F':
					{
						if (isVt52Mode)
						{
							set_csr_char(true);
						}
						break;
					}
				case 'G':
					{
						if (isVt52Mode)
						{
							set_csr_char(false);
						}
						break;
					}
				case 'H':
					{
						if (isVt52Mode)
						{
							MoveCursorHome();
						}
						else
						{
							SetTabStop();
						}
						break;
					}
				case 'I':
					{
						if (isVt52Mode)
						{
							CursorUp();
						}
						break;
					}
				case 'J':
					{
						if (isVt52Mode)
						{
							// J and K zero the first parameter before calling, overwriting any
							// leftover value.
							csiParams[0] = 0;
							ClearDisplay();
						}
						break;
					}
				case 'K':
					{
						if (isVt52Mode)
						{
							csiParams[0] = 0;
							ScrollbackAndErase(false);
						}
						break;
					}
				case 'M':
					{
						CursorUp();
						break;
					}
				case 'N':
					{
						parseState = 3;
						return;
					}
				case 'O':
					{
						parseState = 4;
						return;
					}
				case 'P':
					{
						cursorRow = 0;
						parseState = 7;
						return;
					}
				case 'V':
					{
						if (isVt52Mode)
						{
							MarkDirtyRange();
						}
						break;
					}
				case 'W':
					{
						if (isVt52Mode)
						{
							setPrintFromHost(true);
						}
						else
						{
							FlushDirtyAttributes();
						}
						break;
					}
				case 'Y':
					{
						if (isVt52Mode)
						{
							// Waits in state 23 for the VT52 direct cursor address bytes.
							parseState = 23;
							return;
						}
						break;
					}
				case 'Z':
					{
						// Acts in both modes, with the parameter zeroed first.
						csiParams[0] = 0;
						SendDeviceAttributes();
						break;
					}
				case '\\':
					{
						break;
					}
				case ']':
					{
						if (isVt52Mode)
						{
							printScreen(false);
						}
						break;
					}
				case '^':
					{
						if (isVt52Mode)
						{
							setPrintLogging(true);
							setPrintFromHost(false);
						}
						break;
					}
				case '_':
					{
						if (isVt52Mode)
						{
							if (printer != null)
							{
								printStop();
							}
							setPrintLogging(false);
						}
						break;
					}
				case 'c':
					{
						resetToInitialState();
						break;
					}
				case 'n':
					{
						activeCharset = 2;
						ParseModeFlags();
						break;
					}
				case 'o':
					{
						activeCharset = 3;
						ParseModeFlags();
						break;
					}
				case 'q':
					{
						setRollMode(false);
						break;
					}
				case 'r':
					{
						setRollMode(true);
						break;
					}
				case '|':
					{
						// '|', '}' and '~' select savedCharset 3, 2 and 1, while 'n' and 'o' above
						// set activeCharset 2 and 3.
						savedCharset = 3;
						ParseSecondaryFlags();
						break;
					}
				case '}':
					{
						savedCharset = 2;
						ParseSecondaryFlags();
						break;
					}
				case '~':
					{
						savedCharset = 1;
						ParseSecondaryFlags();
						break;
					}
				default:
					{
						break;
					}
			}

			// Every case that does not return ends the escape sequence here.
			parseState = 0;
		}
	}
}
