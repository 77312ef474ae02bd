/*
 * Implements tab stops, erasing and field-to-field cursor movement for the DKU emulator in two
 * modes. When getVipMode() returns 2 it works on fields, using bit 16384 of fieldAttrs and
 * AdvanceToField; in every other mode it works on column tab stops with leftOffset as the left
 * margin. The methods share cursorPosition, columnPosition, cursorLine, fieldAttrs, extAttrs and
 * tabStops. Most erase helpers save cursorPosition, erase through MoveCursorTo and EraseRange, and
 * then restore the cursor, so the caller's position is unchanged.
 */
using no.gallavo.glink.Emulation2;
namespace no.gallavo.glink.Emulation2
{
	public partial class DkuEmulator : Forms
	{
		/// <summary>
		/// Acts only in mode 2. It clears pending newline and wrap flags, forgets the saved cursor
		/// and resets character attributes.
		/// </summary>
		private void ResetEmulationState()
		{
			if (getVipMode() != 2)
			{
				return;
			}
			SetInputMode(1);
			attrsChanged = false;
			newLinePending = false;
			savedPendingWrapAlt = false;
			savedCursorPosition = -1;
			savedCursorAttr = -1;
			hasSavedCursor = false;
			ResetCharAttributes();
			insertPending = false;
		}

		/// <summary>
		/// A cursor past cursorLimit is rejected as an invalid command. Codes 97 to 99 build
		/// attributes from table entries 14 and 19, chosen by the low two bits: 97 applies entry
		/// 14, 98 applies entry 19 and 99 applies both. Any other code keeps bits 36864 of the
		/// existing extAttrs value and then sets bits from its own bits. For example, code 0 gives
		/// a |= 16384 | 8192 and b |= 4. The result waits in charAttr and lineAttr, with
		/// markAddress set to the cursor.
		/// </summary>
		private void SetDisplayAttribute(int code)
		{
			if (cursorPosition > cursorLimit)
			{
				host.status.setInvalidCommand();
				return;
			}
			wrapPending = false;
			int a = fieldAttrs[cursorPosition] & 2047;
			int b;
			if (code >= 97 && code <= 99)
			{
				b = 0;
				if ((code & 1) != 0)
				{
					a = a & attrClearMask[14] | attrSetMask[14];
					b = b & extAttrClearMask[14] | extAttrSetMask[14];
				}
				if ((code & 2) != 0)
				{
					a = a & attrClearMask[19] | attrSetMask[19];
					b = b & extAttrClearMask[19] | extAttrSetMask[19];
				}
			}
			else
			{
				b = extAttrs[cursorPosition] & 36864;
				a |= 16384;
				if ((code & 1) != 0)
				{
					a |= 2048;
				}
				if ((code & 2) == 0)
				{
					a |= 8192;
				}
				if ((code & 4) != 0)
				{
					b |= 16;
				}
				if ((code & 16) == 0)
				{
					b |= 4;
				}
			}
			insertPending = true;
			charAttr = a;
			lineAttr = b;
			markAddress = cursorPosition;
		}

		/// <summary>
		/// Returns the linear offset of column 0 on the cursor's line, with LOGICALXMAX cells per
		/// line.
		/// </summary>
		private int GetLinearPosition()
		{
			return cursorLine * Screen.LOGICALXMAX;
		}

		private void ClearTabStops()
		{
			for (int a = 0; a < tabStops.Length; a++)
			{
				tabStops[a] = false;
			}
			leftOffset = 0;
			leftMarginSet = false;
		}

		/// <summary>
		/// Outside mode 2, if no margin is set yet, the current column becomes leftOffset. Mode 2
		/// reports error 855 instead.
		/// </summary>
		private void SetTabStop()
		{
			if (getVipMode() != 2)
			{
				if (columnPosition > host.screen.logicalXLast)
				{
					host.status.setInvalidCommand();
				}
				else
				{
					tabStops[columnPosition] = true;
				}
				if (!leftMarginSet)
				{
					leftMarginSet = true;
					leftOffset = columnPosition;
				}
			}
			else
			{
				host.status.setError(855, true);
			}
		}

