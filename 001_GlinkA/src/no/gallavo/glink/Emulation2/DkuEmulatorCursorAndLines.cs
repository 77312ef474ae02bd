/*
 * Handles the cursor and line commands of the DKU terminal emulator: line feed, carriage return,
 * cursor down, page up and down, line insert, delete and duplicate, and some print and config
 * command codes. Positions are linear, line * Screen.LOGICALXMAX + column, and they index the
 * shared fieldAttributes and charAttributes arrays. Most methods branch on getVipMode() == 2: in
 * that mode, movement goes by tabbing between fields, and the line edit commands report an invalid
 * command. Shared state such as cursorPosition, wrapPending, cursorLimit and leftOffset is changed
 * only through SetCursor or by direct assignment in these methods.
 */
using Glink.Internal;

namespace no.gallavo.glink.Emulation2 {
	public partial class DkuEmulator : Forms {
		
		/// <summary>
		/// Tabs forward once and reports whether the cursor moved. If input is inhibited, it
		/// returns false without moving. If the tab leaves the cursor where it was, the cursor is
		/// put at fallbackPosition, so the loops in PageDown stop with the cursor back where it
		/// started.
		/// </summary>
		private bool TryMoveCursorDown(int fallbackPosition, bool stopAtField) {
			if (IsInputInhibited()) {
				return false;
			}
			int previousPosition = cursorPosition;
			TabForward(stopAtField);
			if (cursorPosition == previousPosition) {
				SetCursor(fallbackPosition);
				return false;
			}
			return true;
		}
		
		private void PageDown() {
			int startPosition = cursorPosition;
			int targetPosition = (cursorPosition + Screen.LOGICALXMAX) % (host.screen.logicalYSize * Screen.LOGICALXMAX);
			if (getVipMode() == 2) {
				int lowerBound = GetLinearPosition();
				int upperBound = GetNextLineStart();
				SetCursor(NormalizePosition(GetCursorIndex()));
				// If the cursor already sits at or past the next line start, no tabbing is needed.
				// The cursor is only pulled back to the target when it overshot.
				if (cursorPosition >= upperBound) {
					if (cursorPosition > targetPosition) {
						SetCursor(targetPosition);
					}
					return;
				}
				// Tabbing stops at the first field outside the open range (lowerBound,
				// upperBound). A failed tab returns the cursor to startPosition and ends the
				// command.
				do {
					if (!TryMoveCursorDown(startPosition, true)) {
						return;
					}
				}
				while (cursorPosition < upperBound && cursorPosition > lowerBound);
				if (host.config.emu.dkucud) {
					SetCursor(NormalizePosition(GetCursorIndex()));
					lowerBound = cursorPosition;
					// Keeps the column of the original target, but on the line the tabbing
					// reached.
					targetPosition = cursorLine * Screen.LOGICALXMAX + targetPosition % Screen.LOGICALXMAX;
					if (targetPosition > cursorPosition) {
						do {
							if (!TryMoveCursorDown(startPosition, false)) {
								// Setting the cursor past the target makes the loop condition
								// false, so a failed step ends the walk.
								cursorPosition = targetPosition + 1;
							}
							else {
								SetCursor(NormalizePosition(GetCursorIndex()));
							}
						}
						while (cursorPosition < targetPosition && cursorPosition > lowerBound);
					}
					SetCursor(targetPosition);
					if ((fieldAttributes[cursorPosition] & 32768) == 0) {
						AdvanceToInputField();
					}
					// If the target cell fails any of the three attribute bit tests, the cursor
					// moves to a field start and tabs forward. When that tab crosses into another
					// line, it tabs back so the cursor stays on the line it reached.
					if (cursorPosition < 0 || (charAttributes[cursorPosition] & 256) == 0 || (fieldAttributes[cursorPosition] & 16384) == 0) {
						int previousLine = cursorLine;
						AdvanceToFieldStart();
						if (cursorPosition >= 0) {
							SetCursor(NormalizePosition(GetCursorIndex()));
						}
						TabForward(false);
						if (previousLine != cursorLine) {
							TabBackward(false);
							SetCursor(NormalizePosition(GetCursorIndex()));
						}
					}
					else {
						SetCursor(targetPosition);
					}
				}
			}
			else {
				SetCursor(targetPosition);
			}
		}
		
