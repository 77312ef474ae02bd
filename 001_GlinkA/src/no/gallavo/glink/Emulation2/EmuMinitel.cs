/*
 * Emulates a Minitel-style videotex terminal on top of the Emulator base class. ProcessInput reads
 * one byte at a time and keeps its parser state in cursorRow, routing control bytes, ESC
 * sequences, CSI sequences with numeric parameters, accent prefixes and the ESC 0x39/0x3A/0x3B
 * sequences to their handlers. Printable bytes go through putChar, which stores the byte and a
 * packed attribute word in screenChars and screenAttrs at row cursorTopMargin and column
 * cursorLeftMargin, with a row stride of Screen.LOGICALXMAX. dispatchPrzStyle then turns one
 * stored row into display attributes, fixes up the neighbouring rows for double-height cells, and
 * copies only the changed span to host.screen. Row 0 is handled as a separate row that several
 * editing commands skip, while rows 1 to logicalYLast form the page. Keys go the other way through
 * SendSpecialKey and SendOtpKey, which send single bytes, ESC [ sequences or function-key strings.
 */
using System;
using Glink.Internal;


namespace no.gallavo.glink.Emulation2 {

  public class EmuMinitel : Emulator {
    /// <summary>
    /// Serves as both the length of paramValues and the limit for paramCount, so ';' bytes beyond
    /// the twelfth parameter keep writing into the last slot.
    /// </summary>
    private const byte MENUZ_END = 12;

    private const int A_COLOR_MASK = 15;
    private const int A_BG_MASK = 112;
    private const int A_INVERS = 128;
    private const int A_BLINK = 256;
    private const int A_UNDERLINE = 512;
    private const int A_LINED = 1024;
    private const int A_DBL_HEIGHT = 2048;
    private const int A_DBL_WIDTH = 4096;
    private const int A_INVERT = 8192;
    private const int A_GRAPHIC = 16384;
    private const int A_DELIMIT = 32768;

    private const int MT_SI      = 0;
    private const int MT_SS2     = 1;
    private const int MT_ESC     = 2;

    /// <summary>
    /// Mode 0 is the 40-column mode, which uses the character remaps in dispatchPrzStyle and wraps
    /// after writing. Modes 1 and 2 are set by ESC 0x3A sequences and run at 80 columns. Any
    /// nonzero mode translates incoming bytes through inpXLP and sends ESC [ sequences for keys
    /// 51-54. Mode 1 also pins the cursor at the last column.
    /// </summary>
    private int modeSoho;
    /// <summary>
    /// When set, moving past the bottom or top of the page scrolls it. When clear, the cursor jumps
    /// to the other end of the page instead.
    /// </summary>
    private bool minitelWrapAround;
    /// <summary>
    /// While set, and doScrollback is clear, ProcessInput passes incoming bytes to print instead of
    /// the screen. The exception is ESC 0x3B sequences, which can clear or set this flag.
    /// </summary>
    private bool printStopMinitel;
    /// <summary>
    /// Last printable byte received. The repeat sequence (control 18 followed by a count byte)
    /// writes it again.
    /// </summary>
    private char minitelC;
    /// <summary>
    /// Background colour 0-7. putChar shifts it into bits 4-6 of the stored attribute word.
    /// </summary>
    private int minitelNumberPadOffset;
    /// <summary>
    /// Number of CSI parameters collected so far. It starts at 1 when ESC [ begins, so
    /// paramValues[paramCount - 1] is always the parameter being built.
    /// </summary>
    private int paramCount;
    /// <summary>
    /// First byte after control 31. State 8 combines it with the next byte to get a cursor
    /// position.
    /// </summary>
    private int minitelPosChar;
    /// <summary>
    /// Pending accent code 0x40-0x4F. State 12 combines it with the following base byte.
    /// </summary>
    private int minitelCSIAt;
    private int minitelIgnoreStopChars;
    /// <summary>
    /// Set when '?' appears inside a CSI sequence. Only the final byte 0x7B checks it.
    /// </summary>
    private bool isVt100;
    /// <summary>
    /// Adds bit 8192 to each cell putChar writes. dispatchPrzStyle swaps foreground and background
    /// for such cells unless they are graphic.
    /// </summary>
    private bool invertScreen;
    private bool graphicFlagUnderline;
    private bool graphicFlagBlink;
    private bool graphicFlagBold;
    /// <summary>
    /// Double-height flag. putChar also writes the character into the row above and marks the lower
    /// cell with bit 2048.
    /// </summary>
    private bool minitelFDbl;
    /// <summary>
    /// Double-width flag. putChar adds bit 4096 and follows each character with a filler space in
    /// the next column.
    /// </summary>
    private bool minitelFTeleMode;
    /// <summary>
    /// Arms the next space written so that it becomes a delimiter cell (bit 32768). That delimiter
    /// carries the current background, blink and bold bits to the cells on its right.
    /// </summary>
    private bool minitelFDblPlus;
    /// <summary>
    /// Set by setBackground. Outside graphic mode it makes the next space a delimiter, just as
    /// minitelFDblPlus does.
    /// </summary>
    private bool minitelFPro;
    /// <summary>
    /// Adds bit 1024 to written cells. dispatchPrzStyle only uses it on graphic cells.
    /// </summary>
    private bool minitelFInvertC;
    /// <summary>
    /// Graphic mode, entered with control 14 and left with control 15. Cells written in it get bit
    /// 16384 and cancel invert, double height and double width.
    /// </summary>
    private bool minitelFGraphic;
    /// <summary>
    /// Reported as bit 8 of the status byte sent after ESC 0x3A sequences.
    /// </summary>
    private bool minitelC7Displayed = true;
    /// <summary>
    /// When false while printStopMinitel is set, ProcessInput drops incoming bytes.
    /// </summary>
    private bool minitelScreenOn = true;


    /// <summary>
    /// One row of display characters and display attributes, built by dispatchPrzStyle and handed
    /// to host.screen.moveToScreen.
    /// </summary>
    private short[] lineBuffer = new short[Screen.LOGICALXMAX + 1];
    private short[] attrBuffer = new short[Screen.LOGICALXMAX + 1];
    /// <summary>
    /// Working copies of a neighbouring row as read back from host.screen. Chap holds the version
    /// being edited and Alpha the version as shown, so only the differing columns are written back.
    /// </summary>
    private short[] tempSavChap = new short[132];
    private short[] tempSavChapStyle = new short[132];
    private short[] tempSavAlpha = new short[132];
    private short[] tempSavAlphaStyle = new short[132];
    /// <summary>
    /// Foreground colour 0-7, stored in the low four bits of each attribute word. It defaults to 7
    /// after resetAttributes.
    /// </summary>
    private int serMenuDim = 7;
    /// <summary>
    /// Numeric CSI parameters. A 0 value means the parameter was absent, and most handlers treat it
    /// as 1.
    /// </summary>
    private int[] paramValues = new int[MENUZ_END];
    /// <summary>
    /// Bytes collected by the ESC 0x3A and ESC 0x3B sequences. Only slots 0 and 1 are used.
    /// </summary>
    private int[] minitelReceiveCSI = new int[16];
    // the screen profile's colours (blue = 1, red = 4) in the Minitel order (red = 1, blue = 4) that dispatchPrzStyle reads
    private static readonly int[] pcToMinitelColor = { 0, 4, 2, 6, 1, 5, 3, 7 };

    /// <summary>
    /// ResetTerminal performs its full reset only while this is set. It sets the flag again at the
    /// end of each call.
    /// </summary>
    private bool fHeard = true;

    public EmuMinitel() {
      //ctor
    }


