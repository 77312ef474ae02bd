/*
 * Carries out a set of numbered control-sequence actions for the VT emulator, each reading its
 * numeric arguments from csiParams and acting on host.screen, host.config or the outgoing link.
 * The actions cover a checksum report over a rectangle of shadowChars, one-column shifts inside
 * the scroll region, page selection through RestorePage, attribute marking, cursor style, tab
 * stops, character translation tables, printing and a status-line toggle. Replies are framed by
 * SendStatusReply or SendEscapeSequence, then SendText, then SendCommandResponse and/or comBFlush.
 * cursorLeftMargin and cursorTopMargin serve as the cursor column and row throughout, and the page
 * actions first require PrepareBuffers to succeed.
 */
namespace no.gallavo.glink.Emulation2
{
	public partial class VtEmulator : Emulator {

		/// <summary>
		/// Adds up the shadowChars values over inclusive row and column bounds, with each row
		/// LOGICALXMAX cells apart; rows 0..1 and columns 0..2 sum six cells. The reply is
		/// requestId, a separator string, then the sum in a table-supplied format, wrapped in
		/// status and command-response framing.
		/// </summary>
		private void SendScreenChecksum (int requestId, int firstRow, int lastRow, int firstColumn, int lastColumn)
		{
			int column, row;
			int checksum = 0;

			for (row = firstRow; row <= lastRow; ++row)
			{
				for (column = firstColumn; column <= lastColumn; ++column)
				{
					checksum += host.screen.shadowChars [row * Screen.LOGICALXMAX + column];
				}
			}
			SendStatusReply ();
			string reply = string.Empty + requestId
				+ Glink.Internal.StringTable.GetString2 (60763)
				+ checksum.ToString (Glink.Internal.StringTable.GetString2 (60768));
			SendText (reply);
			SendCommandResponse ();
		}

		/// <summary>
		/// Despite its name, this only reports a checksum. Its six parameters are requestId, page,
		/// top, left, bottom and right, with 1-based positions and 0 meaning the default.
		/// </summary>
		private void EraseRegion ()
		{
			if (!PrepareBuffers ())
			{
				return;
			}
			int requestId = csiParams [0];
			int page = csiParams [1];
			int top = csiParams [2];
			int left = csiParams [3];
			int bottom = csiParams [4];
			int right = csiParams [5];
			if (page == 0)
			{
				// Page 0 ignores the rectangle and sums a fixed row range across every column.
				SendScreenChecksum (requestId, 0, 143, 0,
					host.screen.logicalXLast);
				return;
			}
			if (page > TopRow)
			{
				page = TopRow;
			}
			if (top == 0)
			{
				top = 1;
			}
			if (left == 0)
			{
				left = 1;
			}
			if (bottom == 0)
			{
				bottom = PageRows;
			}
			if (right == 0)
			{
				right = host.screen.logicalXSize;
			}
			// In origin mode positions are relative to the scroll region and OffsetX; clamping to
			// the page happens afterwards, so an offset rectangle can still be cut at PageRows.
			if (OriginMode)
			{
				top += scrollTop;
				left += OffsetX;
				bottom += scrollTop;
				right += OffsetX;
			}
			if (bottom > PageRows)
			{
				bottom = PageRows;
			}
			if (right > host.screen.logicalXSize)
			{
				right = host.screen.logicalXSize;
			}
			// An empty rectangle sends no reply at all.
			if (bottom < top)
			{
				return;
			}
			if (right < left)
			{
				return;
			}
			// The bounds are now 0-based. With page 2, PageRows 24, top 1 and bottom 24, the
			// summed rows become 24..47.
			--top;
			--left;
			--bottom;
			--right;
			SendScreenChecksum (requestId, (page - 1) * PageRows + top, (
				page - 1) * PageRows + bottom, left, right);
		}

		private void SetTopMargin ()
		{
			outputRow = csiParams [0];
		}

		private void SetLeftMargin ()
		{
			outputColumn = csiParams [0];
		}