		private void HandleLineFeed() {
			if (!formatMode) {
				// A pending wrap means the cursor already moved to the next line when the previous
				// line filled, so this line feed only clears the flag.
				if (wrapPending) {
					wrapPending = false;
				}
				else {
					AdvanceCursor();
					// Clamped to one past cursorLimit. When the clamped cursor lands in column 0,
					// wrapPending is set so the next line feed does not advance again.
					if (cursorPosition > cursorLimit + 1) {
						SetCursor(cursorLimit + 1);
					}
					if (columnPosition == 0) {
						wrapPending = true;
					}
				}
			}
			else {
				if (getVipMode() == 2) {
					// In VIP mode 2, a cursor at or past the normalized cursor index does not
					// advance. It only tabs to the next field when config dkucuf is set.
					if (cursorPosition >= NormalizePosition(GetCursorIndex())) {
						if (host.config.emu.dkucuf) {
							TabForward(true);
						}
						return ;
					}
				}
				if (!AdvanceCursor()) {
					SetCursor(0);
				}
				// Outside VIP mode 2, a cursor that lands in column 0 is shifted right by
				// leftOffset to the start of the usable area.
				if (getVipMode() != 2 && columnPosition == 0) {
					SetCursor(cursorPosition + leftOffset);
				}
			}
		}
		
		private void CarriageReturn() {
			if (getVipMode() == 2) {
				if (formatMode) {
					if (IsInputInhibited()) {
						return ;
					}
				}
				// The old position is kept because the cursor is set to -1 before the search. If
				// the field found in format mode lies past cursorLimit, the cursor goes back to
				// the old position and status error 852 is raised.
				int previousPosition = cursorPosition;
				SetCursor(-1);
				if (formatMode) {
					AdvanceToField();
					if (cursorPosition > cursorLimit) {
						SetCursor(previousPosition);
						host.status.setError(852, true);
					}
				}
				else {
					MoveToLineStart();
					if (cursorPosition > cursorLimit) {
						SetCursor(leftOffset);
					}
					lastPosition = cursorPosition;
				}
				lastValidPosition = cursorPosition;
			}
			else {
				SetCursor(leftOffset);
			}
			wrapPending = false;
		}
		
		/// <summary>
		/// The mirror of TryMoveCursorDown. It tabs backward, and on no movement it returns the
		/// cursor to fallbackPosition and reports false.
		/// </summary>
		private bool TryMoveCursorUp(int fallbackPosition, bool stopAtField) {
			if (IsInputInhibited()) {
				return false;
			}
			int previousPosition = cursorPosition;
			TabBackward(stopAtField);
			if (cursorPosition == previousPosition) {
				SetCursor(fallbackPosition);
				return false;
			}
			return true;
		}
		
		private void PageUp() {
			int startPosition = cursorPosition;
			int targetPosition = (cursorPosition + host.screen.logicalYLast * Screen.LOGICALXMAX) % (host.screen.logicalYSize * Screen.LOGICALXMAX);
			if (getVipMode() == 2) {
				int lowerBound = GetLinearPosition();
				SetCursor(GetLinearPosition());
				int upperBound = cursorPosition;
				if (cursorPosition < lowerBound) {
					if (cursorPosition < targetPosition) {
						SetCursor(targetPosition);
					}
					return;
				}
				do {
					if (!TryMoveCursorUp(startPosition, true)) {
						return;
					}
				}
				while (cursorPosition >= lowerBound && cursorPosition < upperBound);
				if (host.config.emu.dkucud) {
					upperBound = cursorPosition;
					targetPosition = cursorLine * Screen.LOGICALXMAX + targetPosition % Screen.LOGICALXMAX;
					if (targetPosition < cursorPosition) {
						do {
							if (!TryMoveCursorUp(startPosition, false)) {
								// Setting the cursor below the target ends the loop after a failed
								// step.
								cursorPosition = targetPosition - 1;
							}
						}
						while (cursorPosition > targetPosition && cursorPosition < upperBound);
					}
					SetCursor(targetPosition);
					if ((fieldAttributes[cursorPosition] & 32768) == 0) {
						AdvanceToInputField();
					}
					// As in PageDown, a target that fails the bit tests is replaced by a nearby
					// field. Tabbing back from the next field stays on the line if it can. When it
					// crosses into another line, a forward tab undoes the crossing.
					if (cursorPosition < 0 || (charAttributes[cursorPosition] & 256) == 0 || (fieldAttributes[cursorPosition] & 16384) == 0) {
						int previousLine = cursorLine;
						AdvanceToField();
						TabBackward(true);
						if (previousLine != cursorLine) {
							TabForward(false);
						}
						else {
							SetCursor(NormalizePosition(GetCursorIndex()));
						}
					}
					else {
						SetCursor(targetPosition);
					}
				}
				else {
					// Without dkucud, the cursor walks back through fields inside [lowerBound,
					// upperBound) and then tabs forward once. A failed step sets the cursor below
					// lowerBound to end the loop.
					upperBound = cursorPosition;
					lowerBound = GetLinearPosition();
					do {
						startPosition = cursorPosition;
						if (!TryMoveCursorUp(startPosition, false)) {
							cursorPosition = lowerBound - 1;
						}
					}
					while (cursorPosition >= lowerBound && cursorPosition < upperBound);
					TabForward(true);
				}
			}
			else {
				SetCursor(targetPosition);
			}
		}
		
