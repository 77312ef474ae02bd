/*
 * Applies, clears and reports terminal modes for the VT emulator, and restores its power-on state.
 * ResetTerminal rebuilds screen size, keypad, tab stops, wrap and input state from host.config,
 * then saves that cursor state. ResetModes and EnableMode walk every number in csiParams up to
 * paramCount and flip the matching flag; canRespond chooses which of two meanings a number has,
 * and unmatched numbers are skipped. ReportModeStatus and ReportCursorInformation read those same
 * flags back and write replies byte by byte through host.com, ending each reply with a flush.
 */
using System;
using Android.Util;

namespace no.gallavo.glink.Emulation2 {
	public partial class VtEmulator : Emulator { 
		internal override void ResetTerminal() {			
			isVt52Mode = false;
			// Attributes are cleared before ApplyGraphicRendition, so the rendition pushed to the
			// screen reflects the reset values rather than the previous ones.
			ResetAttributes();
			ApplyGraphicRendition();
			// Screen dimensions come from the SSH settings when SSH is in use and from the
			// emulator's initial settings otherwise. SetScreenSize below then reads the height
			// that init has just set.
			if (host.config.com.useSSH)
			{
				host.screen.init(host.config.com.sshRows, host.config.com.sshCols);
			}
			else
			{
				host.screen.init(host.config.emu.initRows, host.config.emu.initColumns);
			}
			SetScreenSize(host.screen.logicalYSize, true);
			SetKeypadMode(false);
			for (int key = 0; key < 4; key++) {
				SetFunctionKey(key, false);
			}
			ansiMode = true;
			setEchoPlex(host.config.emu.vtInitEcho);
			setRollMode(host.config.emu.vtInitRoll);
			cursorRow = 0;
			// All stops are cleared first. Then stops 0 to 16 are set, one every eighth column (0,
			// 8, ... 128), so tabStops must hold at least 129 entries.
			for (int col = 0; col < Screen.LOGICALXMAX; col++) {
				tabStops[col] = false;
			}
			for (int stop = 0; stop <= 16; stop++) {
				tabStops[stop * 8] = true;
			}
			autoWrap = true;
			// This runs after the cursor row and wrap are reset, so the saved state holds these
			// defaults for a later restore.
			SaveCursorState();
			eightBitControls = false;
			cursorPosition = 621;
			echoEnabled = false;
			inputRow = 0;
			inputColumn = 0;
			if (!ansiMode) {
				inputLength = 1;
			} else {
				inputLength = 0;
			}
			inputEcho = true;
			outputPending = true;
			outputColumn = 30;
			conceallFlag = host.config.screen.sgrUseUnderline;
			blinkFlag = host.config.screen.sgrUseBlink;
			blankUsesScrColor = false;
			charsetSelect2 = -1;
			// The status error is cleared only when a connection object exists and reports it is
			// going. The null check lets a reset run before any connection is made.
			if (host.com != null) {
				if (host.com.isComGoing()) {
					host.status.resetError();
				}
			}
		}