		/// <summary>
		/// If the cursor is right of OffsetX, only the cursor moves one column left. Otherwise each
		/// scroll-region row shifts one column right: with OffsetX 0 and rightMargin 79, columns
		/// 0..78 move to 1..79, the old column 79 is lost and column 0 is blanked.
		/// </summary>
		private void ScrollRegionUp ()
		{
			if (cursorLeftMargin > OffsetX)
			{
				--cursorLeftMargin;
			}
			else {
				for (int row = scrollTop; row <= scrollBottom; ++row)
				{
					host.screen.moveFromScreen (row, OffsetX, 
						charBuffer2, attrBuffer, 0, 
						rightMargin - OffsetX);
					host.screen.moveToScreen (charBuffer2, attrBuffer, 0, row, OffsetX + 1, 
						rightMargin - OffsetX);
					host.screen.blanksToScreenX (row, OffsetX, 1);
				}
			}
		}

		/// <summary>
		/// This mirrors ScrollRegionUp. The cursor moves right until it reaches rightMargin, and
		/// after that each row shifts one column left, dropping column OffsetX and blanking
		/// rightMargin.
		/// </summary>
		private void ScrollRegionDown ()
		{
			if (cursorLeftMargin < rightMargin)
			{
				++cursorLeftMargin;
			}
			else {
				for (int row = scrollTop; row <= scrollBottom; ++row)
				{
					host.screen.moveFromScreen (row, OffsetX + 1, 
						charBuffer2, attrBuffer, 0, 
						rightMargin - OffsetX);
					host.screen.moveToScreen (charBuffer2, attrBuffer, 0, row, 
						OffsetX, 
						rightMargin - OffsetX);
					host.screen.blanksToScreenX (row, rightMargin, 1);
				}
			}
		}

		/// <summary>
		/// Nothing happens when the cursor is outside OffsetX..rightMargin. The count defaults to 1
		/// and is capped at the columns from the cursor through rightMargin, so with cursor 10,
		/// rightMargin 79 and a count of 100 it becomes 70. csiParams[0] is changed in place.
		/// </summary>
		private void ScrollLinesDown ()
		{
			if (cursorLeftMargin < OffsetX)
			{
				return;
			}
			if (cursorLeftMargin > rightMargin)
			{
				return;
			}
			if (csiParams [0] == 0)
			{
				csiParams [0] = 1;
			}
			if (csiParams [0] > rightMargin - cursorLeftMargin + 1)
			{
				csiParams [0] = rightMargin - cursorLeftMargin
				+ 1;
			}
			// Each pass shifts cursor+1..rightMargin one column left over the cursor column and
			// blanks rightMargin.
			for (int count = 1; count <= csiParams [0]; ++count)
			{
				for (int row = scrollTop; row <= scrollBottom; ++row)
				{
					host.screen.moveFromScreen (row, cursorLeftMargin + 1, charBuffer2, attrBuffer, 0, rightMargin - cursorLeftMargin);
					host.screen.moveToScreen (charBuffer2, attrBuffer, 0, row, cursorLeftMargin, rightMargin - cursorLeftMargin);
					host.screen.blanksToScreenX (row, rightMargin, 1);
				}
			}
		}

		private void ScrollLinesUp ()
		{
			if (cursorLeftMargin < OffsetX)
			{
				return;
			}
			if (cursorLeftMargin > rightMargin)
			{
				return;
			}
			if (csiParams [0] == 0)
			{
				csiParams [0] = 1;
			}
			if (csiParams [0] > rightMargin - cursorLeftMargin + 1)
			{
				csiParams [0] = rightMargin - cursorLeftMargin + 1;
			}
			// Each pass shifts cursor..rightMargin-1 one column right and blanks the cursor
			// column.
			for (int count = 1; count <= csiParams [0]; ++count)
			{
				for (int row = scrollTop; row <= scrollBottom; ++row)
				{
					host.screen.moveFromScreen (row, cursorLeftMargin, 
						charBuffer2, attrBuffer, 0, 
						rightMargin - cursorLeftMargin);
					host.screen.moveToScreen (charBuffer2, attrBuffer, 0, row, cursorLeftMargin + 1,
						rightMargin - cursorLeftMargin);
					host.screen.blanksToScreenX (row, cursorLeftMargin, 1);
				}
			}
		}

