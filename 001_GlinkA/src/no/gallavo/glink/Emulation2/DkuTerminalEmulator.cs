/*
 * Runs a character-cell terminal: receiveChar takes host bytes one at a time and drives a parser
 * whose state is kept in cursorRow, using the constants below. Printable bytes go through ssetup
 * to putChar, while control bytes and ESC or ESC [ sequences go to the chk* handlers that move the
 * cursor, erase, scroll and set attributes. Those handlers share the cursor (cursorLeftMargin is
 * the column, cursorTopMargin the row), the scroll bounds, and two per-cell maps indexed
 * row*Screen.LOGICALXMAX+col. In charTangMap the low 11 bits hold attributes, 256 marks a per-cell
 * tab stop, and 32768, 16384 and 8192 mark field starts and field flags; attData's 32768 starts an
 * attribute run. Keyboard input leaves through sendMappedKey, sendFunctionKey and chkict, which
 * reads flagged fields back off the screen, and most replies to the host end with setwrusnp's
 * terminator byte.
 */
using System;
using Glink.Internal;

namespace no.gallavo.glink.Emulation2 {

public class DkuTerminalEmulator : Emulator
	{
    /// <summary>
    /// Parser states kept in cursorRow. The numbers let the ESC handling in receiveChar do
    /// cursorRow+=1: DESC3 (7) becomes DESCUPC (8) and DESC2 (17) becomes DESC2+1 (18), the states
    /// that wait for the closing backslash. ESC2 and ESC4 handle the two-byte accent prefix that
    /// starts with byte 25.
    /// </summary>
    const int NORMAL = 0, ESC1 = 1, ESCn = 2, ESC2 = 3, ESC4 = 12, DESC1 = 5, DESC2 = 17, DESC3 = 7, DESCUPC = 8;

	/// <summary>
	/// Inclusive row bounds used by the cursor wrap helpers, the erase commands and scrolling;
	/// softReset sets them to the whole screen, and chkdnp narrows both to row logicalYSize.
	/// </summary>
	private int scrollTop;
	private int scrollBottom;
	/// <summary>
	/// Last printable byte seen by ssetup, before any translation; chkrep replays it through
	/// receiveChar.
	/// </summary>
	private int lastPrinted;
	private bool statusReportMode;
	private bool tabStopMode;
	private bool privateMode12;
	private bool formsPending;
	private bool formsMode;
	private bool autoWrapMode;
	/// <summary>
	/// 0 after a full clear, 1 once chksgr(true) has run (putChar then stamps attsOnBits into each
	/// cell), 2 once chksgr(false) has run (attribute runs start at cells marked in attData). Each
	/// chksgr branch returns early while the other mode is set, so only a clear or a reset switches
	/// between them.
	/// </summary>
	private int attrMode;
	private const int DUMMY_CHAR = 256;
	private bool shiftOut;
	/// <summary>
	/// Pending per-character attributes for attrMode 1: putChar ORs in the low 12 bits of
	/// attsOnBits, copies its bits 12-14 into attData, and clears the charTangMap bits named in
	/// attsOffBits.
	/// </summary>
	private int attsOnBits, attsOffBits;
	/// <summary>
	/// Number of bytes stored in msi for the current ESC P or ESC R string.
	/// </summary>
	private int msiPtr;
	/// <summary>
	/// Number of parameter slots in use for the current ESC [ sequence, from 1 to 12; each ';'
	/// opens the next slot.
	/// </summary>
	private int paramCount;
	/// <summary>
	/// Accent code taken from the byte after 25, kept for mapAccent when the next byte arrives in
	/// state ESC4.
	/// </summary>
	private int cprdefr;
	/// <summary>
	/// Set by '?' inside ESC [ and cleared at each new ESC [, so it applies only to the current
	/// sequence; chkda, chkdsr, chksm and chkrm branch on it.
	/// </summary>
	private bool isVt100;
	/// <summary>
	/// Position counter started at 0 by byte 24 (CAN); receiveChar checks the bytes at positions 1,
	/// 2, 3, 16 and 17 and sets it to -1 on the first mismatch or on reaching 17.
	/// </summary>
	private int lastChar;
	/// <summary>
	/// Read position and current token used by nextToken when chksubs splits msi on ';'.
	/// </summary>
	private int parsePtr;
	private string currToken;
	/// <summary>
	/// Last byte of value 64 or less seen inside the current ESC [ sequence; setEnqChar copies it
	/// into sendEnq. It is reset to 23 at each ESC [.
	/// </summary>
	private int llat = 23;
	/// <summary>
	/// Terminator byte that setwrusnp sends after host replies; resetTerminal sets it back to 23.
	/// </summary>
	private int sendEnq = 23;

		/// <summary>
		/// Graphics-mode replacements for bytes 32..47, indexed by byte minus 32. Values of
		/// 128..143 are the graphic codes that spcom later turns back into host bytes through
		/// graphicChars.
		/// </summary>
		int[] queuedUpState = {
			32, 32, 32,131, 32,138,129,135,
			32,132,137,136,130,134,133,139
		};


		private bool is7152 = true; // this is really just for shift mapping

		/// <summary>
		/// CSI parameters for the current ESC [ sequence. Each slot is -1 until a digit arrives, so
		/// handlers can tell an omitted parameter from an explicit 0.
		/// </summary>
		private int[] paramValues=new int[12];

		/// <summary>
		/// One-row scratch buffers for the characters and attributes that handlers copy off the
		/// screen, change and write back.
		/// </summary>
		private short[] lineBuffer=new short[Screen.LOGICALXMAX];
		private short[] attrBuffer=new short[Screen.LOGICALXMAX];

		/// <summary>
		/// Body of an ESC P or ESC R string sequence. Only bytes of 32 or more are stored, and
		/// bytes that arrive once the array is full are dropped.
		/// </summary>
		private int[] msi=new int[1024];
		/// <summary>
		/// Bytes of an escape sequence collected while printing from the host. The first byte is 27
		/// or 155.
		/// </summary>
		private string printEscape=string.Empty;

	public DkuTerminalEmulator() : base() {
	}

	public override bool formsEmulation() {
		return false;
	}

    public override string emuLong()
    { return "7102 terminal emulator";
	}

    public override string emuShort()
    { return "7102";
	}



		internal override bool usesSoftKeys() {
			return false;
		}

		/// <summary>
		/// Sends SO (14) only when the shift state changes, so shiftOut always reflects what the
		/// host was last told.
		/// </summary>
		private void setShiftOut()
		{
			if (!shiftOut)
			{
				shiftOut = true;
				host.com.comBSend(14);
			}
		}

		private void setShiftIn()
		{
			if (shiftOut)
			{
				shiftOut = false;
				host.com.comBSend(15);
			}
		}

		/// <summary>
		/// Sends one screen character to the host during chkict. Codes 128..143 go as SO plus the
		/// graphicChars entry for the low 4 bits. Any other code goes in shift-in state through
		/// otpXLP; a result above 127 is sent as 25 plus one spchars byte, plus a second byte when
		/// bits 0x70 of the first equal 0x40. This is the reverse of receiveChar's ESC2/ESC4 path.
		/// </summary>
		private void spcom(int c)
		{
			if (c > 127 && c < 144)
			{
				setShiftOut();
				host.com.comBSend(DkuEmulator.graphicChars[c & 15]);
				return;
			}
			setShiftIn();
			c = host.config.emu.otpXLP[c];
			if (c > 127)
			{
				host.com.comBSend(25);
				if (host.config.emu.fontIsLatin2)
				{
					host.com.comBSend(DkuEmulator.spchars2[c]);
					if ((DkuEmulator.spchars2[c] & 0x70) == 0x40) 
						host.com.comBSend(DkuEmulator.spchars3[c]);
				}
				else
				{
					host.com.comBSend(DkuEmulator.spchars4[c]);
					if ((DkuEmulator.spchars4[c] & 0x70) == 0x40) 
						host.com.comBSend(DkuEmulator.spchars5[c]);
				}
			}
			else
				host.com.comBSend(c);
		}

		/// <summary>
		/// Copies a byte to the printer only while printCapture is on.
		/// </summary>
		private void echoChar(int n)
		{
			if (printCapture)
				print(n, 0);
		}

		/// <summary>
		/// Echoes locally except when an input key is being processed with echoplex on.
		/// </summary>
		private void sendecho2(int n)
		{
			if ((! isInputKey()) || (!isEchoPlex()))
			{
				echoChar(n);
			}
		}

		/// <summary>
		/// Echoes a CR LF pair through the same filter as sendecho2.
		/// </summary>
		private void sendecho3()
		{
			sendecho2(13); sendecho2(10);
		}

		/// <summary>
		/// Turns cell attribute bits into a screen attribute. Bits 8, 128, 64 and 16 form an index
		/// 0..15 into sgrMappings; bits 0-2 (i) and 12-14 (j) are then placed in the low or high
		/// nibble, swapped when bit 64 is set. Example: 64|4 gives index 2, and i=4 goes into bits
		/// 4-6 of that mapping. If i equals the colour already in the other nibble and there is no
		/// j, i is inverted (4 becomes 3) so foreground and background stay apart.
		/// </summary>
		private int shiftmap(int attsOnBits)
		{
			int i,j;
			int sbits;

			if ((attsOnBits & 8) != 0) sbits = 8; else sbits = 0;
			if ((attsOnBits &  128) != 0) sbits |= 1;
			if ((attsOnBits &   64) != 0) sbits |= 2;
			if ((attsOnBits &   16) != 0) sbits |= 4;
			int isb = host.config.screen.sgrMappings[sbits];
			i = attsOnBits & 7;
			j = (attsOnBits & 28672) >> 12;
			if (i != 0)
			{
				if (j == 0 && i == ((isb >> 4) & 7)) i ^= 7; // normal/reverse background problem
				if ((attsOnBits & 64) != 0)
					isb = (isb & 143) | (i << 4);
				else
					isb = (isb & 248) | i;
			}
			if (j != 0) 
			{
				if (i == 0 && j == (isb & 7)) j ^= 7; // normal/reverse background problem
				if ((attsOnBits & 64) != 0)
					isb = (isb & 65528) | j;
				else
					isb = (isb & 65423) | (j << 4);
			}
			// Bit 32 copies the background nibble into the foreground so that both match; the
			// combination 119 becomes 0x7F.
			if ((attsOnBits & 32) != 0) 
			{
				isb = (isb & 112) | ((isb & 112) >> 4); 
				if (isb == 119) isb = 0x7F;
			}
			if ((attsOnBits & 128) != 0 && host.config.screen.sgrUseUnderline)
				isb |= 0x80;
			if ((attsOnBits & 16) != 0 && host.config.screen.sgrUseBlink)
				isb |= 0x400; // sep bit for blink
			return isb;
		}