		/// <summary>
		/// Clears each mode listed in csiParams[0..paramCount-1], and does nothing when paramCount
		/// is 0. The same number can name two different modes depending on canRespond. For example,
		/// 4 turns insert mode off when canRespond is false and clears inputPending when it is
		/// true.
		/// </summary>
		private void ResetModes() {
			int last = paramCount - 1;
			for (int c = 0; c <= last; c++) {
				switch (csiParams[c]) {
					case 1:
						if (canRespond) {
							cursorAppMode = false;
						}

						break;
					case 2:
						if (!canRespond) {
							setKeybLocked(false);
						} else {
							isVt52Mode = true;
						}

						break;
					case 3:
						if (canRespond) {
							// Returns to 80 columns. The second argument is the opposite of
							// attrDirty, which modes 95 set and clear.
							SetColumnMode(80, !attrDirty);
						}

						break;
					case 4:
						if (!canRespond) {
							setInsertMode(false);
						} else {
							inputPending = false;
						}

						break;
					case 5:
						// Acts only when the setting actually changes, so inverseOn is toggled
						// once per real change and the SGR map is rebuilt from the new config
						// value.
						if (canRespond && host.config.screen.inverse) {
							host.config.screen.inverse = false;
							host.config.screen.initSgrMap(host);
							inverseOn = !inverseOn;
							ApplyGraphicRendition();
						}

						break;
					case 6:
						if (canRespond) {
							OriginMode = false;
							// Leaving OriginMode moves the cursor's home margins back to the
							// top-left corner of the screen.
							cursorTopMargin = 0;
							cursorLeftMargin = 0;
						} else {
							fullRedrawNeeded = false;
						}

						break;
					case 7:
						if (canRespond) {
							autoWrap = false;
						}

						break;
					case 8:
						if (canRespond) {
							outputPending = false;
						}

						break;
					case 12:
						if (!canRespond) {
							setEchoPlex(false);
						}

						break;
					case 18:
						if (canRespond) {
							autoPrintEnabled = false;
						}

						break;
					case 20:
						if (!canRespond) {
							setAutoLF(false);
						}

						break;
					case 25:
						if (canRespond) {
							SetCursorSuppressed(true);
						}

						break;
					case 32:
					case 33:
					case 40:
						if (canRespond) {
							SetScreenSize(24, true);
						}

						break;
					case 42:
						if (canRespond) {
							host.config.emu.host8bit = true;
						}

						break;
					case 69:
						if (canRespond) {
							// Lower-case originMode is a separate field from the OriginMode used
							// by mode 6, and it gates SetLeftRightMargins. Turning it off resets
							// the left offset to 0 and puts the right margin on the last column.
							originMode = false;
							OffsetX = 0;
							rightMargin = host.screen.logicalXLast;
						}

						break;
					case 95:
						if (canRespond) {
							attrDirty = false;
						}

						break;
					case 97:
						if (canRespond) {
							inputEcho = true;
						}

						break;
					case 114:
						if (canRespond) {
							conceallFlag = false;
						}

						break;
					case 115:
						if (canRespond) {
							blinkFlag = false;
						}

						break;
					case 117:
						if (canRespond) {
							blankUsesScrColor = false;
						}

						break;
				}
			}
		}

		/// <summary>
		/// Parameters are 1-based, and 0 means the default: top 1, bottom the screen height. With
		/// 24 rows, 5;20 gives scrollTop 4 and scrollBottom 19, while 0;0 gives 0 and 23. A request
		/// of 10;10, or a bottom past the height, leaves the margins unchanged. The defaults are
		/// written back into csiParams.
		/// </summary>
		private void SetTopBottomMargins() {
			if (csiParams[0] == 0) {
				csiParams[0] = 1;
			}
			if (csiParams[1] == 0) {
				csiParams[1] = host.screen.logicalYSize;
			}
			if (csiParams[0] < csiParams[1] & csiParams[1] <= host.screen.logicalYSize) {
				scrollTop = csiParams[0] - 1;
				scrollBottom = csiParams[1] - 1;
				cursorLeftMargin = 0;
				// Under origin mode the cursor's home row follows the new top margin; otherwise it
				// stays at row 0.
				if (OriginMode) {
					cursorTopMargin = scrollTop;
				} else {
					cursorTopMargin = 0;
				}
			}
		}

		private void SetLeftRightMargins() {
			// Left and right margins take effect only after mode 69 has set originMode; otherwise
			// the request is ignored.
			if (!originMode) {
				return;
			}

			if (csiParams[0] == 0) {
				csiParams[0] = 1;
			}
			if (csiParams[1] == 0) {
				csiParams[1] = host.screen.logicalXSize;
			}
			// With 80 columns, 11;70 gives OffsetX 10 and rightMargin 69. A left value that is not
			// below the right one is ignored.
			if (csiParams[0] < csiParams[1] & csiParams[1] <= host.screen.logicalXSize) {
				OffsetX = csiParams[0] - 1;
				rightMargin = csiParams[1] - 1;
				if (OriginMode) {
					cursorTopMargin = scrollTop;
					cursorLeftMargin = OffsetX;
				} else {
					cursorTopMargin = 0;
					cursorLeftMargin = 0;
				}
			}
		}