		/// <summary>
		/// The page count is CommandCode / PageRows using integer division, so CommandCode 96 with
		/// PageRows 24 gives 4 pages; with a single page the call does nothing.
		/// </summary>
		private void PageScrollDown ()
		{
			if (!PrepareBuffers ())
			{
				return;
			}
			if (csiParams [0] == 0)
			{
				csiParams [0] = 1;
			}
			int pageCount = CommandCode / PageRows;
			if (pageCount == 1)
			{
				return;
			}
			// Advancing from page 3 by 2 clamps to page 4. The cursor is homed before the page is
			// redrawn.
			CurrentPage += csiParams [0];
			if (CurrentPage > pageCount)
			{
				CurrentPage = pageCount;
			}
			cursorLeftMargin = 0;
			cursorTopMargin = 0;
			RestorePage (CurrentPage);
		}

		/// <summary>
		/// Records the current cursor column and row as the start of a range that
		/// FlushDirtyAttributes later marks.
		/// </summary>
		private void MarkDirtyRange ()
		{
			attrBackground = cursorLeftMargin;
			attrIndex = cursorTopMargin;
		}

		/// <summary>
		/// A negative attrIndex means no range is pending. Each row from the recorded start through
		/// the cursor row gets the high bit set on its attributes. Only the first row starts at the
		/// recorded column, and the last row stops before the cursor column.
		/// </summary>
		private void FlushDirtyAttributes ()
		{
			if (attrIndex < 0)
			{
				return;
			}
			int column = attrBackground;
			int row = attrIndex;
			// Starting at row 2, column 5 with the cursor at row 3, column 4 marks row 2 from
			// column 5 to the end and row 3 columns 0..3. A start below the cursor row marks
			// nothing.
			while (row <= cursorTopMargin)
			{
				host.screen.moveAttsFromScreen (row, 0, attrBuffer, 
					host.screen.logicalXSize);
				int endColumn;
				if (row == cursorTopMargin)
				{
					endColumn = cursorLeftMargin;
				} else {
					endColumn = host.screen.logicalXSize;
				}
				for (; column < endColumn; ++column)
				{
					attrBuffer [column] = (short)(attrBuffer [column] | 0x8000);
				}
				host.screen.moveAttsToScreen (attrBuffer, 0, 
					row, 0, host.screen.logicalXSize);
				++row;
				column = 0;
			}
			// This resets the range, so a second flush is a no-op until MarkDirtyRange runs again.
			attrIndex = -1;
		}

		private void PageScrollUp ()
		{
			if (!PrepareBuffers ())
			{
				return;
			}
			if (csiParams [0] == 0)
			{
				csiParams [0] = 1;
			}
			int pageCount = CommandCode / PageRows;
			if (pageCount == 1)
			{
				return;
			}
			// The page never drops below 1, and the cursor is homed as in PageScrollDown.
			CurrentPage -= csiParams [0];
			if (CurrentPage <= 0)
			{
				CurrentPage = 1;
			}
			cursorLeftMargin = 0;
			cursorTopMargin = 0;
			RestorePage (CurrentPage);
		}

		/// <summary>
		/// This selects an absolute page (0 is treated as 1), clamped to the page count. Unlike the
		/// scroll variants, it leaves the cursor where it is.
		/// </summary>
		private void SetPageOffset ()
		{
			if (!PrepareBuffers ())
			{
				return;
			}
			if (csiParams [0] == 0)
			{
				csiParams [0] = 1;
			}
			int pageCount = CommandCode / PageRows;
			if (pageCount == 1)
			{
				return;
			}
			CurrentPage = csiParams [0];
			if (CurrentPage > pageCount)
			{
				CurrentPage = pageCount;
			}
			RestorePage (CurrentPage);
		}

