/*
 * Processes one input code at a time for a terminal emulator, whether it comes from the host
 * stream or from the keyboard; keyboardInput selects the branch almost everywhere. HandleKeyCode
 * separates printable codes from control codes 2 to 30. Printable codes may be remapped through
 * charMapTable, a graphics mapping, TranslateCharacter or interpVT, and each result is then passed
 * to ProcessCharacter. Control codes move the cursor, edit text, switch modes or set cursorRow.
 * ProcessCharacter handles the right margin, checks field flags and attributes when getVipMode()
 * returns 2, writes the character and updates wrapPending. Both methods return false on paths that
 * stop early.
 */
namespace no.gallavo.glink.Emulation2
{
	public partial class DkuEmulator : Forms
	{
		private bool ProcessCharacter(int character)
		{
			// Once the cursor is past cursorLimit, the margin is handled first, but in mode 2 the
			// character is refused with an invalid-command status.
			if (cursorPosition > cursorLimit)
			{
				if (getVipMode() == 2)
				{
					host.status.setInvalidCommand();
					return false;
				}
				HandleRightMargin(character);
				// If breakRequested is set after margin handling, nothing is written.
				if (breakRequested)
				{
					return false;
				}
			}
			// At column 0 the cursor is first shifted right by leftOffset, so writing starts after
			// the offset cells.
			if (columnPosition == 0)
			{
				SetCursorPosition(cursorPosition + leftOffset);
			}
			// Host data with insertPending is written through WriteCharWithAttr, which bypasses
			// every field check below.
			if (!keyboardInput && insertPending)
			{
				WriteCharWithAttr();
			}
			else
			{
				// Keyboard input in mode 2 is rejected with error 848 when flag bit 128 is set on
				// the cell, and with 849 when attribute bit 16384 is clear.
				if (getVipMode() == 2 && keyboardInput)
				{
					if ((fieldFlags[cursorPosition]& 128) != 0)
					{
						host.status.setError(848, true);
						return false;
					}
					if ((screenAttrs[cursorPosition]& 16384) == 0)
					{
						host.status.setError(849, true);
						return false;
					}
					if ((fieldFlags[cursorPosition]& (128 | 1024)) == (128 | 1024))
					{
						if (character != '+' && character != '-')
						{
							host.status.setError(850, true);
							return false;
						}
					}
					else if (checkInvalidChars && IsInvalidCharacter(character))
					{
						return false;
					}
				}
				else if (getVipMode()== 2 && (fieldFlags[cursorPosition]& 128) != 0)
				{
					// Host data that lands on a cell with flag 128 in mode 2 either jumps to the
					// next field (dkuExtensions), updating lastPosition and, if still within
					// cursorLimit, lastValidPosition, or is dropped when skipInput is set.
					if (host.config.emu.dkuExtensions)
					{
						NextField();
						lastPosition = cursorPosition;
						if (cursorPosition <= cursorLimit)
						{
							lastValidPosition = cursorPosition;
						}
					}
					else if (skipInput)
					{
						return false;
					}
				}
				if (keyboardInput)
				{
					// Insert mode shifts text and then advances the cursor; overwrite mode goes
					// through ProcessCharacter3.
					if (isInsertMode())
					{
						InsertCharacterAt(character);
						AdvanceCursor();
					}
					else
					{
						ProcessCharacter3(character);
					}
					// If the write leaves the cursor on a cell with flag 128, the cursor steps
					// back onto the last writable cell and, with autoTabL, tabs onward.
					if (getVipMode() == 2 && (fieldFlags[cursorPosition]& 128) != 0)
					{
						MoveCursorBack();
						if (host.config.emu.autoTabL)
						{
							TabForward(false);
						}
					}
					if (getVipMode() != 2 && columnPosition == 0)
					{
						SetCursorPosition(cursorPosition + leftOffset);
					}
				}
				else
				{
					ProcessCharacter3(character);
				}
			}
			// For host data, wrapPending records that the write ended at column 0, i.e. the line
			// wrapped; codes 2 and 13 then return to the line just written rather than the new
			// one.
			if (!keyboardInput)
			{
				if (columnPosition == 0)
				{
					wrapPending = true;
				}
				else
				{
					wrapPending = false;
				}
			}
			SendControlCode(character);
			return true;
		}

		/// <summary>
		/// ORs in bit 7, e.g. 65 becomes 193; values that already have it are unchanged.
		/// </summary>
		private int SetHighBit(int character)
		{
			character |= 128;
			return character;
		}