		/// <summary>
		/// Ends a reply to the host with the current sendEnq byte and flushes the output at once.
		/// </summary>
		private void setwrusnp() 
		{
			host.com.comBSend(sendEnq);
			host.com.comBFlush();
		}

		/// <summary>
		/// Gives each of the first six parameters still at -1 the default c. For example, ESC [ f
		/// reaches chkcup with both parameters at 1.
		/// </summary>
		private void collectParams(int c)
		{
			for (int i = 0; i < 6; i++)
				if (paramValues[i] < 0) 
					paramValues[i] = c;
		}

		/// <summary>
		/// Reverses chkdnp when csrCheckProtect() is true. It swaps the column back, restores the
		/// row saved by chkdnp, and parks savedCursorRow at logicalYSize for the next toggle. The
		/// scroll region returns to the full screen.
		/// </summary>
		private void chkcnp()
		{
			if (csrCheckProtect())
			{
				bumpTerminal(false);
				int r=cursorLeftMargin; 
				cursorLeftMargin=savedCursorCol; 
				savedCursorCol=r;
				cursorTopMargin=savedCursorRow;
				savedCursorRow=host.screen.logicalYSize;
				scrollTop=0;
				scrollBottom=host.screen.logicalYLast;
			}
		}

		/// <summary>
		/// Moves the cursor to row logicalYSize and makes that single row the scroll region,
		/// keeping the current position in savedCursorCol/savedCursorRow. Because the column is
		/// swapped rather than copied, running this and chkcnp in turn restores the original
		/// column.
		/// </summary>
		private void chkdnp()
        {
			if (csrCheckProtect()==false)
            {
				bumpTerminal(true);
				int r = cursorLeftMargin;
				cursorLeftMargin = savedCursorCol;
				savedCursorCol = r;
				savedCursorRow = cursorTopMargin;
				cursorTopMargin = host.screen.logicalYSize;
				scrollTop = host.screen.logicalYSize;
				scrollBottom = host.screen.logicalYSize;
			}
		}

		/// <summary>
		/// Scrolls the region up one line only in roll mode; otherwise a line feed at scrollBottom
		/// leaves the screen unchanged.
		/// </summary>
		private void chknp()
		{
			if (isRollMode()) host.screen.scrollScreenUp(scrollTop, scrollBottom, 1);
		}

		/// <summary>
		/// Steps one cell forward, wrapping to column 0 of the next row. It returns false and
		/// leaves the cursor unchanged at the last column of scrollBottom.
		/// </summary>
		private bool crxinc() {
			bool t = true;
			if (cursorLeftMargin < host.screen.logicalXLast) 
				cursorLeftMargin++; 
			else
			{
				if (cursorTopMargin >= scrollBottom) 
					t = false; 
				else
				{ 
					cursorTopMargin++; 
					cursorLeftMargin = 0; 
				}
			}
			return t;
		}


		/// <summary>
		/// Steps one cell back, wrapping to logicalXLast of the previous row. It returns false and
		/// leaves the cursor unchanged at column 0 of scrollTop.
		/// </summary>
		private bool crxdec() {
			bool t = true;
			if (cursorLeftMargin > 0) 
				cursorLeftMargin--; 
			else
			{
				if (cursorTopMargin <= scrollTop) 
					t = false; 
				else
				{ 
					cursorTopMargin--; 
					cursorLeftMargin = host.screen.logicalXLast; 
				}
			}
			return t;
		}


		/// <summary>
		/// Moves forward to the next cell whose 32768 bit is set in charTangMap. If it hits the end
		/// of the region first, it puts the cursor back where it started and returns false.
		/// </summary>
		private bool inputXNP()
		{
			int urow = cursorTopMargin, ucol = cursorLeftMargin;
			do
			{
				if (crxinc() == false)
				{
					cursorLeftMargin = ucol; 
					cursorTopMargin = urow; 
					return(false);
				}
			} while ((charTangMap[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin] & 32768) == 0);
			return(true);
		}

		/// <summary>
		/// Moves back to the previous cell with the 32768 bit. It returns false only when it starts
		/// at the top-left of the region; if it runs into the region start during the scan, it
		/// stops there and still returns true.
		/// </summary>
		private bool backXNP()
		{
			if (cursorLeftMargin == 0 && cursorTopMargin == scrollTop) return(false);
			do { 
				if (crxdec() == false) 
					return(true);
			} while ((charTangMap[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin] & 32768) == 0);
			return(true);
		}

		/// <summary>
		/// Repeats inputXNP until it lands on a marked cell that also has the 16384 bit, restoring
		/// the cursor when none is found. nextField, chkhome and chkubc in vip mode 2 use this to
		/// reach the next cell with that bit.
		/// </summary>
		private bool findUXNP()
		{
			int urow = cursorTopMargin, ucol = cursorLeftMargin;
			do
			{
				if (inputXNP() == false) 
				{
					cursorLeftMargin = ucol; 
					cursorTopMargin = urow; 
					return(false);
				}
			} while ((charTangMap[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin] & 16384) == 0);
			return(true);
		}

		/// <summary>
		/// Backward counterpart of findUXNP, built on backXNP.
		/// </summary>
		private bool findUBNP()
		{
			int urow = cursorTopMargin, ucol = cursorLeftMargin;
			do
			{
				if (backXNP() == false) 
				{
					cursorLeftMargin = ucol; 
					cursorTopMargin = urow; 
					return(false);
				}
			} while ((charTangMap[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin] & 16384) == 0);
			return(true);
		}

		/// <summary>
		/// Spreads the attribute of the cursor cell forward. The value merges charTangMap's low 11
		/// bits with attData, and it is written into every cell up to the next cell whose attData
		/// has the 32768 bit, or past scrollBottom. Each row is read into attrBuffer, changed, and
		/// written back in one move.
		/// </summary>
		private void ssetpc()
		{
			int tempAtrPtr;
			tempAtrPtr = (charTangMap[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin] & 2047) | (attData[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin] & 32767);
			int b = shiftmap(tempAtrPtr);
			int row = cursorTopMargin, col = cursorLeftMargin;
			bool fg = false;
			do 
			{
				bool exi = false;
				host.screen.moveAttsFromScreen(row, 0, attrBuffer, 0, host.screen.logicalXSize);
				do 
				{
					charTangMap[row*Screen.LOGICALXMAX+col] = (charTangMap[row*Screen.LOGICALXMAX+col] & 63488) | tempAtrPtr;
					attrBuffer[col++] = (short)b;
                    if (col > host.screen.logicalXLast) 
                        exi = true;
                    else 
                        if ((attData[row*Screen.LOGICALXMAX+col] & 32768) != 0) 
                        {
                            exi = true; 
                            fg = true;
                        }
				} while (exi == false);
				host.screen.moveAttsToScreen(attrBuffer, 0, row, 0, host.screen.logicalXSize);
				row++; 
				col = 0;
				// The next run start or the end of the scroll region ends the walk; short-circuit
				// evaluation keeps attData from being read when row is already past scrollBottom.
				if (row > scrollBottom || (attData[row*Screen.LOGICALXMAX] & 32768) != 0) 
                    fg = true;
			} while (fg == false);
			host.screen.atrMapChange();
		}

		/// <summary>
		/// Clears columns col1..col2 of one row. In vip mode 2 only cells with the 16384 bit are
		/// blanked, and they keep their high flag bits (mask 63488). In other modes the whole span
		/// is blanked and both maps are zeroed.
		/// </summary>
		private void plx74(int row1, int col1, int col2)
		{
			if (getVipMode() == 2)
			{                    
				host.screen.moveFromScreen(row1, 0, lineBuffer, attrBuffer, 0, host.screen.logicalXSize);
				for (int c = col1 ; c <= col2 ; c++)
				{
					if ((charTangMap[row1*Screen.LOGICALXMAX+c] & 16384) != 0)
					{
						charTangMap[row1*Screen.LOGICALXMAX+c] &= 63488;
						lineBuffer[c] = host.screen.blankLineC[0];
						attrBuffer[c] = host.screen.blankLineA[0];
						host.screen.atrMapChange();
					}
				}
				host.screen.moveToScreen(lineBuffer, attrBuffer, 0, row1, 0, host.screen.logicalXSize);
			}
			else
			{
				// Saves the row to scrollback first only when the span covers the full row width.
				if ((host.config.screen.sbackSaveOnClear) && (col2-col1 >= host.screen.logicalXLast)) saveUp(row1);
				host.screen.blanksToScreen(row1, col1, col2-col1+1);

				for (int c = 0; c < (col2-col1+1); c++) {
					charTangMap[row1*Screen.LOGICALXMAX+col1+c] = 0;
					attData[row1*Screen.LOGICALXMAX+col1+c] = 0;
				}
				host.screen.atrMapChange();
			}

            // In attrMode 2, re-runs ssetpc from the cell just before col1, so the attribute run
            // that was in effect there extends into the cleared cells. If col1 is the region
            // start, crxdec fails and nothing is re-run.
            if (attrMode == 2)
			{
				int t1 = cursorLeftMargin, t2 = cursorTopMargin;
				cursorLeftMargin = col1; cursorTopMargin = row1;
				if (crxdec()) ssetpc();
				cursorLeftMargin = t1; cursorTopMargin = t2;
			}
		}

		/// <summary>
		/// Clears from (col1,row1) to (col2,row2) in reading order. For example, plx76(5,2,10,4)
		/// clears row 2 from column 5 to the end, all of row 3, and row 4 from column 0 to column
		/// 10.
		/// </summary>
		private void plx76(int col1, int row1, int col2, int row2)
		{
			int col = col1;
			for (int row = row1 ; row < row2 ; row++)
			{
				plx74(row, col, host.screen.logicalXLast);
				col=0;
			}
			plx74(row2, col, col2);
		}