    /// <summary>
    /// Rebuilds row cursorTopMargin for display. It reads stored cells, carries serial attributes
    /// along the row, remaps colour and flag bits into display bits, and writes only changed
    /// columns to host.screen. It also edits the rows above and below so that double-height cells
    /// appear on both rows. Every path that changes stored cells must call this or redrawRows, or
    /// the screen will not show the change.
    /// </summary>
    private void dispatchPrzStyle() {
      int xpos;
      // Index of column 0 of the current row. For example, row 3 starts at 3 * LOGICALXMAX
      // whatever the visible width.
      int prz_ptr = cursorTopMargin * Screen.LOGICALXMAX;
      bool toggleSI, toggleSS2;
      byte style;
      // bgcolor and the two toggles persist from cell to cell. Only a delimiter cell (bit 32768)
      // or a graphic cell (bit 16384) changes them, so an alphanumeric cell shows the background
      // of the last delimiter to its left and ignores its own bits 4-6.
      byte bgcolor=0;
      xpos = 0;
      toggleSS2 = false;
      toggleSI = false;
      byte rgb1;
      byte rgb2;
      int stylePrz;
      int cprz;
      int first;
      int xlast;
      while (xpos <= host.screen.logicalXLast) {
        stylePrz = 0;
        cprz = screenAttrs[prz_ptr];
        if ((cprz & 32768) != 0) {
          // A delimiter cell sets the background and both toggles: bit 128 feeds the display blink
          // bit 128, and bit 256 blanks the cells that follow.
          bgcolor = (byte) ((cprz >> 4) & 7);
          toggleSS2 = (cprz & 128) != 0;
          toggleSI = (cprz & 256) != 0;
        } else
        if ((cprz & 16384) != 0) {
          // A graphic cell takes its own background and switches off the carried blink toggle, but
          // leaves toggleSI alone.
          toggleSS2 = false;
          bgcolor = (byte) ((cprz >> 4) & 7);
        }

        if (toggleSS2) {
          stylePrz = 128;
        }

        style = (byte) (cprz & 15);

        // Checks for invert bit 8192 with graphic bit 16384 clear. Such a cell swaps foreground
        // and background and gets display bit 32768. For example, stored foreground 7 on carried
        // background 1 gives rgb1 = 1 and rgb2 = 7.
        if ((cprz & 24576) == 8192) {
          rgb1 = bgcolor;
          rgb2 = style;
          stylePrz |= 32768;
        } else {
          rgb1 = style;
          rgb2 = bgcolor;
        }

        // Maps the stored colour to display bits by swapping bits 0 and 2, so 1 becomes 4 and 6
        // becomes 3. White, 7, becomes 15, which adds bit 8.
        switch (rgb1) {
          case 0: break;
          case 1: stylePrz |= 4; break;
          case 2: stylePrz |= 2; break;
          case 3: stylePrz |= 6; break;
          case 4: stylePrz |= 1; break;
          case 5: stylePrz |= 5; break;
          case 6: stylePrz |= 3; break;
          case 7: stylePrz |= 15; break;
        }

        // Applies the same swap to the background and shifts it into bits 4-6, so 1 becomes 64, 4
        // becomes 16 and 7 becomes the full A_BG_MASK of 112.
        switch (rgb2) {
          case 0: break;
          case 1: stylePrz |= 64; break;
          case 2: stylePrz |= 32; break;
          case 3: stylePrz |= 96; break;
          case 4: stylePrz |= 16; break;
          case 5: stylePrz |= 80; break;
          case 6: stylePrz |= 48; break;
          case 7: stylePrz |= A_BG_MASK; break;
        }

        // Stored bit 512 becomes display bit 1024.
        if ((cprz & 512) != 0) {
          stylePrz |= 1024;
        }

        // Delimiter cells, and cells to the right of a delimiter that set toggleSI, are shown as
        // spaces with no display bit 128. Other cells show the low byte of the stored character.
        if ((cprz & 32768) != 0 || toggleSI) {
          lineBuffer[xpos] = 32;
          stylePrz &= ~128;
        } else {
          lineBuffer[xpos] = (short) (screenChars[prz_ptr] & 255);
        }

        if ((cprz & 16384) == 0) {
          // Stored 2048 marks the lower half of a double-height character and becomes display bit
          // 256. The same bit is removed from the stored cell above on rows below 2, so that cell
          // is not taken for a lower half as well.
          if ((cprz & 2048) != 0) {
            if (cursorTopMargin > 1) {
              screenAttrs[prz_ptr - Screen.LOGICALXMAX] &= ~2048;
            }
            stylePrz |= 256;
          }

          if ((cprz & 4096) != 0) {
            stylePrz |= 512;
          }

          // In mode 0, a few alphanumeric bytes are replaced by other display codes before output.
          // Byte 95 keeps its value.
          if (modeSoho == 0) {
            switch (lineBuffer[xpos]) {
              case 95: break;
              case 94: lineBuffer[xpos] = 30; break;
              case 96: lineBuffer[xpos] = 137; break;
              case 123: lineBuffer[xpos] = 140; break;
              case 124: lineBuffer[xpos] = 138; break;
              case 125: lineBuffer[xpos] = 141; break;
              case 126: lineBuffer[xpos] = 0; break;
            }
          }
        } else {

          // Graphic cells get display bit 4096, and their byte is folded into 0-63. Bytes 32-95
          // drop by 32 and 96-127 drop by 64, so 0x41 (65) becomes 33 and 127 becomes 63.
          stylePrz |= 4096;

          short c = lineBuffer[xpos];
          if (c >= 32 && c <= 95) {
            lineBuffer[xpos] -= 32;
          } else if (c >= 96 && c <= 127) {
            lineBuffer[xpos] -= 64;
          }

          // For graphic cells, stored bit 1024 becomes display bit 8192.
          if ((cprz & 1024) != 0) {
            stylePrz |= 8192;
          }
        }


        attrBuffer[xpos] = (short) stylePrz;

        ++prz_ptr;
        ++xpos;


        // A double-width cell (display 512) also fills the next display column with a space under
        // the same attribute and consumes the next stored cell. At the last column nothing is
        // added.
        if ((stylePrz & 512) != 0 && xpos <= host.screen.logicalXLast) {
          attrBuffer[xpos] = (short) stylePrz;
          lineBuffer[xpos] = 32;
          ++xpos;
          ++prz_ptr;
        }
      }


      // Row-above pass, which is skipped for row 0. tempSavAlpha keeps the row as currently shown,
      // so only the columns edited here are written back.
      if (cursorTopMargin > 0) {
        host.screen.moveFromScreen(cursorTopMargin - 1, 0, tempSavChap, tempSavChapStyle, 0, host.screen.logicalXSize);
        Array.Copy(tempSavChap, 0, tempSavAlpha, 0, host.screen.logicalXSize);
        Array.Copy(tempSavChapStyle, 0, tempSavAlphaStyle, 0, host.screen.logicalXSize);
        for (xpos = 0; xpos <= host.screen.logicalXLast; ++xpos) {
          // A display-256 cell in this row is copied into the row above when this row is below 2,
          // and this row's cell is marked with 2048 instead. Elsewhere, 256 is removed from the
          // row above's copy so that stale upper halves disappear.
          if ((attrBuffer[xpos] & 256) != 0) {
            if (cursorTopMargin > 1) {
              tempSavChapStyle[xpos] = attrBuffer[xpos];
              tempSavChap[xpos] = lineBuffer[xpos];
              attrBuffer[xpos] |= 2048;
            }
            attrBuffer[xpos] &= ~256;
          } else if ((tempSavChapStyle[xpos] & 256) != 0) {
            tempSavChapStyle[xpos] &= ~256;
          }
        }

        // first stops at the first column whose character or style differs. If it reaches
        // logicalXSize, nothing changed and moveToScreen is not called.
        for (first = 0; first < host.screen.logicalXSize && tempSavAlphaStyle[first] == tempSavChapStyle[first] && tempSavAlpha[first] == tempSavChap[first]; ++first) { }

        if (first < host.screen.logicalXSize) {
          xlast = host.screen.logicalXLast;
          // The backward scan always stops at or after first, because column first is known to
          // differ. For example, a change only in columns 3-5 writes 3 columns starting at 3.
          for (; tempSavAlphaStyle[xlast] == tempSavChapStyle[xlast] && tempSavAlpha[xlast] == tempSavChap[xlast]; xlast--) { }
          host.screen.moveToScreen(tempSavChap, tempSavChapStyle, first, cursorTopMargin - 1, first, xlast - first + 1);
        }
      }

      // Row-below pass: a cell in this row gets display bit 256 wherever the row below is shown
      // with 2048, that is, where the row below holds a lower half.
      if (cursorTopMargin < 24) {
        host.screen.moveFromScreen(cursorTopMargin + 1, 0, tempSavChap, tempSavChapStyle, 0, host.screen.logicalXSize);

        for (xpos = 0; xpos < host.screen.logicalXLast; ++xpos) {
          if ((attrBuffer[xpos] & 256) == 0 && (tempSavChapStyle[xpos] & 2048) != 0) {
            attrBuffer[xpos] = (short) (attrBuffer[xpos] | 256);
          }
        }
      }


      // Reads the row as shown so the same first/last scan can limit the write to the changed span
      // of this row.
      host.screen.moveFromScreen(cursorTopMargin, 0, tempSavAlpha, tempSavAlphaStyle, 0, host.screen.logicalXSize);

      //avoid moves are done but no change there
      for (first = 0; first < host.screen.logicalXSize && tempSavAlphaStyle[first] == attrBuffer[first] && tempSavAlpha[first] == lineBuffer[first]; ++first) { }

      if (first < host.screen.logicalXSize) {
        xlast = host.screen.logicalXLast;
        for (; tempSavAlphaStyle[xlast] == attrBuffer[xlast] && tempSavAlpha[xlast] == lineBuffer[xlast]; xlast--) { }
        host.screen.moveToScreen(lineBuffer, attrBuffer, first, cursorTopMargin, first, xlast - first + 1);
      }
    }


    /// <summary>
    /// Redisplays page rows 1 to logicalYLast one at a time and restores cursorTopMargin
    /// afterwards. Callers need it after Array.Copy moves whole rows, because those copies change
    /// stored cells without going through dispatchPrzStyle. Row 0 is not redrawn.
    /// </summary>
    private void redrawRows() {

      int sav_vtRow = cursorTopMargin;
      for (int z = 1; z <= host.screen.logicalYLast; z++) {
        cursorTopMargin = z;
        dispatchPrzStyle();
      }
      cursorTopMargin = sav_vtRow;
    }

    private void sendResponse(string response) {
    }

    /// <summary>
    /// Returns colour and character flags to their defaults: foreground 7, background 0, all size,
    /// graphic, invert and delimiter flags clear. It leaves modeSoho, minitelWrapAround and the
    /// cursor untouched.
    /// </summary>
    private void resetAttributes() {
      serMenuDim = 7;
      minitelNumberPadOffset = 0;
      minitelFDblPlus = minitelFPro = graphicFlagBlink = minitelFInvertC = graphicFlagBold = minitelFDbl = false;
      minitelFTeleMode = invertScreen = graphicFlagUnderline = minitelFGraphic = false;
    }

    /// <summary>
    /// Blanks columns fromCol up to but not including toCol on one row, then redraws that row. The
    /// current row is swapped in for the redraw and restored after. If fromCol &gt;= toCol, only
    /// the redraw happens.
    /// </summary>
    private void clearRowPart(int row, int fromCol, int toCol) {
      int i;
      int sav_vt_y = cursorTopMargin;
      cursorTopMargin = row;

      for (i = fromCol; i < toCol; ++i) {
        // 32775 is 32768 + 7: a delimiter cell with foreground 7 and background 0.
        // dispatchPrzStyle therefore resets the carried background and toggles at each blanked
        // cell.
        screenAttrs[cursorTopMargin * Screen.LOGICALXMAX + i] = 32775; // for emit right attribut at dispatchPrzStyle()
        screenChars[cursorTopMargin * Screen.LOGICALXMAX + i] = 32;
      }

      dispatchPrzStyle();
      cursorTopMargin = sav_vt_y;
    }