		/// <summary>
		/// If the cleared column was the margin, the loop scans right to the next set stop. That
		/// stop becomes the new margin and the cursor moves onto it. For example, with stops at 5
		/// and 12 and the margin at 5, clearing 5 moves the margin to 12. If no stop is found, the
		/// margin stays 0 and unset.
		/// </summary>
		private void ClearTabStop()
		{
			if (getVipMode() != 2)
			{
				if (columnPosition > host.screen.logicalXLast)
				{
					host.status.setInvalidCommand();
				}
				else
				{
					tabStops[columnPosition] = false;
					if (columnPosition == leftOffset)
					{
						leftOffset = 0;
						leftMarginSet = false;
						int a = columnPosition;
						while (a < host.screen.logicalXLast && !tabStops[a])
						{
							a++;
							if (tabStops[a])
							{
								leftMarginSet = true;
								leftOffset = a;
								SetCursorPosition(cursorLine * Screen.LOGICALXMAX + a);
							}
						}
					}
				}
			}
			else
			{
				host.status.setError(853, true);
			}
		}

		private void TabForward(bool reportError)
		{
			if (getVipMode() == 2)
			{
				if (cursorPosition >= 0)
				{
					if (IsInputInhibited())
					{
						return;
					}
				}
				int a = cursorPosition;
				AdvanceToField();
				// Restarting from -1 lets the field search wrap around to the top of the screen.
				if (cursorPosition > cursorLimit && host.config.emu.dkuWrapTab)
				{
					SetCursorPosition(-1);
					AdvanceToField();
				}
				// If no field was found, the cursor goes back to where it was.
				if (cursorPosition > cursorLimit)
				{
					SetCursorPosition(a);
					if (reportError)
					{
						host.status.setError(853, true);
					}
				}
				lastValidPosition = cursorPosition;
			}
			else
			{
				// At the last column the cursor goes to the next line's margin, or, on the last
				// line, wraps to leftOffset when dkuWrapTab is set. Otherwise it steps right to
				// the next stop, stopping at the last column; with stops at 10 and 20, column 12
				// goes to 20.
				int b = columnPosition;
				if (columnPosition == host.screen.logicalXLast)
				{
					if (cursorLine == host.screen.logicalYLast)
					{
						if (host.config.emu.dkuWrapTab)
						{
							SetCursorPosition(leftOffset);
						}
					}
					else
					{
						SetCursorPosition(GetLineStartAfter(cursorPosition) + leftOffset);
					}
				}
				else
				{
					do
					{
						b++;
					}
					while (!tabStops[b] && b < host.screen.logicalXLast);
					SetCursorPosition(cursorLine * Screen.LOGICALXMAX + b);
				}
			}
		}

		/// <summary>
		/// Mirrors TabForward: field starts in mode 2, with wrapping done by searching back from
		/// cursorLimit + 1.
		/// </summary>
		private void TabBackward(bool reportError)
		{
			if (getVipMode() == 2)
			{
				if (cursorPosition >= 0 && (fieldAttrs[cursorPosition] & 32768) != 0 && IsInputInhibited())
				{
					return;
				}
				int a = cursorPosition;
				bool c = AdvanceToFieldStart();
				if (cursorPosition < 0 && host.config.emu.dkuWrapTab)
				{
					SetCursorPosition(cursorLimit + 1);
					bool d = AdvanceToFieldStart();
				}
				if (cursorPosition < 0)
				{
					SetCursorPosition(a);
					if (reportError)
					{
						host.status.setError(854, true);
					}
				}
				lastValidPosition = cursorPosition;
			}
			else
			{
				int b = columnPosition;
				if (b <= leftOffset)
				{
					if (cursorLine == 0)
					{
						if (host.config.emu.dkuWrapTab)
						{
							SetCursorPosition(cursorLimit);
						}
					}
					else
					{
						SetCursorPosition(PositionBefore(cursorPosition - b));
					}
				}
				else
				{
					do
					{
						b--;
					}
					while (!tabStops[b] && b > leftOffset);
					SetCursorPosition(cursorLine * Screen.LOGICALXMAX + b);
				}
			}
		}