		/// <summary>
		/// Handles ESC R 6 n ESC \ by moving the cursor to the nth marked cell, counting from home.
		/// If the digits don't parse, or fewer than n marked cells exist, the cursor keeps its old
		/// position.
		/// </summary>
		private void chkssm()
		{
			int ucol, urow, i, n;
			String s = String.Empty;
			// msi[0] holds the '6' that selected this command, so the number starts at index 1.
			for (i = 1; i < msiPtr; i++) s+=(char)msi[i];
			try {
				n = int.Parse(s);
			} catch (Exception) { return; }
			ucol = cursorLeftMargin;
			urow = cursorTopMargin;
			cursorLeftMargin = cursorTopMargin = 0;
			// If the home cell is itself marked it counts as the first one; otherwise the first
			// inputXNP finds the first one. For n=3, two more steps follow.
			if ((charTangMap[0] & 32768) == 0)
				inputXNP();
			for (i = 2; i <= n; i++)
			{
				if (inputXNP() == false)
				{
					cursorLeftMargin = ucol;
					cursorTopMargin = urow;
					return;
				}
			}
		}

		private void nextField()
		{
			findUXNP();
		}

		/// <summary>
		/// Arms forms mode; chkrdm turns it on only if roll mode is off, vip mode is nonzero and
		/// echoplex is off at this point.
		/// </summary>
		private void chkldm()
		{
			if (!isRollMode() && getVipMode() != 0 && !isEchoPlex())
				formsPending = true;
		}

		/// <summary>
		/// Backspace does nothing at column 0 or in vip mode 2. When it comes from a local key with
		/// destructive backspace and no echoplex, it also deletes the character moved onto by
		/// running chkudl with a count of 1.
		/// </summary>
		private void chkubs() 
        {
			if (cursorLeftMargin <= 0) return;
			if (getVipMode() == 2) return;
			cursorLeftMargin--;
			if (isInputKey() && host.config.emu.destructBS && isEchoPlex()==false) 
            {
				paramValues[0]=1;
				chkudl();
			}
		}

		/// <summary>
		/// Handles BEL (7) from ssetup; the body is empty, so the byte changes nothing.
		/// </summary>
		private void chkhdx()
        {
		}

		/// <summary>
		/// Moves back to the previous column tab stop or the previous cell with flag 256, wrapping
		/// up through the rows. If none is found above scrollTop, the cursor lands at column 0 of
		/// scrollTop.
		/// </summary>
		private void bubknp()
        {
			do
			{
				while (cursorLeftMargin>0) 
				{
					cursorLeftMargin-=1;
					if (tabStops[cursorLeftMargin]) return;
					if ((charTangMap[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin]&256)!=0) return;
				}
				// Starting at logicalXSize makes the first decrement check logicalXLast of the row
				// above.
				cursorLeftMargin=host.screen.logicalXSize;
				cursorTopMargin--;
			} while(cursorTopMargin >= scrollTop);
			cursorLeftMargin=0;
			cursorTopMargin=scrollTop;
		}

		/// <summary>
		/// Backtab n times (ESC [ n Z, default 1): by tab stop outside vip mode 2, otherwise by
		/// findUBNP.
		/// </summary>
		private void chkubl()
        {
			collectParams(1);
			for (int nUBL = 1 ; nUBL <= paramValues[0] ; nUBL++)
            {
				if (getVipMode() != 2)
					bubknp();
				else 
					findUBNP();
			}
		}

		/// <summary>
		/// Forward version of bubknp. It stops on the next column tab stop or per-cell flag 256 and
		/// falls back to the last column of scrollBottom.
		/// </summary>
		private void frknp()
        {
			do 
			{
				while (cursorLeftMargin < host.screen.logicalXSize) 
				{
					cursorLeftMargin+=1;
					if (tabStops[cursorLeftMargin]) return;
					if ((charTangMap[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin]&256) != 0) return;
				}
				cursorLeftMargin=0;
				cursorTopMargin++;
			} while(cursorTopMargin <= scrollBottom);
			cursorLeftMargin=host.screen.logicalXLast;
			cursorTopMargin=scrollBottom;
		}


		/// <summary>
		/// Forward tab n times (ESC [ n I, default 1), using frknp or findUXNP depending on vip
		/// mode.
		/// </summary>
		private void chkubc()
        {
			collectParams(1);
			for (int nUBC = 1 ; nUBC <= paramValues[0] ; nUBC++)
			{
				if (getVipMode() != 2)
					frknp();
				else 
					findUXNP();
			}
		}

		/// <summary>
		/// Only fills in parameter defaults; ESC [ ... r has no other effect here.
		/// </summary>
		private void chkscr()
		{
			collectParams(0);
		}

		/// <summary>
		/// Reports the 1-based cursor position as ESC [ 0 row ; col R, then the terminator.
		/// Example: row 4, column 11 (0-based) sends ESC [ 0 5 ; 1 2 R. A row number above 9 gets a
		/// second digit; a column above 9 or 99 gets a second or third digit.
		/// </summary>
		private void chkhdl()
        {
			host.com.comBSend(27); host.com.comBSend(91); host.com.comBSend(48);
			if (cursorTopMargin >= 9)
				host.com.comBSend(48+(cursorTopMargin+1)/10);
			host.com.comBSend(48+(cursorTopMargin+1)%10);
			host.com.comBSend(59);

			if (cursorLeftMargin >= 99)
				host.com.comBSend(48+(cursorLeftMargin+1)/100);
			if (cursorLeftMargin >= 9)
				host.com.comBSend(48+(cursorLeftMargin+1)/10%10);
			host.com.comBSend(48+(cursorLeftMargin+1)%10);
			host.com.comBSend(82); 
			setwrusnp();
		}

		/// <summary>
		/// Carriage return: ignored for input keys in vip mode 2. captureOnCR 1 echoes CR LF here
		/// and 2 echoes CR alone; with vipAddLFs a line feed follows.
		/// </summary>
		private void chkccl() 
        {
			if (isInputKey() && getVipMode() == 2) return;
			cursorLeftMargin = 0;
			int lpf = host.config.emu.captureOnCR;
			switch (lpf)
			{
				case 1: 
					sendecho3();
					break;

				case 2: 
					sendecho2(13);
					break;
			}
			if (host.config.emu.vipAddLFs)
				chkccd();
		}

		/// <summary>
		/// Cursor left n times (ESC [ n D). It wraps to the end of the row above and from scrollTop
		/// round to scrollBottom. For an input key in vip mode 2 it stops before stepping off a
		/// cell with the 32768 bit.
		/// </summary>
		private void chkdbs() 
        {
			collectParams(1);
			for (int nDBS = 1 ; nDBS <= paramValues[0] ; nDBS++)
			{
				if (isInputKey() && getVipMode() == 2 && (charTangMap[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin] & 32768) != 0) return;
				cursorLeftMargin--;
				if (cursorLeftMargin < 0)
				{
					cursorLeftMargin=host.screen.logicalXLast;
					cursorTopMargin--;
					if (cursorTopMargin < scrollTop) cursorTopMargin = scrollBottom;
				}
			}
		}

		/// <summary>
		/// Cursor down n times, wrapping from scrollBottom to scrollTop. In vip mode 2 an input key
		/// stops before a row whose cell in this column lacks the 16384 bit.
		/// </summary>
		private void chkcud()
		{
			collectParams(1);
			for (int n = 1; n <= paramValues[0]; n++)
			{
				int row;
				if (cursorTopMargin >= scrollBottom)
					row = scrollTop;
				else
					row = cursorTopMargin + 1;
				if (isInputKey() && getVipMode() == 2 && (charTangMap[row*Screen.LOGICALXMAX+cursorLeftMargin] & 16384) == 0) return;
				cursorTopMargin = row;
			}
		}

		/// <summary>
		/// Cursor right n times, wrapping to the next row and from the region end to its start. In
		/// vip mode 2 an input key stops before entering a cell with the 32768 bit.
		/// </summary>
		private void chkcuf()
		{
			collectParams(1);
			for (int n = 1; n <= paramValues[0]; n++)
			{
				int col = cursorLeftMargin + 1;
				int row = cursorTopMargin;
				if (col > host.screen.logicalXLast)
				{
					col = 0;
					row++;
					if (row > scrollBottom) row = scrollTop;
				}
				if (isInputKey() && getVipMode() == 2 && (charTangMap[row*Screen.LOGICALXMAX+col] & 32768) != 0) return;
				cursorLeftMargin = col;
				cursorTopMargin = row;
			}
		}

		/// <summary>
		/// Homes to column 0 of scrollTop. For an input key in vip mode 2 it then moves on to the
		/// first cell with the 16384 bit, unless home already has that bit.
		/// </summary>
		private void chkhome()
		{
			cursorLeftMargin = 0;
			cursorTopMargin = scrollTop;
			if (!isInputKey()) return;
			if (getVipMode() != 2) return;
			if ((charTangMap[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin] & 16384) != 0) return;
			findUXNP();
		}

		/// <summary>
		/// Cursor up n times, wrapping from scrollTop to scrollBottom, with the same 16384 check as
		/// chkcud.
		/// </summary>
		private void chkcuu()
		{
			collectParams(1);
			for (int n = 1; n <= paramValues[0]; n++)
			{
				int row;
				if (cursorTopMargin == scrollTop)
					row = scrollBottom;
				else
					row = cursorTopMargin - 1;
				if (isInputKey() && getVipMode() == 2 && (charTangMap[row*Screen.LOGICALXMAX+cursorLeftMargin] & 16384) == 0) return;
				cursorTopMargin = row;
			}
		}

		private void sendStr(string s)
		{
			host.com.comSendStr(s);
		}

		private void sendTermId()
		{
			sendStr(StringTable.GetString2(59146));
		}

		private void sendTermVersion()
		{
			sendStr(StringTable.GetString2(59175));
		}