		private bool HandleKeyCode(int character)
		{
			// Printable means 32 to 126, or 128 up to dummyChar.
			if ((character >= ' ' && character <= 126)|| (character >= 128 && character <= dummyChar))
			{
				// With dkuExtensions, escapeSequenceIndex 1 to 4 steps through a string-table
				// entry one character per match and resets to 0 on any mismatch; code 12 acts on
				// reaching 5.
				if (host.config.emu.dkuExtensions && escapeSequenceIndex >= 1 && escapeSequenceIndex <= 4)
				{
					if (character == Glink.Internal.StringTable.GetString2(59626)[escapeSequenceIndex - 1])
					{
						escapeSequenceIndex++;
					}
					else
					{
						escapeSequenceIndex = 0;
					}
				}
				if (highBitForced)
				{
					character = SetHighBit(character);
				}
				else
				{
					// Host data after code 14, or keyboard input in alias mode, is mapped by
					// (character - 32) % 16 into charMapTable, e.g. 'A' (65) gives index 1, and
					// skips all later translation.
					if ((pendingRead && !keyboardInput)|| (aliasMode && keyboardInput))
					{
						character = charMapTable[(character - ' ') % 16];
						ProcessCharacter(character);
						return true;
					}
					// Graphics mode refuses codes below '@' and otherwise keeps the low four bits
					// plus 128, e.g. 'A' (65) becomes 129; space passes through unchanged.
					if (isGrMode() && host.config.emu.dkuExtensions && character != ' ')
					{
						if (character < '@')
						{
							return false;
						}
						character = (character & 15) + 128;
						ProcessCharacter(character);
						return true;
					}
				}
				if (host.config.emu.defaultCharset)
				{
					character = TranslateCharacter(character);
					ProcessCharacter(character);
				}
				else
				{
					// interpVT can expand one code into several; its return value is how many
					// entries of translated are processed.
					short[] translated = new short[4];
					for (int count = interpVT(character, translated, 0, true), index = 0; index < count; index++)
					{
						ProcessCharacter(translated[index]);
					}
				}
				return true;
			}
			switch (character)
			{
				case 2:
				{
					if (keyboardInput)
					{
						if (getVipMode() != 2)
						{
							if (wrapPending)
							{
								// Keyboard code 2 outside mode 2 moves to leftOffset on the
								// current line, or on the previous line if a wrap is pending.
								SetCursorPosition((cursorLine - 1) * Screen.LOGICALXMAX + leftOffset);
							}
							else
							{
								SetCursorPosition(cursorLine * Screen.LOGICALXMAX + leftOffset);
							}
							wrapPending = false;
						}
					}
					else if (host.config.emu.dkuExtensions)
					{
						SaveScreenState();
						return false;
					}
					break;
				}
				case 4:
				{
					if (keyboardInput)
					{
						BackspaceCursor();
					}
					break;
				}
				case 5:
				{
					if (keyboardInput)
					{
						ResetCursorPosition();
					}
					break;
				}
				case 6:
				{
					if (keyboardInput)
					{
						InsertLine();
					}
					else if (host.config.emu.dkuExtensions)
					{
						RestoreScreenState();
					}
					break;
				}
				case 7:
				{
					if (keyboardInput)
					{
						AdvanceCursorKey();
					}
					break;
				}
				case 8:
				{
					if (keyboardInput)
					{
						if (getVipMode() == 2 && (screenAttrs[cursorPosition]& 16384) == 0)
						{
							host.status.setError(849, true);
						}
						else
						{
							// Backspace does not go past the field start; destructBS also deletes
							// the cell it steps onto.
							if (cursorPosition != GetFieldStart())
							{
								MoveCursorLeft();
								if (host.config.emu.destructBS)
								{
									DeleteCharacter();
								}
							}
						}
					}
					else
					{
						if (host.config.emu.dkuExtensions)
						{
							SetReadCommandMode();
							return false;
						}
						// Host backspace moves only when the cursor is past leftOffset or a wrap
						// is pending, and clears the wrap.
						if (columnPosition > leftOffset || wrapPending)
						{
							MoveCursorBack();
							wrapPending = false;
						}
					}
					break;
				}
				case 9:
				{
					if (!keyboardInput)
					{
						if (getVipMode()== 2)
						{
							if (!host.config.emu.dkuExtensions)
							{
								SetCursorPosition(lastPosition);
							}
							NextField();
							lastPosition = cursorPosition;
							if (cursorPosition <= cursorLimit)
							{
								lastValidPosition = cursorPosition;
							}
						}
						else
						{
							// From the last column, host tab goes to the next line plus
							// leftOffset; otherwise it scans right to the next tab stop, stopping
							// at logicalXLast.
							int column = columnPosition;
							if (column == host.screen.logicalXLast)
							{
								SetCursorPosition(GetNextLineStart(cursorPosition) + leftOffset);
							}
							else
							{
								do
								{
									column++;
								}
								while (!tabStops[column]&& column < host.screen.logicalXLast);
								SetCursorPosition(cursorLine * Screen.LOGICALXMAX + column);
							}
						}
					}
					else
					{
						TabForward(true);
					}
					SendControlCode(9);
					break;
				}
				case 10:
				{
					if (keyboardInput)
					{
						if (getVipMode() != 2)
						{
							SetCursorPosition((cursorLine + 1) * Screen.LOGICALXMAX + leftOffset);
							break;
						}
					}
					MoveCursorDown();
					// captureOnCR picks the newline source: 0 sends it on code 10, 1 on code 13,
					// and 2 forwards the raw code for both.
					switch (host.config.emu.captureOnCR)
					{
						case 0:
						{
							SendNewLine();
							break;
						}
						case 1:
						{
							break;
						}
						case 2:
						{
							SendControlCode(10);
							break;
						}
					}
					break;
				}
				case 12:
				{
					ResetScreen();
					if (host.config.emu.dkuExtensions)
					{
						if (getVipMode() != 2)
						{
							// Code 12 after four matched characters (index 5) turns shiftActive on
							// and resets; otherwise, unless already at 1, it restarts matching at
							// 1 and turns shift off.
							if (escapeSequenceIndex == 5)
							{
								escapeSequenceIndex = 0;
								shiftActive = true;
							}
							else if (escapeSequenceIndex != 1)
							{
								escapeSequenceIndex = 1;
								shiftActive = false;
							}
						}
					}
					break;
				}
				case 13:
				{
					if (keyboardInput && getVipMode()== 2)
					{
						TabForward(true);
					}
					else
					{
						if (wrapPending)
						{
							SetCursorPosition((cursorLine - 1) * Screen.LOGICALXMAX + leftOffset);
						}
						else
						{
							SetCursorPosition(cursorLine * Screen.LOGICALXMAX + leftOffset);
						}
						wrapPending = false;
					}
					switch (host.config.emu.captureOnCR)
					{
						case 0:
						{
							break;
						}
						case 1:
						{
							SendNewLine();
							break;
						}
						case 2:
						{
							SendControlCode(13);
							break;
						}
					}
					break;
				}
				case 14:
				{
					if (keyboardInput)
					{
						aliasMode = true;
					}
					else if (!host.config.emu.dkuSisoPrint)
					{
						// Host code 14 enables the charMapTable path and clears highBitForced;
						// code 15 reverses it, or starts host printing when dkuSisoPrint is set.
						pendingRead = true;
						highBitForced = false;
						return false;
					}
					break;
				}
				case 15:
				{
					if (keyboardInput)
					{
						aliasMode = false;
					}
					else if (!host.config.emu.dkuSisoPrint)
					{
						pendingRead = false;
						highBitForced = false;
					}
					else
					{
						hostPrintPending = true;
						setPrintFromHost(true);
					}
					return false;
				}
				case 16:
				{
					if (keyboardInput)
					{
						EraseLine();
					}
					break;
				}
				case 17:
				{
					// Code 17 moves up one line and does nothing on the top line.
					if (cursorLine > 0)
					{
						SetCursorPosition(cursorPosition - Screen.LOGICALXMAX);
					}
					break;
				}
				case 18:
				{
					if (keyboardInput)
					{
						BackspaceRestore();
					}
					else
					{
						HandleLineFeed();
					}
					break;
				}
				case 19:
				{
					// Codes 19, 27, 29 and 30 set cursorRow to fixed values; only code 30 goes on
					// to return true.
					cursorRow = 7;
					return false;
				}
				case 20:
				{
					CarriageReturn();
					break;
				}
				case 21:
				{
					if (keyboardInput)
					{
						DeleteLine2();
					}
					break;
				}
				case 24:
				{
					if (!keyboardInput && host.config.emu.dkuExtensions)
					{
						SetWriteCommandMode();
					}
					break;
				}
				case 27:
				{
					cursorRow = 1;
					return false;
				}
				case 28:
				{
					if (getVipMode() != 2)
					{
						// Outside mode 2, code 28 inserts any pending attribute at the cursor and
						// clears insertPending.
						if (insertPending)
						{
							InsertAttrAtCursor();
						}
						insertPending = false;
					}
					break;
				}
				case 29:
				{
					cursorRow = 6;
					return false;
				}
				case 30:
				{
					cursorRow = 4;
					break;
				}
			}
			return true;
		}
	}
}