    /// <summary>
    /// Blanks a range in reading order. It clears the first row from fromCol to the end, every
    /// middle row in full, and the last row from column 0 up to toCol exclusive. For example, (5,
    /// 2, 10, 4) clears row 2 from column 5, all of row 3, and row 4 columns 0-9. When fromRow
    /// equals toRow, only fromCol to toCol on that row is cleared.
    /// </summary>
    private void clearArea(int fromCol, int fromRow, int toCol, int toRow) {
      int max_x_sav;
      int h1 = fromCol;
      int i1;
      for (i1 = fromRow; i1 < toRow; i1 = 1 + i1) {
        max_x_sav = host.screen.logicalXSize;
        clearRowPart(i1, h1, max_x_sav);
        h1 = 0;
      }
      clearRowPart(toRow, h1, toCol);
    }

    /// <summary>
    /// Resets attributes and the repeat character, clears host.screen, zeroes every stored cell
    /// including row 0, then refills each row with blank delimiter cells and redraws it. The cursor
    /// ends at row 1, column 0.
    /// </summary>
    private void clearScreen() {

      resetAttributes();

      minitelC = ' ';

      // Whether the old contents are kept when clearing depends on the sbackSaveOnClear setting,
      // which is passed through to host.screen.clearScreen.
      host.screen.clearScreen(host.config.screen.sbackSaveOnClear);

      int z = 0;
      int h3;
      for (; z < Screen.LOGICALXMAX * host.screen.logicalYSize; ++z) {
        screenAttrs[z] = screenChars[z] = 0;
      }

      host.screen.atrMapChange();
      z = 0;
      for (; z <= host.screen.logicalYLast; ++z) {
        cursorTopMargin = z;
        for (h3 = 0; h3 <= host.screen.logicalXLast; ++h3) {
          cursorLeftMargin = h3;
          screenAttrs[cursorTopMargin * Screen.LOGICALXMAX + cursorLeftMargin] = 32775; // for emit right attribut at dispatchPrzStyle()
          screenChars[cursorTopMargin * Screen.LOGICALXMAX + cursorLeftMargin] = 32;
        }

        dispatchPrzStyle();
      }

      cursorLeftMargin = 0;
      cursorTopMargin = 1;
    }

    /// <summary>
    /// Puts the parser back in state 0 and, while fHeard is set, restores the power-on state. That
    /// means 25 rows (row 0 plus a 24-row page), wraparound off, keyboard modes cleared, cursor
    /// shown, a saved position of row 1 column 0, and a cleared screen.
    /// </summary>
    internal override void ResetTerminal() {
      cursorRow = 0;
      if (fHeard) {
        minitelScreenOn = true;
        printStopMinitel = false;
        modeSoho = 0;
        host.screen.init(25, host.config.emu.initColumns);
        minitelWrapAround = false;
        setKeybLocked(false);
        setKeyPadModeAppl(false);
        setInsertMode(false);
        setEchoPlex(host.config.emu.mtelInitEcho);
        host.screen.setCursorSuppress(false);
        _disable_cursor = false;
        _saveCursorPositionCol = 0;
        _saveCursorPositionRow = 1;
        clearScreen();
      }
      fHeard = true;
    }

    /// <summary>
    /// Shifts the rest of the row right by count cells from the cursor, blanks the opened gap and
    /// redraws. A count of 0 means 1, and larger counts are capped at the cells left on the row.
    /// For example, at column 38 of 40 a count of 5 becomes 2 and no cells move. Row 0 is skipped.
    /// </summary>
    private void insertChars(int count) {

      if (cursorTopMargin == 0) {
        return;
      }
      
      if (count == 0) {
        count = 1;
      }  
      
      if (count > host.screen.logicalXSize - cursorLeftMargin) {
        count = host.screen.logicalXSize - cursorLeftMargin;
      }

      // Source and destination overlap here. Array.Copy handles an overlapping copy within one
      // array as if the source had been copied first, so the shift does not smear cells.
      Array.Copy(screenAttrs, cursorTopMargin * Screen.LOGICALXMAX + cursorLeftMargin, screenAttrs, cursorTopMargin * Screen.LOGICALXMAX + cursorLeftMargin + count, host.screen.logicalXSize - cursorLeftMargin - count);
      Array.Copy(screenChars, cursorTopMargin * Screen.LOGICALXMAX + cursorLeftMargin, screenChars, cursorTopMargin * Screen.LOGICALXMAX + cursorLeftMargin + count, host.screen.logicalXSize - cursorLeftMargin - count);
      clearArea(cursorLeftMargin, cursorTopMargin, cursorLeftMargin + count, cursorTopMargin);
      dispatchPrzStyle();
    }

    /// <summary>
    /// Moves up by paramValues[0] rows, with 0 meaning 1, and stops at row 1 so the cursor never
    /// reaches row 0 this way.
    /// </summary>
    private void cursorUp() {

      if (paramValues[0] == 0) {
        paramValues[0] = 1;
      }
      
      cursorTopMargin -= paramValues[0];
      if (cursorTopMargin < 1) {
        cursorTopMargin = 1;
      }
    }

    /// <summary>
    /// Moves down by paramValues[0] rows, with 0 meaning 1, and clamps at logicalYLast. The
    /// comparison is done before adding, so a parameter near int.MaxValue cannot overflow the row.
    /// </summary>
    private void cursorDown() {

      if (paramValues[0] == 0) {
        paramValues[0] = 1;
      }
      
      if (paramValues[0] > host.screen.logicalYLast - cursorTopMargin) {
        cursorTopMargin = host.screen.logicalYLast;
      } else {
        cursorTopMargin += paramValues[0];
      }
    }

    /// <summary>
    /// Moves right, with 0 meaning 1. Overshooting leaves the column at logicalXSize, one past the
    /// last column, where wrapCursor would move it to the next row.
    /// </summary>
    private void cursorForward() {

      if (paramValues[0] == 0) {
        paramValues[0] = 1;
      }
      
      if (paramValues[0] > host.screen.logicalXSize - cursorLeftMargin) {
        cursorLeftMargin = host.screen.logicalXSize;
      } else {
        cursorLeftMargin += paramValues[0];
      }
    }

    /// <summary>
    /// Moves left by paramValues[0] columns, with 0 meaning 1, and clamps at column 0.
    /// </summary>
    private void cursorBack() {

      if (paramValues[0] == 0) {
        paramValues[0] = 1;
      }
      
      cursorLeftMargin -= paramValues[0];
      if (cursorLeftMargin < 0) { cursorLeftMargin = 0; }
    }

    /// <summary>
    /// Takes 1-based row and column parameters, with 0 meaning 1 and large values capped. The row
    /// maps straight onto the screen row because row 0 sits outside the page, and the column is
    /// made 0-based. For example, ESC [ 5 ; 10 H puts the cursor at row 5, column 9.
    /// </summary>
    private void cursorPosition() {

      if (paramValues[0] == 0) {
        paramValues[0] = 1;
      }

      if (paramValues[1] == 0) {
        paramValues[1] = 1;
      }
      
      if (paramValues[0] > host.screen.logicalYLast) {
        paramValues[0] = host.screen.logicalYLast;
      }
      
      if (paramValues[1] > host.screen.logicalXSize) {
        paramValues[1] = host.screen.logicalXSize;
      }
      
      cursorTopMargin = paramValues[0];
      cursorLeftMargin = paramValues[1] - 1;
    }

    /// <summary>
    /// Parameter 0 clears from the cursor to the end of the page, 1 clears from row 1 through the
    /// cursor cell, and 2 clears rows 1 to logicalYLast. Any other value does nothing, and row 0 is
    /// never touched.
    /// </summary>
    private void eraseInDisplay() {

      switch (paramValues[0]) {
        case 0:
          clearArea(cursorLeftMargin, cursorTopMargin, host.screen.logicalXSize, host.screen.logicalYLast);
          break;
        case 1:
          // clearArea's end column is exclusive, so cursorLeftMargin + 1 includes the cursor cell
          // itself.
          clearArea(0, 1, cursorLeftMargin + 1, cursorTopMargin);
          break;
        case 2:
          clearArea(0, 1, host.screen.logicalXSize, host.screen.logicalYLast);
          break;
      }
    }

    /// <summary>
    /// Same choices as eraseInDisplay but limited to the cursor row: 0 clears from the cursor to
    /// the end, 1 from the start through the cursor cell, 2 the whole row.
    /// </summary>
    private void eraseInLine() {

      switch (paramValues[0]) {
        case 0:
          clearArea(cursorLeftMargin, cursorTopMargin, host.screen.logicalXSize, cursorTopMargin);
          break;
        case 1:
          clearArea(0, cursorTopMargin, cursorLeftMargin + 1, cursorTopMargin);
          break;
        case 2:
          clearArea(0, cursorTopMargin, host.screen.logicalXSize, cursorTopMargin);
          break;
      }
    }

