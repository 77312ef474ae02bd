
/*
 * Sends a screen region or its fields out of the terminal buffer and maintains the attribute and
 * field-flag arrays that mark where fields begin and end. PaintRegion has two paths. In field mode
 * (vip mode 2) it walks the fields one by one. Otherwise it walks the line range between two
 * marks, which are reset to -1 when it finishes. InsertAttrAtCursor, FlushDirtyAttrs,
 * RefreshAllAttrs and ApplyPendingRefresh share markAddress, lastValidPosition, charAttr, lineAttr
 * and the dirty flags, so a range written by one is later cleared or rewritten by the others.
 */
namespace no.gallavo.glink.Emulation2
{
	public partial class DkuEmulator : Forms
	{
		private void PaintRegion(bool prev, bool setSwt)
		{
			int x = 0;
			int wasX = 0;
			int oldX = 0;
			bool gr = false;
			// With setSwt outside shift mode, wasX holds the start of the cursor's field and oldX
			// the first field's position; the field loop then sends only those two fields.
			if (setSwt)
			{
				if (!shiftActive)
				{
					x = cursorPosition;
					wasX = GetFieldStart();
					SetPosition(-1);
					NextField();
					oldX = cursorPosition;
					SetPosition(x);
				}
				else
				{
					wasX = 0;
					oldX = 0;
					x = 0;
				}
			}
			if (needsReset)
			{
				ResetScreen();
				needsReset = false;
			}
			int xLast;
			if (getVipMode() == 2)
			{
				if (HasNoFields())
				{
					// This early return skips FlushOutput and leaves the marks and pending flags
					// set.
					return;
				}
				if (shiftActive)
				{
					x = cursorPosition;
					SetPosition(GetFieldStart());
					int next = GetFieldEnd();
					next = TrimFieldEnd(next);
					while (cursorPosition < next)
					{
						gr = SendNextChar(gr, setSwt);
					}
					if (gr)
					{
						SendChar(9);
					}
					SetPosition(x);
				}
				else
				{
					// fl starts just after the cursor, so when no field is sent the final
					// SetPosition(PositionBefore(fl)) lands back before that position.
					int fl = NextPosition(cursorPosition);
					SetPosition(-1);
					NextField();
					while (cursorPosition <= cursorLimit)
					{
						x = cursorPosition;
						int next = GetFieldEnd();
						// A field is sent only when its start cell has screen bit 8192 and lacks
						// flag 128; code 9 is still sent between fields that are skipped.
						if ((screenAttrs[cursorPosition] & 8192) != 0 && (fieldFlags[cursorPosition] & 128) == 0)
						{
							if (!setSwt || x == wasX || x == oldX)
							{
								fl = TrimFieldEnd(next);
								while (cursorPosition < fl)
								{
									gr = SendNextChar(gr, setSwt);
								}
							}
						}
						lastValidPosition = NextPosition(next);
						SetPosition(x);
						NextField();
						if (cursorPosition <= cursorLimit)
						{
							SendChar(9);
						}
					}
					SetPosition(PositionBefore(fl));
					lastPosition = cursorPosition;
				}
			}
			else
			{
				if (markEndLine < 0)
				{
					if (hasSavedCursor)
					{
						SwapMarks();
					}
					else
					{
						markEndLine = cursorLine;
						markEndColumn = columnPosition;
					}
				}
				else if (markStartLine != 0)
				{
					markStartColumn = 0;
					markStartLine = 0;
				}
				if (markStartLine < 0)
				{
					markStartColumn = markEndColumn;
					markStartLine = markEndLine;
				}
				if ((markStartLine * Screen.LOGICALXMAX + markStartColumn) > (markEndLine * Screen.LOGICALXMAX + markEndColumn))
				{
					SwapMarks();
				}
				if (cursorPosition > cursorLimit)
				{
					savedPendingWrapAlt = true;
				}
				ShowCursor(false);
				SetPosition(markStartLine * Screen.LOGICALXMAX + markStartColumn);
				if (newLinePending)
				{
					SendChar(13);
					SendChar(10);
				}
				// With the wrap flag set, an end column short of the width moves back to the full
				// width of the previous line.
				if (savedPendingWrapAlt && markEndColumn < host.screen.logicalXSize)
				{
					markEndLine--;
					markEndColumn = host.screen.logicalXSize;
				}
				while (cursorLine < markEndLine)
				{
					xLast = GetNextLineStart();
					int xx;
					if (prev)
					{
						xx = TrimFieldEnd(xLast);
					}
					else
					{
						xx = xLast;
					}
					// When prev is set, each line is cut at TrimFieldEnd before the CR LF.
					while (cursorPosition < xx)
					{
						gr = SendNextChar(gr, setSwt);
					}
					SendChar(13);
					SendChar(10);
					SetPosition(xLast + leftOffset);
				}
				while (columnPosition < markEndColumn && cursorLine <= markEndLine)
				{
					gr = SendNextChar(gr, setSwt);
				}
				bool fromMsg;
				if (cursorPosition > markStartLine * Screen.LOGICALXMAX + markStartColumn)
				{
					fromMsg = AdvanceCursor();
				}
			}
			xLast = cursorLine;
			FlushOutput();
			if (getVipMode() == 2)
			{
				SetPosition(-1);
				NextField();
				if (cursorPosition <= cursorLimit)
				{
					lastValidPosition = cursorPosition;
				}
				else
				{
					lastValidPosition = 0;
					SetPosition(x);
				}
				lastPosition = cursorPosition;
			}
			else
			{
				// xLast held the last line reached, so the cursor goes to its start; dkuNewLine
				// moves one line further and scrolls only in roll mode.
				SetPosition(xLast * Screen.LOGICALXMAX);
				if (host.config.emu.dkuNewLine)
				{
					SetPosition(cursorPosition + Screen.LOGICALXMAX);
					if (cursorPosition > cursorLimit)
					{
						if (isRollMode())
						{
							ScrollUp();
						}
						else
						{
							SetPosition(cursorPosition - Screen.LOGICALXMAX);
						}
					}
				}
			}
			// Resetting every mark to -1 restores the unset state tested at the top of the next
			// call.
			markStartColumn = -1;
			markStartLine = -1;
			markEndColumn = -1;
			markEndLine = -1;
			newLinePending = false;
			savedPendingWrapAlt = false;
			hasSavedCursor = false;
		}