		/// <summary>
		/// Answers ESC Z or ESC [ c. In the '?' form the parameter picks the reply: none gives the
		/// full set, 0 the id, 1 the version, and 2 sends no text. Without '?' it sends ESC [ 2 5
		/// c. Both forms end with the terminator.
		/// </summary>
		private void chkda()
		{
			if (isVt100)
			{
				switch (paramValues[0])
				{
					case -1:
						sendStr(StringTable.GetString2(59237));
						sendStr(StringTable.GetString2(59268));
						sendStr(StringTable.GetString2(59297));
						sendStr(StringTable.GetString2(59328));
						sendStr(StringTable.GetString2(59375));
						sendStr(StringTable.GetString2(59380));
						sendTermId();
						host.com.comBSend(59);
						sendTermVersion();
						sendStr(StringTable.GetString2(59395));
						break;

					case 0:
						sendStr(StringTable.GetString2(59400));
						sendTermId();
						sendStr(StringTable.GetString2(59395));
						break;

					case 1:
						sendStr(StringTable.GetString2(59409));
						sendTermVersion();
						sendStr(StringTable.GetString2(59395));
						break;

					case 2:
						break;
				}
				setwrusnp();
			}
			else
			{
				host.com.comBSend(27); host.com.comBSend(91); host.com.comBSend(50); host.com.comBSend(53); host.com.comBSend(99);
			}
			setwrusnp();
		}

		/// <summary>
		/// Marks the cursor cell with the 32768 bit plus the given bits from 8192|16384. The same
		/// two bits are then replaced in each following cell up to the next marked cell or the end
		/// of the region.
		/// </summary>
		private void setFieldAttr(int bits)
		{
			if (cursorLeftMargin > host.screen.logicalXLast) return;
			int idx = cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin;
			charTangMap[idx] = (charTangMap[idx] & ~24576) | (bits | 32768);
			host.screen.atrMapChange();
			int col = cursorLeftMargin, row = cursorTopMargin;
			while (true)
			{
				col++;
				if (col > host.screen.logicalXLast)
				{
					col = 0;
					row++;
					if (row > scrollBottom) return;
				}
				if ((charTangMap[row*Screen.LOGICALXMAX+col] & 32768) != 0) return;
				int v = charTangMap[row*Screen.LOGICALXMAX+col];
				// The OR followed by XOR clears bits 8192 and 16384 whatever they were, so the new
				// bits replace them.
				v |= 24576;
				v ^= 24576;
				charTangMap[row*Screen.LOGICALXMAX+col] = v | bits;
			}
		}

		/// <summary>
		/// ESC [ n o: 0 sets both field bits, 1 sets neither, 2 sets only 8192.
		/// </summary>
		private void chkfpa()
		{
			collectParams(0);
			switch (paramValues[0])
			{
				case 0: setFieldAttr(24576); break;
				case 1: setFieldAttr(0); break;
				case 2: setFieldAttr(8192); break;
			}
		}

		/// <summary>
		/// Deletes n characters at the cursor by shifting the rest of the row left and blanking the
		/// cells freed at its end. Example: 80 columns, cursor at 10, n=3: columns 13..79 move to
		/// 10..76 and 77..79 are blanked. In vip mode 2 it only acts on a cell with the 16384 bit,
		/// for an input key.
		/// </summary>
		private void chkudl()
		{
			if (cursorLeftMargin >= host.screen.logicalXSize) return;
			if (getVipMode() == 2)
			{
				if (!isInputKey()) return;
				if ((charTangMap[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin] & 16384) == 0) return;
			}
			collectParams(1);
			int n = paramValues[0];
			int lim = host.screen.logicalXSize;
			if (getVipMode() == 2)
			{
				int ucol = cursorLeftMargin, urow = cursorTopMargin;
				// In vip mode 2 the shift stops at the next marked cell when that cell is on the
				// same row, so text after it is not pulled left.
				if (inputXNP() && cursorTopMargin == urow) lim = cursorLeftMargin;
				cursorLeftMargin = ucol;
				cursorTopMargin = urow;
			}
			int avail = lim - cursorLeftMargin;
			if (n > avail) n = avail;
			int keep = avail - n;
			host.screen.moveFromScreen(cursorTopMargin, 0, lineBuffer, attrBuffer, 0, host.screen.logicalXSize);
			if (keep > 0)
			{
				Array.Copy(lineBuffer, cursorLeftMargin + n, lineBuffer, cursorLeftMargin, keep);
				Array.Copy(attrBuffer, cursorLeftMargin + n, attrBuffer, cursorLeftMargin, keep);
			}
			Array.Copy(host.screen.blankLineC, 0, lineBuffer, cursorLeftMargin + keep, avail - keep);
			Array.Copy(host.screen.blankLineA, 0, attrBuffer, cursorLeftMargin + keep, avail - keep);
			host.screen.moveToScreen(lineBuffer, attrBuffer, 0, cursorTopMargin, 0, host.screen.logicalXSize);
		}

		/// <summary>
		/// Runs an ESC P ... ESC \ string. '0' or '1' followed by 'r' or 's' go to handlers whose
		/// bodies are empty; 'Y' goes to chksubs. Bodies shorter than two bytes are ignored.
		/// </summary>
		private void sscmd()
		{
			cursorRow = NORMAL;
			if (msiPtr < 2) return;
			switch (msi[0])
			{
				case 48:
				case 49:
					switch (msi[1])
					{
						case 114:
							plx72();
							break;

						case 115:
							plx73();
							break;
					}
					break;

				case 89:
					chksubs();
					break;
			}
		}

		/// <summary>
		/// Deletes n lines at the cursor: the screen scrolls up from the cursor row to the bottom.
		/// Both cell maps are shifted by the same rows, and the n rows freed at the bottom are
		/// zeroed. It does nothing in vip mode 2 or when csrCheckProtect() is true.
		/// </summary>
		private void chkdl()
		{
			if (csrCheckProtect() || getVipMode() == 2) return;
			collectParams(1);
			int n;
			int avail = host.screen.logicalYSize - cursorTopMargin;
			if (avail > 0 && cursorTopMargin >= 0)
			{
				if (paramValues[0] < avail)
					n = paramValues[0];
				else
					n = avail;
				host.screen.scrollScreenUp(cursorTopMargin, host.screen.logicalYLast, n);
				if (avail > n)
				{
					// Moves the rows below the deleted ones up in the maps so that flags stay with
					// their text.
					Array.Copy(charTangMap, (cursorTopMargin + n) * Screen.LOGICALXMAX, charTangMap, cursorTopMargin * Screen.LOGICALXMAX, (avail - n) * Screen.LOGICALXMAX);
					Array.Copy(attData, (cursorTopMargin + n) * Screen.LOGICALXMAX, attData, cursorTopMargin * Screen.LOGICALXMAX, (avail - n) * Screen.LOGICALXMAX);
				}
				host.screen.atrMapChange();
				int start = (host.screen.logicalYSize - n) * Screen.LOGICALXMAX;
				for (int i = 0; i < n * Screen.LOGICALXMAX; i++)
				{
					charTangMap[start + i] = 0;
					attData[start + i] = 0;
				}
			}
		}

		private void lockKeyboard()
		{
			setKeybLocked(true);
		}

		private void sendStatusOk()
		{
			host.com.comBSend(27); host.com.comBSend(91); host.com.comBSend(48); host.com.comBSend(110);
			setwrusnp();
		}

		/// <summary>
		/// ESC [ n n: 5 answers ESC [ 0 n, 6 sends the position report, and -1..2 send the mode
		/// report only in the '?' form.
		/// </summary>
		private void chkdsr()
		{
			switch (paramValues[0])
			{
				case -1:
				case 0:
				case 1:
				case 2:
					if (isVt100)
						sendReport();
					break;

				case 5:
					sendStatusOk();
					break;

				case 6:
					chkhdl();
					break;
			}
		}

		/// <summary>
		/// Erases within the field around the cursor. The field runs from the marked cell at or
		/// before the cursor to the cell before the next mark, or to the region end. Parameter 0
		/// erases from the cursor to the end, 1 from the start to the cursor, 2 the whole field.
		/// Only screen text is blanked, and the cursor is put back.
		/// </summary>
		private void chkef()
		{
			if (cursorLeftMargin > host.screen.logicalXLast) return;
			if (isInputKey() && (charTangMap[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin] & 16384) == 0) return;
			collectParams(0);
			int ucol = cursorLeftMargin, urow = cursorTopMargin;
			if ((charTangMap[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin] & 32768) == 0)
				backXNP();
			int scol = cursorLeftMargin, srow = cursorTopMargin;
			if (!inputXNP())
			{
				cursorLeftMargin = host.screen.logicalXSize;
				cursorTopMargin = scrollBottom;
			}
			// Steps back from the next mark, or from the end-of-region position, to the last cell
			// inside the field.
			crxdec();
			int ecol = cursorLeftMargin, erow = cursorTopMargin;
			switch (paramValues[0])
			{
				case 0:
					scol = ucol;
					srow = urow;
					break;

				case 1:
					ecol = ucol;
					erow = urow;
					break;
			}
			cursorLeftMargin = scol;
			cursorTopMargin = srow;
			do
			{
				host.screen.blanksToScreen(cursorTopMargin, cursorLeftMargin, 1);
			} while ((cursorLeftMargin != ecol || cursorTopMargin != erow) && crxinc());
			cursorLeftMargin = ucol;
			cursorTopMargin = urow;
		}

		/// <summary>
		/// ESC [ n J over the scroll region: 0 clears from the cursor to the end, 1 from the start
		/// to the cursor. Mode 2 also resets attrMode to 0 before clearing, then homes.
		/// </summary>
		private void chked()
		{
			collectParams(0);
			switch (paramValues[0])
			{
				case 0:
					plx76(cursorLeftMargin, cursorTopMargin, host.screen.logicalXLast, scrollBottom);
					break;

				case 1:
					plx76(0, scrollTop, cursorLeftMargin, cursorTopMargin);
					break;

				case 2:
					attrMode = 0;
					plx76(0, scrollTop, host.screen.logicalXLast, scrollBottom);
					chkhome();
					break;
			}
		}

		/// <summary>
		/// Completes what chkldm armed by switching to vip mode 2.
		/// </summary>
		private void chkrdm()
		{
			if (formsPending)
			{
				formsPending = false;
				setVipMode(2);
			}
		}