		/// <summary>
		/// This is the same as PageScrollUp except that the cursor position is kept.
		/// </summary>
		private void DecreasePageOffset ()
		{
			if (!PrepareBuffers ())
			{
				return;
			}
			if (csiParams [0] == 0)
			{
				csiParams [0] = 1;
			}
			int pageCount = CommandCode / PageRows;
			if (pageCount == 1)
			{
				return;
			}
			CurrentPage -= csiParams [0];
			if (CurrentPage <= 0)
			{
				CurrentPage = 1;
			}
			RestorePage (CurrentPage);
		}

		/// <summary>
		/// This is the same as PageScrollDown except that the cursor position is kept.
		/// </summary>
		private void IncreasePageOffset ()
		{
			if (!PrepareBuffers ())
			{
				return;
			}
			if (csiParams [0] == 0)
			{
				csiParams [0] = 1;
			}
			int pageCount = CommandCode / PageRows;
			if (pageCount == 1)
			{
				return;
			}
			CurrentPage += csiParams [0];
			if (CurrentPage > pageCount)
			{
				CurrentPage = pageCount;
			}
			RestorePage (CurrentPage);
		}

		/// <summary>
		/// Values 0 and 1 give type 0 blinking, 2 gives type 0 steady, 3 gives type 2 blinking, 4
		/// gives type 2 steady, and anything else gives type 1 steady. The result is written
		/// straight into the screen configuration.
		/// </summary>
		private void ApplyCursorStyle ()
		{
			switch (csiParams [0])
			{
			case 0:
			case 1:
				host.config.screen.cursorType = 0;
				host.config.screen.cursorBlink = true;
				break;
			case 2:
				host.config.screen.cursorType = 0;
				host.config.screen.cursorBlink = false;
				break;
			case 3:
				host.config.screen.cursorType = 2;
				host.config.screen.cursorBlink = true;
				break;
			case 4:
				host.config.screen.cursorType = 2;
				host.config.screen.cursorBlink = false;
				break;
			default:
				host.config.screen.cursorType = 1;
				host.config.screen.cursorBlink = false;
				break;
			}
		}

		private void SaveCursorStyle ()
		{
			inputRow = csiParams [0];
		}

		private void SaveCursorMode ()
		{
			inputColumn = csiParams [0];
		}

		/// <summary>
		/// Only a parameter of exactly 1 turns ansiMode off; every other value, including 0, turns
		/// it on.
		/// </summary>
		private void SetScreenMode ()
		{
			inputLength = csiParams [0];
			ansiMode = !(inputLength == 1);
		}

		/// <summary>
		/// One of two fixed replies is chosen by echoEnabled, and the reply is flushed immediately
		/// after framing.
		/// </summary>
		private void SendDeviceStatus ()
		{
			SendStatusReply ();
			if (echoEnabled)
			{
				SendText (Glink.Internal.StringTable.GetString2 (59970));
			} else {
				SendText (Glink.Internal.StringTable.GetString2 (59981));
			}
			SendCommandResponse ();
			host.com.comBFlush ();
		}

		/// <summary>
		/// Reports logical rows, logical columns and the current page. A CurrentPage of 0 or below
		/// is reported as 1.
		/// </summary>
		private void ReportScreenSize ()
		{
			int pages = CurrentPage;
			if (pages <= 0)
			{
				pages = 1;
			}
			SendEscapeSequence ();
			SendText (
				string.Empty 
				+ host.screen.logicalYSize
				+ Glink.Internal.StringTable.GetString2 (10453)
				+ host.screen.logicalXSize
				+ Glink.Internal.StringTable.GetString2 (60649) + pages
				+ Glink.Internal.StringTable.GetString2 (60773));
			host.com.comBFlush ();
		}

		private void ClearTabStop ()
		{
			// Parameter 3 clears all 132 stops, 0 clears only the stop at the cursor column, and
			// other values are ignored.
			if (csiParams [0] == 3)
			{
				for (int column = 0; column < 132; ++column)
				{
					tabStops [column] = false;
				}
				return;
			}
			if (csiParams [0] != 0)
			{
				return;
			}
			// The column check comes first so tabStops is never indexed past logicalXLast.
			// Clearing a column with no stop is flagged as an invalid command.
			if (cursorLeftMargin > host.screen.logicalXLast
				|| !tabStops [cursorLeftMargin]) {
				host.status.setInvalidCommand ();
			}else{
				tabStops [cursorLeftMargin] = false;
			}
		}

