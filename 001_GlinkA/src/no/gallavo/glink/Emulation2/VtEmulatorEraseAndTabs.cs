/*
 * Erase, tab-stop, scroll, mode and reset control sequences for the VT emulator, most of them
 * driven by the parsed values in csiParams. When canRespond is set, erases write spaces straight
 * into the screen's shadow character array through FillRegion and then refresh every line.
 * Otherwise they go through EraseCells and EraseRange, which write blanks and attributes into the
 * screen cell by cell. Before the cleared rows are wiped, they can be saved to scrollback when
 * sbackSaveOnClear is on. ResetEmulator sets fullRedrawNeeded, which lets EraseCells blank a whole
 * run at once while the cursor is hidden.
 */
using System;
using System.Xml.Serialization;
using Glink.Internal;

namespace no.gallavo.glink.Emulation2 {
	/// <summary>
	/// VT-emulering.
	/// </summary>
	public partial class VtEmulator:Emulator {

		/// <summary>
		/// A full-width run starting at column 0 with cl set is handed to blanksToScreenX. Any
		/// other run is filled with spaces, using the blank-line attribute combined with the
		/// AttrMask bits of the run's first existing cell, so the erased cells keep those bits.
		/// </summary>
		private void EraseRange(int bx, int by, int ulen, bool cl) {
			if (cl && by == 0 && ulen == host.screen.logicalXSize) {
				host.screen.blanksToScreenX(bx, by, ulen);
			}
			else {
				short blanka;
				int i;
				blanka = host.screen.blankLineA[0];
				host.screen.moveAttsFromScreen(bx, by, attrBuffer, 1);
				blanka |= (short)((attrBuffer[0] & AttrMask) | blanka);
				for (i = 0; i < ulen; i++) {
					charBuffer2[i] = 32;
					attrBuffer[i] = blanka;
				}
				host.screen.moveCharsToScreen(charBuffer2, 0, bx, by, ulen);
				host.screen.moveAttsToScreen(attrBuffer, 0, bx, by, ulen);
			}
		}

		/// <summary>
		/// The flat index is destY*LOGICALXMAX+destX, so destY=2, destX=5 starts at
		/// 2*LOGICALXMAX+5. A length of zero or less copies nothing.
		/// </summary>
		public void blanksToPage(int destY,int destX,int length) {
			if (length > 0) {
				Array.Copy(host.screen.blankLineC,0,CharBuffer,destY*Screen.LOGICALXMAX+destX,length);
				Array.Copy(host.screen.blankLineA,0,AttrBuffer,destY*Screen.LOGICALXMAX+destX,length);
			}
		}

		// Slett resten av linja
		private void EraseToLineEnd() {
			if (cursorLeftMargin > host.screen.logicalXLast) {
				host.status.setInvalidCommand();
			} else {
				// The run covers the cursor column through the last column, for example column 70
				// on an 80-wide screen gives 10 cells.
				EraseRange(cursorTopMargin,cursorLeftMargin,host.screen.logicalXSize-cursorLeftMargin,false);
			}
		}

		private void EraseCells(int bx, int by, int ulen, bool cl) {
			// While the cursor is hidden and a full redraw is pending, the whole run is erased in
			// one call and the per-cell check is skipped.
			if (!isCursorVisible && fullRedrawNeeded) {
				EraseRange(bx, by, ulen, cl);
				return;
			}
			for (int x = 0; x < ulen; x++) {
				// Otherwise each cell is erased on its own, and cells whose shadow attribute has
				// bit 0x8000 set are left untouched.
				if ((host.screen.shadowAtts[bx * Screen.LOGICALXMAX + by + x] & 0x8000) ==
					0)
					EraseRange(bx, by + x, 1, false);
			}
		}

		// Erase chars
		private void CursorForwardTab() {
			ResetPendingAttributes();
			int t = csiParams[0];
			// The count is clamped to the cells left up to rightMargin inclusive, for example
			// rightMargin 79 and cursor column 75 give 5, so a parameter of 10 erases 5.
			int mr = rightMargin + 1 - cursorLeftMargin;
			if (t > mr)
				t = mr;
			if (cursorLeftMargin > rightMargin) {
				host.status.setInvalidCommand();
			} else {
				EraseCells(cursorTopMargin,cursorLeftMargin,t,false);
			}
		}