		/// <summary>
		/// Clears every line, saving to scrollback if configured, homes the cursor to 0 and drops
		/// the saved cursor.
		/// </summary>
		private void ClearScreenAndHome()
		{
			lastCursorHint = -1;
			host.screen.clearScreen(host.config.screen.sbackSaveOnClear);
			for (int a = 0; a <= host.screen.logicalYLast; a++)
			{
				ResetLine(a);
			}
			SetCursorPosition(0);
			cursorRow = 0;
			SetRowMode(false);
			savedCursorPosition = -1;
			savedCursorAttr = -1;
			hasSavedCursor = false;
			ResetCharAttributes();
			if (getVipMode() == 2)
			{
				SetInputMode(1);
			}
			insertPending = false;
		}

		/// <summary>
		/// Blanks cells from the cursor through endPosition. The cell count, endPosition %
		/// LOGICALXMAX - columnPosition + 1, assumes endPosition lies on the cursor's line; column
		/// 3 to column 7 blanks 5 cells. Starting at column 0 first saves the line to scrollback
		/// when configured.
		/// </summary>
		private void EraseRange(int endPosition)
		{
			if (columnPosition == 0)
			{
				if (host.config.screen.sbackSaveOnClear)
				{
					saveLineToScrollback(cursorLine);
				}
			}
			host.screen.moveCharsToScreen(host.screen.blankLineC, 0, cursorLine, columnPosition, endPosition % Screen.LOGICALXMAX - columnPosition + 1);
			// Clears bit 1024 of fieldAttrs and bit 32768 of extAttrs. Outside mode 2 the
			// following loop also zeroes fieldAttrs and keeps only bit 4096 of extAttrs.
			for (int a = cursorPosition; a <= endPosition; a++)
			{
				fieldAttrs[a] &= -1025;
				extAttrs[a] &= -32769;
			}
			if (getVipMode() != 2)
			{
				for (int b = cursorPosition; b <= endPosition; b++)
				{
					fieldAttrs[b] = 0;
					extAttrs[b] &= 4096;
				}
			}
			if (!SdpAttention)
			{
				if (columnPosition == 0)
				{
					SetCellAttribute(expectedAttribute, cursorLine, columnPosition);
				}
				RenderLineFrom(fieldAttrs[cursorPosition], false);
			}
			else
			{
				// The cursor steps through each erased cell to apply expectedAttribute, then is
				// put back.
				if (getVipMode() != 2)
				{
					int c = cursorPosition;
					while (cursorPosition <= endPosition)
					{
						SetCellAttribute(expectedAttribute, cursorLine, columnPosition);
						AdvanceCursor();
					}
					SetCursorPosition(c);
				}
			}
			host.screen.atrMapChange();
		}

		/// <summary>
		/// Erases from the cursor, or from the line's margin if the cursor is left of it, up to but
		/// not including position. The loop finishes each whole line, then continues from the next
		/// line's margin, and the cursor is restored at the end.
		/// </summary>
		private void MoveCursorTo(int position, bool force)
		{
			int a = cursorPosition;
			int b = cursorLine * Screen.LOGICALXMAX + leftOffset;
			int e;
			if (b > cursorPosition)
			{
				e = b;
			}
			else
			{
				e = cursorPosition;
			}
			SetCursorPosition(e);
			while (position > GetNextLineStart())
			{
				int c = GetNextLineStart();
				EraseRange(PositionBefore(c));
				SetCursorPosition(c + leftOffset);
			}
			if (position > cursorPosition)
			{
				EraseRange(PositionBefore(position));
			}
			SetCursorPosition(a);
		}

		/// <summary>
		/// Erases from the field start through the end of the cursor's line. This happens outside
		/// mode 2 or where bit 16384 is set.
		/// </summary>
		private void EraseCurrentChar()
		{
			if (getVipMode() != 2 || (fieldAttrs[cursorPosition] & 16384) != 0)
			{
				int a = cursorPosition;
				SetCursorPosition(GetFieldStart());
				MoveCursorTo(GetLineStartAfter(a), false);
				SetCursorPosition(a);
			}
		}

		/// <summary>
		/// Erases the whole field holding the cursor, under the same mode and bit condition as
		/// EraseCurrentChar.
		/// </summary>
		private void CursorBack()
		{
			if (getVipMode() == 2 && (fieldAttrs[cursorPosition] & 16384) == 0)
			{
				return;
			}
			int a = cursorPosition;
			SetCursorPosition(GetFieldStart());
			MoveCursorTo(GetFieldEnd(), false);
			SetCursorPosition(a);
		}