		private void DeleteLine() {
			if (getVipMode() == 2) {
				host.status.setInvalidCommand();
			}
			else {
				// The deleted line's cells and field info are saved first into savedLineChars,
				// savedLineAttrs, lineIndexes and lineFlags. After that, each lower line is copied
				// up, working top to bottom, so each source line is read before it is overwritten.
				// The last line is then blanked.
				host.screen.moveFromScreen(cursorLine, leftOffset, savedLineChars, savedLineAttrs, leftOffset, Screen.LOGICALXMAX - leftOffset);
				SaveFieldInfo(cursorLine * Screen.LOGICALXMAX + leftOffset, lineIndexes, lineFlags, leftOffset, Screen.LOGICALXMAX - leftOffset);
				int width = host.screen.logicalXSize - leftOffset;
				for (int line = cursorLine; line <= host.screen.logicalYLast - 1; line++) {
					CopyFieldInfo((line + 1) * Screen.LOGICALXMAX + leftOffset, line * Screen.LOGICALXMAX + leftOffset, width);
					host.screen.moveFromScreen(line + 1, leftOffset, lineChars, attrCell, 0, width);
					host.screen.moveToScreen(lineChars, attrCell, 0, line, leftOffset, width);
				}
				host.screen.moveToScreen(host.screen.blankLineC, host.screen.blankLineA, 0, host.screen.logicalYLast, leftOffset, width);
				ResetLine(host.screen.logicalYLast);
			}
		}
		
		private void ExecuteConfigCommand() {
			// For example, 823 splits into group 8 and code 23. Because 23 is above 16, it becomes
			// 29. Only group 8 is acted on, and other groups do nothing.
			int group = commandCode / 100;
			int code = commandCode % 100;
			if (code > 16) {
				code += 6;
			}
			switch (group) {
				case 8: {
					HandleConfigCode(code);
					break;
				}
			}
		}
		
		private void InsertLine2() {
			if (getVipMode() == 2) {
				host.status.setInvalidCommand();
			}
			else {
				int width = host.screen.logicalXSize - leftOffset;
				// Lines are copied bottom to top, so each line moves down before the line above
				// overwrites it. The content of the last line is lost, and the cursor line is
				// blanked.
				for (int line = host.screen.logicalYLast; line > cursorLine; line--) {
					CopyFieldInfo((line - 1) * Screen.LOGICALXMAX + leftOffset, line * Screen.LOGICALXMAX + leftOffset, width);
					host.screen.moveFromScreen(line - 1, leftOffset, lineChars, attrCell, 0, width);
					host.screen.moveToScreen(lineChars, attrCell, 0, line, leftOffset, width);
				}
				host.screen.moveToScreen(host.screen.blankLineC, host.screen.blankLineA, 0, cursorLine, leftOffset, width);
				ResetLine(cursorLine);
			}
		}
		