		/// <summary>
		/// Walks from (bx1,by1) to (bx2,by2) inclusive in reading order and wraps to column 0 of
		/// the next row after logicalXLast. Only shadow characters change, attributes are kept, and
		/// 0x8000 cells are skipped.
		/// </summary>
		private void FillRegion(int bx1,int by1,int bx2,int by2) {
			int tx = bx1;
			int ty = by1;
			int i = Screen.LOGICALXMAX * ty + tx;
			short outbyte = 32;
			while (ty < by2 || (ty == by2 && tx <= bx2)) {
				if ((host.screen.shadowAtts[i] & 0x8000) == 0) {
					host.screen.shadowChars[i] = outbyte;
				}
				tx++;
				i++;
				if (tx > host.screen.logicalXLast) {
					ty++; tx = 0; i = ty * Screen.LOGICALXMAX;
				}
			}
			host.screen.updateAllLines();
		}

		private void EraseInLine() {
			// 0 erases from the cursor to the end of the line, 1 from the start through the
			// cursor, 2 the whole row. Any other value does nothing.
			switch (csiParams[0]) {
				case 0:
					FillRegion(cursorLeftMargin,cursorTopMargin, host.screen.logicalXLast,
					cursorTopMargin);
					break;
				case 1:
					FillRegion(0,cursorTopMargin,cursorLeftMargin,cursorTopMargin);
					break;
				case 2:
					FillRegion(0,cursorTopMargin, host.screen.logicalXLast,
					cursorTopMargin);
					break;
			}
		}

		private void EraseDisplayRegion() {
			switch(csiParams[0]) {
				case 0: {
					FillRegion(cursorLeftMargin,cursorTopMargin,
						host.screen.logicalXLast,
						host.screen.logicalYLast);
					break;
				}
				case 1:
				{
					// Clears everything from the top-left corner up to and including the cursor
					// cell.
					FillRegion(0,0,cursorLeftMargin,cursorTopMargin);
					break;
				}
				case 2: {
					FillRegion(0,0,
						host.screen.logicalXLast,
						host.screen.logicalYLast);
					break;
				}
			}
		}