    /// <summary>
    /// Opens z blank rows at the cursor row and pushes the rows below down, dropping those that
    /// pass the bottom. z is 0→1 and capped at the rows from the cursor to the bottom. For example,
    /// with 25 rows at row 20, z = 10 becomes 5 and rows 20-24 are simply cleared. Row 0 is
    /// skipped.
    /// </summary>
    private void insertLines() {

      if (cursorTopMargin == 0) {
        return;
      }

      int z = paramValues[0];
      if (z == 0) {
        z = 1;
      }
      
      if (z > host.screen.logicalYSize - cursorTopMargin) {
        z = host.screen.logicalYSize - cursorTopMargin;
      }

      if (z < host.screen.logicalYSize - cursorTopMargin) {
        // Whole rows are moved using the LOGICALXMAX stride, so columns beyond the visible width
        // move too.
        Array.Copy(screenAttrs, cursorTopMargin * Screen.LOGICALXMAX, screenAttrs, (cursorTopMargin + z) * Screen.LOGICALXMAX, Screen.LOGICALXMAX * (host.screen.logicalYSize - cursorTopMargin - z));
        Array.Copy(screenChars, cursorTopMargin * Screen.LOGICALXMAX, screenChars, (cursorTopMargin + z) * Screen.LOGICALXMAX, Screen.LOGICALXMAX * (host.screen.logicalYSize - cursorTopMargin - z));
      }

      clearArea(0, cursorTopMargin, host.screen.logicalXSize, cursorTopMargin + z - 1);
      redrawRows();
    }

    /// <summary>
    /// Removes z rows at the cursor and pulls the rows below up, then blanks the last z rows of the
    /// screen. Counting and capping follow insertLines, and row 0 is skipped.
    /// </summary>
    private void deleteLines() {

      if (cursorTopMargin == 0) {
        return;
      }

      int z = paramValues[0];
      if (z == 0) {
        z = 1;
      }
      
      if (z > host.screen.logicalYSize - cursorTopMargin) {
        z = host.screen.logicalYSize - cursorTopMargin;
      }

      if (z < host.screen.logicalYSize - cursorTopMargin) {
        Array.Copy(screenAttrs, (cursorTopMargin + z) * Screen.LOGICALXMAX, screenAttrs, cursorTopMargin * Screen.LOGICALXMAX, Screen.LOGICALXMAX * (host.screen.logicalYSize - cursorTopMargin - z));
        Array.Copy(screenChars, (cursorTopMargin + z) * Screen.LOGICALXMAX, screenChars, cursorTopMargin * Screen.LOGICALXMAX, Screen.LOGICALXMAX * (host.screen.logicalYSize - cursorTopMargin - z));
      }

      clearArea(0, host.screen.logicalYSize - z, host.screen.logicalXSize, host.screen.logicalYLast);
      redrawRows();
    }

    /// <summary>
    /// Removes paramValues[0] cells at the cursor, with 0 meaning 1 and capped at the cells left on
    /// the row. It pulls the rest of the row left and blanks that many columns at the right end.
    /// For example, 3 deletions on a 40-column row blank columns 37-39.
    /// </summary>
    private void deleteChars() {

      int h4;
      
      if (cursorTopMargin == 0) {
        return;
      }

      if (paramValues[0] == 0) {
        paramValues[0] = 1;
      }
      
      if (paramValues[0] > host.screen.logicalXSize - cursorLeftMargin) {
        paramValues[0] = host.screen.logicalXSize - cursorLeftMargin;
      }
      
      Array.Copy(screenAttrs, cursorTopMargin * Screen.LOGICALXMAX + cursorLeftMargin + paramValues[0], screenAttrs, cursorTopMargin * Screen.LOGICALXMAX + cursorLeftMargin, host.screen.logicalXSize - cursorLeftMargin - paramValues[0]);
      Array.Copy(screenChars, cursorTopMargin * Screen.LOGICALXMAX + cursorLeftMargin + paramValues[0], screenChars, cursorTopMargin * Screen.LOGICALXMAX + cursorLeftMargin, host.screen.logicalXSize - cursorLeftMargin - paramValues[0]);
      h4 = host.screen.logicalXSize - paramValues[0];
      clearArea(h4, cursorTopMargin, host.screen.logicalXSize, cursorTopMargin);
      dispatchPrzStyle();
    }

    /// <summary>
    /// Only parameter 4 does anything: it turns page mode on through the base class. resetMode
    /// turns it off the same way.
    /// </summary>
    private void setMode() {

      if (paramValues[0] == 4) {
        setPageMode(true);
      }
    }

    private void resetMode() {

      if (paramValues[0] == 4) {
        setPageMode(false);
      }
    }

    /// <summary>
    /// Moves the page rows down one row in the stored grid, blanks row 1 and redraws the page.
    /// </summary>
    private void scrollDown() {

      Array.Copy(screenAttrs, Screen.LOGICALXMAX, screenAttrs, Screen.LOGICALXMAX * 2, Screen.LOGICALXMAX * host.screen.logicalYLast);
      Array.Copy(screenChars, Screen.LOGICALXMAX, screenChars, Screen.LOGICALXMAX * 2, Screen.LOGICALXMAX * host.screen.logicalYLast);
      clearArea(0, 1, host.screen.logicalXSize, 1);
      redrawRows();
    }

    /// <summary>
    /// Moves the page rows up one row in the stored grid, blanks the last row and redraws the page.
    /// </summary>
    private void scrollUp() {

      Array.Copy(screenAttrs, Screen.LOGICALXMAX * 2, screenAttrs, Screen.LOGICALXMAX, Screen.LOGICALXMAX * host.screen.logicalYLast);
      Array.Copy(screenChars, Screen.LOGICALXMAX * 2, screenChars, Screen.LOGICALXMAX, Screen.LOGICALXMAX * host.screen.logicalYLast);
      clearArea(0, host.screen.logicalYLast, host.screen.logicalXSize, host.screen.logicalYLast);
      redrawRows();
    }

    /// <summary>
    /// Applies ESC [ ... m parameters in order, but only when the width is not 40 columns. Codes
    /// 30-37 set the foreground to 0-7 and 40-47 set the background. 39 and 49 take the profile's
    /// colours through pcToMinitelColor: with scrColor 0x17 the foreground becomes
    /// pcToMinitelColor[7] = 7 and the background pcToMinitelColor[1] = 4. Code 0 resets
    /// everything.
    /// </summary>
    private void selectGraphicRendition() {

      int i;
      
      if (host.screen.logicalXSize == 40) {
        return;
      }

      for (i = 0; i < paramCount; i++) {
        switch (paramValues[i]) {
          case 2:break;
          case 3:break;
          case 6:break;
          case 0:
            resetAttributes();
            break;
          case 1:break;
          // Parameter 4 sets graphicFlagBlink (stored bit 128) and 5 sets graphicFlagUnderline
          // (stored bit 512), exactly as the code below maps them.
          case 4:
            graphicFlagBlink = true;
            break;
          case 5:
            graphicFlagUnderline = true;
            break;
          case 7:
            invertScreen = true;
            break;
          case 22:break;
          case 24:
            graphicFlagBlink = false;
            break;
          case 25:
            graphicFlagUnderline = false;
            break;
          case 27:
            invertScreen = false;
            break;
          case 30:
            serMenuDim = 0;
            break;
          case 31:
            serMenuDim = 1;
            break;
          case 32:
            serMenuDim = 2;
            break;
          case 33:
            serMenuDim = 3;
            break;
          case 34:
            serMenuDim = 4;
            break;
          case 35:
            serMenuDim = 5;
            break;
          case 36:
            serMenuDim = 6;
            break;
          case 37:
            serMenuDim = 7;
            break;
          case 39:
            serMenuDim = pcToMinitelColor[host.config.screen.scrColor & 7];
            break;
          case 40:
            minitelNumberPadOffset = 0;
            break;
          case 41:
            minitelNumberPadOffset = 1;
            break;
          case 42:
            minitelNumberPadOffset = 2;
            break;
          case 43:
            minitelNumberPadOffset = 3;
            break;
          case 44:
            minitelNumberPadOffset = 4;
            break;
          case 45:
            minitelNumberPadOffset = 5;
            break;
          case 46:
            minitelNumberPadOffset = 6;
            break;
          case 47:
            minitelNumberPadOffset = 7;
            break;
          case 49:
            minitelNumberPadOffset = pcToMinitelColor[(host.config.screen.scrColor >> 4) & 7];
            break;
        }
      }
    }

    /// <summary>
    /// Handles a column at or beyond logicalXSize. Mode 1 keeps the cursor on the last column.
    /// Otherwise the cursor moves to column 0 of the next row, two rows down under double height.
    /// Past the bottom it scrolls when wraparound is on, or else returns to row 1, or row 2 under
    /// double height so the upper half still has a page row above it.
    /// </summary>
    private void wrapCursor() {

      if (cursorLeftMargin < host.screen.logicalXSize) {
        return;
      }

      if (modeSoho == 1) {
        cursorLeftMargin = host.screen.logicalXLast;
        return;
      }
      
      cursorLeftMargin = 0;
      cursorTopMargin++;
      
      if (minitelFDbl) {
        cursorTopMargin++;
      }
      
      if (cursorTopMargin > host.screen.logicalYLast) {
        if (minitelWrapAround) {
          while (cursorTopMargin > host.screen.logicalYLast) {
            scrollUp();
            cursorTopMargin--;
          }
        }
        else {
          cursorTopMargin = 1;
          if (minitelFDbl) {
            cursorTopMargin = 2;
          }
        }
      }
    }