		private void MoveCursorDown() {
			if (getVipMode() == 2) {
				if (formatMode) {
					PageDown();
					return ;
				}
			}
			// Past cursorLimit, the right margin handler treats this as a line feed, and roll mode
			// then moves the cursor a further line down. A pending wrap means the cursor already
			// sits on the next line, so it does not move again.
			if (cursorPosition > cursorLimit) {
				HandleRightMargin('\n');
				if (isRollMode()) {
					SetCursor(cursorPosition + Screen.LOGICALXMAX);
				}
			}
			else if (!wrapPending) {
				SetCursor(cursorPosition + Screen.LOGICALXMAX);
			}
			wrapPending = false;
		}
		
		private void SetScreenHeight(int height) {
			// Heights of Screen.LOGICALYMAX or more are ignored without clearing. The screen is
			// re-created only when the height changes, but any accepted height clears the screen
			// and homes the cursor.
			if (height >= Screen.LOGICALYMAX) {
				return ;
			}
			if (height != host.screen.logicalYSize) {
				host.screen.init(height, host.screen.logicalXSize);
				host.recalcPanel();
			}
			ClearScreenAndHome();
		}
		
		/// <summary>
		/// Saves into the slot that ApplySavedCursor uses and marks it valid. SaveCursorFlags
		/// writes a separate set of fields and does not set hasSavedCursor. Neither method saves
		/// anything in VIP mode 2.
		/// </summary>
		private void SaveCursorPosition() {
			if (getVipMode() != 2) {
				savedColumn = columnPosition;
				savedLine = cursorLine;
				newLinePending = wrapPending;
				hasSavedCursor = true;
			}
		}
		
		private void SaveCursorFlags() {
			if (getVipMode() != 2) {
				savedColumnAlt = columnPosition;
				savedLineAlt = cursorLine;
				savedPendingWrapAlt = wrapPending;
			}
		}
		
		private void DuplicateLines(int code) {
			cursorRow = 0;
			if (getVipMode() == 2) {
				host.status.setInvalidCommand();
				return ;
			}
			// For example, code 99 duplicates 3 lines. When a wrap is pending, the cursor is
			// already on the next line, so the source is the line above it. The request is refused
			// when the copies would run past the last line.
			int count = code - 96;
			int sourceLine = cursorLine;
			if (wrapPending) {
				sourceLine--;
			}
			if (count < 1 || sourceLine + count > host.screen.logicalYLast) {
				host.status.setInvalidCommand();
				return ;
			}
			int sourceOffset = sourceLine * Screen.LOGICALXMAX;
			int nextOffset = sourceOffset + Screen.LOGICALXMAX;
			int span = count * Screen.LOGICALXMAX;
			bool savedWrap = wrapPending;
			int savedPosition = cursorPosition;
			if (insertPending) {
				SetCursor(nextOffset);
				wrapPending = true;
				InsertAttrAtCursor();
				insertPending = false;
			}
			int fieldAttr;
			int charAttr;
			// When the next line starts with a field attribute after a wrap, that attribute is
			// copied to the source line if the source has none. It is also put back after the
			// copied block.
			if (wrapPending && (fieldAttributes[nextOffset] & 32768) != 0) {
				fieldAttr = fieldAttributes[nextOffset];
				charAttr = charAttributes[nextOffset];
				if ((fieldAttributes[sourceOffset] & 32768) == 0) {
					fieldAttributes[sourceOffset] = fieldAttr;
					charAttributes[sourceOffset] = charAttr;
				}
			}
			else {
				fieldAttr = 0;
				charAttr = 0;
			}
			host.screen.moveAttsFromScreen(sourceLine, 0, attrCell, host.screen.logicalXSize);
			// Only attributes and field info are copied to each of the count lines below, and
			// characters are left as they are.
			for (int i = 1; i <= count; i++) {
				host.screen.moveAttsToScreen(attrCell, 0, sourceLine + i, 0, host.screen.logicalXSize);
				CopyFieldInfo(sourceOffset, (sourceLine + i) * Screen.LOGICALXMAX, Screen.LOGICALXMAX);
			}
			if (nextOffset + span < cursorLimit) {
				fieldAttributes[nextOffset + span] = fieldAttr;
				charAttributes[nextOffset + span] = charAttr;
			}
			// The cursor and the wrap flag are restored. lastValidPosition moves down by the size
			// of the copied block.
			lastValidPosition += span;
			SetCursor(savedPosition);
			wrapPending = savedWrap;
			host.screen.atrMapChange();
		}
		