		/// <summary>
		/// Starts at the first field (mode 2) or the margin, then erases each field that ends at or
		/// before one past the saved position. If the cursor has not passed that position, it also
		/// erases through the end of that line. In mode 2 with no field found, nothing is erased.
		/// </summary>
		private void LineFeed()
		{
			int a = cursorPosition;
			if (getVipMode() == 2)
			{
				SetCursorPosition(-1);
				AdvanceToField();
				if (cursorPosition > cursorLimit)
				{
					SetCursorPosition(a);
					return;
				}
			}
			else
			{
				SetCursorPosition(leftOffset);
			}
			int b;
			do
			{
				b = GetFieldEnd();
				if (b <= a + 1)
				{
					MoveCursorTo(b, false);
					if (getVipMode() == 2)
					{
						bool e = AdvanceToField();
					}
					else
					{
						SetCursorPosition(b + leftOffset);
					}
				}
			}
			while (b <= a);
			if (cursorPosition <= a)
			{
				MoveCursorTo(GetLineStartAfter(a), false);
			}
			SetCursorPosition(a);
		}

		/// <summary>
		/// Erases field after field until one ends beyond the starting position, then restores the
		/// cursor.
		/// </summary>
		private void MoveDownLine()
		{
			int a = cursorPosition;
			int b;
			do
			{
				b = GetFieldEnd();
				MoveCursorTo(b, false);
				if (getVipMode() == 2)
				{
					bool e = AdvanceToField();
				}
				else
				{
					SetCursorPosition(b + leftOffset);
				}
			}
			while (b <= a);
			SetCursorPosition(a);
		}

		/// <summary>
		/// Because MoveDownLine restores to the first field rather than to the caller's position,
		/// MoveToLeftEdge saves and restores the cursor around this call.
		/// </summary>
		private void MoveToFirstField()
		{
			int a = cursorPosition;
			if (getVipMode() == 2)
			{
				SetCursorPosition(-1);
				bool b = AdvanceToInputField();
				if (cursorPosition > cursorLimit)
				{
					SetCursorPosition(a);
					return;
				}
			}
			else
			{
				SetCursorPosition(leftOffset);
			}
			MoveDownLine();
		}

		private void MoveToLeftEdge()
		{
			int a = cursorPosition;
			MoveToFirstField();
			SetCursorPosition(a);
		}

		/// <summary>
		/// In formatted mode 2 a cell without bit 16384 is rejected as an invalid command.
		/// Otherwise the rest of the field is erased.
		/// </summary>
		private void ProcessPrintableChar()
		{
			if (formatted && getVipMode() == 2 && (fieldAttrs[cursorPosition] & 16384) == 0)
			{
				host.status.setInvalidCommand();
				return;
			}
			if (getVipMode() != 2 || (fieldAttrs[cursorPosition] & 16384) != 0)
			{
				MoveCursorTo(GetFieldEnd(), false);
			}
		}

		/// <summary>
		/// Erases each field from the cursor, or from the next field, through cursorLimit, then
		/// restores the cursor. In unformatted mode 2, fields without bit 16384 are passed over
		/// without being erased.
		/// </summary>
		private void FlushCharacters(bool force)
		{
			int a = cursorPosition;
			if (formatted && getVipMode() == 2 && (fieldAttrs[cursorPosition] & 16384) == 0)
			{
				AdvanceToField();
			}
			if (cursorPosition <= cursorLimit)
			{
				do
				{
					int b = GetFieldEnd();
					if (formatted || getVipMode() != 2 || (fieldAttrs[cursorPosition] & 16384) != 0)
					{
						MoveCursorTo(b, force);
					}
					if (getVipMode() == 2)
					{
						bool e = AdvanceToField();
					}
					else
					{
						SetCursorPosition(b + leftOffset);
					}
				}
				while (cursorPosition <= cursorLimit);
			}
			SetCursorPosition(a);
			if (!formatted && cursorPosition == leftOffset)
			{
				if (getVipMode() != 2)
				{
					attrLineDirty = false;
				}
			}
		}