		/// <summary>
		/// ESC [ n K on the cursor row: 0 clears to the end of the row, 1 from the start to the
		/// cursor, 2 the whole row.
		/// </summary>
		private void chkel()
		{
			collectParams(0);
			switch (paramValues[0])
			{
				case 0:
					plx76(cursorLeftMargin, cursorTopMargin, host.screen.logicalXLast, cursorTopMargin);
					break;

				case 1:
					plx76(0, cursorTopMargin, cursorLeftMargin, cursorTopMargin);
					break;

				case 2:
					plx76(0, cursorTopMargin, host.screen.logicalXLast, cursorTopMargin);
					break;
			}
		}

		private void unlockKeyboard()
		{
			setKeybLocked(false);
		}

		private void plx73()
		{
		}

		/// <summary>
		/// Form feed clears the scroll region only when roll mode is off; the row is set to 0 and
		/// the column is left unchanged.
		/// </summary>
		private void chkff()
		{
			if (!isRollMode())
			{
				cursorTopMargin = 0;
				plx76(0, scrollTop, host.screen.logicalXLast, scrollBottom);
			}
		}

		private void chktab()
		{
			frknp();
		}

		/// <summary>
		/// ESC H sets a tab stop at the cursor: a per-cell flag (256) in tab-stop mode, otherwise a
		/// column stop. A column past the last one reports an invalid command.
		/// </summary>
		private void chkhts()
		{
			if (cursorLeftMargin > host.screen.logicalXLast)
				host.status.setInvalidCommand();
			else if (tabStopMode)
			{
				charTangMap[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin] |= 256;
				host.screen.atrMapChange();
			}
			else
				tabStops[cursorLeftMargin] = true;
		}

		/// <summary>
		/// ESC [ row ; col f, 1-based, with missing values taken as 1. Example: ESC [ 5 ; 12 f puts
		/// the cursor at row 4, column 11. The row is clamped into the scroll region.
		/// </summary>
		private void chkcup()
		{
			collectParams(1);
			int col;
			int row = paramValues[0] - 1;
			col = paramValues[1] - 1;
			// The column may equal logicalXSize, the pending-wrap position that putChar handles
			// before writing.
			if (col > host.screen.logicalXSize) col = host.screen.logicalXSize;
			if (col < 0) col = 0;
			if (row < scrollTop) row = scrollTop;
			if (row > scrollBottom) row = scrollBottom;
			cursorLeftMargin = col;
			cursorTopMargin = row;
		}

		/// <summary>
		/// Inserts n lines at the cursor by scrolling the screen down from the cursor row, capped
		/// at the rows remaining. It does nothing in vip mode 2 or when csrCheckProtect() is true.
		/// </summary>
		private void chkil()
		{
			if (csrCheckProtect() || getVipMode() == 2) return;
			collectParams(1);
			int n = host.screen.logicalYSize - cursorTopMargin;
			if (paramValues[0] < n) n = paramValues[0];
			if (n > 0 && cursorTopMargin >= 0)
				host.screen.scrollScreenDown(cursorTopMargin, host.screen.logicalYLast, n);
		}

		/// <summary>
		/// Line feed: moves down, or at scrollBottom calls chknp. captureOnCR 0 echoes CR LF here
		/// and 2 echoes LF alone, which pairs with chkccl.
		/// </summary>
		private void chkccd() 
        {
			if (isInputKey() && getVipMode() == 2) return;
			if (cursorTopMargin < scrollBottom) {cursorTopMargin++;}
				else chknp();
			if (csrCheckProtect()) return;
			int c = host.config.emu.captureOnCR;
			switch (c)
			{
				case 0: sendecho3(); break;
				case 2: sendecho2(10); break;
			}
		}

		/// <summary>
		/// New line, used by ESC E and by auto-wrap: column 0 and next row, or chknp at the bottom.
		/// CR LF is echoed only when atnew is set and csrCheckProtect() is false.
		/// </summary>
		private void chkfpb(bool atnew)
        {
			if (isInputKey() && getVipMode() == 2) return;
			cursorLeftMargin = 0;
			if (cursorTopMargin < scrollBottom) 
                cursorTopMargin++;
			else 
                chknp();
            if (csrCheckProtect()==false && atnew)
                sendecho3();
        }

		/// <summary>
		/// ESC [ n i when no input key is active: 0 prints the screen, 5 sends later host bytes to
		/// printChar until a matching escape arrives.
		/// </summary>
		private void chkicm()
		{
			collectParams(0);
			switch (paramValues[0])
			{
				case 0:
					printScreen(false);
					break;

				case 5:
					setPrintFromHost(true);
					printTail = false;
					break;
			}
		}

		/// <summary>
		/// Collects msi bytes from parsePtr into currToken up to the next ';' and leaves parsePtr
		/// just past it. With no ';' left, parsePtr ends past msiPtr, so the loop in chksubs stops.
		/// </summary>
		private void nextToken()
		{
			currToken = string.Empty;
			for (int i = parsePtr; i <= msiPtr; i++)
			{
				if (msi[i] == 59)
				{
					parsePtr = i + 1;
					return;
				}
				currToken += (char)msi[i];
			}
			parsePtr = msiPtr + 1;
		}

		/// <summary>
		/// Splits the 'Y' string body from index 2 into ';' tokens and sets the host option on or
		/// off by prefix match.
		/// </summary>
		private void chksubs()
		{
			parsePtr = 2;
			while (parsePtr < msiPtr)
			{
				nextToken();
				if (currToken.StartsWith(StringTable.GetString2(59418)))
					setHostOption(true);
				else if (currToken.StartsWith(StringTable.GetString2(59429)))
					setHostOption(false);
			}
		}

		/// <summary>
		/// ESC [ x p makes the last byte of value 64 or less in that sequence the new reply
		/// terminator.
		/// </summary>
		private void setEnqChar()
		{
			sendEnq = llat;
		}

		private void chkesu()
		{
		}

		private void plx72()
		{
		}

		/// <summary>
		/// Runs an ESC R ... ESC \ string by its first byte: "11" soft-resets the forms state, '4'
		/// and '5' arm and enter forms mode, '6' positions on a marked cell.
		/// </summary>
		private void ssop()
		{
			cursorRow = NORMAL;
			if (msiPtr < 1) return;
			switch (msi[0])
			{
				case 49:
					if (msiPtr < 2) 
						return;
					if (msi[1] == 49) 
						doSoftReset();
					break;

				case 52:
					chkldm();
					break;

				case 53:
					chkrdm();
					break;

				case 54:
					chkssm();
					break;
			}
		}

		/// <summary>
		/// Resets the parser first, so every replayed byte is handled as plain text in state
		/// NORMAL.
		/// </summary>
		private void chkrep()
		{
			cursorRow = NORMAL;
			collectParams(1);
			for (int i = 1; i <= paramValues[0]; i++)
				receiveChar(lastPrinted);
		}

		/// <summary>
		/// Returns the modes to their defaults and the scroll region to the full screen without
		/// clearing any content.
		/// </summary>
		private void softReset()
		{
			setInsertMode(false);
			autoWrapMode = true;
			setKeybLocked(false);
			attsOnBits = attsOffBits = 0;
			bumpTerminal(false);
			originMode = false;
			appKeypad = false;
			setGrMode(false);
			scrollTop = 0;
			scrollBottom = host.screen.logicalYLast;
			cursorRow = NORMAL;
		}

		/// <summary>
		/// Re-creates the screen only when the row count changes; the request is ignored at
		/// LOGICALYMAX or more. After any accepted request the terminal is soft-reset, the screen
		/// cleared and the cursor homed.
		/// </summary>
		private void resizeScreen(int rows)
		{
			if (rows >= Screen.LOGICALYMAX) return;
			if (rows != host.screen.logicalYSize)
			{
				host.screen.init(rows, host.screen.logicalXSize);
				host.recalcPanel();
			}
			softReset();
			plx76(0, scrollTop, host.screen.logicalXLast, scrollBottom);
			cursorLeftMargin = cursorTopMargin = 0;
		}

		/// <summary>
		/// Full reset of modes, the terminator byte, tabs and screen size. Sent by the host as ESC
		/// c, ESC [ 997 x, or ESC [ ? 13 h.
		/// </summary>
		internal override void resetTerminal()
		{
			shiftOut = false;
			statusReportMode = false;
			sendEnq = llat = 23;
			lastPrinted = 0;
			tabStopMode = false;
			privateMode12 = false;
			formsPending = false;
			formsMode = false;
			attrMode = 2;
			// The screen is set to 24 rows first, so resizeScreen only soft-resets, clears and
			// homes.
			host.screen.init(24, host.config.emu.initColumns);
			resizeScreen(24);
			setHostOption(false);
			setEchoPlex(host.config.emu.dkuInitEcho);
			setRollMode(host.config.emu.dkuInitRoll);
			for (int i = 0; i < tabStops.Length; i++)
				tabStops[i] = false;
			host.status.clearHostStatus();
			savedCursorCol = 0;
			savedCursorRow = host.screen.logicalYLast;
			if (cursorTopMargin > savedCursorRow) cursorTopMargin = savedCursorRow;
			cursorRow = NORMAL;
		}

		/// <summary>
		/// Leaves vip mode 1 active and clears every flag bit above the low 11 attribute bits in
		/// all cells, which removes field marks and per-cell tab stops.
		/// </summary>
		private void doSoftReset()
		{
			setVipMode(1);
			formsPending = false;
			for (int row = 0; row <= host.screen.logicalYLast; row++)
				for (int col = 0; col <= host.screen.logicalXLast; col++)
					charTangMap[row*Screen.LOGICALXMAX+col] &= 2047;
			host.screen.atrMapChange();
		}