		private void ExecutePrintCommand() {
			if (commandCode != 0) {
				if (commandCode == 3 || commandCode == 4) {
					setPrintFromHost(true);
					printCommandActive = false;
					return ;
				}
				if (commandCode >= 50 && commandCode <= 55) {
					// Codes 50 to 53 set the protected field and attribute print options. Codes 54
					// and 55 change nothing.
					switch (commandCode % 10) {
						case 0: {
							printProtectedFields = true;
							break;
						}
						case 1: {
							printProtectedFields = false;
							break;
						}
						case 2: {
							printAttributes = false;
							break;
						}
						case 3: {
							printAttributes = true;
							break;
						}
					}
				}
				else if (commandCode >= 71 && commandCode <= 79) {
					printCharsetMode = commandCode - 70;
				}
				else if (commandCode == 112) {
					setPrintLogging(false);
				}
				else if (commandCode == 113) {
					setPrintLogging(true);
					setPrintFromHost(false);
				}
				else if (commandCode >= 130 && commandCode <= 145) {
					// Bits 2 and 3 of the offset give pccAfter, and bits 0 and 1 give pccBefore.
					// For example, 141 becomes 11 (binary 1011), which sets pccAfter to 2 and
					// pccBefore to 3. commandCode itself keeps the reduced value.
					commandCode -= 130;
					host.config.print.pccAfter = commandCode >> 2 & 3;
					host.config.print.pccBefore = commandCode & 3;
				}
			}
		}
		
		private void ResetState() {
			cursorRow = 2;
			commandCode = 0;
			codeCount = 1;
			for (int i = 0; i < codeList.Length; i++) {
				codeList[i] = -1;
			}
		}
		
		private void SendIdentification() {
			// The six characters are sent only when printHeaderEnabled is set, but the output is
			// flushed in every case.
			if (printHeaderEnabled) {
				SendChar('$');
				SendChar('*');
				SendChar('$');
				SendChar('T');
				SendChar('R');
				SendChar('N');
			}
			FlushOutput();
		}
		
		private void ResetTerminal() {
			Initialize();
			FlushOutput();
		}
		
		private void RestoreCursor() {
			if (getVipMode() != 2) {
				// Moves the cursor to the top line at leftOffset through the saved slot, so it
				// also overwrites savedColumn and savedLine. The repaint flag is true only with
				// dkuExtensions in VIP mode 2.
				savedColumn = leftOffset;
				savedLine = 0;
				ApplySavedCursor();
			}
			PaintRegion(true, host.config.emu.dkuExtensions && getVipMode() == 2);
		}
		
		private void SendString(string text) {
			// A null string sends nothing.
			if (text != null) {
				for (int i = 0; i < text.Length; i++) {
					SendChar(text[i]);
				}
			}
		}
		
		private void SendPrinterHeader() {
			SendString(StringTable.GetString2(59582));
			// The header is built from string table entries. Terminal ID 1 selects a different
			// entry. The configured printer ID comes next, then three numbers separated by colons.
			if (host.config.emu.dkuTermID == 1) {
				SendString(StringTable.GetString2(59591));
			}
			else {
				SendString(StringTable.GetString2(7463));
			}
			SendString(StringTable.GetString2(59600));
			SendString(host.config.emu.dkuPrtID);
			SendString(StringTable.GetString2(59615));
			SendString(string.Empty + host.config.emu.dkuPrtNbc);
			SendChar(':');
			SendString(string.Empty + host.config.emu.dkuPrtNbl);
			SendChar(':');
			SendString(string.Empty + host.config.emu.dkuPrtCps);
			SendString(StringTable.GetString2(59395));
			CompleteOutput(true);
		}
		
		private void ResetPrintState() {
			// The host print flags and both locks are cleared only when printing was started by
			// the host. printSettingsDirty is cleared in every case.
			if (printFromHost) {
				hostPrintPending = false;
				keyLocked = false;
				screenLocked = false;
				setPrintFromHost(false);
			}
			printSettingsDirty = false;
		}
	}
}