		private void ScrollbackAndErase(bool cl) {
			if (canRespond) {
				EraseInLine();
			} else {
				switch (csiParams[0]) {
					case 0: {
						// The row is saved to scrollback only when the erase begins at column 0,
						// so the full line is kept.
						if (cursorLeftMargin == 0 &&
							host.config.screen.sbackSaveOnClear)
							saveScrbackLn(cursorTopMargin);
						if (cursorLeftMargin < host.screen.logicalXSize)
							EraseCells(cursorTopMargin,cursorLeftMargin,
								host.screen.logicalXSize-cursorLeftMargin,cl);
						break;
					}
					case 1:
					{
						ClampCursorColumn();
						// Inclusive of the cursor column, hence cursorLeftMargin+1 cells.
						EraseCells(cursorTopMargin,0,cursorLeftMargin+1,cl);
						break;
					}
					case 2:
					{
						ClampCursorColumn();
						if (host.config.screen.sbackSaveOnClear)
							saveScrbackLn(cursorTopMargin);
						EraseCells(cursorTopMargin,0,host.screen.logicalXSize,cl);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Scans only the visible rows and columns. It returns true at the first character that is
		/// not 0, space (32) or no-break space (160), and false on a blank screen.
		/// </summary>
		private bool HasNonBlankChars() {
			for (int page = 0;
				 page <= host.screen.logicalYLast;
				 page++) {
				int start = page * Screen.LOGICALXMAX;
				for (int x = start;
					 x <= start + host.screen.logicalXLast;
					 x++) {
					if (host.screen.shadowChars[x] != 0 &&
						host.screen.shadowChars[x] != 32 &&
						host.screen.shadowChars[x] != 160)
						return true;
				}
			}
			return false;
		}

		// Delete Page
		private void ClearDisplay() {
			if (canRespond) {
				EraseDisplayRegion();
				return;
			}
			ClampCursorColumn();
			switch (csiParams[0]) {
				case 0: {
					// ScrollbackAndErase reads the same csiParams[0], so the cursor row gets the
					// matching selector 0. Rows below are saved and erased afterwards.
					ScrollbackAndErase(true);
					if (host.config.screen.sbackSaveOnClear) {
						for (int i = cursorTopMargin + 1;
							i <= host.screen.logicalYLast;
							i++)
							saveScrbackLn(i);
					}
					for (int i = cursorTopMargin + 1;
						 i <= host.screen.logicalYLast;
						 i++)
						EraseCells(i,0,host.screen.logicalXSize,true);
					break;
				}
				case 1:
				{
					// Rows above the cursor are saved before the cursor row is processed, which
					// keeps scrollback in top-to-bottom order.
					if (host.config.screen.sbackSaveOnClear) {
						for (int i = 0; i < cursorTopMargin; i++)
							saveScrbackLn(i);
					}
					ScrollbackAndErase(true);
					for (int i = 0; i < cursorTopMargin; i++)
						EraseCells(i,0,host.screen.logicalXSize,true);
					break;
				}
				case 2: {
					if (!canRespond)
						isCursorVisible = false;
					if (host.config.screen.sbackSaveOnClear) {
						dumpScreenToScrback();
					}
					// With the cursor hidden, each full-width row starting at column 0 is passed
					// whole through EraseCells to EraseRange with cl set. When a redraw is pending
					// it reaches blanksToScreenX.
					for (int i = 0; i <= host.screen.logicalYLast; i++)
						EraseCells(i, 0, host.screen.logicalXSize, true);
					break;
				}
			}
		}

		private void AdvanceToTabStop() {
			// Stops at the first set tab stop to the right, or at the last column. It does not
			// move when the cursor is already in the last column.
			while (cursorLeftMargin < host.screen.logicalXLast) {
				cursorLeftMargin++;
				if (tabStops[cursorLeftMargin]) return;
			}
		}

		// Forward tab
		private void TabForwardCount() {
			// A count of zero or less leaves the cursor where it is.
			for(int i = 0 ; i < csiParams[0] ; i++) {
				AdvanceToTabStop();
			}
		}

		private void SetTabStop() {
			// Columns above 131 are rejected, so tabStops is indexed at most at 131 here.
			if (cursorLeftMargin > 131) {
				host.status.setInvalidCommand();
			} else {
				tabStops[cursorLeftMargin] = true;
			} 
		}

		private void ScrollLines() {
			int topLn;
			int botLn;
			ResetPendingAttributes();
			topLn = cursorTopMargin;
			botLn = scrollBottom;
			int t = csiParams[0];
			// The count is clamped to the lines from the cursor row to scrollBottom inclusive, for
			// example row 5 and bottom 23 give 19. Nothing scrolls if the cursor row is above
			// scrollTop.
			int tlen = botLn + 1 - topLn;

			if (t < tlen)
				tlen = t;
			if (tlen > 0 && topLn >= scrollTop)
				ScrollRegion(topLn,botLn,tlen);
			cursorLeftMargin = OffsetX;
		}

		private void SetModes() {
			if (concealOn) {
				blinkAttr = true;
				// Only selectors 0, 1 and 2 change applicationCursorKeys.
				switch (csiParams[0]) {
					case 0:
					case 2:
						applicationCursorKeys = false;
						break;
					case 1:
						applicationCursorKeys = true;
						break;
				}
			} else {
				for (int i = 0; i < paramCount; i++) {
					// 0 clears function keys 0 to 3, while values 1 to 4 set the key at index
					// value minus 1.
					if (csiParams[i] == 0) {
						for (int j = 0; j < 4; j++)
							SetFunctionKey(j, false);
					} else if (csiParams[i] < 5) {
						SetFunctionKey(csiParams[i] - 1, true);
					}
				}
			}
		}

		/// <summary>
		/// Reads a whole row but emits only its first len characters through MapCharToCodes and
		/// OutputCode. It returns the next row index.
		/// </summary>
		private int ScrollRowOut(int row, int len) {
			host.screen.moveCharsFromScreen(row, 0, charBuffer, host.screen.logicalXSize);
			for (int i = 0; i < len; i++) {
				int[] codes = MapCharToCodes(charBuffer[i]);
				for (int j = 0; j < codes.Length; j++)
					OutputCode(codes[j]);
			}
			row++;
			return row;
		}

		private void PushScreenToScrollback() {
			if (charBuffer == null)
				charBuffer = new short[host.screen.logicalXSize];
			int i = 0;
			// Rows above the cursor row are emitted in full, then the cursor row only up to the
			// cursor column. For example, row 2, column 10 emits rows 0 and 1 and 10 characters of
			// row 2.
			while (i < cursorTopMargin) {
				i = ScrollRowOut(i,host.screen.logicalXSize);
			}
			i = ScrollRowOut(i,cursorLeftMargin);
			pLaser();
		}

		private void SoftReset(bool cl) {
			CarriageReturn();
			LineFeed();
			if (cl)
				SendNewLine();
		}
		
		private void SendSerialConfig(int i) {
			// The digit character is i+48, so i from 0 to 9 gives '0' to '9'. A parity value
			// outside 0 to 4 appends nothing.
			string s =  (char)27 + StringTable.GetString2(38265) + (char)(i+48);
			switch(host.config.com.parity) {
				case 0:
					s += StringTable.GetString2(60638);
					break;
				case 1:
					s += StringTable.GetString2(60649);
					break;
				case 2:
					s += StringTable.GetString2(60660);
					break;
				case 3:
					s += StringTable.GetString2(60671);
					break;
				case 4:
					s += StringTable.GetString2(60682);
					break;
			}
			string t = StringTable.GetString2(60693);
			s = s + t + StringTable.GetString2(10453) + t + StringTable.GetString2(60700);
			i = 0;
			// The string is sent one character at a time, then flushed once.
			while (i < s.Length) {
				host.com.comBSend(s[i]);
				i++;
			}
			host.com.comBFlush();
		}

		public override void initParams() {
			newCharset = false;
		}

		private void CursorUp() {
			ClampCursorColumn();
			// At the top of the scroll region the content scrolls instead of the cursor moving,
			// and at row 0 outside the region the cursor stays put.
			if (cursorTopMargin == scrollTop) {
				ScrollUpLine();
			} else {
				if (cursorTopMargin > 0)
					cursorTopMargin--;
			}
		}

		private void ParseDecPrivateCode() {
			if (!concealOn)
				return;
			eightBitControls = false;
			if (csiParams[0] == 62 || csiParams[0] == 63) {
				if (csiParams[1] == 0 || csiParams[1] == 2)
					eightBitControls = true;
			}
			// The two parameters are combined in decimal, for example 62 and 2 give 622.
			cursorPosition = csiParams[0] * 10 + csiParams[1];
		}

		private void SetCursorSuppressed(bool c) {
			cursorSuppressed = c;
			host.screen.setCursorSuppress(c);
		}

		private void ResetEmulator(bool em) {
			SetCursorSuppressed(false);
			driftFE(false);
			OriginMode = false;
			// Only a reset with em set clears autoWrap, so SetScreenSize keeps it.
			if (em)
				autoWrap = false;
			setKeybLocked(false);
			keypadAppMode = false;
			cursorAppMode = false;
			scrollTop = 0;
			scrollBottom = host.screen.logicalYLast;
			OffsetX = 0;
			rightMargin = host.screen.logicalXLast;
			int i;
			for (i = 0; i <= 3; i++)
				charMarkers[i] = 'B';
			charsetIndex = 0;
			charsetSelect = 1;
			// The copy into charTemp comes after this override, so charTemp[1] is '<' as well.
			charMarkers[1] = '<';
			for (i = 0; i <= 3; i++)
				charTemp[i] = charMarkers[i];
			activeCharset = 0;
			savedCharset = 0;
			ResetAttributes();
			ApplyGraphicRendition();
			blinkAttr = false;
			applicationCursorKeys = false;
			setInsertMode(false);
			overmode = false;
			enqMsg = false;
			SetReverseScreen(false);
			isRollModeRequested = false;
			bracketedPaste = false;
			isScreenLocked = false;
			boldIntensity = false;
			graphicsCharsetMode = false;
			statPos = 0;
			// The cursor state is saved after the charset and attribute defaults are in place.
			SaveCursorState();
			lastKey = 0;
			statCounter = 0;
			cursorRow = 0;
			originMode = false;
			WrapEnabled = false;
			// This re-enables the single-call erase path in EraseCells.
			fullRedrawNeeded = true;
			lastCharacter = 0;
			attrIndex = -1;
			attrDirty = false;
		}

		private void SetScreenSize(int rows, bool reset) {
			// The screen is rebuilt only when the row count changes, keeping the current column
			// count.
			if (rows != host.screen.logicalYSize) {
				host.screen.init(rows, host.screen.logicalXSize);
				host.recalcPanel();
			}
			ResetEmulator(false);
			// The cell arrays only grow, to the maximum size plus 2, and are never shrunk.
			if (cellChars.Length < Screen.LOGICALXMAX * Screen.LOGICALYMAX) {
				cellChars = new int[Screen.LOGICALXMAX * Screen.LOGICALYMAX + 2];
				cellAttrs = new int[Screen.LOGICALXMAX * Screen.LOGICALYMAX + 2];
			}
			if (reset)
				ResetState();
		}
	}
}