		/// <summary>
		/// Resets the modes listed in every parameter. Without '?', 4 ends insert, 5 ends status
		/// reports, 12 turns echoplex on, 13 ends roll mode, 14 sets vip mode 0 and 18 ends
		/// tab-stop mode. With '?', 12, 13 and 14 act on the options kept here.
		/// </summary>
		private void chkrm()
		{
			for (int i = 0; i < paramCount; i++)
			{
				switch (paramValues[i])
				{
					case 4:
						if (!isVt100) setInsertMode(false);
						break;

					case 5:
						if (!isVt100) statusReportMode = false;
						break;

					case 12:
						if (!isVt100) setEchoPlex(true);
						else privateMode12 = false;
						break;

					case 13:
						if (isVt100) setVtOption(1);
						else setRollMode(false);
						break;

					case 14:
						if (isVt100)
						{
							if (formsMode)
							{
								formsMode = false;
								attrMode = 2;
								plx76(0, scrollTop, host.screen.logicalXLast, scrollBottom);
								chkhome();
							}
						}
						else
							setVipMode(0);
						break;

					case 18:
						if (!isVt100) tabStopMode = false;
						break;
				}
			}
		}

		/// <summary>
		/// ESC [ ... v looks only at the last parameter: 1 runs chkcnp, 98 runs chkdnp.
		/// </summary>
		private void chkssv()
		{
			collectParams(1);
			switch (paramValues[paramCount - 1])
			{
				case 1:
					chkcnp();
					break;

				case 98:
					chkdnp();
					break;
			}
		}

		/// <summary>
		/// Handles ESC [ ... m. In forms mode it builds the pending per-character attributes for
		/// putChar. Otherwise it marks the cursor cell as the start of a run and lets ssetpc spread
		/// the new bits. Colours 30-37 and 40-47 fill bits 0-2 and 12-14.
		/// </summary>
		private void chksgr(bool charMode)
		{
			collectParams(0);
			int i, b;
			if (charMode)
			{
				if (attrMode == 2) return;
				attrMode = 1;
				attsOnBits = attsOffBits = 0;
				for (i = 0; i < paramCount; i++)
				{
					switch (paramValues[i])
					{
						// Parameter 0 clears the on-bits and sets every off-bit, so the next
						// putChar drops all earlier attributes.
						case 0: attsOnBits = 0; attsOffBits = 4095; break;
						case 2: attsOnBits |= 8; break;
						case 4: attsOnBits |= 128; break;
						case 5:
						case 6: attsOnBits |= 16; break;
						case 7: attsOnBits |= 64; break;
						case 8: attsOnBits |= 32; break;
						case 14: attsOffBits = dummyChar; break;
						case 22: attsOffBits |= 8; break;
						case 24: attsOffBits |= 128; break;
						case 25:
						case 26: attsOffBits |= 16; break;
						case 27: attsOffBits |= 64; break;
						case 28: attsOffBits |= 32; break;
						case 30: attsOnBits &= 65528; break;
						case 31: attsOnBits = (attsOnBits & 65528) | 4; break;
						case 32: attsOnBits = (attsOnBits & 65528) | 2; break;
						case 33: attsOnBits = (attsOnBits & 65528) | 6; break;
						case 34: attsOnBits = (attsOnBits & 65528) | 1; break;
						case 35: attsOnBits = (attsOnBits & 65528) | 5; break;
						case 36: attsOnBits = (attsOnBits & 65528) | 3; break;
						case 37: attsOnBits = (attsOnBits & 65528) | 7; break;
						case 39: attsOnBits = (attsOnBits & 65528) | (host.config.screen.scrColor & 7); break;
						case 40: attsOnBits &= 36863; break;
						case 41: attsOnBits = (attsOnBits & 36863) | 16384; break;
						case 42: attsOnBits = (attsOnBits & 36863) | 8192; break;
						case 43: attsOnBits = (attsOnBits & 36863) | 24576; break;
						case 44: attsOnBits = (attsOnBits & 36863) | 4096; break;
						case 45: attsOnBits = (attsOnBits & 36863) | 20480; break;
						case 46: attsOnBits = (attsOnBits & 36863) | wideSpace; break;
						case 47: attsOnBits = (attsOnBits & 36863) | 28672; break;
						case 49: attsOnBits = (attsOnBits & 36863) | ((host.config.screen.scrColor << 8) & 28672); break;
					}
				}
				if (attsOnBits != 0 || attsOffBits != 0)
				{
					if (attsOffBits != dummyChar)
						attsOffBits ^= dummyChar;
				}
			}
			else
			{
				if (attrMode == 1) return;
				attrMode = 2;
				b = 0;
				for (i = 0; i < paramCount; i++)
				{
					switch (paramValues[i])
					{
						case 0: b = 0; break;
						case 2: b |= 8; break;
						case 4: b |= 128; break;
						case 5: b |= 16; break;
						case 7: b |= 64; break;
						case 8: b |= 32; break;
						case 31: b |= 4; break;
						case 32: b |= 2; break;
						case 33: b |= 6; break;
						case 34: b |= 1; break;
						case 35: b |= 5; break;
						case 36: b |= 3; break;
						case 37: b |= 7; break;
					}
				}
				// Sets the run-start mark in attData so that the ssetpc of the next run stops
				// here.
				attData[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin] |= 32768;
				charTangMap[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin] = (charTangMap[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin] & 63488) | b;
				ssetpc();
			}
		}

		private void chksi()
		{
			setGrMode(false);
		}

		/// <summary>
		/// Sets the modes listed in every parameter, the counterpart of chkrm. Turning on roll mode
		/// also drops every per-cell tab flag; '? 14' enters forms mode with a cleared screen and
		/// attrMode 0.
		/// </summary>
		private void chksm()
		{
			for (int i = 0; i < paramCount; i++)
			{
				switch (paramValues[i])
				{
					case 4:
						if (!isVt100) setInsertMode(true);
						break;

					case 5:
						if (!isVt100) statusReportMode = true;
						break;

					case 12:
						if (!isVt100) setEchoPlex(false);
						else privateMode12 = true;
						break;

					case 13:
						if (isVt100)
							resetTerminal();
						else
						{
							setRollMode(true);
							for (int row = 0; row <= host.screen.logicalYSize; row++)
								for (int col = 0; col <= Screen.LOGICALXMAX; col++)
									charTangMap[row*Screen.LOGICALXMAX+col] &= ~256;
							host.screen.atrMapChange();
						}
						break;

					case 14:
						if (isVt100)
						{
							if (!formsMode)
							{
								formsMode = true;
								attrMode = 0;
								plx76(0, scrollTop, host.screen.logicalXLast, scrollBottom);
								chkhome();
							}
						}
						else
							setVipMode(1);
						break;

					case 18:
						if (!isVt100) tabStopMode = true;
						break;
				}
			}
		}

		private void chkso()
		{
			setGrMode(true);
		}

		private void chkess()
		{
			setwrusnp();
		}

		/// <summary>
		/// Builds the mode part of the status report from table strings for each active mode, then
		/// drops the first character of the result before sending it.
		/// </summary>
		private void sendModes()
		{
			string s = string.Empty;
			if (isInsertMode()) s += StringTable.GetString2(59440);
			if (statusReportMode) s += StringTable.GetString2(59445);
			if (isRollMode()) s += StringTable.GetString2(59450);
			if (getVipMode() != 0) s += StringTable.GetString2(59455);
			if (tabStopMode) s += StringTable.GetString2(59460);
			if (!isEchoPlex()) s += StringTable.GetString2(59467);
			if (isLocalMode()) s += StringTable.GetString2(59474);
			if (privateMode12) s += StringTable.GetString2(59479);
			s += StringTable.GetString2(59484);
			if (formsMode) s += StringTable.GetString2(59489);
			s = s.Substring(1);
			sendStr(s);
		}

		private void sendReport1()
		{
			sendStr(StringTable.GetString2(59494));
		}

		private void sendReport2()
		{
			sendStr(StringTable.GetString2(59501));
		}

		private void sendReport3()
		{
			sendStr(StringTable.GetString2(59512));
		}

		/// <summary>
		/// Sends a status report: a table prefix, the parameter digit if one was given, 'p', the
		/// selected sections, a table suffix and the terminator. With no parameter, all four
		/// sections are sent, separated by ';'. Parameter 2 sends only the terminator.
		/// </summary>
		private void sendReport()
		{
			if (paramValues[0] == 2)
			{
				setwrusnp();
				return;
			}
			sendStr(StringTable.GetString2(59532));
			if (paramValues[0] >= 0)
				host.com.comBSend(paramValues[0] + 48);
			host.com.comBSend(112);
			switch (paramValues[0])
			{
				case -1:
					sendModes();
					host.com.comBSend(59);
					sendReport1();
					host.com.comBSend(59);
					sendReport2();
					host.com.comBSend(59);
					sendReport3();
					break;

				case 0:
					sendReport2();
					break;

				case 1:
					sendReport3();
					break;
			}
			sendStr(StringTable.GetString2(59395));
			setwrusnp();
		}

		private void chkssp()
		{
			if (formsMode)
				chksgr(false);
		}

		/// <summary>
		/// ESC [ n g: 3 clears all column stops and per-cell flags, 0 clears the stops at the
		/// cursor, 2 clears the per-cell flags of the cursor row.
		/// </summary>
		private void chktbc()
		{
			collectParams(0);
			if (paramValues[0] == 3)
			{
				for (int i = 0; i < tabStops.Length; i++)
					tabStops[i] = false;
				for (int row = 0; row <= host.screen.logicalYSize; row++)
					for (int col = 0; col <= Screen.LOGICALXMAX; col++)
						charTangMap[row*Screen.LOGICALXMAX+col] &= ~256;
			}
			else if (paramValues[0] == 0 && cursorLeftMargin <= host.screen.logicalXLast)
			{
				tabStops[cursorLeftMargin] = false;
				charTangMap[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin] &= ~256;
			}
			else if (paramValues[0] == 2)
			{
				for (int col = 0; col <= host.screen.logicalXLast; col++)
					charTangMap[cursorTopMargin*Screen.LOGICALXMAX+col] &= ~256;
			}
			host.screen.atrMapChange();
		}