    /// <summary>
    /// Stores one character at the cursor with an attribute word built from the current flags,
    /// redraws the row and advances the cursor. isSpace lets a pending delimiter flag turn this
    /// cell into a delimiter. Outside mode 0 the wrap happens before writing, and in mode 0 after
    /// writing.
    /// </summary>
    private void putChar(short ch, bool isSpace) {
      int h5;
      
      if (modeSoho != 0) {
        wrapCursor();
      }

      screenChars[cursorTopMargin * Screen.LOGICALXMAX + cursorLeftMargin] = ch & 255;
      // Base attribute: foreground in bits 0-3, background in bits 4-6. For example, foreground 3
      // on background 2 gives 3 | 32 = 35.
      h5 = serMenuDim | minitelNumberPadOffset << 4;
      // Row 0 only gets colours and optional double width. The cursor stops at the last column
      // instead of wrapping, and no scroll can happen from here.
      if (cursorTopMargin == 0) {
        if (minitelFTeleMode && cursorLeftMargin < host.screen.logicalXLast) {
          h5 |= 4096;
        }

        screenAttrs[cursorLeftMargin] = h5;
        if (cursorLeftMargin < host.screen.logicalXLast) {
          cursorLeftMargin++;
          if (minitelFTeleMode && cursorLeftMargin < host.screen.logicalXLast) {
            cursorLeftMargin++;
          }
        }
        
        dispatchPrzStyle();
        return;
      }

      if (graphicFlagBlink) {
        h5 |= 128;
      }

      if (graphicFlagBold) {
        h5 |= 256;
      }

      if (graphicFlagUnderline) {
        h5 |= 512;
      }

      if (minitelFInvertC) {
        h5 |= 1024;
      }

      // Graphic mode clears invert and both size flags, so mosaic cells are always single size and
      // not inverted. Only minitelFDblPlus, not minitelFPro, can make a graphic space a delimiter.
      if (minitelFGraphic) {
        invertScreen = minitelFTeleMode = minitelFDbl = false;
        h5 |= 16384;
        minitelFPro = false;
        if (isSpace && minitelFDblPlus) {
          h5 |= 32768;
          minitelFDblPlus = false;
        }
      } else
      if (isSpace) {
        if (minitelFDblPlus || minitelFPro) {
          h5 |= 32768;
          minitelFPro = minitelFDblPlus = false;
        }
      }

      if (minitelFTeleMode && cursorLeftMargin < host.screen.logicalXLast) {
        h5 |= 4096;
      }

      if (invertScreen) {
        h5 |= 8192;
      }

      // Double height writes the same byte and attribute into the row above, then marks this cell
      // with 2048 as the lower half. Only rows below 2 qualify, so row 0 is never used as an upper
      // half.
      if (minitelFDbl && cursorTopMargin > 1) {
        screenChars[(cursorTopMargin - 1) * Screen.LOGICALXMAX + cursorLeftMargin] = ch;
        screenAttrs[(cursorTopMargin - 1) * Screen.LOGICALXMAX + cursorLeftMargin] = h5;
        h5 |= 2048;
      }

      screenAttrs[cursorTopMargin * Screen.LOGICALXMAX + cursorLeftMargin] = h5;
      dispatchPrzStyle();
      cursorLeftMargin++;
      
      if (modeSoho == 0) {
        wrapCursor();
      }
      
      // After a double-width character, a filler space is written in the next column with double
      // width briefly turned off, which stops the recursive call from adding another filler. No
      // filler is written when the cursor has wrapped to column 0.
      if (minitelFTeleMode && cursorLeftMargin != 0) {
        minitelFTeleMode = false;
        putChar(32, isSpace);
        minitelFTeleMode = true;
      }
    }

    /// <summary>
    /// The screen is reinitialised only when the width actually changes, and the host panel is
    /// recalculated after it. The stored page is cleared either way.
    /// </summary>
    private void setColumns(int columns) {
      if (columns != host.screen.logicalXSize) {
        host.screen.init(host.screen.logicalYSize, columns);
        host.recalcPanel();
      }
      clearScreen();
    }


    /// <summary>
    /// Only parameter 0 prints the screen.
    /// </summary>
    private void mediaCopy() {

      if (paramValues[0] == 0) {
        printScreen(false);
      }
    }

    /// <summary>
    /// Selects a new background and arms the next space as a delimiter, which is the cell that
    /// carries this background along the row.
    /// </summary>
    private void setBackground(int color) {
      minitelNumberPadOffset = color;
      minitelFPro = true;
    }

    private void setInvert(bool on) {

      invertScreen = on;
    }

    public override bool formsEmulation() {
      return false;
    }

    public override String emuShort() {
      return StringTable.GetString2(37681);
    }

    public override String emuLong() {
      return StringTable.GetString2(37622);
    }