		private void WriteAttributes(short[] text, short[] attrs, int line, int column, int length)
		{
			// Existing bits in mask 119 are kept and bits in mask 65416 come from attrs; together
			// the two masks cover all 16 bits, so each bit comes from exactly one source.
			if (host.config.emu.dkuExtensions)
			{
				var att = new short[length];
				host.screen.moveAttsFromScreen(line, column, att, length);
				for (int d = 0; d < length; d++)
				{
					att[d] = (short) (att[d] & 119 | attrs[d] & 65416);
				}
				host.screen.moveToScreen(text, att, 0, line, column, length);
			}
			else
			{
				host.screen.moveToScreen(text, attrs, 0, line, column, length);
			}
		}

		/// <summary>
		/// In local mode nothing is transmitted, so SendNewLine and SendNewLines send nothing
		/// either.
		/// </summary>
		private void SendControlCode(int code)
		{
			if (!localMode)
			{
				TransmitByte(code);
			}
		}

		private void SendNewLine()
		{
			SendControlCode(13);
			SendControlCode(10);
		}

		/// <summary>
		/// Sends count-done newlines, and at least one: done 2 and count 5 sends 3, while done 5
		/// and count 5 sends 1.
		/// </summary>
		private void SendNewLines(int done, int count)
		{
			if (done < count)
			{
				count -= done;
			}
			else
			{
				count = 1;
			}
			for (int b = 1; b <= count; b++)
			{
				SendNewLine();
			}
		}

		private void UpdateErrorStatus()
		{
			cursorLeftMargin = columnPosition;
			cursorTopMargin = cursorLine;
			// Flag 2048 at the cursor raises error 1046; the error is cleared only if this method
			// raised it before.
			if ((fieldFlags[cursorPosition] & 2048) != 0)
			{
				errorRaised = true;
				host.status.setError(1046, false);
			}
			else if (errorRaised)
			{
				errorRaised = false;
				host.status.resetError();
			}
		}

		private int ResolveCharAttr(int attr, int fieldAttr)
		{
			int res;
			// A zero low byte with field bits 28672 clear falls back to table entry 17, or entry
			// 26 in local mode with bit 16384.
			if ((attr & 255) == 0 && (fieldAttr & 28672) == 0)
			{
				if (localMode && (attr & 16384) != 0)
				{
					res = MapAttribute(attributeTable[26]);
				}
				else
				{
					res = MapAttribute(attributeTable[17]);
				}
			}
			else
			{
				res = MapAttribute(attr);
			}
			return res;
		}