		/// <summary>
		/// Transmits input. Outside forms it sends only the terminator. In vip mode 2 it walks
		/// every marked cell from home and sends the text of each field whose start has the 8192
		/// bit, up to the next mark, through spcom. The cursor is then put back.
		/// </summary>
		private void chkict()
        {
			// Forgets any earlier SO, so the first graphic character sent starts with a fresh SO;
			// the closing setShiftIn leaves the host in shift-in state.
			shiftOut = false;
			int vcrc = getVipMode();
			if (vcrc == 0)
            {
				setwrusnp();
			}
			else if (vcrc == 2)
            {
				int ucol = cursorLeftMargin;
				int urow = cursorTopMargin;
				cursorLeftMargin = 0;
				cursorTopMargin = 0;
				bool f7 = false, sq = false;
				// If home is not marked the scan starts at the first mark; with no marks at all
				// nothing is sent except the terminator.
				if ((charTangMap[0] & 32768) == 0) 
				{
					if (!inputXNP()) 
                        sq = true;
				}
				while (sq == false)
                {
					if ((charTangMap[cursorTopMargin * Screen.LOGICALXMAX + cursorLeftMargin] & 8192) != 0)
                    {
						// Byte 31 goes before every transmitted field except one found on the
						// first pass through the loop.
						if (f7) { host.com.comBSend(31); }
						bool s = false;
						do
						{
							int c = host.screen.moveCharFromScreen(cursorTopMargin, cursorLeftMargin);
							spcom(c);
							if (crxinc() == false) { sq = true; s=true; } else
								if ((charTangMap[cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin] & 32768) != 0) s = true;
						} while (s == false);
					} else sq = !inputXNP();
					f7 = true;
				}
				setShiftIn();
				setwrusnp();
				cursorLeftMargin = ucol; 
				cursorTopMargin = urow;
			}
		}

		/// <summary>
		/// Checks an escape collected while printing. If it already contains s, printing from the
		/// host ends and the sequence is swallowed. Otherwise it returns true while printEscape is
		/// still a prefix or part of ESC [ + s (or CSI + s), so more bytes are collected.
		/// </summary>
		private bool printEscMatch(string s)
		{
			int i = printEscape.IndexOf(s);
			if (i >= 0)
			{
				setPrintFromHost(false);
				cursorRow = NORMAL;
				return true;
			}
			string full;
			if (printEscape[0] == 155)
				full = '\u009B' + s;
			else
				full = "\u001B[" + s;
			i = full.IndexOf(printEscape);
			return i >= 0;
		}

		/// <summary>
		/// Maps the byte after 25 through c1Map when it is 32..127; other bytes pass through
		/// unchanged.
		/// </summary>
		private int mapC1(int c)
		{
			if (c >= 32 && c <= 127)
				return DkuEmulator.c1Map[c - 32];
			return c;
		}

		/// <summary>
		/// Combines a base character with accent 1..7 through accentIndex and accentTable.
		/// Out-of-range accents or bytes return the byte unchanged; a base with accentIndex 0
		/// yields 0, which ssetup ignores.
		/// </summary>
		private int mapAccent(int c, int accent)
		{
			if (accent < 1 || accent > 7 || c < 32 || c > 121)
				return c;
			c = DkuEmulator.accentIndex[c - 32];
			if (c == 0)
				return c;
			return DkuEmulator.accentTable[c - 1][accent - 1];
		}

		/// <summary>
		/// Printer path while printing from the host. ESC or CSI starts collecting; each later byte
		/// is tested against three table sequences. On a mismatch the bytes held so far are printed
		/// raw and the last byte is run through again from NORMAL.
		/// </summary>
		private void printChar(int c)
		{
			switch (cursorRow)
			{
				case NORMAL:
					if (c == 27 || c == 155)
					{
						cursorRow = ESC1;
						printEscape = string.Empty + (char)c;
						return;
					}
					break;

				case ESC1:
					printEscape += (char)c;
					if (printEscMatch(StringTable.GetString2(59539))) return;
					if (printEscMatch(StringTable.GetString2(59544))) return;
					if (printEscMatch(StringTable.GetString2(59551))) return;
					cursorRow = NORMAL;
					for (int i = 0; i < printEscape.Length - 1; i++)
						print(printEscape[i] & 255, 0);
					printChar(c);
					return;
			}
			int s;
			if (host.config.print.nXlit)
				s = c;
			else
				s = host.config.emu.inpXLP[c];
			print(s, 0);
			cursorRow = NORMAL;
		}

		/// <summary>
		/// Writes one character at the cursor and advances. A column of logicalXSize means a wrap
		/// is pending: it wraps first with auto-wrap on, clamps to the last column with it off, and
		/// is refused in insert mode.
		/// </summary>
		private void putChar(int c)
		{
			if (cursorLeftMargin == host.screen.logicalXSize)
			{
				if (!autoWrapMode)
					cursorLeftMargin = host.screen.logicalXLast;
				else
				{
					if (isInsertMode())
					{
						host.status.setInvalidCommand();
						return;
					}
					chkfpb(host.config.emu.captureWrap);
				}
			}
			if (isInsertMode() && cursorLeftMargin < host.screen.logicalXLast)
			{
				// In insert mode the rest of the row moves right by one cell; the character in the
				// last column drops off.
				host.screen.moveFromScreen(cursorTopMargin, cursorLeftMargin, lineBuffer, attrBuffer, 0, host.screen.logicalXSize - cursorLeftMargin);
				host.screen.moveToScreen(lineBuffer, attrBuffer, 0, cursorTopMargin, cursorLeftMargin + 1, host.screen.logicalXLast - cursorLeftMargin);
			}
			if (attrMode == 1)
			{
				int idx = cursorTopMargin*Screen.LOGICALXMAX+cursorLeftMargin;
				attData[idx] = (attData[idx] & 36863) | (attsOnBits & 28672);
				// Clears the colour bits and any off-bits in the cell, then ORs in the low 12
				// on-bits; bits 12-15 of the cell are kept.
				charTangMap[idx] = (charTangMap[idx] & 65528 & (attsOffBits | 61440)) | (attsOnBits & 4095);
				currentAttr = shiftmap((attData[idx] & 28672) | (charTangMap[idx] & 4095));
				host.screen.moveAttToScreen(currentAttr, cursorTopMargin, cursorLeftMargin);
				host.screen.atrMapChange();
			}
			host.screen.moveCharToScreen(c, cursorTopMargin, cursorLeftMargin);
			cursorLeftMargin++;
			// With vtNo81 the wrap happens right after the last column is written; otherwise it
			// waits for the next character.
			if (cursorLeftMargin >= host.screen.logicalXSize && host.config.emu.vtNo81)
			{
				if (autoWrapMode)
					chkfpb(host.config.emu.captureWrap);
				else
					cursorLeftMargin--;
			}
			sendecho2(c);
		}

		/// <summary>
		/// Handles a byte in state NORMAL. Printable bytes are translated, through queuedUpState in
		/// graphics mode and inpXLP otherwise, then written by putChar. Control bytes run their
		/// handlers, and 25 and 27 switch the parser state.
		/// </summary>
		private void ssetup(int cprn)
        {
			cursorRow = NORMAL;
			if ((cprn >= 32 && cprn <= 126) || (cprn >= 128 && cprn <= 255))
			{
				lastPrinted = cprn;
				if (isGrMode())
				{
					if (cprn >= 32 && cprn <= 47)
					{
						// Example: '%' (37) maps to entry 5, 138; with is7152 set this becomes 26.
						cprn = queuedUpState[cprn - 32];
						if (is7152 && cprn > 127)
							cprn -= 112;
					}
				}
				else
					cprn = host.config.emu.inpXLP[cprn];
				putChar(cprn);
				return;
			}
			switch (cprn)
			{
				case 7:
					chkhdx();
					break;

				case 8:
					chkubs();
					break;

				case 9:
					chktab();
					sendecho2(9);
					break;

				case 10:
					chkccd();
					break;

				case 12:
					chkff();
					break;

				case 13:
					chkccl();
					break;

				case 14:
					chkso();
					break;

				case 15:
					chksi();
					break;

				case 25:
					cursorRow = ESC2;
					return;

				case 27:
					cursorRow = ESC1;
					return;

				case 31:
					nextField();
					break;
			}
		}

		/// <summary>
		/// Handles the byte after ESC. Control bytes are handled as if no ESC had come; any command
		/// other than '[', 'P' and 'R' leaves the parser in NORMAL.
		/// </summary>
		private void sset39(int cprn)
		{
			if (cprn >= 0 && cprn <= 31)
			{
				ssetup(cprn);
				return;
			}
			switch (cprn)
			{
				// Starts a new ESC [ sequence: one parameter slot, all slots unset, the terminator
				// candidate back at 23 and the '?' flag cleared.
				case 91:
					cursorRow = ESCn;
					paramCount = 1;
					llat = 23;
					isVt100 = false;
					for (int i = 0; i < 12; i++)
						paramValues[i] = -1;
					return;

				case 69:
					chkfpb(true);
					break;

				case 72:
					chkhts();
					break;

				case 80:
					msiPtr = 0;
					cursorRow = DESC3;
					return;

				case 82:
					msiPtr = 0;
					cursorRow = DESC2;
					return;

				case 83:
					chkess();
					break;

				case 85:
					chkesu();
					break;

				case 90:
					chkda();
					break;

				case 96:
					lockKeyboard();
					break;

				case 98:
					unlockKeyboard();
					break;

				case 99:
					resetTerminal();
					break;

				case 105:
					chkict();
					break;
			}
			cursorRow = NORMAL;
		}