    /// <summary>
    /// Byte-at-a-time parser, with its state kept in cursorRow across calls. State 0 is plain text
    /// and controls, 1 follows ESC, 2 collects CSI parameters, 3 and 12 build accented characters,
    /// 7-8 read a position, 9 swallows one byte, 10 repeats the last character, 22-27 read ESC
    /// 0x39/0x3A/0x3B sequences, 28 skips intermediate bytes, and 29-32 skip a block.
    /// </summary>
    internal override void ProcessInput(int ch) {

      // The high bit is dropped, so bytes arrive in 0-127. Bytes 0 and 1 are ignored completely.
      ch &= 127;
      if (ch == 0) {
        return;
      }

      if (ch == 1) {
        return;
      }
      
      // Print-through mode: bytes go to print instead of the screen. ESC 0x3B followed by three
      // bytes is decoded here so the host can end this mode, in which case printStop is called, or
      // switch the screen off. An ESC followed by any other byte prints both bytes.
      if (printStopMinitel && !doScrollback) {
        switch (cursorRow) {
          case 0:
            if (ch == 0x1b) {
              cursorRow = 1;
              return;
            }
            print(ch, 0);
            break;
          case 1:
            if (ch == 0x3b) {
              cursorRow = 25;
              return;
            }
            print(0x1b, 0);
            print(ch, 0);
            break;
          case 25:
            minitelReceiveCSI[0] = ch;
            cursorRow = 26;
            return;
          case 26:
            minitelReceiveCSI[1] = ch;
            cursorRow = 27;
            return;
          case 27:
            switch (minitelReceiveCSI[0]) {
              case 0x60:
                switch (minitelReceiveCSI[1]) {
                  case 0x58:
                    if (ch == 0x52 || ch == 0x50) {
                      minitelScreenOn = false;
                    }

                    break;
                  case 0x5B:
                    if (ch == 0x52) {
                      printStopMinitel = false;
                      printStop();
                    }

                    break;
                  case 0x50:
                  case 0x52:
                    if (ch == 0x58) {
                      minitelScreenOn = false;
                    }

                    break;
                  default:
                    if (ch == 0x5B) {
                      printStopMinitel = false;
                      printStop();
                    }

                    break;
                }

                break;
              case 0x61:
                switch (minitelReceiveCSI[1]) {
                  case 0x58:
                    if (ch == 0x52 || ch == 0x50) {
                      minitelScreenOn = true;
                    }

                    break;
                  case 0x5B:
                    if (ch == 0x52) {
                      printStopMinitel = true;
                    }

                    break;
                  case 0x50:
                  case 0x52:
                    if (ch == 0x58) {
                      minitelScreenOn = true;
                    }

                    break;
                  default:
                    if (ch == 0x5B) {
                      printStopMinitel = true;
                    }

                    break;
                }

                break;
            }

            cursorRow = 0;
            return;
        }
      }
      
      // With print-through on and the screen switched off, nothing else reaches the screen.
      if (printStopMinitel && !minitelScreenOn && !doScrollback) {
        return;
      }
      
      switch (cursorRow) {
        // Skips a block opened by ESC 0x25. Only ESC 0x25 0x40 or ESC 0x2F 0x3F returns to state
        // 0, and any other byte after ESC falls back to skipping.
        case 29:
          if (ch == 0x1b) {
            cursorRow = 30;
          }
          
          return;
        case 30:
          switch (ch) {
            case 0x1b:
              cursorRow = 30;
              break;
            case 0x25:
              cursorRow = 31;
              break;
            case 0x2F:
              cursorRow = 32;
              break;
            default:
              cursorRow = 29;
              break;
          }
          
          return;
        case 31:
          switch (ch) {
            case 0x1b:
              cursorRow = 30;
              break;
            case 0x40:
              cursorRow = 0;
              break;
            default:
              cursorRow = 29;
              break;
          }
          
          return;
        case 32:
          switch (ch) {
            case 0x1b:
              cursorRow = 30;
              break;
            case 0x3F:
              cursorRow = 0;
              break;
            default:
              cursorRow = 29;
              break;
          }
          
          return;
        default:
          // A control byte cancels any pending sequence and is handled as a plain control, except
          // in state 5, which keeps waiting for byte 13.
          if (ch < 32 && cursorRow != 5) {
              cursorRow = 0;
          }

          switch (cursorRow) {
            case 0:
              int j;
              int h6;
              int h7;
              switch (ch) {
                case 0:
                  break;
                case 5:
                  // Control 5 answers with the configured answer string.
                  host.com.comSendIStr(host.config.emu.vtAnswerB);
                  break;
                case 7:
                  beep();
                  break;
                // Control 8 moves left. At column 0 of a page row it goes to the last column of
                // the previous row, and from row 1 it either scrolls down or wraps to the last
                // row. On row 0 at column 0 it does nothing.
                case 8:
                  if (cursorLeftMargin > 0) {
                    cursorLeftMargin--;
                  } else if (cursorTopMargin != 0) {
                    cursorLeftMargin = host.screen.logicalXLast;
                    if (cursorTopMargin > 1) {
                      cursorTopMargin--;
                    } else if (minitelWrapAround) {
                      scrollDown();
                    } else {
                      cursorTopMargin = host.screen.logicalYLast;
                    }
                  }

                  break;
                // Control 9 moves right, mirroring control 8. At the last column it goes to column
                // 0 of the next row, scrolling up or wrapping to row 1 at the bottom.
                case 9:
                  if (cursorLeftMargin < host.screen.logicalXLast) {
                    cursorLeftMargin++;
                  } else if (cursorTopMargin != 0) {
                    cursorLeftMargin = 0;
                    if (cursorTopMargin < host.screen.logicalYLast) {
                      cursorTopMargin++;
                    } else if (minitelWrapAround) {
                      scrollUp();
                    } else {
                      cursorTopMargin = 1;
                    }
                  }

                  break;
                // Control 10 on row 0 returns to the page position saved when state 8 moved the
                // cursor into row 0. On page rows it moves down, scrolling or wrapping at the
                // bottom.
                case 10:
                  if (cursorTopMargin == 0) {
                    cursorLeftMargin = _saveCursorPositionCol;
                    cursorTopMargin = _saveCursorPositionRow;
                  } else if (cursorTopMargin < host.screen.logicalYLast) {
                    cursorTopMargin++;
                  } else if (minitelWrapAround) {
                    scrollUp();
                  } else {
                    cursorTopMargin = 1;
                  }

                  break;
                // Control 11 moves up. From row 1 it scrolls down or wraps to the last row, and on
                // row 0 it does nothing.
                case 11:
                  if (cursorTopMargin > 1) {
                    cursorTopMargin--;
                  } else if (cursorTopMargin != 0) {
                    if (minitelWrapAround) {
                      scrollDown();
                    } else {
                      cursorTopMargin = host.screen.logicalYLast;
                    }
                  }

                  break;
                // Control 12 hands the whole screen to scrollback when one exists, then clears the
                // page, homes the cursor to row 1 column 0 and resets attributes.
                case 12:
                  if (host.scrollback != null) {
                    host.scrollback.moveToScrollback(0, host.screen.logicalYSize);
                  }
                  
                  clearArea(0, 1, host.screen.logicalXSize, host.screen.logicalYLast);
                  cursorLeftMargin = 0;
                  cursorTopMargin = 1;
                  resetAttributes();
                  break;
                case 13:
                  cursorLeftMargin = 0;
                  break;
                // Control 14 enters graphic mode, but only in mode 0. It clears invert, blink and
                // size flags and arms a delimiter for the next space.
                case 14:
                  if (modeSoho == 0) {
                    minitelFGraphic = true;
                    minitelFInvertC = false;
                    setInvert(false);
                    graphicFlagBlink = false;
                    minitelFTeleMode = false;
                    minitelFDbl = false;
                    minitelFDblPlus = true;
                  }
                  
                  break;
                case 15:
                  minitelFGraphic = false;
                  minitelFInvertC = false;
                  break;
                case 17:
                  host.screen.setCursorSuppress(false);
                  break;
                // Control 18 waits for a count byte in state 10. Controls 19 and 29 swallow the
                // next printable byte through state 9.
                case 18:
                  cursorRow = 10;
                  break;
                case 19:
                  cursorRow = 9;
                  break;
                case 20:
                  host.screen.setCursorSuppress(true);
                  break;
                // Controls 22 and 25 start an accented or special character, except in graphic
                // mode, where they are ignored.
                case 22:
                  if (!minitelFGraphic) {
                    cursorRow = 3;
                  }
                  
                  break;
                // Control 24 blanks from the cursor to the end of the row by writing spaces with
                // putChar, so current attributes apply, then restores the cursor. On a page row
                // the loop stops once putChar leaves the row or wraps.
                case 24:
                  h7 = cursorLeftMargin;
                  h6 = cursorTopMargin;
                  
                  if (h6 == 0) {
                    j = cursorLeftMargin;
                    for (; j <= host.screen.logicalXLast; j = 1 + j) {
                      putChar(32, false);
                    }
                  } else {
                    do {
                      putChar(32, false);
                    }
                    while (cursorTopMargin == h6 && cursorLeftMargin > h7 && cursorLeftMargin < host.screen.logicalXSize);
                  }
                  
                  cursorLeftMargin = h7;
                  cursorTopMargin = h6;
                  break;
                case 25:
                  if (!minitelFGraphic) {
                    cursorRow = 3;
                  }
                  
                  break;
                case 27:
                  cursorRow = 1;
                  break;
                case 29:
                  cursorRow = 9;
                  break;
                // Control 30 homes the cursor to row 1 column 0 and resets attributes, without
                // clearing anything.
                case 30:
                  cursorLeftMargin = 0;
                  cursorTopMargin = 1;
                  resetAttributes();
                  break;
                case 31:
                  cursorRow = 7;
                  break;
                default:
                  // Printable byte: outside mode 0 it is first translated through inpXLP. It is
                  // remembered for the repeat sequence, a cell is opened first in insert mode, and
                  // then it is written.
                  if (ch >= 32 && ch <= 255) {
                    if (modeSoho != 0) {
                      ch = host.config.emu.inpXLP[ch];
                    }

                    minitelC = (char) ch;
                    if (isInsertMode()) {
                      insertChars(1);
                    }
                    
                    putChar((short) ch, ch == 32);
                  }

                  break;
              }

              break;
            // ESC state. The first group jumps to the longer sequences, and 0x35-0x37 swallow one
            // further byte. 0x40-0x47 set the foreground, 0x50-0x57 the background, and 0x4C-0x4F
            // select normal, double-height, double-width or double-size characters.
            case 1:
              switch (ch) {
                case 0x39:
                  cursorRow = 22;
                  return;
                case 0x3A:
                  cursorRow = 23;
                  return;
                case 0x3B:
                  cursorRow = 25;
                  return;
                case 0x37:
                case 0x36:
                case 0x35:
                  cursorRow = 9;
                  return;
                case 0x25:
                  cursorRow = 29;
                  return;
                case 0x40:
                  serMenuDim = 0;
                  break;
                case 0x41:
                  serMenuDim = 1;
                  break;
                case 0x42:
                  serMenuDim = 2;
                  break;
                case 0x43:
                  serMenuDim = 3;
                  break;
                case 0x44:
                  serMenuDim = 4;
                  break;
                case 0x45:
                  serMenuDim = 5;
                  break;
                case 0x46:
                  serMenuDim = 6;
                  break;
                case 0x47:
                  serMenuDim = 7;
                  break;
                case 0x48:
                  graphicFlagUnderline = true;
                  break;
                case 0x49:
                  graphicFlagUnderline = false;
                  break;
                case 0x4A:
                case 0x4B:
                  break;
                case 0x4C:
                  minitelFTeleMode = minitelFDbl = false;
                  break;
                // Double height and double size are accepted only below row 1, because the upper
                // half needs a page row above.
                case 0x4D:
                  if (cursorTopMargin > 1) {
                    minitelFTeleMode = false;
                    minitelFDbl = true;
                  }
                  
                  break;
                case 0x4E:
                  minitelFTeleMode = true;
                  minitelFDbl = false;
                  break;
                case 0x4F:
                  if (cursorTopMargin > 1) {
                    minitelFTeleMode = minitelFDbl = true;
                  }

                  break;
                case 0x50:
                  setBackground(0);
                  break;
                case 0x51:
                  setBackground(1);
                  break;
                case 0x52:
                  setBackground(2);
                  break;
                case 0x53:
                  setBackground(3);
                  break;
                case 0x54:
                  setBackground(4);
                  break;
                case 0x55:
                  setBackground(5);
                  break;
                case 0x56:
                  setBackground(6);
                  break;
                case 0x57:
                  setBackground(7);
                  break;
                // 0x58 sets bold. The 0x59/0x5A and 0x5F cases toggle blink, inverted mosaic or
                // bold. Each change outside graphic mode arms a delimiter on the next space so the
                // serial attribute takes effect.
                case 0x58:
                  graphicFlagBold = minitelFDblPlus = true;
                  break;
                case 0x59:
                  if (minitelFGraphic) {
                    minitelFInvertC = false;
                  } else {
                    graphicFlagBlink = false;
                    minitelFDblPlus = true;
                  }
                  
                  break;
                case 0x5A:
                  if (minitelFGraphic) {
                    minitelFInvertC = true;
                  } else {
                    graphicFlagBlink = minitelFDblPlus = true;
                  }
                  
                  break;
                // ESC [ starts a CSI sequence with one zeroed parameter and the '?' flag cleared.
                case 0x5B:
                  cursorRow = 2;
                  paramCount = 1;
                  isVt100 = false;
                  h7 = 0;
                  for (; h7 < MENUZ_END; h7++) {
                    paramValues[h7] = 0;
                  }

                  return;
                case 0x5C:
                  setInvert(false);
                  break;
                case 0x5D:
                  setInvert(true);
                  break;
                case 0x5E:
                  break;
                case 0x5F:
                  graphicFlagBold = false;
                  minitelFDblPlus = true;
                  break;
                // Reports the cursor as three bytes: 31, row + 64, column + 65. For example, row
                // 1, column 0 gives 31, 65, 65, the same form state 8 accepts.
                case 0x61:
                  host.com.comBSend(31);
                  host.com.comBSend(cursorTopMargin + 64);
                  host.com.comBSend(cursorLeftMargin + 65);
                  host.com.comBFlush();
                  break;
                // ESC 0x63 performs a full clear, including row 0 and all attributes.
                case 0x63:
                  clearScreen();
                  break;
              }
              
              // Bytes 32-47 after ESC are intermediates, skipped in state 28. Those in this range
              // that already returned above are not counted.
              if (ch >= 32 && ch <= 47) {
                cursorRow = 28;
                minitelIgnoreStopChars = 0;
                return;
              }
              
              cursorRow = 0;
              break;
            // Repeats the last printable byte (ch - 64) times. For example, 0x43 (67) writes it 3
            // times, and any count byte below 65 writes nothing.
            case 10:
              j = 65;
              for (; j <= ch; j = 1 + j) {
                putChar((short) minitelC, minitelC == ' ');
              }

              cursorRow = 0;
              break;
            case 7:
              minitelPosChar = ch;
              cursorRow = 8;
              break;
            // Two digits give a row number with column 0: '1','2' gives row 12. Otherwise both
            // bytes must be 0x40-127, giving row = first - 64 and column = second - 65, so 0x41
            // 0x41 means row 1, column 0.
            case 8:
              if (minitelPosChar >= '0' && minitelPosChar <= '9' && ch >= '0' && ch <= '9') {
                h7 = 0;
                h6 = (minitelPosChar & 15) * 10 + (ch & 15);
              } else {
                if (minitelPosChar < '@' || minitelPosChar > 127 || ch < '@' || ch > 127) {
                  cursorRow = 0;
                  return;
                }
                
                h7 = ch - 65;
                h6 = minitelPosChar - 64;
              }
              
              // An in-range position moves the cursor, and moving from a page row into row 0 saves
              // the page position for control 10 to restore. An out-of-range position homes to row
              // 1, column 0. Attributes are reset in every case that gets this far.
              if (h7 >= 0 && h7 < host.screen.logicalXSize && h6 >= 0 && h6 <= host.screen.logicalYLast) {
                if (h6 == 0 && cursorTopMargin != 0) {
                  _saveCursorPositionRow = cursorTopMargin;
                  _saveCursorPositionCol = cursorLeftMargin;
                }
                
                cursorLeftMargin = h7;
                cursorTopMargin = h6;
              } else {
                cursorLeftMargin = 0;
                cursorTopMargin = 1;
              }
              
              resetAttributes();
              cursorRow = 0;
              break;
            // Second byte of an accented or special character. Listed bytes are replaced by fixed
            // codes, 0x40-0x4F become a pending accent for state 12, and any other byte gets bit
            // 128 set before it is written.
            case 3:
              cursorRow = 0;
              
              switch (ch) {
                case '$':
                  break;
                case '&':
                  ch = 35;
                  break;
                case '(':
                  ch = 164;
                  break;
                case ')':
                  ch = 145;
                  break;
                case '*':
                  ch = 34;
                  break;
                case ',':
                  ch = 154;
                  break;
                case '-':
                  ch = 30;
                  break;
                case '.':
                  ch = 11;
                  break;
                case '/':
                  ch = 31;
                  break;
                case '4':
                  ch = 215;
                  break;
                case '8':
                  ch = 247;
                  break;
                case '9':
                  ch = 146;
                  break;
                case ':':
                  ch = 34;
                  break;
                case 'R':
                  ch = 174;
                  break;
                case 'S':
                  ch = 169;
                  break;
                case 'a':
                  ch = 198;
                  break;
                case 'b':
                  ch = 208;
                  break;
                case 'c':
                  ch = 170;
                  break;
                case 'i':
                  ch = 216;
                  break;
                case 'j':
                  ch = 150;
                  break;
                case 'k':
                  ch = 186;
                  break;
                case 'l':
                  ch = 222;
                  break;
                case 'q':
                  ch = 230;
                  break;
                case 'r':
                case 's':
                  ch = 240;
                  break;
                case 'y':
                  ch = 248;
                  break;
                case 'z':
                  ch = 155;
                  break;
                case '{':
                  ch = 223;
                  break;
                case '|':
                  ch = 254;
                  break;
                default:
                  if (ch >= 64 && ch <= 79) {
                    minitelCSIAt = ch;
                    cursorRow = 12;
                    return;
                  }

                  ch |= 128;
                  break;
              }
              
              putChar((short) ch, ch == 32);
              break;
            // Combines the pending accent with the base byte into a single code. For example,
            // accent 0x41 with 0x65 gives 232. Base bytes with no entry for that accent are
            // written unchanged.
            case 12:
              switch (minitelCSIAt) {
                case 0x41:
                  switch (ch) {
                    case 0x41:
                      ch = 192;
                      break;
                    case 0x45:
                      ch = 200;
                      break;
                    case 0x49:
                      ch = 204;
                      break;
                    case 0x4F:
                      ch = 210;
                      break;
                    case 0x55:
                      ch = 217;
                      break;
                    case 0x61:
                      ch = 224;
                      break;
                    case 0x65:
                      ch = 232;
                      break;
                    case 0x69:
                      ch = 236;
                      break;
                    case 0x6f:
                      ch = 242;
                      break;
                    case 0x75:
                      ch = 249;
                      break;
                  }

                  break;
                case 0x42:
                  switch (ch) {
                    case 0x41:
                      ch = 193;
                      break;
                    case 0x45:
                      ch = 201;
                      break;
                    case 0x49:
                      ch = 205;
                      break;
                    case 0x4F:
                      ch = 211;
                      break;
                    case 0x55:
                      ch = 218;
                      break;
                    case 0x59:
                      ch = 221;
                      break;
                    case 0x61:
                      ch = 225;
                      break;
                    case 0x65:
                      ch = 233;
                      break;
                    case 0x69:
                      ch = 237;
                      break;
                    case 0x6f:
                      ch = 243;
                      break;
                    case 0x75:
                      ch = 250;
                      break;
                    case 0x79:
                      ch = 253;
                      break;
                  }

                  break;
                case 0x43:
                  switch (ch) {
                    case 0x41:
                      ch = 194;
                      break;
                    case 0x45:
                      ch = 202;
                      break;
                    case 0x49:
                      ch = 206;
                      break;
                    case 0x4F:
                      ch = 212;
                      break;
                    case 0x55:
                      ch = 219;
                      break;
                    case 0x61:
                      ch = 226;
                      break;
                    case 0x65:
                      ch = 234;
                      break;
                    case 0x69:
                      ch = 238;
                      break;
                    case 0x6f:
                      ch = 244;
                      break;
                    case 0x75:
                      ch = 251;
                      break;
                  }

                  break;
                case 0x44:
                  switch (ch) {
                    case 0x41:
                      ch = 195;
                      break;
                    case 0x4E:
                      ch = 209;
                      break;
                    case 0x4F:
                      ch = 213;
                      break;
                    case 0x61:
                      ch = 227;
                      break;
                    case 0x6e:
                      ch = 241;
                      break;
                    case 0x6f:
                      ch = 245;
                      break;
                  }

                  break;
                case 0x48:
                case 0x49:
                  switch (ch) {
                    case 0x41:
                      ch = 196;
                      break;
                    case 0x45:
                      ch = 203;
                      break;
                    case 0x49:
                      ch = 207;
                      break;
                    case 0x4F:
                      ch = 214;
                      break;
                    case 0x55:
                      ch = 220;
                      break;
                    case 0x61:
                      ch = 228;
                      break;
                    case 0x65:
                      ch = 235;
                      break;
                    case 0x69:
                      ch = 239;
                      break;
                    case 0x6f:
                      ch = 246;
                      break;
                    case 0x75:
                      ch = 252;
                      break;
                    case 0x79:
                      ch = 255;
                      break;
                  }

                  break;
                case 0x4A:
                  switch (ch) {
                    case 0x41:
                      ch = 197;
                      break;
                    case 0x61:
                      ch = 229;
                      break;
                  }

                  break;
                case 0x4B:
                  switch (ch) {
                    case 0x43:
                      ch = 199;
                      break;
                    case 0x63:
                      ch = 231;
                      break;
                  }

                  break;
              }
              
              putChar((short) ch, ch == 32);
              cursorRow = 0;
              break;
            // Skips intermediate bytes after ESC until a byte of 47 or above ends the sequence.
            case 28:
              minitelIgnoreStopChars++;
              if (ch < 32) {
                cursorRow = 0;
                ProcessInput(ch);
                return;
              }

              if (ch >= 47) {
                cursorRow = 0;
              }

              break;
            // Swallows exactly one byte. A control byte here is handled as a normal control
            // instead.
            case 9:
              cursorRow = 0;
              if (ch < 32) {
                ProcessInput(ch);
                return;
              }

              break;
            // CSI state: digits build the current parameter, ';' starts the next, '?' sets
            // isVt100, and ESC restarts an escape sequence. Any other byte ends the sequence, runs
            // the matching handler, and returns to state 0.
            case 2:
              switch (ch) {
                case 0x30:
                case 0x31:
                case 0x32:
                case 0x33:
                case 0x34:
                case 0x35:
                case 0x36:
                case 0x37:
                case 0x38:
                case 0x39:
                  // Saturates instead of overflowing: the test guarantees value * 10 + digit stays
                  // at or below int.MaxValue, so oversized numbers become int.MaxValue. For
                  // example, "123" builds 1, 12, then 123.
                  if (paramValues[paramCount - 1] <= (int.MaxValue - (ch - 48)) / 10) {
                    paramValues[paramCount - 1] = paramValues[paramCount - 1] * 10 + ch - 48;
                  } else {
                    paramValues[paramCount - 1] = int.MaxValue;
                  }
                  return;
                case 0x3B:
                  if (paramCount < MENUZ_END) {
                    paramCount++;
                  }
                  
                  return;
                case 0x3F:
                  isVt100 = true;
                  return;
                case 0x1B:
                  cursorRow = 1;
                  return;
                case 0x40:
                  insertChars(paramValues[0]);
                  break;
                case 0x41:
                  cursorUp();
                  break;
                case 0x42:
                  cursorDown();
                  break;
                case 0x43:
                  cursorForward();
                  break;
                case 0x44:
                  cursorBack();
                  break;
                case 0x48:
                  cursorPosition();
                  break;
                case 0x4A:
                  eraseInDisplay();
                  break;
                case 0x4B:
                  eraseInLine();
                  break;
                case 0x4C:
                  insertLines();
                  break;
                case 0x4D:
                  deleteLines();
                  break;
                case 0x50:
                  deleteChars();
                  break;
                case 0x68:
                  setMode();
                  break;
                case 0x69:
                  mediaCopy();
                  break;
                case 0x6C:
                  resetMode();
                  break;
                case 0x6D:
                  selectGraphicRendition();
                  break;
                // ESC [ 997 x resets the terminal, and other x parameters go to processCsiX in the
                // base class. Whatever state the handler leaves, other than 2, is kept by
                // returning before the reset to state 0.
                case 0x78:
                  h6 = paramValues[0];
                  if (h6 == 997) {
                    ResetTerminal();
                  } else {
                    processCsiX(paramValues[0]);
                  }

                  if (cursorRow != 2) {
                    return;
                  }
                  
                  break;
                // ESC [ ? { returns to mode 0 at 40 columns and clears the screen.
                case 0x7B:
                  if (isVt100) {
                    modeSoho = 0;
                    setColumns(40);
                    sendResponse(StringTable.GetString2(59668));
                  }
                  
                  break;
              }

              cursorRow = 0;
              break;
            case 5:
              if (ch == 13) {
                cursorRow = 0;
              }

              break;
            // ESC 0x39 takes one byte. 0x7F leaves mode 1 for mode 0 at 40 columns before
            // answering, and 0x7B sends a fixed string directly to the line.
            case 22:
              cursorRow = 0;
              switch (ch) {
                case 0x70:
                  sendResponse(StringTable.GetString2(59673));
                  break;
                case 0x7B:
                  host.com.comSendStr(StringTable.GetString2(59682));
                  break;
                case 0x7F:
                  if (modeSoho == 1) {
                    modeSoho = 0;
                    setColumns(40);
                  }
                  
                  sendResponse(StringTable.GetString2(59668));
                  break;
              }

              break;
            // ESC 0x3A takes two bytes: the first is kept in minitelReceiveCSI[0] and the second
            // selects the action in state 24.
            case 23:
              cursorRow = 24;
              minitelReceiveCSI[0] = ch;
              break;
            case 24:
              cursorRow = 0;
              switch (ch) {
                case 0x43:
                  switch (minitelReceiveCSI[0]) {
                    case 0x69:
                      minitelWrapAround = true;
                      break;
                    case 0x6A:
                      minitelWrapAround = false;
                      break;
                  }
                  
                  // Status byte: 64 plus 1 when not at 40 columns, 2 when wraparound is on, and 8
                  // when the C7 flag is set. For example, 40 columns with wraparound and C7 gives
                  // 64 | 2 | 8 = 74.
                  j = 64;
                  if (host.screen.logicalXSize != 40) {
                    j |= 1;
                  }
                  
                  if (minitelWrapAround) {
                    j |= 2;
                  }
                  
                  if (minitelC7Displayed) {
                    j |= 8;
                  }
                  
                  sendResponse(StringTable.GetString2(59693) + (char) j);
                  break;
                case 0x45:
                  switch (minitelReceiveCSI[0]) {
                    case 0x69:
                      minitelC7Displayed = true;
                      break;
                    case 0x6A:
                      minitelC7Displayed = false;
                      break;
                  }
                  
                  j = 64;
                  if (host.screen.logicalXSize != 40) {
                    j |= 1;
                  }
                  
                  if (minitelWrapAround) {
                    j |= 2;
                  }
                  
                  if (minitelC7Displayed) {
                    j |= 8;
                  }
                  
                  sendResponse(StringTable.GetString2(59693) + (char) j);
                  break;
                case 0x6A:
                case 0x6B:
                  if (minitelReceiveCSI[0] == 124) {
                    printScreen(false);
                  }

                  break;
                // 0x31 then 0x7D switches to mode 2 and 0x32 then 0x7D to mode 1 with wraparound,
                // both at 80 columns. 0x32 then 0x7E returns to mode 0 at 40 columns. Each switch
                // clears the screen through setColumns.
                case 0x7D:
                  switch (minitelReceiveCSI[0]) {
                    case 0x31:
                      modeSoho = 2;
                      setColumns(80);
                      sendResponse(StringTable.GetString2(59700));
                      break;
                    case 0x32:
                      modeSoho = 1;
                      minitelWrapAround = minitelC7Displayed = true;
                      setColumns(80);
                      sendResponse(StringTable.GetString2(59709));
                      break;
                  }

                  break;
                case 0x7E:
                  if (minitelReceiveCSI[0] == 50) {
                    modeSoho = 0;
                    setColumns(40);
                    sendResponse(StringTable.GetString2(59714));
                  }

                  break;
              }

              break;
            // ESC 0x3B takes three bytes. The first two are stored, and the third, together with
            // them, switches the screen or print-through on (0x61) or off (0x60). Unlike the
            // print-through branch, turning print-through off here does not call printStop.
            case 25:
              cursorRow = 26;
              minitelReceiveCSI[0] = ch;
              break;
            case 26:
              cursorRow = 27;
              minitelReceiveCSI[1] = ch;
              break;
            case 27:
              switch (minitelReceiveCSI[0]) {
                case 0x60:
                  switch (minitelReceiveCSI[1]) {
                    case 0x58:
                      if (ch == 0x52 || ch == 0x50) {
                        minitelScreenOn = false;
                      }

                      break;
                    case 0x5B:
                      if (ch == 0x52) {
                        printStopMinitel = false;
                      }

                      break;
                    case 0x50:
                    case 0x52:
                      if (ch == 0x58) {
                        minitelScreenOn = false;
                      }

                      break;
                    default:
                      if (ch == 0x5B) {
                        printStopMinitel = false;
                      }

                      break;
                  }

                  break;
                case 0x61:
                  switch (minitelReceiveCSI[1]) {
                    case 0x58:
                      if (ch == 0x52 || ch == 0x50) {
                        minitelScreenOn = true;
                      }

                      break;
                    case 0x5B:
                      if (ch == 0x52) {
                        printStopMinitel = true;
                      }

                      break;
                    case 0x50:
                    case 0x52:
                      if (ch == 0x58) {
                        minitelScreenOn = true;
                      }

                      break;
                    default:
                      if (ch == 0x5B) {
                        printStopMinitel = true;
                      }

                      break;
                  }

                  break;
              }

              cursorRow = 0;
              break;
          }

          return;
      }
    }