		private void ResetTabStops ()
		{
			for (int column = 0; column < 132; ++column)
			{
				tabStops [column] = false;
			}
			// This sets stops at 8, 16, ... 128; column 0 never gets a stop.
			for (int column = 8; column < 132; column += 8)
			{
				tabStops [column] = true;
			}
		}

		/// <summary>
		/// Index 0 and indexes above 13 are ignored. The primary set fills inpXLP[0..127] and the
		/// other set fills inpXLP[128..255] with an identity map, which is offset by 128 when
		/// host8bit is set.
		/// </summary>
		private void SetCharacterSet (bool isPrimarySet,
			int charsetIndex)
		{
			if (charsetIndex == 0)
			{
				return;
			}
			if (charsetIndex > 13)
			{
				return;
			}
			int slot;
			if (isPrimarySet)
			{
				slot = 0;
			}
			else {
				slot = 128;
			}
			int index, codeBase;
			if (!isPrimarySet && host.config.emu.host8bit)
			{
				codeBase = 128;
			}
			else {
				codeBase = 0;
			}
			for (index = 0; index <= 127; ++index)
			{
				host.config.emu.inpXLP [index + slot] = index + codeBase;
			}
			// In 8-bit host mode only the identity map applies; the overrides and the reverse
			// table are skipped.
			if (host.config.emu.host8bit)
			{
				return;
			}
			// Row 0 of messageTable lists the 12 positions to replace, and the row chosen by
			// charsetIndex supplies their new values.
			for (index = 0; index < 12; ++index)
			{
				host.config.emu.inpXLP [messageTable [0][index] + slot] = 
					messageTable [charsetIndex][index];
			}
			for (index = 0; index < 127; ++index)
			{
				host.config.emu.otpXLP [index] = 0;
			}
			// Rebuilds otpXLP as the reverse of inpXLP[0..126]. When several inputs map to the
			// same value, the first index found is kept.
			for (index = 0; index < 127; ++index)
			{
				slot = host.config.emu.inpXLP [index];
				if (host.config.emu.otpXLP [slot] == 0)
				{
					host.config.emu.otpXLP [slot] = index;
				}
			}
		}

		/// <summary>
		/// A marker of '0' enables the mode; otherwise it is enabled only by '+'. For example,
		/// '&lt;' calls ApplyModeFlag(false) and sets isRollModeRequested.
		/// </summary>
		private void ParseModeFlags ()
		{
			bool enabled;
			if (charMarkers [activeCharset] != '0')
			{
				enabled = charMarkers [activeCharset] == '+';
			}else{
				enabled = true;
			}
			ApplyModeFlag (enabled);
			graphicsCharsetMode = charMarkers [activeCharset] == '+';
			isRollModeRequested = charMarkers [activeCharset] == '<';
			boldIntensity = charMarkers [activeCharset] == ':';
		}

		private void ParseSecondaryFlags()
		{
			bracketedPaste = charMarkers [savedCharset] == '0';
			isScreenLocked = charMarkers [savedCharset] == '<';
		}

		/// <summary>
		/// activeCharset is tested first, so if bufferTop equals both indexes only the mode flags
		/// are parsed; matching neither does nothing.
		/// </summary>
		private void ParseEscapeFlags ()
		{
			if (bufferTop == activeCharset)
			{
				ParseModeFlags ();
			} else if (bufferTop == savedCharset) {
				ParseSecondaryFlags ();
			}
		}