		/// <summary>
		/// Entry point for every byte from the host. Printing from the host bypasses the parser,
		/// and CAN (24) aborts any sequence.
		/// </summary>
		internal override void receiveChar(int cprn)
		{
			if (printFromHost) { printChar(cprn); return; }
			if (cprn == 24) { lastChar = 0; cursorRow = NORMAL; return; }
			// The counter checks fixed positions after CAN and gives up at the first mismatch; NUL
			// bytes at position 17 are skipped.
			if (lastChar >= 0)
			{
				lastChar++;
				switch (lastChar)
				{
					case 1:
						if (cprn != 66) lastChar = -1;
						break;

					case 2:
					case 3:
						if (cprn != 48) lastChar = -1;
						break;

					case 16:
						if (cprn != 13) lastChar = -1;
						break;

					case 17:
						if (cprn == 0) lastChar--;
						else
							if (cprn != 10 && cprn != 138) lastChar = -1;
						break;
				}

				if (lastChar == 17) lastChar = -1;
			}
			switch (cursorRow)
			{
				case NORMAL:
					ssetup(cprn);
					break;

				case ESC1:
					sset39(cprn);
					break;

				case ESCn:
					// Every byte of value 64 or less is recorded, digits and ';' included, so llat
					// ends as the last such byte before the final letter.
					if (cprn<=64) llat=cprn;
					// Digits build the current parameter in decimal: "12" gives 0*10+1, then
					// 1*10+2. Bytes ':' and '<'..'>' are added the same way, as values 10 and
					// 12..14.
					if ((cprn>=48 && cprn<=58) || (cprn>=60 && cprn<=62))
					{
						if (paramValues[paramCount-1] < 0) paramValues[paramCount-1]=0;
						paramValues[paramCount-1] = paramValues[paramCount-1]*10+cprn-48;
						return;
					}
					// Most control bytes inside a sequence are dropped; ESC, CAN, NUL, 17 and 19
					// are handled and the sequence carries on.
					if (cprn >= 0 && cprn <= 31) {if (cprn == 27 || cprn == 24 || cprn == 0 || cprn == 17 || cprn == 19) ssetup(cprn); return;}
					switch (cprn)
					{
						case 59:
							// Parameters after the twelfth all go into the last slot.
							if (paramCount < 12) paramCount+=1;
							return;

						case 63:
							isVt100=true;
							return;

						case 65:
							chkcuu();
							break;

						case 66:
							chkcud();
							break;

						case 67:
							chkcuf();
							break;

						case 68:
							chkdbs();
							break;

						case 72:
							chkhome();
							break;

						case 73:
							chkubc();
							break;

						case 74:
							chked();
							break;

						case 75:
							chkel();
							break;

						case 76:
							chkil();
							break;

						case 77:
							chkdl();
							break;

						case 78:
							chkef();
							break;

						case 80:
							chkudl();
							break;

						case 90:
							chkubl();
							break;

						case 98:
							chkrep();
							break;

						case 99:
							chkda();
							break;

						case 102:
							chkcup();
							break;

						case 103:
							chktbc();
							break;

						case 104:
							chksm();
							break;

						case 105:
							if (isInputKey())
								chkict();
							else
								chkicm();
							break;

						case 108:
							chkrm();
							break;

						case 109:
							chksgr(formsMode);
							break;

						case 110:
							chkdsr();
							break;

						case 111:
							chkfpa();
							break;

						case 112:
							setEnqChar();
							break;

						case 114:
							chkscr();
							break;

						case 118:
							chkssv();
							break;

						case 120:
							// ESC [ 1nn x with nn from 24 to 99 resizes to nn rows (125 gives 25
							// rows); 997 resets; any other value goes to hostCommand.
							if (paramValues[0] >= 124 && paramValues[0] <= 199) 
								resizeScreen(paramValues[0]-100);
							else
								if (paramValues[0] == 997) 
									resetTerminal();
								else
									hostCommand(paramValues[0]);

							// Returns without forcing NORMAL when the handler has already moved
							// the parser to another state.
							if (cursorRow != ESCn) 
								return;
							break;

						case 126:
							chkssp();
							break;
					}
					cursorRow = NORMAL;
					break;

				case DESC3:
				case DESC2:
					// ESC inside a string body moves to the state that waits for '\'; CAN or SUB
					// (26) abandons the string.
					if (cprn == 27) cursorRow+=1;
					else
					if (cprn == 24 || cprn == 26) cursorRow = NORMAL;
					else
					if (cprn >= 32 && msiPtr < msi.Length) msi[msiPtr++] = cprn;
					break;

				case DESCUPC: 
				case DESC2+1:
					// ESC \ runs the string: sscmd after ESC P, ssop after ESC R.
					if (cprn == 92) 
					{
						if (cursorRow == DESCUPC) sscmd(); else ssop();
					}
					else if (cprn != 27)
					{
                        // Any other byte is handled as the command byte after ESC, so the
                        // collected string is dropped.
                        sset39(cprn);
						return;
					}
					break;

				case DESC1:
					if (cprn != 13) 
						cursorRow = NORMAL; 
                    else 
                        if (cprn != 127) commandText += (char)cprn;
					break;

				// First byte after 25. mapC1 turns it into a character, shown at once, or into an
				// accent code below 15 that waits for the next byte.
				case ESC2:
					cursorRow = NORMAL;
					if (cprn == 27) { cursorRow = ESC1; return; }
					cprn = mapC1(cprn);
					if (cprn>=15)  {ssetup(cprn); return;	}
					cprdefr = cprn;
					cursorRow = ESC4;
					return;

				// Second byte after 25: the base character, combined with the stored accent by
				// mapAccent.
				case ESC4:
					cursorRow = NORMAL;
					if (cprn == 27)
					{ cursorRow = ESC1; return; }
					cprn = mapAccent(cprn, cprdefr);
					ssetup(cprn);
					break;
			}
		}

		/// <summary>
		/// Sends a typed key to the host. Bytes above 127 go as 25 plus one or two spchars bytes,
		/// the same scheme as spcom; Tab sends ESC [ H unless dkuTabSendsHT is set. A CR under auto
		/// line feed also feeds LF to the local parser.
		/// </summary>
		private void chkoei(int cprn)
        {
            if (cprn>127) 
            {
				SendKey(25, false);
				if (host.config.emu.fontIsLatin2)
				{
					SendKey(DkuEmulator.spchars2[cprn], false);
					if ((DkuEmulator.spchars2[cprn]&0x70) == 0x40) SendKey(DkuEmulator.spchars3[cprn], false);
				} else {
					SendKey(DkuEmulator.spchars4[cprn], false);
					if ((DkuEmulator.spchars4[cprn]&0x70) == 0x40) SendKey(DkuEmulator.spchars5[cprn], false);
				}
            }
            else if (cprn == 9 && !host.config.emu.dkuTabSendsHT) 
            { SendKey(27, false); SendKey(91, false); SendKey(72, false); }
            else 
                SendKey(cprn, false);
			if (cprn == 13)
			if (isAutoLF())
				receiveChar(10);
		}

		/// <summary>
		/// Translates the key's low byte through otpXLP before chkoei.
		/// </summary>
		internal override void sendMappedKey(int clptr0)
		{
			chkoei(host.config.emu.otpXLP[clptr0&255]);
		}

		/// <summary>
		/// Codes 20-31 send ESC [ plus one byte from '1' to '&lt;' plus 'u', and 32-43 add a
		/// leading '1' (for example 25 sends ESC [ 6 u, 34 sends ESC [ 1 3 u). They are not sent in
		/// local mode.
		/// </summary>
		internal override void sendFunctionKey(int sdata)
		{
			if ((sdata >= 20 && sdata <= 31) || (sdata >= 32 && sdata <= 43))
			{
				if (isLocalMode()) return;
				host.com.comBSend(27); host.com.comBSend(91);
				switch(sdata)
				{
					case 20: host.com.comBSend(49); break;
					case 21: host.com.comBSend(50); break;
					case 22: host.com.comBSend(51); break;
					case 23: host.com.comBSend(52); break;
					case 24: host.com.comBSend(53); break;
					case 25: host.com.comBSend(54); break;
					case 26: host.com.comBSend(55); break;
					case 27: host.com.comBSend(56); break;
					case 28: host.com.comBSend(57); break;
					case 29: host.com.comBSend(58); break;
					case 30: host.com.comBSend(59); break;
					case 31: host.com.comBSend(60); break;
					case 32: host.com.comBSend(49); host.com.comBSend(49); break;
					case 33: host.com.comBSend(49); host.com.comBSend(50); break;
					case 34: host.com.comBSend(49); host.com.comBSend(51); break;
					case 35: host.com.comBSend(49); host.com.comBSend(52); break;
					case 36: host.com.comBSend(49); host.com.comBSend(53); break;
					case 37: host.com.comBSend(49); host.com.comBSend(54); break;
					case 38: host.com.comBSend(49); host.com.comBSend(55); break;
					case 39: host.com.comBSend(49); host.com.comBSend(56); break;
					case 40: host.com.comBSend(49); host.com.comBSend(57); break;
					case 41: host.com.comBSend(49); host.com.comBSend(58); break;
					case 42: host.com.comBSend(49); host.com.comBSend(59); break;
					case 43: host.com.comBSend(49); host.com.comBSend(60); break;
				}
				host.com.comBSend(117);
				host.com.comEndSignal();
			}
			else
			{
				// Editing and cursor keys send the same ESC [ letters that the receive side
				// handles, so one sequence both moves the host cursor and can be echoed back.
				switch(sdata)
				{
					case 51: SendKey(27, false); SendKey(91, false); SendKey(65, false); break;
					case 52: SendKey(27, false); SendKey(91, false); SendKey(66, false); break;
					case 54: SendKey(27, false); SendKey(91, false); SendKey(68, false); break;
					case 53: SendKey(27, false); SendKey(91, false); SendKey(67, false); break;
					case 45: SendKey(27, false); SendKey(91, false); SendKey(72, false); break;
					case 46: gotoEndInput(); break;
					case 50: SendKey(27, false); SendKey(91, false); SendKey(73, false); break;
					case 48: SendKey(27, false); SendKey(91, false); SendKey(74, false); break;
					case 49: SendKey(27, false); SendKey(91, false); SendKey(75, false); break;
					case 47: SendKey(12, false); break; // ff
					case 60: SendKey(27, false); SendKey(91, false); SendKey(76, false); break;
					case 61: SendKey(27, false); SendKey(91, false); SendKey(77, false); break;
					case 44: if (host.config.keyboard.xmtAlways) SendKey(23, false); else SendKey(13, false); break; 
					case 57: SendKey(23, false);
						break;
					case 59: SendKey(27, false); SendKey(91, false); SendKey(90, false); break;
					case 58: SendKey(9, false); break;
					case 189: SendKey(27, false); SendKey(91, false); SendKey(80, false); break;
				}
			}
			// Flushes after every function key, including codes that match no case.
			host.com.comBFlush();
		}

		/// <summary>
		/// Sends byte 12 as the break.
		/// </summary>
		internal override void sendBreakSequence()
		{
			SendKey(12, false);
		}
	}
}