    /// <summary>
    /// Sends the fixed function-key prefix string followed by the key byte as one string.
    /// </summary>
    private void sendFunctionKey(int key) {

      host.com.comSendStr(StringTable.GetString2(59719) + (char) key);
    }


    /// <summary>
    /// Sends ESC [ and the key byte, each through sendKey.
    /// </summary>
    private void sendCsiKey(int key) {

      sendKey(27, false);
      sendKey(0x5B, false);
      sendKey(key, false);
    }

    /// <summary>
    /// Keeps the low byte only. Carriage return is sent as function key 65 and byte 8 as function
    /// key 71, byte 0 only beeps, and anything else goes out unchanged.
    /// </summary>
    private void sendChar(int ch) {

      ch &= 255;
      if (ch == '\r') {
        sendFunctionKey(65);
      } else
      if (ch == 8) {
        sendFunctionKey(71);
      } else
      if (ch == 0) {
        beep();
      } else {
        sendKey(ch, false);
      }
    }
    /// <summary>
    /// Translates the key through the otpXLP table before sending.
    /// </summary>
    internal override void SendOtpKey(int key) {
      sendChar(host.config.emu.otpXLP[key]);
    }

    /// <summary>
    /// Maps special key codes to output. Codes 20-28 become function keys 65-73 (key + 45, so 20
    /// gives 65). Codes 51-54 send controls 11, 10, 9 and 8 in mode 0, or ESC [ 65-68 otherwise,
    /// the same bytes ProcessInput treats as cursor moves. Unlisted codes beep.
    /// </summary>
    internal override void SendSpecialKey(int key) {

      switch (key) {
        default:
          beep();
          break;
        case 57:
        case 44:
          sendFunctionKey(65);
          break;
        case 20:
        case 21:
        case 22:
        case 23:
        case 24:
        case 25:
        case 26:
        case 27:
        case 28:
          sendFunctionKey(key + 45);
          break;
        case 29:
          sendFunctionKey(68);
          break;
        case 50:
          sendFunctionKey(67);
          break;
        case 54:
          if (modeSoho == 0) {
            sendKey(8, false);
          } else {
            sendCsiKey(68);
          }

          break;
        case 53:
          if (modeSoho == 0) {
            sendKey(9, false);
          } else {
            sendCsiKey(67);
          }

          break;
        case 52:
          if (modeSoho == 0) {
            sendKey(10, false);
          } else {
            sendCsiKey(66);
          }

          break;
        case 51:
          if (modeSoho == 0) {
            sendKey(11, false);
          } else {
            sendCsiKey(65);
          }

          break;
        case 45:
          sendFunctionKey(70);
          break;
        case 189:
          sendFunctionKey(69);
          break;
        case 56:
          sendFunctionKey(72);
          break;
        case 55:
          sendFunctionKey(66);
          break;
        case 48:
          sendFunctionKey(73);
          break;
        case 47:
          sendKey(12, false);
          break;
      }
    }
    /// <summary>
    /// Runs ESC 0x63 through ProcessInput, which leads to clearScreen in the ESC state.
    /// doScrollback is cleared for the two calls and restored afterwards.
    /// </summary>
    internal override void ResetRemote() {
      bool sav_doScrollback = doScrollback;
      doScrollback = false;
      ProcessInput(0x1b);
      ProcessInput(0x63);
      doScrollback = sav_doScrollback;
    }

    internal override bool SupportsLocalEcho() {
      return false;
    }
  }
}