		private void EnableExtendedScreen() {
			SetScreenSize(27, true);
			savedItalic = true;
		}

		/// <summary>
		/// Sets each listed mode, mirroring ResetModes with the same canRespond split. Mode 0
		/// enables the extended screen only when both cursorKeysApp and escapeSeqPending are set.
		/// </summary>
		private void EnableMode() {
			int row, col;
			int last = paramCount - 1;
			for (var c = 0; c <= last; c++) {
				switch (csiParams[c]) {
					default:
						break;
					case 0:
						if (cursorKeysApp && escapeSeqPending) {
							EnableExtendedScreen();
						}

						break;
					case 1:
						if (canRespond) {
							cursorAppMode = true;
						}

						break;
					case 2:
						if (!canRespond) {
							setKeybLocked(true);
						}

						break;
					case 3:
						if (canRespond) {
							SetColumnMode(132, !attrDirty);
						}

						break;
					case 4:
						if (!canRespond) {
							setInsertMode(true);
						} else {
							inputPending = true;
						}

						break;
					case 5:
						if (canRespond && !host.config.screen.inverse) {
							host.config.screen.inverse = true;
							host.config.screen.initSgrMap(host);
							inverseOn = !inverseOn;
							ApplyGraphicRendition();
						}

						break;
					case 6:
						if (canRespond) {
							OriginMode = true;
							cursorLeftMargin = OffsetX;
							cursorTopMargin = scrollTop;
						} else {
							fullRedrawNeeded = true;
						}

						break;
					case 7:
						if (canRespond) {
							autoWrap = true;
						}

						break;
					case 8:
						if (canRespond) {
							outputPending = true;
						}

						break;
					case 12:
						if (!canRespond) {
							setEchoPlex(true);
						}

						break;
					case 18:
						if (canRespond) {
							autoPrintEnabled = true;
						}

						break;
					case 20:
						if (!canRespond) {
							setAutoLF(true);
						}

						break;
					case 24:
						Console.WriteLine(string.Empty);
						break;
					case 25:
						if (canRespond) {
							SetCursorSuppressed(false);
						}

						break;
					case 42:
						if (canRespond) {
							host.config.emu.host8bit = false;
						}

						break;
					case 69:
						if (canRespond) {
							originMode = true;
							// Copies each row out into charBuffer2 and attrBuffer, masks its
							// attribute bits with AttrKeepMask, then writes the whole row back.
							// The characters come back unchanged.
							int lastRow = host.screen.logicalYLast - 1;
							for (row = 0; row <= lastRow; row++) {
								host.screen.moveCharsFromScreen(row, 0, charBuffer2, host.screen.logicalXSize);
								host.screen.moveAttsFromScreen(row, 0, attrBuffer, host.screen.logicalXSize);
								int lastCol = host.screen.logicalXLast - 1;
								for (col = 0; col <= lastCol; col++) {
									attrBuffer[col] = (short)(attrBuffer[col] & AttrKeepMask);
								}

								host.screen.moveCharsToScreen(charBuffer2, 0, row, 0, host.screen.logicalXSize);
								host.screen.moveAttsToScreen(attrBuffer, 0, row, 0, host.screen.logicalXSize);
							}
						}

						break;
					case 95:
						if (canRespond) {
							attrDirty = true;
						}

						break;
					case 97:
						if (canRespond) {
							inputEcho = true;
						}

						break;
					case 114:
						if (canRespond) {
							conceallFlag = true;
						}

						break;
					case 115:
						if (canRespond) {
							blinkFlag = true;
						}

						break;
					case 117:
						if (canRespond) {
							blankUsesScrColor = true;
						}

						break;
				}
			}
		}

		/// <summary>
		/// A 1-based column in the range 1..logicalXLast becomes the 0-based cursorLeftMargin. A
		/// value of 0 or one out of range leaves it unchanged.
		/// </summary>
		private void SetCursorColumn() {
			if (csiParams[0] > 0) {
				if (csiParams[0] <= host.screen.logicalXLast) {
					cursorLeftMargin = csiParams[0] - 1;
				}
			}
		}