		/// <summary>
		/// Parameter 0 sends three ESC-prefixed table strings. Parameter 1 sends two, with an empty
		/// string between them, so two ESC characters go out back to back. Other values send
		/// nothing.
		/// </summary>
		private void SendDeviceAttributes2 ()
		{
			switch (csiParams [0])
			{
			case 0:
				SendString (
					'\u001b'
					+ Glink.Internal.StringTable.GetString2 (60778)
					+ '\u001b'
					+ Glink.Internal.StringTable.GetString2 (60793)
					+ '\u001b'
					+ Glink.Internal.StringTable.GetString2 (60804));
				break;
			case 1:
				SendString (
					'\u001b'
					+ Glink.Internal.StringTable.GetString2 (60807)
					+ '\u001b'
					+ string.Empty
					+ '\u001b'
					+ Glink.Internal.StringTable.GetString2 (60804));
				break;
			}
		}

		/// <summary>
		/// Despite its name, this repeats the single cell at the cursor: csiParams[0] gives the row
		/// count and csiParams[1] the column count, and both must be positive.
		/// </summary>
		private void InsertCharacters ()
		{
			int index, count;
			int rows = csiParams [0];
			if (rows <= 0)
			{
				return;
			}
			count = csiParams [1];
			if (count <= 0)
			{
				return;
			}
			// Both counts are clamped to the screen. With the cursor at column 78 of 80, a count
			// of 10 becomes 2, so the cell fills columns 78..79 in each affected row.
			if (count + cursorLeftMargin > host.screen.logicalXSize)
			{
				count = host.screen.logicalXSize - cursorLeftMargin;
			}
			if (rows + cursorTopMargin > host.screen.logicalYSize)
			{
				rows = host.screen.logicalYSize - cursorTopMargin;
			}
			host.screen.moveCharsFromScreen (cursorTopMargin,
				cursorLeftMargin, charBuffer2, 1);
			host.screen.moveAttsFromScreen (cursorTopMargin,
				cursorLeftMargin, attrBuffer, 1);
			index = 1;
			for (; index < count; ++index)
			{
				attrBuffer[index] = attrBuffer[0];
				charBuffer2[index] = charBuffer2[0];
			}
			index = 0;
			for (; index < rows; ++index){
				host.screen.moveCharsToScreen (charBuffer2, 0,
					cursorTopMargin + index, cursorLeftMargin, count);
				host.screen.moveAttsToScreen (attrBuffer, 0,
					cursorTopMargin + index, cursorLeftMargin, count);
			}
		}

		/// <summary>
		/// Parameter 0 prints the screen and 4 ends printing: it ejects through print(12, 0) when
		/// auto-print is on, stops any open printer and turns logging off. Parameter 5 turns
		/// logging on, or host printing when canRespond is false. Other values do nothing.
		/// </summary>
		private void HandlePrintCommand ()
		{
			switch (csiParams [0])
			{
			case 0:
				printScreen (false);
				break;
			case 4:
				if (canRespond)
				{
					if (autoPrintEnabled)
					{
						this.print (12, 0);
					}
					if (printer != null)
					{
						printStop ();
					}
					setPrintLogging (false);
				}
				break;
			case 5:
				if (canRespond)
				{
					setPrintLogging (true);
					setPrintFromHost (false);
				}
				else {
					setPrintFromHost (true);
					hostPrintFlag = false;
				}
				break;
			}
		}

		/// <summary>
		/// Parameter 1 saves the scroll region into savedRow/savedColumn before replacing it, and 0
		/// restores it. The IsStatusLineActive checks stop a repeated request from overwriting the
		/// saved region.
		/// </summary>
		private void ToggleScreenRegion ()
		{
			switch (csiParams [0])
			{
			case 0:
				if (IsStatusLineActive ())
				{
					LeaveStatusLine ();
					scrollTop = savedRow;
					scrollBottom = savedColumn;
				}
				break;
			case 1:
				if (!IsStatusLineActive ())
				{
					EnterStatusLine ();
					savedRow = scrollTop;
					savedColumn = scrollBottom;
					// The scroll region and cursor row are all pinned to the row index equal to
					// logicalYSize.
					scrollTop = host.screen.logicalYSize;
					scrollBottom = host.screen.logicalYSize;
					cursorTopMargin = host.screen.logicalYSize;
				}
				break;
			}
		}


	}
}