		private void RenderLineFrom(int attr, bool attOn)
		{
			if (columnPosition >= host.screen.logicalXSize)
			{
				return;
			}
			int xOff = cursorLine * Screen.LOGICALXMAX;
			if (columnPosition < host.screen.logicalXLast)
			{
				// The whole line's displayed attributes are read into attrCell, edited, and
				// written back in one call.
				host.screen.moveAttsFromScreen(cursorLine, 0, attrCell, host.screen.logicalXSize);
				int att = 0;
				if (!attOn)
				{
					if (columnPosition >= 0)
					{
						att = screenAttrs[xOff + columnPosition] & 1023;
					}
				}
				else
				{
					att = (att | attr) & 1023;
				}
				// Display bit 8192 is set and then toggled off when screen bit 16384 is clear, so
				// it mirrors that bit.
				attrCell[columnPosition] = (short) (attrCell[columnPosition] | 8192);
				if ((screenAttrs[xOff + columnPosition] & 16384) == 0)
				{
					attrCell[columnPosition] = (short) (attrCell[columnPosition] ^ 8192);
				}
				int col = columnPosition + 1;
				do {
				if (localMode && host.config.emu.dkuFixAttr)
				{
					if (getVipMode() == 2 && (screenAttrs[xOff + col] & 16384) == 0)
					{
						break;
					}
				}
				// The top six screen bits (64512) are kept and the low bits are replaced by att.
				// This continues until the line ends or a cell carrying flag 32768 has been
				// written.
				int newAtr = screenAttrs[xOff + col] & 64512 | att;
				int atr = ResolveCharAttr(newAtr, 0);
				attrCell[col] = (short) (atr | 8192);
				if ((newAtr & 16384) == 0)
				{
					attrCell[col] = (short) (attrCell[col] ^ 8192);
				}
				screenAttrs[xOff + col] = newAtr;
				col++;
				} while (col < host.screen.logicalXSize && (fieldFlags[xOff + col - 1] & 32768) == 0);
				WriteAttrsToScreen(attrCell, cursorLine, 0, host.screen.logicalXSize);
			}
			// Flag 32768 on this cell is the boundary that stops the propagation loop in later
			// calls.
			if (attOn)
			{
				fieldFlags[xOff + columnPosition] |= 32768;
			}
			else
			{
				fieldFlags[xOff + columnPosition] &= -32769;
			}
			host.screen.atrMapChange();
		}

		/// <summary>
		/// Each of these helpers builds on the one below it, so every bit test in the chain must
		/// pass on the same cell; any failed move returns false.
		/// </summary>
		private bool AdvanceToField()
		{
			do
			{
				if (!NextField())
				{
					return false;
				}
			} while ((screenAttrs[cursorPosition] & 16384) == 0);
			return true;
		}

		private bool AdvanceToInputField()
		{
			bool b = false;
			// A negative cursor returns false without moving.
			if (cursorPosition >= 0)
			{
				do
				{
				if (!AdvanceCursor())
				{
					return b;
				}
				} while ((screenAttrs[cursorPosition] & 32768) == 0);
				b = true;
			}
			return b;
		}

		private bool AdvanceToBlankField()
		{
			do
			{
				if (!AdvanceToInputField())
				{
					return false;
				}
			} while ((fieldFlags[cursorPosition] & 256) == 0);
			return true;
		}

		private bool AdvanceToFieldStart()
		{
			do
			{
				if (!AdvanceToBlankField())
				{
					return false;
				}
			} while ((screenAttrs[cursorPosition] & 16384) == 0);
			return true;
		}

#region FlushDirtyAttrs
		private void FlushDirtyAttrs()
		{
			if (attrLineDirty)
			{
				int savX = cursorPosition;
				SetPosition(lastValidPosition);
				while (cursorPosition <= markAddress)
				{
					host.screen.moveAttsFromScreen(cursorLine, columnPosition, attrBuffer, 1);
					// Or-then-xor clears display bit 8192 whatever its prior state.
					attrBuffer[0] = (short) ((attrBuffer[0] | 8192) ^ 8192);
					host.screen.moveAttsToScreen(attrBuffer, 0, cursorLine, columnPosition, 1);
					screenAttrs[cursorPosition] &= 2047;
					// Only flags 32768 and 4096 (mask 36864) survive; the range starts at
					// lastValidPosition and ends at markAddress, inclusive.
					fieldFlags[cursorPosition] &= 36864;
					AdvanceCursor();
				}
				host.screen.atrMapChange();
				SetPosition(savX);
			}
		}
#endregion