		/// <summary>
		/// Same rule as SetCursorColumn, applied to rows and cursorTopMargin against logicalYLast.
		/// </summary>
		private void SetCursorRow() {
			if (csiParams[0] > 0) {
				if (csiParams[0] <= host.screen.logicalYLast) {
					cursorTopMargin = csiParams[0] - 1;
				}
			}
		}

		/// <summary>
		/// Writes value as decimal digit bytes by adding 48 to each digit, so 42 sends 4+48 and
		/// then 2+48. Values 0 to 9 send a single byte.
		/// </summary>
		private void SendDecimal(int value) {
			if (value > 9) {
				host.com.comBSend(value / 10 + 48);
			}
			host.com.comBSend(value % 10 + 48);
		}

		private void SendRaw(string text) {
			int last = text.Length - 1;
			for (var c = 0; c <= last; c++) {
				host.com.comBSend(text[c]);
			}
		}

		private int BoolToInt(bool value) {
			int result;
			if (value) {
				result = 1;
			} else {
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Answers a query about the single mode in csiParams[0]. Most modes report 2 -
		/// BoolToInt(flag), so a set flag gives 1 and a cleared flag gives 2. Fixed modes report 3
		/// or 4, and numbers with no case leave 0.
		/// </summary>
		private void ReportModeStatus() {
			int modeValue = 0;
			switch (csiParams[0]) {
				case 1:
					if (canRespond) {
						modeValue = 2 - BoolToInt(cursorAppMode);
					} else {
						modeValue = 3;
					}

					break;
				case 2:
					if (canRespond) {
						modeValue = 1;
					} else {
						modeValue = 2 - BoolToInt(isKeybLocked());
					}

					break;
				case 3:
					if (canRespond) {
						modeValue = 2 - BoolToInt(host.screen.logicalXSize == 132);
					} else {
						modeValue = 2;
					}

					break;
				case 4:
					if (canRespond) {
						modeValue = 2 - BoolToInt(inputPending);
					} else {
						modeValue = 2 - BoolToInt(isInsertMode());
					}

					break;
				case 5:
					if (canRespond) {
						modeValue = 2 - BoolToInt(host.config.screen.inverse);
					} else {
						modeValue = 4;
					}

					break;
				case 6:
					if (canRespond) {
						modeValue = 2 - BoolToInt(OriginMode);
					} else {
						modeValue = 2 - BoolToInt(fullRedrawNeeded);
					}

					break;
				case 7:
					if (canRespond) {
						modeValue = 2 - BoolToInt(autoWrap);
					} else {
						modeValue = 4;
					}

					break;
				case 8:
					if (canRespond) {
						modeValue = 2 - BoolToInt(outputPending);
					}

					break;
				case 10:
				case 11:
				case 13:
					modeValue = 4;
					break;
				case 12:
					if (!canRespond) {
						modeValue = 2 - BoolToInt(isEchoPlex());
					}

					break;
				case 14:
					if (canRespond) {
						modeValue = 3;
					} else {
						modeValue = 4;
					}

					break;
				case 15:
					if (!canRespond) {
						modeValue = 3;
					}

					break;
				case 16:
				case 19:
					modeValue = 3;
					break;
				case 17:
					if (!canRespond) {
						modeValue = 3;
					}

					break;
				case 18:
					if (canRespond) {
						modeValue = 2 - BoolToInt(autoPrintEnabled);
					} else {
						modeValue = 4;
					}

					break;
				case 20:
					if (!canRespond) {
						modeValue = 2 - BoolToInt(isAutoLF());
					}

					break;
				case 25:
					if (canRespond) {
						// This case and mode 42 count the other way: a suppressed cursor or a true
						// host8bit reports 2. That matches EnableMode, which clears both when
						// modes 25 and 42 are set.
						modeValue = 1 + BoolToInt(cursorSuppressed);
					}

					break;
				case 42:
					if (canRespond) {
						modeValue = 1 + BoolToInt(host.config.emu.host8bit);
					}

					break;
				case 53:
					if (canRespond) {
						modeValue = 4;
					}

					break;
				case 69:
					if (canRespond) {
						modeValue = 2 - BoolToInt(originMode);
					}

					break;
				case 95:
					if (canRespond) {
						modeValue = 2 - BoolToInt(attrDirty);
					}

					break;
				case 97:
					if (canRespond) {
						modeValue = 2 - BoolToInt(inputEcho);
					}

					break;
				case 100:
					if (canRespond) {
						modeValue = 2;
					}

					break;
				case 114:
					if (canRespond) {
						modeValue = 2 - BoolToInt(conceallFlag);
					}

					break;
				case 115:
					if (canRespond) {
						modeValue = 2 - BoolToInt(blinkFlag);
					}

					break;
				case 117:
					if (canRespond) {
						modeValue = 2 - BoolToInt(blankUsesScrColor);
					}

					break;
			}

			SendEscapeSequence();
			if (canRespond) {
				// Byte 63 is written only when canRespond is true, between the escape prefix and
				// the numbers.
				host.com.comBSend(63);
			}

			// string.Concat turns csiParams[0] and modeValue into decimal text, each placed before
			// one of the two table strings.
			SendRaw(string.Concat(new object[] {
				string.Empty,
				csiParams[0],
				Glink.Internal.StringTable.GetString2(10453),
				modeValue,
				Glink.Internal.StringTable.GetString2(60711)
			}));
			host.com.comBFlush();
		}

		/// <summary>
		/// Builds one reply holding cursor position, page, rendition flags and charset state, with
		/// byte 59 written between fields. Row and column are sent 1-based, from the 0-based
		/// margins.
		/// </summary>
		private void ReportCursorInformation() {
			SendStatusReply();
			host.com.comBSend(49);
			host.com.comBSend(36);
			host.com.comBSend(117);
			SendRaw(string.Empty + (cursorTopMargin + 1));
			host.com.comBSend(59);
			SendRaw(string.Empty + (cursorLeftMargin + 1));
			host.com.comBSend(59);
			// Page 0 sends the fixed byte 49 instead of its number.
			if (CurrentPage == 0) {
				host.com.comBSend(49);
			} else {
				SendRaw(string.Empty + CurrentPage);
			}
			host.com.comBSend(59);
			// Each flag byte starts at 64 and ORs in one bit per condition. For example, underline
			// plus bold gives 64|16|2 = 82.
			int flags = 64;
			if (underlineOn) {
				flags |= 16;
			}

			if (inverseOn) {
				flags |= 8;
			}

			if (isReverse) {
				flags |= 4;
			}

			if (boldOn) {
				flags |= 2;
			}

			if (isBold) {
				flags |= 1;
			}

			host.com.comBSend(flags);
			host.com.comBSend(59);
			flags = 64;
			if (applicationCursorKeys) {
				flags |= 1;
			}

			host.com.comBSend(flags);
			host.com.comBSend(59);
			flags = 64;
			if (cursorLeftMargin == host.screen.logicalXSize) {
				flags |= 8;
			}

			if (OriginMode) {
				flags |= 1;
			}

			host.com.comBSend(flags);
			host.com.comBSend(59);
			SendRaw(string.Empty + charsetIndex);
			host.com.comBSend(59);
			SendRaw(string.Empty + charsetSelect);
			host.com.comBSend(59);
			flags = 64;
			// One bit per charset slot 0 to 3, from 8 down to 1, set when that slot's marker is
			// '<'.
			if (charMarkers[0] == '<') {
				flags |= 8;
			}

			if (charMarkers[1] == '<') {
				flags |= 4;
			}

			if (charMarkers[2] == '<') {
				flags |= 2;
			}

			if (charMarkers[3] == '<') {
				flags |= 1;
			}

			host.com.comBSend(flags);
			host.com.comBSend(59);
			// Each of the four charset bytes is sent as it is, except '#' and '%', which become
			// two-byte pairs starting with 37.
			for (var c = 0; c <= 3; c++) {
				switch (charTemp[c]) {
					case '#':
						host.com.comBSend(37);
						host.com.comBSend(54);
						break;
					case '%':
						host.com.comBSend(37);
						host.com.comBSend(53);
						break;
					default:
						host.com.comBSend(charTemp[c]);
						break;
				}
			}

			SendCommandResponse();
			host.com.comBFlush();
		}
	}
}