		/// <summary>
		/// In mode 2 it flushes all fields from the first field, or from the first input field when
		/// unformatted. If no field exists, it returns before the reset of unformatted state below.
		/// Other modes clear the screen, paint expectedAttribute on every cell when it is nonzero,
		/// and mark the cell after cursorLimit.
		/// </summary>
		private void ResetScreen()
		{
			if (getVipMode() == 2)
			{
				if (host.config.screen.sbackSaveOnClear)
				{
					SaveScreenToScrollback();
				}
				int a = cursorPosition;
				SetCursorPosition(-1);
				if (formatted)
				{
					AdvanceToField();
				}
				else
				{
					AdvanceToInputField();
				}
				if (cursorPosition > cursorLimit)
				{
					SetCursorPosition(a);
					return;
				}
				lastPosition = cursorPosition;
				lastValidPosition = cursorPosition;
				FlushCharacters(true);
			}
			else
			{
				SetCursorPosition(leftOffset);
				lastCursorHint = -1;
				host.screen.clearScreen(host.config.screen.sbackSaveOnClear);
				for (int b = 0; b <= host.screen.logicalYLast; b++)
				{
					ResetLine(b);
				}
				if (expectedAttribute != 0)
				{
					for (int c = 0; c <= host.screen.logicalYLast; c++)
					{
						for (int d = 0; d <= host.screen.logicalXLast; d++)
						{
							SetCellAttribute(expectedAttribute, c, d);
						}
					}
				}
				fieldAttrs[cursorLimit + 1] = 32768;
				extAttrs[cursorLimit + 1] = DefaultLineAttr;
				host.screen.atrMapChange();
				lastValidPosition = 0;
				attrLineDirty = false;
				if (!formatted)
				{
					wrapPending = false;
					insertPending = false;
				}
				else
				{
					newLinePending = false;
					savedPendingWrapAlt = false;
					savedCursorPosition = -1;
					savedCursorAttr = -1;
					hasSavedCursor = false;
					cursorRow = 0;
					SetRowMode(false);
					highBitForced = false;
					pendingRead = false;
					aliasMode = false;
					ResetCharAttributes();
				}
			}
			if (!formatted)
			{
				newLinePending = false;
				savedPendingWrapAlt = false;
				savedCursorPosition = -1;
				savedCursorAttr = -1;
				hasSavedCursor = false;
				cursorRow = 0;
				SetRowMode(false);
				ResetCharAttributes();
			}
		}

		/// <summary>
		/// With dkuWrap, the position is reduced modulo the screen size; for example, logicalYSize
		/// * LOGICALXMAX + 5 becomes 5 after the reset. Without roll mode or wrap, it raises error
		/// 856, locks the communication line, requests a break and stores count in pendingCount.
		/// </summary>
		private void HandleRightMargin(int count)
		{
			if (isRollMode())
			{
				ScrollUp();
			}
			else if (host.config.emu.dkuWrap)
			{
				int a = cursorPosition % (host.screen.logicalYSize * Screen.LOGICALXMAX);
				ResetScreen();
				SetCursorPosition(a);
			}
			else
			{
				host.status.setError(856, false);
				host.com.comLockLine();
				breakRequested = true;
				setKeybLocked(false);
				pendingCount = count;
			}
		}

		private void MoveCursorLeft()
		{
			// With dkucuf set, at a field start the cursor tabs back and, only if that moved it,
			// lands on the last cell of the previous field.
			if (getVipMode() == 2 && cursorPosition == GetFieldStart())
			{
				if (host.config.emu.dkucuf)
				{
					int a = cursorPosition;
					TabBackward(true);
					if (a != cursorPosition)
					{
						SetCursorPosition(PositionBefore(GetFieldEnd()));
					}
				}
				return;
			}
			// Outside mode 2 at the margin, the cursor first goes to column 0 so that
			// MoveCursorBack reaches the previous line. If MoveCursorBack returns false, the
			// cursor wraps to the bottom-right cell.
			if (getVipMode() != 2 && columnPosition == leftOffset)
			{
				SetCursorPosition(cursorPosition - leftOffset);
			}
			if (!MoveCursorBack())
			{
				SetCursorPosition(host.screen.logicalYLast * Screen.LOGICALXMAX + host.screen.logicalXLast);
			}
		}
	}
}