		/// <summary>
		/// Writes charAttr and lineAttr over every cell from markAddress up to the cursor. The
		/// start cell is then tagged with 32768 and flag 256, and the end cell with 32768 and flag
		/// 128.
		/// </summary>
		private void InsertAttrAtCursor()
		{
			if (cursorPosition < markAddress)
			{
				return;
			}
			if (cursorPosition > cursorLimit)
			{
				// A cursor past the limit is clamped to cursorLimit+1, which ends the field at the
				// end of the screen.
				SetPosition(cursorLimit + 1);
			}
			FlushDirtyAttrs();
			lineAttr = (lineAttr | 4096) ^ 4096;
			screenAttrs[markAddress] = screenAttrs[markAddress] & 2047 | charAttr;
			fieldFlags[markAddress] = fieldFlags[markAddress] & 36864 | lineAttr;
			int x = cursorPosition;
			if (cursorPosition > markAddress)
			{
				SetPosition(markAddress);
				do
				{
					attrCell[0] = (short) (host.screen.moveAttFromScreen(cursorLine, columnPosition) | 8192);
					attrCell[0] = (short) (attrCell[0] | 8192);
					if ((screenAttrs[cursorPosition] & 16384) == 0)
					{
						attrCell[0] = (short) (attrCell[0] ^ 8192);
					}
					WriteAttrsToScreen(attrCell, cursorLine, columnPosition, 1);
					AdvanceCursor();
					int atr = screenAttrs[cursorPosition];
					atr = atr & 2047 | charAttr;
					int flags = fieldFlags[cursorPosition];
					flags = flags & 36864 | lineAttr;
					screenAttrs[cursorPosition] = atr;
				fieldFlags[cursorPosition] = flags;
				} while (cursorPosition != x);
			}
			screenAttrs[markAddress] |= 32768;
			fieldFlags[markAddress] |= 256;
			screenAttrs[cursorPosition] = 32768 | screenAttrs[cursorPosition] & 1023;
			fieldFlags[cursorPosition] = 128 | fieldFlags[cursorPosition] & 61440;
			if (cursorPosition > cursorLimit)
			{
				SetPosition(cursorLimit + 1);
				screenAttrs[cursorPosition] = 32768;
				fieldFlags[cursorPosition] = DefaultLineAttr;
				lastValidPosition = cursorPosition;
			}
			else
			{
				lastValidPosition = cursorPosition + 1;
			}
			// These flags make the next FlushDirtyAttrs or ApplyPendingRefresh process the range
			// starting at lastValidPosition.
			attrLineDirty = true;
			attrsChanged = true;
			host.screen.atrMapChange();
		}

		private void RefreshAllAttrs()
		{
			int x = cursorPosition;
			SetPosition(-1);
			NextField();
			do {
			charAttr = screenAttrs[cursorPosition] & -32769;
			// Mask -385 drops flags 256 and 128, so InsertAttrAtCursor sets the start and end tags
			// afresh.
			lineAttr = fieldFlags[cursorPosition] & -385;
			markAddress = cursorPosition;
			MoveToFieldEnd();
			int att = screenAttrs[cursorPosition];
			int seg = fieldFlags[cursorPosition];
			InsertAttrAtCursor();
			// If the end cell carries flag 256 it starts the next field; its saved values are
			// restored and the loop continues from it without calling NextField.
			if ((seg & 256) != 0)
			{
				screenAttrs[cursorPosition] = att;
				fieldFlags[cursorPosition] = seg;
			}
			else
			{
				NextField();
			}
			} while (cursorPosition <= cursorLimit);
			SetPosition(x);
		}

#region MarkAttrChanges
		private void MarkAttrChanges()
		{
			for (int d = 0; d < Screen.LOGICALYMAX; d++)
			{
				for (int e = 0; e < Screen.LOGICALXMAX; e++)
				{
					// Indices are linear, so the last column of a row is compared with the first
					// cell of the next row.
					if ((screenAttrs[d * Screen.LOGICALXMAX + e] & 1023) != (screenAttrs[d * Screen.LOGICALXMAX + e + 1] & 1023))
					{
						fieldFlags[d * Screen.LOGICALXMAX + e] |= 32768;
					}
				}
			}
			host.screen.atrMapChange();
		}
#endregion

		private void ApplyPendingRefresh()
		{
			if (getVipMode() == 2)
			{
				return;
			}
			// This runs once per switch into mode 2: either a pending field is closed at
			// cursorLimit+1, or changed attributes up to cursorLimit are flushed.
			setVipMode(2);
			setEchoPlex(false);
			if (insertPending)
			{
				int save = cursorPosition;
				SetPosition(cursorLimit + 1);
				InsertAttrAtCursor();
				insertPending = false;
				SetPosition(save);
			}
			else
			if (attrsChanged)
			{
				markAddress = cursorLimit;
				FlushDirtyAttrs();
			}
		}
	}
}
