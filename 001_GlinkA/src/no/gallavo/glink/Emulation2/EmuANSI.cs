/*
 * Interprets a host byte stream as an ANSI/VT-style terminal and turns local key codes into the
 * byte sequences sent back to the host. ProcessInputChar is a one-character-at-a-time state
 * machine whose state lives in cursorRow. Plain characters and C0 controls go to interpCharVT and
 * ESC leads to interpESC. CSI parameters build up in paramValues and paramCount until a final
 * character dispatches to one of the vt* handlers, after which the state returns to 0. The
 * handlers act on host.screen through the cursor in cursorLeftMargin (column) and cursorTopMargin
 * (row), the scroll region in scrollTopMargin/scrollBottomMargin, and the currentAttr that
 * setAttributes derives from the SGR flags. Replies and key sequences go out through host.com or
 * charSendB and are then flushed; HardReset and resetVTterminal set the default state, and
 * resetVTterminal also records it with saveCursor.
 */
using System;
using Glink.Internal;

namespace no.gallavo.glink.Emulation2
{
    /// <summary>
    /// Emulator subclass whose host input arrives through ProcessInputChar and whose keyboard
    /// output leaves through SendCharacter and SendKeyCode; most private members here serve one of
    /// those two paths or the reset logic.
    /// </summary>
    public class EmuANSI : Emulator
    {
        /// <summary>
        /// Foreground colour picked by SGR 30–39 as a 3-bit value, or -1 after resetSGR, which
        /// tells setAttributes to keep the foreground from the sgrMappings entry.
        /// </summary>
        private int SGRfgCol;
        /// <summary>
        /// Which of the four charsetFlags slots (0–3) the next character will designate; set by ESC
        /// ( ) * + before entering state 11.
        /// </summary>
        private int gSet;
        /// <summary>
        /// Number of CSI parameters seen so far; ESC [ starts it at 1 and each ';' adds one, up to
        /// the 12 slots of paramValues.
        /// </summary>
        private int paramCount;
        /// <summary>
        /// Background colour picked by SGR 40–49 as a 3-bit value, or -1 to keep the background
        /// from the sgrMappings entry.
        /// </summary>
        private int SGRbgCol;
        /// <summary>
        /// Cursor column and, on the next line, row recorded by saveCursor and put back by
        /// loadCursor.
        /// </summary>
        private int saveLoadX;
        private int saveLoadY;
        /// <summary>
        /// Top and bottom rows of the scroll region, 0-based and inclusive; resetVTterminal sets
        /// them to the whole screen and vtDecStbm changes them.
        /// </summary>
        private int scrollTopMargin;
        private int scrollBottomMargin;
        /// <summary>
        /// Set by ESC = and cleared by ESC &gt; or resetVTterminal.
        /// </summary>
        private bool keybAppMode;
        private bool graphicFlagReverse;
        private bool graphicFlagBold;
        private bool graphicFlagDim;
        private bool graphicFlagBlink;
        private bool invertScreen;
        private bool graphicFlagUnderline;
        private bool autoWrapMode;
        /// <summary>
        /// True when the current CSI sequence contained '?'. vtSetMode and vtResetMode use it to
        /// choose between the private mode numbers and the plain ones.
        /// </summary>
        private bool isVt100;
        private bool vtSingleQuote;
        /// <summary>
        /// Set by private mode 1 (ESC [ ? 1 h) and cleared by ESC [ ? 1 l. SendKeyCode reads it to
        /// choose between the ESC O and ESC [ forms of the four cursor keys.
        /// </summary>
        private bool bellPending;
        private bool printExtentMode;
        private bool vtUseNationalRep;
        private bool selectiveEraseMode;
        /// <summary>
        /// When true, vtCup counts rows from scrollTopMargin and stops at scrollBottomMargin;
        /// private mode 6 sets and clears it.
        /// </summary>
        private bool marginMode;
        private bool saveLoadGrMode;
        private bool vtUseDecGrAlt;
        private bool doubleWidthMode;
        private int saveLoadFg;
        private int saveLoadBg;
        private bool saveLoadReverse;
        private bool saveLoadUnderline;
        private bool saveLoadBold;
        private bool saveLoadDim;
        private bool saveLoadInverse;
        private bool saveLoadBlink;
        private bool saveLoadNationalRep;
        private bool saveLoadDecGrAlt;
        /// <summary>
        /// Index into charsetFlags of the set in use; SO (14) selects 1 and SI (15) selects 0.
        /// </summary>
        private int activeCharset;
        private int charsetShiftLock;
        private int lastChar;

        /// <summary>
        /// 32 replacement values used while graphics mode is on: a character from 96 upward is
        /// replaced by the entry at index c - 96.
        /// </summary>
        private readonly int[] unicodeGChar =
        {
            29,
            16,
            9,
            26,
            13,
            10,
            6,
            177,
            7,
            5,
            132,
            130,
            129,
            131,
            139,
            0,
            1,
            137,
            3,
            4,
            135,
            134,
            136,
            133,
            138,
            22,
            21,
            148,
            149,
            163,
            151,
            128
        };

        /// <summary>
        /// Numeric CSI parameters, zeroed on each ESC [. A parameter the host omits stays 0, and
        /// defaultParams or the handler itself turns that into the default.
        /// </summary>
        private int[] paramValues = new int[12];
        /// <summary>
        /// Characters collected by interpDCS since an ESC or 0x9B, compared against known sequences
        /// by vtInterpretPrint.
        /// </summary>
        private string rawInput = string.Empty;
        /// <summary>
        /// Scratch copies of one screen row's characters and, on the next line, its attributes,
        /// used for delete/insert of characters and for the screen fill in state 9.
        /// </summary>
        private short[] lineBuffer = new short[Screen.LOGICALXMAX];
        private short[] attrBuffer = new short[Screen.LOGICALXMAX];
        /// <summary>
        /// Designation character for each of G0–G3. vt52GrSetChar reads the active one: '0' turns
        /// on graphics mode, '&lt;' sets vtUseDecGrAlt and ':' sets vtUseNationalRep. These start
        /// values match what resetVTterminal restores.
        /// </summary>
        private char[] charsetFlags = {'B', 'B', '<', 'B'};
        /// <summary>
        /// Separate row buffer for printLine, so reading a row to print does not overwrite
        /// lineBuffer.
        /// </summary>
        private short[] printLineBuffer = new short[Screen.LOGICALXMAX];

        public EmuANSI()
            : base()
        {
        }

        internal override bool IsHostRelayEnabled()
        {
            return false;
        }


        public override bool formsEmulation()
        {
            return false;
        }

        public bool vipEmulation()
        {
            return false;
        }

        /// <summary>
        /// The short and long names come from the same StringTable entry.
        /// </summary>
        public override string emuShort()
        {
            return StringTable.GetString2(7481);
        }

        public override string emuLong()
        {
            return StringTable.GetString2(7481);
        }

        /// <summary>
        /// Forwards a character to the printer only while printingActive is set; otherwise it is
        /// dropped.
        /// </summary>
        private void printChar(int c)
        {
            if (printingActive)
            {
                print(c, 0);
            }
        }

        private void echoChar(int c)
        {
        }

        private void echoNewline()
        {
            echoChar(13);
            echoChar(10);
        }

        /// <summary>
        /// Switches the line width (80 or 132 from private mode 3). The screen is always cleared
        /// first, saving to scrollback when sbackSaveOnClear is set. If the width already matches,
        /// it returns there and the cursor is not moved. Otherwise it rebuilds the screen with the
        /// same row count, recalculates the panel, clears again without saving and homes the
        /// cursor.
        /// </summary>
        private void setScrSize(int columns)
        {
            host.screen.clearScreen(host.config.screen.sbackSaveOnClear);
            if (host.screen.logicalXSize == columns)
            {
                return;
            }

            host.screen
                .init(host.screen.logicalYSize, columns);
            host.recalcPanel();
            host.screen.clearScreen(false);
            cursorLeftMargin = 0;
            cursorTopMargin = 0;
        }

        /// <summary>
        /// Rebuilds currentAttr from the SGR flags and colours. Callers that change those fields
        /// must call this afterwards, because resetSGR and the flag setters do not.
        /// </summary>
        private void setAttributes()
        {
            int brightness;
            int i;

            // The flags form an index into sgrMappings: reverse 16 or dim 8, plus blink 1, invert
            // 2 and underline 4, giving 0–23. For example, dim with underline and invertScreen
            // gives 8 + 4 + 2 = 14.
            if (graphicFlagReverse)
            {
                brightness = 16;
            }
            else if (graphicFlagDim)
            {
                brightness = 8;
            }
            else
            {
                brightness = 0;
            }

            if (graphicFlagBlink)
            {
                brightness++;
            }

            if (invertScreen)
            {
                brightness += 2;
            }

            if (graphicFlagUnderline)
            {
                brightness += 4;
            }

            int attr = host.config.screen.sgrMappings[brightness];

            if (!host.config.screen.bwOnly)
            {
                // Host colours are applied only on colour displays; with bwOnly the mapped
                // attribute is used unchanged.
                i = SGRfgCol;
                int c = SGRbgCol;
                if (i >= 0)
                {
                    // If only a foreground is set and it equals the mapping's background (the
                    // upper nibble), the foreground is flipped with ^7 so text stays visible. For
                    // example, attr 0x70 with SGR 37 (i = 7) gives i = 0.
                    if (c < 0 && i == attr >> 4)
                    {
                        i ^= 0x07;
                    }

                    // Under invertScreen the foreground colour goes into bits 4–6 instead of bits
                    // 0–2. For example, SGR 34 (i = 1) on attr 0x07 gives 0x01 normally and 0x17
                    // when inverted.
                    if (invertScreen)
                    {
                        attr = (attr & 143) | (i << 4);
                    }
                    else
                    {
                        attr = (attr & 248) | i;
                    }
                }

                if (c >= 0)
                {
                    // Mirror of the foreground rule: a lone background that matches the mapped
                    // foreground (low three bits) is flipped with ^7.
                    if (i < 0 && c == (attr & 7))
                    {
                        c ^= 0x07;
                    }

                    if (invertScreen)
                    {
                        attr = (attr & 248) | c;
                    }
                    else
                    {
                        attr = (attr & 143) | (c << 4);
                    }
                }
            }

            if (graphicFlagBold)
            {
                // Bold keeps only bits 4–6 and copies them into bits 0–2. For example, 0x17
                // becomes 0x11, and the all-grey result 0x77 is raised to 0x7F.
                attr = (attr & 112) | ((attr & 112) >> 4);
                if (attr == 119)
                {
                    attr = 127;
                }
            }

            currentAttr = attr;
            // Extra attribute bits are added after the mapping: 0x80 when blink is on and
            // sgrUseUnderline is set, and 0x0400 when underline is on and sgrUseBlink is set.
            if (graphicFlagBlink && host.config.screen.sgrUseUnderline)
            {
                currentAttr |= 0x80;
            }

            if (graphicFlagUnderline && host.config.screen.sgrUseBlink)
            {
                currentAttr |= 0x0400;
            }
        }

        /// <summary>
        /// Returns the SGR state to its defaults: colours -1 (use the mapping), invertScreen from
        /// the configured inverse setting, and all other flags off. It does not recompute
        /// currentAttr.
        /// </summary>
        private void resetSGR()
        {
            SGRfgCol = -1;
            SGRbgCol = -1;
            invertScreen = host.config.screen.inverse;
            graphicFlagUnderline = graphicFlagBlink = graphicFlagReverse = graphicFlagDim = graphicFlagBold = false;
        }

        /// <summary>
        /// Restores everything saveCursor recorded, including graphics mode and charset flags, then
        /// calls setAttributes so currentAttr matches the restored flags. Before any save, the
        /// fields still hold their zero or false start values.
        /// </summary>
        private void loadCursor()
        {
            cursorLeftMargin = saveLoadX;
            cursorTopMargin = saveLoadY;
            vtUseDecGrAlt = saveLoadDecGrAlt;
            vtUseNationalRep = saveLoadNationalRep;
            setGrMode(saveLoadGrMode);
            SGRfgCol = saveLoadFg;
            SGRbgCol = saveLoadBg;
            invertScreen = saveLoadInverse;
            graphicFlagUnderline = saveLoadUnderline;
            graphicFlagBlink = saveLoadBlink;
            graphicFlagReverse = saveLoadReverse;
            graphicFlagDim = saveLoadDim;
            graphicFlagBold = saveLoadBold;
            setAttributes();
        }

        /// <summary>
        /// Records the cursor position, charset state and SGR state for ESC 7, CSI s and
        /// resetVTterminal; currentAttr itself is not stored because loadCursor recomputes it.
        /// </summary>
        private void saveCursor()
        {
            saveLoadX = cursorLeftMargin;
            saveLoadY = cursorTopMargin;
            saveLoadDecGrAlt = vtUseDecGrAlt;
            saveLoadNationalRep = vtUseNationalRep;
            saveLoadGrMode = isGrMode();
            saveLoadFg = SGRfgCol;
            saveLoadBg = SGRbgCol;
            saveLoadInverse = invertScreen;
            saveLoadUnderline = graphicFlagUnderline;
            saveLoadBlink = graphicFlagBlink;
            saveLoadReverse = graphicFlagReverse;
            saveLoadDim = graphicFlagDim;
            saveLoadBold = graphicFlagBold;
        }

        /// <summary>
        /// Applies each SGR parameter in order and recomputes the attribute once at the end. For
        /// example, ESC [ 1 ; 31 m sets graphicFlagReverse and SGRfgCol = 4. Values without a case
        /// are ignored.
        /// </summary>
        private void vtSgr()
        {
            // A paramCount of 0 is treated as one parameter, so paramValues[0] (0 after ESC [) is
            // processed.
            if (paramCount == 0)
            {
                paramCount = 1;
            }

            for (int i = 0; i < paramCount; i++)
            {
                switch (paramValues[i])
                {
                    // 0 resets to the defaults, so in ESC [ 0 ; 32 m the reset happens first and
                    // the colour still applies afterwards.
                    case 0:
                        resetSGR();
                        break;
                    // 1 and 2 exclude each other, since each clears the other's flag; 21 and 22
                    // clear both.
                    case 1:
                        graphicFlagReverse = true;
                        graphicFlagDim = false;
                        break;
                    case 2:
                        graphicFlagReverse = false;
                        graphicFlagDim = true;
                        break;
                    case 4:
                        graphicFlagBlink = true;
                        break;
                    case 5:
                    case 6:
                        graphicFlagUnderline = true;
                        break;
                    // 7 sets invertScreen to the opposite of the configured inverse setting rather
                    // than toggling it, so repeating ESC [ 7 m has no further effect; 27 sets it
                    // back.
                    case 7:
                        invertScreen = !host.config.screen.inverse;
                        break;
                    case 8:
                        graphicFlagBold = true;
                        break;
                    case 10:
                        vtUseDecGrAlt = false;
                        break;
                    case 12:
                        vtUseDecGrAlt = true;
                        break;
                    case 21:
                    case 22:
                        graphicFlagReverse = false;
                        graphicFlagDim = false;
                        break;
                    case 24:
                        graphicFlagBlink = false;
                        break;
                    case 25:
                    case 26:
                        graphicFlagUnderline = false;
                        break;
                    case 27:
                        invertScreen = host.config.screen.inverse;
                        break;
                    case 28:
                        graphicFlagBold = false;
                        break;
                    // Colour numbers are reordered into the 3-bit attribute value: 30–37 become
                    // 0,4,2,6,1,5,3,7, so 31 sets bit 2, 32 bit 1 and 34 bit 0. 40–47 use the same
                    // order for the background.
                    case 30:
                        SGRfgCol = 0;
                        break;
                    case 31:
                        SGRfgCol = 4;
                        break;
                    case 32:
                        SGRfgCol = 2;
                        break;
                    case 33:
                        SGRfgCol = 6;
                        break;
                    case 34:
                        SGRfgCol = 1;
                        break;
                    case 35:
                        SGRfgCol = 5;
                        break;
                    case 36:
                        SGRfgCol = 3;
                        break;
                    case 37:
                        SGRfgCol = 7;
                        break;
                    // 39 takes the foreground from the low three bits of the configured screen
                    // colour instead of returning it to -1.
                    case 39:
                        SGRfgCol = host.config.screen.scrColor & 7;
                        break;
                    case 40:
                        SGRbgCol = 0;
                        break;
                    case 41:
                        SGRbgCol = 4;
                        break;
                    case 42:
                        SGRbgCol = 2;
                        break;
                    case 43:
                        SGRbgCol = 6;
                        break;
                    case 44:
                        SGRbgCol = 1;
                        break;
                    case 45:
                        SGRbgCol = 5;
                        break;
                    case 46:
                        SGRbgCol = 3;
                        break;
                    case 47:
                        SGRbgCol = 7;
                        break;
                    // 49 takes the background from bits 4–6 of the configured screen colour.
                    case 49:
                        SGRbgCol = (host.config.screen.scrColor >> 4) & 7;
                        break;
                }
            }

            setAttributes();
        }

        /// <summary>
        /// Replaces a 0 in any of the first six parameters with 1, so an omitted count or position
        /// means 1; the other six slots are left unchanged.
        /// </summary>
        private void defaultParams()
        {
            for (int i = 0; i < 6; i++)
            {
                if (paramValues[i] == 0)
                {
                    paramValues[i] = 1;
                }
            }
        }

        /// <summary>
        /// Scrolls the region up one line only in roll mode; otherwise it raises status error 15
        /// and the screen and cursor stay as they were.
        /// </summary>
        private void scrollUpOne()
        {
            if (!isRollMode())
            {
                host.status.setError(15, false);
            }
            else
            {
                host.screen.scrollScreenUp(scrollTopMargin, scrollBottomMargin, 1);
            }
        }

        private void scrollDownOne()
        {
            if (!isRollMode())
            {
                host.status.setError(15, false);
            }
            else
            {
                host.screen.scrollScreenDown(scrollTopMargin, scrollBottomMargin, 1);
            }
        }

        /// <summary>
        /// Moves back to the previous tab stop, continuing from the end of earlier rows when none
        /// is found to the left. If no stop is found up to row 0, the loop ends with the row at -1,
        /// and the saved position is put back.
        /// </summary>
        private void moveCursorBackTab()
        {
            int x = cursorLeftMargin;
            int y = cursorTopMargin;
            do
            {
                while (cursorLeftMargin > 0)
                {
                    cursorLeftMargin--;
                    if (tabStops[cursorLeftMargin])
                    {
                        return;
                    }
                }

                // The scan restarts from logicalXSize so that the decrement inside the loop tests
                // every column of the previous row.
                cursorLeftMargin = host.screen.logicalXSize;
                cursorTopMargin--;
            } while (cursorTopMargin >= 0);

            cursorLeftMargin = x;
            cursorTopMargin = y;
        }

        /// <summary>
        /// Clears the screen (saving to scrollback when configured), homes the cursor and turns off
        /// graphics mode, the DEC alternate set and national replacement; other SGR state is kept.
        /// </summary>
        private void clearAndHome()
        {
            cursorLeftMargin = 0;
            cursorTopMargin = 0;
            host.screen.clearScreen(host.config.screen.sbackSaveOnClear);
            setGrMode(false);
            vtUseDecGrAlt = false;
            vtUseNationalRep = false;
        }

        /// <summary>
        /// Answers a position request with ESC [ then '0', the 1-based row as two digits, ';', the
        /// column as three digits and 'R'. For example, cursor row 3, column 10 (0-based) sends ESC
        /// [ 0 0 4 ; 0 1 1 R.
        /// </summary>
        private void positionReport()
        {
            host.com.comBSend(27);
            host.com.comBSend(91);
            host.com.comBSend(48);
            host.com.comBSend(48 + (cursorTopMargin + 1) / 10);
            host.com.comBSend(48 + (cursorTopMargin + 1) % 10);
            host.com.comBSend(59);
            host.com.comBSend(48 + (cursorLeftMargin + 1) / 100);
            host.com.comBSend(48 + (cursorLeftMargin + 1) / 10 % 10);
            host.com.comBSend(48 + (cursorLeftMargin + 1) % 10);
            host.com.comBSend(82);
            host.com.comBFlush();
        }

        /// <summary>
        /// Moves down one row until the bottom margin, then scrolls the region instead; the column
        /// is kept. A cursor below the bottom margin also scrolls rather than moving.
        /// </summary>
        private void lineFeed()
        {
            if (cursorTopMargin < scrollBottomMargin)
            {
                cursorTopMargin++;
            }
            else
            {
                scrollUpOne();
            }

            // captureOnCR decides which end of a line produces echo output: mode 0 echoes CR LF
            // here, mode 1 echoes at carriage return, and mode 2 echoes each control as received.
            switch (host.config.emu.captureOnCR)
            {
                case 0:
                    echoNewline();
                    break;
                case 1:
                    break;
                case 2:
                    echoChar(10);
                    break;
            }
        }

        /// <summary>
        /// Returns to column 0 and, when vtAddLFs is set, also performs a full lineFeed, so one CR
        /// moves to the start of the next line.
        /// </summary>
        private void carriageReturn()
        {
            cursorLeftMargin = 0;
            switch (host.config.emu.captureOnCR)
            {
                case 0:
                    break;
                case 1:
                    echoNewline();
                    break;
                case 2:
                    echoChar(13);
                    break;
            }

            if (host.config.emu.vtAddLFs)
            {
                lineFeed();
            }
        }

        /// <summary>
        /// Column 0 on the next row, scrolling at the bottom margin; used for ESC E, auto-wrap and
        /// tabs from the wrap column, with echo only for ESC E.
        /// </summary>
        private void nextLine(bool echo)
        {
            cursorLeftMargin = 0;
            if (cursorTopMargin < scrollBottomMargin)
            {
                cursorTopMargin++;
            }
            else
            {
                scrollUpOne();
            }

            if (echo)
            {
                echoNewline();
            }
        }

        /// <summary>
        /// Absolute column (CSI G). No default is applied, so a 0 or any value past the line width
        /// leaves the cursor where it is.
        /// </summary>
        private void vtCha()
        {
            if (paramValues[0] > 0 && paramValues[0] <= host.screen.logicalXSize)
            {
                cursorLeftMargin = paramValues[0] - 1;
            }
        }

        /// <summary>
        /// Relative move right (CSI a) that stops at the last column; a missing parameter (0) moves
        /// nothing.
        /// </summary>
        private void vtHpr()
        {
            for (int i = 0; i < paramValues[0]; i++)
            {
                if (cursorLeftMargin < host.screen.logicalXLast)
                {
                    cursorLeftMargin++;
                }
            }
        }

        /// <summary>
        /// Absolute row (CSI d), 1-based; 0 or a value beyond the screen height is ignored.
        /// </summary>
        private void vtVpa()
        {
            if (paramValues[0] > 0 && paramValues[0] <= host.screen.logicalYSize)
            {
                cursorTopMargin = paramValues[0] - 1;
            }
        }

        /// <summary>
        /// Relative move down (CSI e) that stops at the last row without scrolling.
        /// </summary>
        private void vtVpr()
        {
            for (int i = 0; i < paramValues[0]; i++)
            {
                if (cursorTopMargin < host.screen.logicalYLast)
                {
                    cursorTopMargin++;
                }
            }
        }

        /// <summary>
        /// Cursor position (CSI H and CSI f) with row and column defaulting to 1. For example, with
        /// marginMode on and scrollTopMargin 5, ESC [ 3 ; 10 H puts the cursor at row 2 + 5 = 7,
        /// column 9.
        /// </summary>
        private void vtCup()
        {
            defaultParams();
            int row = paramValues[0] - 1;
            int col = paramValues[1] - 1;
            // The column may equal logicalXSize, the position after the final column that
            // moveCursorRight treats as a pending wrap.
            if (col > host.screen.logicalXSize)
            {
                col = host.screen.logicalXSize;
            }

            if (col < 0)
            {
                col = host.screen.logicalXLast;
            }

            // In margin mode the row is relative to the scroll region and cannot go past its
            // bottom.
            if (marginMode)
            {
                row += scrollTopMargin;
                if (row > scrollBottomMargin)
                {
                    row = scrollBottomMargin;
                }
            }

            if (row > host.screen.logicalYLast)
            {
                row = host.screen.logicalYLast;
            }

            if (row < 0)
            {
                row = host.screen.logicalYLast;
            }

            cursorTopMargin = row;
            cursorLeftMargin = col;
        }

        /// <summary>
        /// One column left for CSI D. From column 0 it goes to the end of the previous row
        /// (logicalXLast when vtNo81, otherwise logicalXSize), and from the top row to the bottom
        /// row.
        /// </summary>
        private void cursorBackOne()
        {
            if (cursorLeftMargin == 0)
            {
                if (host.config.emu.vtNo81)
                {
                    cursorLeftMargin = host.screen.logicalXLast;
                }
                else
                {
                    cursorLeftMargin = host.screen.logicalXSize;
                }

                cursorTopMargin--;
                if (cursorTopMargin < 0)
                {
                    cursorTopMargin = host.screen.logicalYLast;
                }
            }
            else
            {
                cursorLeftMargin--;
            }
        }

        /// <summary>
        /// One column right for CSI C, allowed up to logicalXLast with vtNo81 or logicalXSize
        /// without it. Past that it moves to column 0 of the next row, and past the bottom row back
        /// to row 0, never scrolling.
        /// </summary>
        private void cursorForwardOne()
        {
            cursorLeftMargin++;
            if (host.config.emu.vtNo81)
            {
                if (cursorLeftMargin <= host.screen.logicalXLast)
                {
                    return;
                }
            }
            else if (cursorLeftMargin <= host.screen.logicalXSize)
            {
                return;
            }

            cursorLeftMargin = 0;
            cursorTopMargin++;
            if (cursorTopMargin > host.screen.logicalYLast)
            {
                cursorTopMargin = 0;
            }
        }

        /// <summary>
        /// Cursor down by the count (default 1). It moves row by row and wraps from the last row to
        /// row 0 instead of stopping or scrolling.
        /// </summary>
        private void vtCud()
        {
            defaultParams();
            for (int i = 0; i < paramValues[0]; i++)
            {
                if (cursorTopMargin >= host.screen.logicalYLast)
                {
                    cursorTopMargin = 0;
                }
                else
                {
                    cursorTopMargin++;
                }
            }
        }

        /// <summary>
        /// Cursor up by the count (default 1), wrapping from row 0 to the last row.
        /// </summary>
        private void vtCuu()
        {
            defaultParams();
            for (int i = 0; i < paramValues[0]; i++)
            {
                if (cursorTopMargin == 0)
                {
                    cursorTopMargin = host.screen.logicalYLast;
                }
                else
                {
                    cursorTopMargin--;
                }
            }
        }

        private void cursorHome()
        {
            cursorLeftMargin = 0;
            cursorTopMargin = 0;
        }

        /// <summary>
        /// Next line and previous line (CSI E/F) reuse the wrapping vertical moves and then go to
        /// column 0.
        /// </summary>
        private void vtCnl()
        {
            vtCud();
            cursorLeftMargin = 0;
        }

        private void vtCpl()
        {
            vtCuu();
            cursorLeftMargin = 0;
        }

        /// <summary>
        /// Device attributes reply for ESC Z and CSI c: the fixed bytes ESC [ ? 1 ; 6 c, then a
        /// flush.
        /// </summary>
        private void sendDeviceAttributes()
        {
            host.com.comBSend(27);
            host.com.comBSend(91);
            host.com.comBSend(63);
            host.com.comBSend(49);
            host.com.comBSend(59);
            host.com.comBSend(54);
            host.com.comBSend(99);
            host.com.comBFlush();
        }

        /// <summary>
        /// Deletes count characters at the cursor (CSI P, default 1) by rewriting the whole row.
        /// The tail slides left and count blank cells fill the end; a cursor in the wrap column is
        /// rejected as an invalid command.
        /// </summary>
        private void vtDch()
        {
            if (cursorLeftMargin >= host.screen.logicalXSize)
            {
                host.status.setInvalidCommand();
            }
            else
            {
                defaultParams();
                int count = paramValues[0];
                // Worked case with logicalXSize 80, cursor 10 and count 5: rest = 70, kept = 65,
                // cells 15–79 move to 10–74 and cells 75–79 are blanked. A count above rest is cut
                // to rest, leaving kept 0.
                int rest = host.screen.logicalXSize - cursorLeftMargin;
                if (count > rest)
                {
                    count = rest;
                }

                int kept = rest - count;
                host.screen.moveCharsFromScreen(cursorTopMargin, 0, lineBuffer, host.screen.logicalXSize);
                host.screen.moveAttsFromScreen(cursorTopMargin, 0, attrBuffer, host.screen.logicalXSize);
                if (kept > 0)
                {
                    // Array.Copy handles the overlapping source and destination within the same
                    // array, so no second buffer is needed.
                    Array.Copy(lineBuffer, cursorLeftMargin + count, lineBuffer, cursorLeftMargin, kept);
                    Array.Copy(attrBuffer, cursorLeftMargin + count, attrBuffer, cursorLeftMargin, kept);
                }

                Array.Copy(host.screen.blankLineC, 0, lineBuffer, cursorLeftMargin + kept, rest - kept);
                Array.Copy(host.screen.blankLineA, 0, attrBuffer, cursorLeftMargin + kept, rest - kept);
                host.screen.moveCharsToScreen(lineBuffer, 0, cursorTopMargin, 0, host.screen.logicalXSize);
                host.screen.moveAttsToScreen(attrBuffer, 0, cursorTopMargin, 0, host.screen.logicalXSize);
            }
        }

        /// <summary>
        /// Inserts count blanks at the cursor (CSI @, default 1). The cells from the cursor move
        /// right by count and those pushed past the line end are lost.
        /// </summary>
        private void vtIch()
        {
            if (cursorLeftMargin >= host.screen.logicalXSize)
            {
                host.status.setInvalidCommand();
            }
            else
            {
                defaultParams();
                int count = paramValues[0];
                int rest = host.screen.logicalXSize - cursorLeftMargin;
                if (count > rest)
                {
                    count = rest;
                }

                int kept = rest - count;
                host.screen.moveCharsFromScreen(cursorTopMargin, 0, lineBuffer, host.screen.logicalXSize);
                host.screen.moveAttsFromScreen(cursorTopMargin, 0, attrBuffer, host.screen.logicalXSize);
                if (kept > 0)
                {
                    // Worked case with logicalXSize 80, cursor 10 and count 5: cells 10–74 move to
                    // 15–79 and cells 10–14 become blank.
                    Array.Copy(lineBuffer, cursorLeftMargin, lineBuffer, cursorLeftMargin + count, kept);
                    Array.Copy(attrBuffer, cursorLeftMargin, attrBuffer, cursorLeftMargin + count, kept);
                }

                Array.Copy(host.screen.blankLineC, 0, lineBuffer, cursorLeftMargin, rest - kept);
                Array.Copy(host.screen.blankLineA, 0, attrBuffer, cursorLeftMargin, rest - kept);
                host.screen.moveCharsToScreen(lineBuffer, 0, cursorTopMargin, 0, host.screen.logicalXSize);
                host.screen.moveAttsToScreen(attrBuffer, 0, cursorTopMargin, 0, host.screen.logicalXSize);
            }
        }

        /// <summary>
        /// Deletes lines (CSI M) by scrolling the band from the cursor row to the bottom margin up.
        /// For example, with the cursor on row 10, bottom margin 23 and ESC [ 20 M, only 14 lines
        /// are removed.
        /// </summary>
        private void vtDl()
        {
            defaultParams();
            int lines = scrollBottomMargin + 1 - cursorTopMargin;
            // Nothing happens when the cursor is above the scroll region or below its bottom.
            if (lines > 0 && cursorTopMargin >= scrollTopMargin)
            {
                int count;
                if (paramValues[0] < lines)
                {
                    count = paramValues[0];
                }
                else
                {
                    count = lines;
                }

                host.screen.scrollScreenUp(cursorTopMargin, scrollBottomMargin, count);
            }
        }

        /// <summary>
        /// Status report reply for CSI 5 n: ESC [ 0 n, then a flush.
        /// </summary>
        private void deviceOperationReport()
        {
            host.com.comBSend(27);
            host.com.comBSend(91);
            host.com.comBSend(48);
            host.com.comBSend(110);
            host.com.comBFlush();
        }

        /// <summary>
        /// Clears from the cursor to the end of the row (CSI O) with no parameter; a cursor past
        /// the last column is rejected as an invalid command.
        /// </summary>
        private void vtEraseArea()
        {
            if (cursorLeftMargin > host.screen.logicalXLast)
            {
                host.status.setInvalidCommand();
            }
            else
            {
                host.screen.blanksToScreenX(cursorTopMargin, cursorLeftMargin, host.screen.logicalXSize - cursorLeftMargin);
            }
        }

        /// <summary>
        /// Erases count cells from the cursor (CSI X, default 1) without moving anything; the count
        /// is cut at the line end.
        /// </summary>
        private void vtEch()
        {
            defaultParams();
            int count = paramValues[0];
            if (count > host.screen.logicalXSize - cursorLeftMargin)
            {
                count = host.screen.logicalXSize - cursorLeftMargin;
            }

            if (cursorLeftMargin > host.screen.logicalXLast)
            {
                host.status.setInvalidCommand();
            }
            else
            {
                host.screen.blanksToScreenX(cursorTopMargin, cursorLeftMargin, count);
            }
        }

        /// <summary>
        /// Erase in line (CSI K) with 0, 1 or 2; other values do nothing. vtEd also calls it, so it
        /// must read the mode from paramValues[0] and use the current cursor row.
        /// </summary>
        private void vtEl()
        {
            int count;
            switch (paramValues[0])
            {
                case 0:
                    // Mode 0 erases from the cursor to the end of the row, and saves the row to
                    // scrollback first only when erasing starts at column 0.
                    if (cursorLeftMargin == 0 && host.config.screen.sbackSaveOnClear)
                    {
                        saveLineToScrollback(cursorTopMargin);
                    }

                    if (cursorLeftMargin < host.screen.logicalXSize)
                    {
                        host.screen.blanksToScreenX(cursorTopMargin, cursorLeftMargin, host.screen.logicalXSize - cursorLeftMargin);
                    }

                    break;
                // Mode 1 erases from column 0 through the cursor cell, so count is the column plus
                // one unless the cursor is in the wrap column.
                case 1:
                    count = cursorLeftMargin;
                    if (count < host.screen.logicalXSize)
                    {
                        count++;
                    }

                    host.screen.blanksToScreenX(cursorTopMargin, 0, count);
                    break;
                case 2:
                    if (host.config.screen.sbackSaveOnClear)
                    {
                        saveLineToScrollback(cursorTopMargin);
                    }

                    host.screen.blanksToScreenX(cursorTopMargin, 0, host.screen.logicalXSize);
                    break;
            }
        }

        /// <summary>
        /// Erase in display (CSI J). Modes 0 and 1 restore the cursor afterwards; mode 2 leaves it
        /// at home.
        /// </summary>
        private void vtEd()
        {
            int row;
            int x = cursorLeftMargin;
            int y = cursorTopMargin;
            switch (paramValues[0])
            {
                // Mode 0 runs vtEl mode 0 row by row from the cursor down. Every row after the
                // first starts at column 0, so with sbackSaveOnClear each of them is also saved to
                // scrollback.
                case 0:
                    for (row = cursorTopMargin; row <= host.screen.logicalYLast; row++)
                    {
                        cursorTopMargin = row;
                        vtEl();
                        cursorLeftMargin = 0;
                    }

                    break;
                // Mode 1 saves rows 0 through the cursor row when configured, blanks the rows
                // above, then uses vtEl mode 1 (paramValues[0] is 1) for the cursor row up to the
                // cursor.
                case 1:
                    if (host.config.screen.sbackSaveOnClear)
                    {
                        for (row = 0; row <= cursorTopMargin; row++)
                        {
                            saveLineToScrollback(row);
                        }
                    }

                    for (row = 0; row < cursorTopMargin; row++)
                    {
                        host.screen.blanksToScreenX(row, 0, host.screen.logicalXSize);
                    }

                    vtEl();

                    break;
                case 2:
                    host.screen.clearScreen(host.config.screen.sbackSaveOnClear);
                    x = 0;
                    y = 0;
                    break;
            }

            cursorLeftMargin = x;
            cursorTopMargin = y;
        }

        /// <summary>
        /// Advances to the next tab stop, stopping at logicalXLast if none is left. From the wrap
        /// column with auto-wrap on, it first moves to the start of the next line.
        /// </summary>
        private void moveCursorTab()
        {
            if (cursorLeftMargin == host.screen.logicalXSize)
            {
                if (autoWrapMode)
                {
                    nextLine(false);
                }
            }

            while (cursorLeftMargin < host.screen.logicalXLast)
            {
                cursorLeftMargin++;
                if (tabStops[cursorLeftMargin])
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Sets a tab stop at the cursor column (ESC H); in the wrap column it is rejected instead.
        /// </summary>
        private void setTabStop()
        {
            if (cursorLeftMargin > host.screen.logicalXLast)
            {
                host.status.setInvalidCommand();
            }
            else
            {
                tabStops[cursorLeftMargin] = true;
            }
        }

        /// <summary>
        /// Inserts lines (CSI L) by scrolling the band from the cursor row to the bottom margin
        /// down, with the count capped at that band's height; a cursor outside the region does
        /// nothing.
        /// </summary>
        private void vtIl()
        {
            defaultParams();
            int count = scrollBottomMargin + 1 - cursorTopMargin;
            if (paramValues[0] < count)
            {
                count = paramValues[0];
            }

            if (count > 0 && cursorTopMargin >= scrollTopMargin)
            {
                host.screen.scrollScreenDown(cursorTopMargin, scrollBottomMargin, count);
            }
        }

        /// <summary>
        /// Sends the first count cells of a row to the printer, each turned into one or more 8-bit
        /// bytes. It returns row + 1 so callers can loop with it.
        /// </summary>
        private int printLine(int row, int count)
        {
            host.screen.moveCharsFromScreen(row, 0, printLineBuffer, host.screen.logicalXSize);
            for (int i = 0; i < count; i++)
            {
                int[] bytes = convertUnicodeTo8Bit(printLineBuffer[i]);
                for (int j = 0; j < bytes.Length; j++)
                {
                    printByte(bytes[j]);
                }
            }

            row++;
            return row;
        }

        /// <summary>
        /// Prints every row above the cursor in full, then the cursor row up to the cursor column,
        /// and flushes the printer.
        /// </summary>
        private void printScreen()
        {
            int row = 0;
            while (row < cursorTopMargin)
            {
                row = printLine(row, host.screen.logicalXSize);
            }

            printLine(row, cursorLeftMargin);
            printFlush();
        }

        /// <summary>
        /// Reverse index (ESC M): at the top margin it scrolls the region down, otherwise it moves
        /// up, and at row 0 outside a region it stays.
        /// </summary>
        private void reverseIndex()
        {
            if (cursorTopMargin == scrollTopMargin)
            {
                scrollDownOne();
            }
            else if (cursorTopMargin > 0)
            {
                cursorTopMargin--;
            }
        }

        /// <summary>
        /// Scrolls the region down (CSI T) or, in the next method, up (CSI S) by the count. A count
        /// larger than the region is cut to its height; for example, rows 0–23 with ESC [ 30 T
        /// scroll 24 lines.
        /// </summary>
        private void vtScrDown()
        {
            defaultParams();
            if (paramValues[0] > scrollBottomMargin - scrollTopMargin)
            {
                paramValues[0] = scrollBottomMargin - scrollTopMargin + 1;
            }

            host.screen.scrollScreenDown(scrollTopMargin, scrollBottomMargin, paramValues[0]);
        }

        private void vtScrUp()
        {
            defaultParams();
            if (paramValues[0] > scrollBottomMargin - scrollTopMargin)
            {
                paramValues[0] = scrollBottomMargin - scrollTopMargin + 1;
            }

            host.screen.scrollScreenUp(scrollTopMargin, scrollBottomMargin, paramValues[0]);
        }

        /// <summary>
        /// Soft reset to default modes, charsets, margins and SGR state. It ends with saveCursor so
        /// that a later ESC 8 restores this state, and sets cursorRow to 0 so parsing restarts
        /// cleanly.
        /// </summary>
        private void resetVTterminal()
        {
            printExtentMode = false;
            setInsertMode(false);
            marginMode = false;
            autoWrapMode = true;
            setKeybLocked(false);
            keybAppMode = false;
            bellPending = false;
            scrollTopMargin = 0;
            scrollBottomMargin = host.screen.logicalYLast;
            // G0–G3 go back to 'B' and G2 to '<', matching the field initializer, with G0 active
            // and no shift lock.
            for (int i = 0; i <= 3; i++)
            {
                charsetFlags[i] = 'B';
            }

            charsetFlags[2] = '<';
            activeCharset = 0;
            charsetShiftLock = 0;
            resetSGR();
            setAttributes();
            setProtectedMode(false);
            blockMode = false;
            lineMode = false;
            setGrMode(false);
            vtUseDecGrAlt = false;
            selectiveEraseMode = false;
            doubleWidthMode = false;
            vtUseNationalRep = false;
            modifyOtherKeys = 0;
            saveCursor();
            hostParam = 0;
            ibmPara = 0;
            cursorRow = 0;
        }

        /// <summary>
        /// Applies a row count from CSI x or private modes 32/33/40. Counts at or above LOGICALYMAX
        /// are ignored entirely; otherwise the screen is rebuilt only if the count differs, and the
        /// terminal is always reset and cleared.
        /// </summary>
        private void useVTROWS(int rows)
        {
            if (rows >= Screen.LOGICALYMAX)
            {
                return;
            }

            if (rows != host.screen.logicalYSize)
            {
                host.screen.init(rows, host.screen.logicalXSize);
                host.recalcPanel();
            }

            resetVTterminal();
            clearAndHome();
        }

        /// <summary>
        /// Full reset for ESC c and CSI 997 x: rebuilds a 25-row screen with the configured start
        /// width, soft-resets through useVTROWS, and applies the configured echo and roll defaults.
        /// </summary>
        internal override void HardReset()
        {
            resetSGR();
            setAttributes();
            host.screen.init(25, host.config.emu.initColumns);
            useVTROWS(host.screen.logicalYSize);
            ansiMode = true;
            setLocalMode(false);
            setEchoPlex(host.config.emu.vtInitEcho);
            setRollMode(host.config.emu.vtInitRoll);
            cursorRow = 0;
            int i;
            for (i = 0; i < Screen.LOGICALXMAX; i++)
            {
                tabStops[i] = false;
            }

            // Default tab stops every 8 columns, at 0, 8, …, 128 (17 stops), after all columns are
            // cleared.
            for (i = 0; i <= 16; i++)
            {
                tabStops[i * 8] = true;
            }

            lastChar = -1;
            // Keeps the cursor row and bottom margin inside the screen, as a safeguard if the
            // rebuilt height is smaller than they are.
            if (cursorTopMargin > host.screen.logicalYLast)
            {
                cursorTopMargin = host.screen.logicalYLast;
            }

            if (scrollBottomMargin > host.screen.logicalYLast)
            {
                scrollBottomMargin = host.screen.logicalYLast;
            }

            // A pending error is cleared only while a connection is active.
            if (host.com != null)
            {
                if (host.com.isComGoing())
                {
                    host.status.resetError();
                }
            }
        }

        /// <summary>
        /// Resets each listed mode (CSI … l). The '?' marker decides which numbers apply: VT
        /// private modes when isVt100, ANSI modes otherwise; others are ignored.
        /// </summary>
        private void vtResetMode()
        {
            for (int i = 0; i < paramCount; i++)
            {
                switch (paramValues[i])
                {
                    case 1:
                        if (isVt100)
                        {
                            bellPending = false;
                        }

                        break;
                    case 2:
                        if (!isVt100)
                        {
                            setKeybLocked(false);
                        }

                        break;
                    // Private mode 3 reset returns to 80 columns, which clears the screen.
                    case 3:
                        if (isVt100)
                        {
                            setScrSize(80);
                        }

                        break;
                    case 4:
                        if (!isVt100)
                        {
                            setInsertMode(false);
                        }

                        break;
                    // Private mode 5 reset changes the configured inverse setting and flips
                    // invertScreen only if inverse was on, so repeating it does nothing.
                    case 5:
                        if (isVt100 && host.config.screen.inverse)
                        {
                            host.config.screen.inverse = false;
                            invertScreen = !invertScreen;
                            setAttributes();
                        }

                        break;
                    // Private mode 6 reset ends origin mode and homes the cursor to the real
                    // screen origin.
                    case 6:
                        if (isVt100)
                        {
                            marginMode = false;
                            cursorTopMargin = 0;
                            cursorLeftMargin = 0;
                        }

                        break;
                    case 7:
                        if (isVt100)
                        {
                            autoWrapMode = false;
                        }

                        break;
                    case 12:
                        if (!isVt100)
                        {
                            setEchoPlex(false);
                        }

                        break;
                    case 20:
                        if (!isVt100)
                        {
                            setAutoLF(false);
                        }

                        break;
                    // Any of 32, 33 or 40 reset returns to 25 rows.
                    case 32:
                    case 33:
                    case 40:
                        if (isVt100)
                        {
                            useVTROWS(25);
                        }

                        break;
                    // Private mode 42: reset sets host8bit and set clears it.
                    case 42:
                        if (isVt100)
                        {
                            host.config.emu.host8bit = true;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Sets the scroll region (CSI r). An omitted top means 1 and an omitted bottom the screen
        /// height. For example, ESC [ 5 ; 20 r gives rows 4–19 and homes the cursor to 0,0.
        /// </summary>
        private void vtDecStbm()
        {
            if (paramValues[0] == 0)
            {
                paramValues[0] = 1;
            }

            if (paramValues[1] == 0)
            {
                paramValues[1] = host.screen.logicalYSize;
            }

            // The top must be strictly less than the bottom, and the bottom must fit the screen;
            // otherwise the margins stay unchanged and the command is flagged invalid.
            if (paramValues[0] < paramValues[1] && paramValues[1] <= host.screen.logicalYSize)
            {
                scrollTopMargin = paramValues[0] - 1;
                scrollBottomMargin = paramValues[1] - 1;
                cursorLeftMargin = 0;
                cursorTopMargin = 0;
            }
            else
            {
                host.status.setInvalidCommand();
            }
        }

        /// <summary>
        /// Sets each listed mode (CSI … h), with the same private/ANSI split as vtResetMode.
        /// </summary>
        private void vtSetMode()
        {
            for (int i = 0; i < paramCount; i++)
            {
                switch (paramValues[i])
                {
                    case 1:
                        if (isVt100)
                        {
                            bellPending = true;
                        }

                        break;
                    case 2:
                        if (!isVt100)
                        {
                            setKeybLocked(true);
                        }

                        break;
                    case 3:
                        if (isVt100)
                        {
                            setScrSize(132);
                        }

                        break;
                    case 4:
                        if (!isVt100)
                        {
                            setInsertMode(true);
                        }

                        break;
                    // Private mode 5 set is the counterpart: it acts only when inverse is off.
                    case 5:
                        if (isVt100 && !host.config.screen.inverse)
                        {
                            host.config.screen.inverse = true;
                            invertScreen = !invertScreen;
                            setAttributes();
                        }

                        break;
                    // Private mode 6 set starts origin mode and moves the cursor to column 0 of
                    // the region's top row.
                    case 6:
                        if (isVt100)
                        {
                            marginMode = true;
                            cursorLeftMargin = 0;
                            cursorTopMargin = scrollTopMargin;
                        }

                        break;
                    case 7:
                        if (isVt100)
                        {
                            autoWrapMode = true;
                        }

                        break;
                    case 12:
                        if (!isVt100)
                        {
                            setEchoPlex(true);
                        }

                        break;
                    case 20:
                        if (!isVt100)
                        {
                            setAutoLF(true);
                        }

                        break;
                    // Private modes 32, 33 and 40 select 32, 33 or 25 rows.
                    case 32:
                        if (isVt100)
                        {
                            useVTROWS(32);
                        }

                        break;
                    case 33:
                        if (isVt100)
                        {
                            useVTROWS(33);
                        }

                        break;
                    case 40:
                        if (isVt100)
                        {
                            useVTROWS(25);
                        }

                        break;
                    case 42:
                        if (isVt100)
                        {
                            host.config.emu.host8bit = false;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Clears tab stops (CSI g): 3 clears every column of the current width. 0 clears the stop
        /// at the cursor and is flagged invalid when there is none. Other values do nothing.
        /// </summary>
        private void vtTbc()
        {
            int i;

            if (paramValues[0] == 3)
            {
                for (i = 0; i < host.screen.logicalXSize; i++)
                {
                    tabStops[i] = false;
                }
            }
            else if (paramValues[0] == 0)
            {
                if (cursorLeftMargin <= host.screen.logicalXLast && tabStops[cursorLeftMargin])
                {
                    tabStops[cursorLeftMargin] = false;
                }
                else
                {
                    host.status.setInvalidCommand();
                }
            }
        }

        /// <summary>
        /// Derives the graphics state from the designation of the active set; at most one of the
        /// three states holds, and all are off for designations such as 'B'.
        /// </summary>
        private void vt52GrSetChar()
        {
            setGrMode(charsetFlags[activeCharset] == '0');
            vtUseDecGrAlt = charsetFlags[activeCharset] == '<';
            vtUseNationalRep = charsetFlags[activeCharset] == ':';
        }

        /// <summary>
        /// CSI 5 i turns on printing from the host and clears ctrlPrintCommand; other values are
        /// ignored.
        /// </summary>
        private void ansiSetDeviceMode()
        {
            int c = paramValues[0];

            if (c == 5)
            {
                setPrintFromHost(true);
                ctrlPrintCommand = false;
            }
        }

        /// <summary>
        /// Reports whether rawInput, the text since an ESC or 0x9B, is still part of the sequence
        /// inp.
        /// </summary>
        private bool vtInterpretPrint(string inp, bool matchEnd)
        {
            // A match here means the collected text appears inside inp. When matchEnd is false it
            // also ends printing from the host; in every case the parser goes back to state 0.
            int i = inp.IndexOf(rawInput);
            if (i >= 0)
            {
                if (!matchEnd)
                {
                    setPrintFromHost(false);
                }

                cursorRow = 0;

                return true;
            }

            // Input that began with 0x9B is also checked as containing 0x9B followed by inp.
            if (rawInput[0] == 0x9b)
            {
                i = rawInput.IndexOf('\u009B' + inp);
            }
            else
            {
                i = rawInput.IndexOf(118 + inp);
            }

            if (i >= 0)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Handles input while emuMode is set, sending output to the printer instead of the screen.
        /// An ESC or 0x9B starts collecting rawInput, and other characters are translated by
        /// interpVT and printed.
        /// </summary>
        private void interpDCS(int c)
        {
            switch (cursorRow)
            {
                case 0:
                    if (c == 27 || c == 155)
                    {
                        cursorRow = 1;
                        rawInput = string.Empty + (char) c;
                        return;
                    }

                    break;
                // Each further character is added and checked against four StringTable sequences
                // in order, and the first match ends this step. When none match, the collected
                // characters are printed as-is (masked with dummyChar) and collection stops.
                case 1:
                    rawInput += (char) c;
                    if (vtInterpretPrint(StringTable.GetString2(59539), false))
                    {
                        return;
                    }

                    if (vtInterpretPrint(StringTable.GetString2(59544), false))
                    {
                        return;
                    }

                    if (vtInterpretPrint(StringTable.GetString2(59575), true))
                    {
                        return;
                    }

                    if (vtInterpretPrint(StringTable.GetString2(59551), false))
                    {
                        return;
                    }

                    cursorRow = 0;
                    for (int i = 0; i < rawInput.Length; i++)
                    {
                        print(rawInput[i] & dummyChar, 0);
                    }

                    return;
            }

            // Reached from state 0 with a non-ESC character, or with any state other than 0 or 1,
            // which is then reset to 0.
            short[] cTrans = new short[4];
            int n2 = interpVT(c, cTrans, 0, true);
            for (int i = 0; i < n2; i++)
            {
                print(cTrans[i], 0);
            }

            cursorRow = 0;
        }

        /// <summary>
        /// Writes one already-translated character at the cursor and advances. It handles the
        /// pending-wrap column, insert mode and the vtNo81 wrap setting.
        /// </summary>
        private void moveCursorRight(int c)
        {
            // The cursor sits in the wrap column after writing the last cell. Without auto-wrap,
            // or with wrap inhibited, the character overwrites the last column. With auto-wrap in
            // insert mode the character is rejected; otherwise it goes to the next line.
            if (cursorLeftMargin == host.screen.logicalXSize)
            {
                if (!autoWrapMode || isWrapInhibited())
                {
                    cursorLeftMargin = host.screen.logicalXLast;
                }
                else
                {
                    if (isInsertMode())
                    {
                        host.status.setInvalidCommand();
                        return;
                    }

                    nextLine(false);
                }
            }

            // Insert mode reads from the cursor to the line end and writes it back one cell to the
            // right, one cell shorter, so the last character of the row is lost.
            if (isInsertMode() && cursorLeftMargin < host.screen.logicalXLast)
            {
                host.screen.moveCharsFromScreen(cursorTopMargin, cursorLeftMargin, lineBuffer,
                    host.screen.logicalXSize - cursorLeftMargin);
                host.screen.moveAttsFromScreen(cursorTopMargin, cursorLeftMargin, attrBuffer,
                    host.screen.logicalXSize - cursorLeftMargin);
                host.screen.moveCharsToScreen(lineBuffer, 0, cursorTopMargin, cursorLeftMargin + 1,
                    host.screen.logicalXLast - cursorLeftMargin);
                host.screen.moveAttsToScreen(attrBuffer, 0, cursorTopMargin, cursorLeftMargin + 1,
                    host.screen.logicalXLast - cursorLeftMargin);
            }

            host.screen.moveAttFromScreen(cursorTopMargin, cursorLeftMargin);
            // National replacement is marked per cell with 0x1000 on the attribute, so currentAttr
            // itself is unchanged.
            int a = currentAttr;
            if (vtUseNationalRep)
            {
                a |= 0x1000;
            }

            host.screen.moveAttToScreen(a, cursorTopMargin, cursorLeftMargin);
            host.screen.moveCharToScreen(c, cursorTopMargin, cursorLeftMargin);
            cursorLeftMargin++;

            // With vtNo81 the cursor never rests in the wrap column: it wraps at once when
            // auto-wrap is on, or stays on the last column.
            if (cursorLeftMargin == host.screen.logicalXSize && host.config.emu.vtNo81)
            {
                if (autoWrapMode)
                {
                    nextLine(false);
                }
                else
                {
                    cursorLeftMargin--;
                }
            }
        }

        /// <summary>
        /// Handles a character in state 0, or a control passed through from another state.
        /// Printable codes are translated and written, and C0 controls act directly.
        /// </summary>
        private void interpCharVT(int c)
        {
            // Printable means 32–126 or 128 up to dummyChar, so DEL (127) and higher codes fall to
            // the control switch.
            if (c >= 32 && c <= 126 || c >= 128 && c <= dummyChar)
            {
                short[] cTrans = new short[4];
                int n = 1;
                // With the DEC alternate set the high bit is set before translation, so 'a' (97)
                // is translated as 225.
                if (vtUseDecGrAlt)
                {
                    n = interpVT(c | 0x80, cTrans, 0, true);
                }
                else if (isGrMode())
                {
                    // In graphics mode, characters 96–126 are taken straight from unicodeGChar
                    // (index c - 96) without interpVT; other characters are still translated.
                    if (c >= 96 && c <= 127)
                    {
                        cTrans[0] = (short) unicodeGChar[c - 96];
                    }
                    else
                    {
                        n = interpVT(c, cTrans, 0, true);
                    }
                }
                else
                {
                    n = interpVT(c, cTrans, 0, true);
                }

                // interpVT may return several characters (up to four), and each one is written as
                // its own cell.
                for (int i = 0; i < n; i++)
                {
                    moveCursorRight(cTrans[i]);
                }
            }
            else
            {
                switch (c)
                {
                    case 0x0:
                        break;
                    case 0x03:
                        break;
                    // ENQ sends the configured answerback text.
                    case 0x05:
                        host.com.comSendIStr(host.config.emu.vtAnswerB);
                        break;
                    case 0x07:
                        break;
                    // Backspace moves left without wrapping, and at column 0 does nothing. It
                    // erases the character only when cmdOnScreen and destructBS are both set.
                    case 0x08:
                        if (cursorLeftMargin > 0)
                        {
                            cursorLeftMargin--;
                            if (cmdOnScreen && host.config.emu.destructBS)
                            {
                                //
                                //  NOT case of echoPlex, which echoes
                                //  the backspace exactly as it is sent.
                                //
                                if (!isEchoPlex())
                                {
                                    paramValues[0] = 1;
                                    vtDch();
                                }
                            }
                        }

                        break;
                    case 0x09:
                        moveCursorTab();
                        break;
                    case 0x0a:
                    case 0x0b:
                    case 0x0c:
                        lineFeed();
                        break;
                    case 0x0d:
                        carriageReturn();
                        break;
                    // SO and SI switch between G1 and G0 and refresh the graphics state from the
                    // new set's designation.
                    case 0x0e:
                        activeCharset = 1;
                        vt52GrSetChar();
                        break;
                    case 0x0f:
                        activeCharset = 0;
                        vt52GrSetChar();
                        break;
                    case 16:
                        break;
                    // Code 25, like ESC N, enters state 3 so that the next character is shifted
                    // into the upper half.
                    case 25:
                        cursorRow = 3;
                        return;
                    // ESC returns right away, so the state becomes 1 even when it interrupts a
                    // sequence in progress.
                    case 27:
                        cursorRow = 1;
                        return;
                    case 127:
                        break;
                }
            }
        }

        /// <summary>
        /// Handles the character after ESC. Final characters act and then return to state 0, and
        /// introducers move into a further state and return early.
        /// </summary>
        private void interpESC(int c)
        {
            // C0 controls inside an escape sequence are executed; the state stays 1 unless the
            // control itself changes it, as ESC and 25 do.
            if (c >= 0 && c <= 31)
            {
                interpCharVT(c);
            }
            else
            {
                switch ((char) c)
                {
                    // ESC [ starts a CSI: state 2, one parameter, the '?' and quote markers
                    // cleared, and all twelve values zeroed.
                    case '[':
                        cursorRow = 2;
                        paramCount = 1;
                        isVt100 = false;
                        vtSingleQuote = false;
                        for (int i = 0; i < 12; i++)
                        {
                            paramValues[i] = 0;
                        }

                        return;
                    // ESC space and ESC # wait in state 9 for one more character.
                    case ' ':
                    case '#':
                        cursorRow = 9;
                        return;
                    // ESC ( ) * + choose G0–G3 as the target of the designation character that
                    // follows in state 11.
                    case '(':
                        cursorRow = 11;
                        gSet = 0;
                        return;
                    case ')':
                        cursorRow = 11;
                        gSet = 1;
                        return;
                    case '*':
                        cursorRow = 11;
                        gSet = 2;
                        return;
                    case '+':
                        cursorRow = 11;
                        gSet = 3;
                        return;
                    case '7':
                        saveCursor();
                        break;
                    case '8':
                        loadCursor();
                        break;
                    case '=':
                        keybAppMode = true;
                        break;
                    case '>':
                        keybAppMode = false;
                        break;
                    case 'D':
                        lineFeed();
                        break;
                    case 'E':
                        nextLine(true);
                        break;
                    case 'H':
                        setTabStop();
                        break;
                    case 'I':
                        break;
                    case 'M':
                        reverseIndex();
                        break;
                    case 'N':
                        cursorRow = 3;
                        return;
                    case 'O':
                        break;
                    case 'P':
                        break;
                    case 'Z':
                        sendDeviceAttributes();
                        break;
                    case '\\':
                        break;
                    case '`':
                        setKeybLocked(true);
                        break;
                    case 'b':
                        setKeybLocked(false);
                        break;
                    case 'c':
                        HardReset();
                        break;
                    case 'n':
                        break;
                    case 'o':
                        break;
                    case 'q':
                        setRollMode(false);
                        break;
                    case 'r':
                        setRollMode(true);
                        break;
                    case '|':
                        break;
                    case '}':
                        break;
                    case '~':
                        break;
                }

                // The cases that break out (and any unlisted character) end the sequence here.
                cursorRow = 0;
            }
        }

        /// <summary>
        /// Interprets the codes for terminal emulation.
        /// </summary>
        internal override void ProcessInputChar(int c)
        {
            // While emuMode is set, every character goes to the print path and none reaches the
            // screen.
            if (emuMode)
            {
                interpDCS(c);
                return;
            }

            // CAN (24) drops any escape sequence in progress and is not interpreted otherwise.
            if (c == 24)
            {
                lastChar = 0;
                cursorRow = 0;
                return;
            }

            if (lastChar >= 0)
            {
                lastChar++;
                switch (lastChar)
                {
                    case 1:
                        if (c != 66)
                        {
                            lastChar = -1;
                        }

                        break;
                    case 2:
                    case 3:
                        if (c != 48)
                        {
                            lastChar = -1;
                        }

                        break;
                    case 16:
                        if (c != 13)
                        {
                            lastChar = -1;
                        }

                        break;
                    case 17:
                        if (c == 0)
                        {
                            lastChar--;
                        }
                        else if (c != 10 && c != 138)
                        {
                            lastChar = -1;
                        }

                        break;
                }

                if (lastChar == 17)
                {
                    lastChar = -1;
                }
            }

            switch (cursorRow)
            {
                case 0:
                    interpCharVT(c);
                    break;
                case 1:
                    interpESC(c);
                    break;
                // State 7 skips characters until 0x9C, or until ESC followed by backslash via
                // state 8.
                case 7:
                    if (c == 0x1b)
                    {
                        cursorRow = 8;
                    }
                    else if (c == 156)
                    {
                        cursorRow = 0;
                    }

                    break;
                // In state 8 a further ESC keeps waiting and a backslash ends the skip. Any other
                // character is handled as an escape final, which then sets the state itself.
                case 8:
                    if (c == 0x1b)
                    {
                        cursorRow = 8;
                    }
                    else if (c == 92)
                    {
                        cursorRow = 0;
                    }
                    else
                    {
                        interpESC(c);
                    }

                    break;
                // State 11 stores the character as the designation for the chosen set and
                // refreshes the graphics flags, which changes only if that set is the active one.
                case 11:
                    cursorRow = 0;
                    charsetFlags[gSet] = (char) c;
                    vt52GrSetChar();
                    break;
                case 2:
                    // Characters in this set build up the current parameter as value*10 + (c -
                    // 48), so '2' then '4' give 24.
                    if (c >= 48 && c <= 58 || c == 60 || c == 62)
                    {
                        paramValues[paramCount - 1] = paramValues[paramCount - 1] * 10 + c - 48;
                        return;
                    }
                    else if (c >= 0 && c <= 31)
                    {
                        // C0 controls are executed mid-sequence without leaving state 2; ESC or 25
                        // change the state and so drop the partial sequence.
                        interpCharVT(c);
                        return;
                    }
                    else
                    {
                        int i;
                        switch ((char) c)
                        {
                            case '=':
                                return;
                            // After 12 parameters, extra separators are ignored and later digits
                            // keep building up in the twelfth value.
                            case ';':
                                if (paramCount < 12)
                                {
                                    paramCount++;
                                }

                                return;
                            // Intermediate markers set a flag and keep collecting; they only
                            // matter for the final character that follows.
                            case '?':
                                isVt100 = true;
                                return;
                            case '\'':
                                vtSingleQuote = true;
                                return;
                            case '@':
                                vtIch();
                                break;
                            case 'A':
                                vtCuu();
                                break;
                            case 'B':
                                vtCud();
                                break;
                            case 'C':
                                // Cursor right and left by the count, one step at a time, using
                                // the wrapping single-step moves.
                                defaultParams();
                                for (i = 0; i < paramValues[0]; i++)
                                {
                                    cursorForwardOne();
                                }

                                break;
                            case 'D':
                                defaultParams();
                                for (i = 0; i < paramValues[0]; i++)
                                {
                                    cursorBackOne();
                                }

                                break;
                            case 'E':
                                vtCnl();
                                break;
                            case 'F':
                                vtCpl();
                                break;
                            case 'G':
                                vtCha();
                                break;
                            case 'H':
                                vtCup();
                                break;
                            case 'J':
                                vtEd();
                                break;
                            case 'K':
                                vtEl();
                                break;
                            case 'L':
                                vtIl();
                                break;
                            case 'M':
                                vtDl();
                                break;
                            case 'O':
                                vtEraseArea();
                                break;
                            case 'P':
                                vtDch();
                                break;
                            case 'S':
                                vtScrUp();
                                break;
                            case 'T':
                                vtScrDown();
                                break;
                            case 'U':
                                host.status.setInvalidCommand();
                                break;
                            case 'V':
                                //  UNLOAD WITH PRINT => UNSUPPORTED
                                host.status.setInvalidCommand();
                                break;
                            case 'X':
                                vtEch();
                                break;
                            // Back tab by the count (default 1), one tab stop at a time.
                            case 'Z':
                                defaultParams();
                                for (i = 0; i < paramValues[0]; i++)
                                {
                                    moveCursorBackTab();
                                }

                                break;
                            case 'a':
                                vtHpr();
                                break;
                            case 'c':
                                sendDeviceAttributes();
                                break;
                            case 'd':
                                vtVpa();
                                break;
                            case 'e':
                                vtVpr();
                                break;
                            case 'f':
                                vtCup();
                                break;
                            case 'g':
                                vtTbc();
                                break;
                            case 'h':
                                vtSetMode();
                                break;
                            case 'i':
                                ansiSetDeviceMode();
                                break;
                            case 'l':
                                vtResetMode();
                                break;
                            case 'm':
                                vtSgr();
                                break;
                            // 6 n asks for the cursor position and 5 n for status; any other value
                            // is flagged invalid.
                            case 'n':
                                if (paramValues[0] == 6)
                                {
                                    positionReport();
                                }
                                else if (paramValues[0] == 5)
                                {
                                    deviceOperationReport();
                                }
                                else
                                {
                                    host.status.setInvalidCommand();
                                }

                                break;
                            case 'q':
                                //
                                //  LED not supported
                                //
                                break;
                            case 'r':
                                vtDecStbm();
                                break;
                            case 's':
                                saveCursor();
                                break;
                            case 'u':
                                loadCursor();
                                break;
                            // 124–199 select 24–99 rows (for example ESC [ 150 x gives 50 rows, if
                            // under LOGICALYMAX), 997 does a full reset, and any other value goes
                            // to emuReqTermParms.
                            case 'x':
                                if (paramValues[0] >= 124 && paramValues[0] <= 199)
                                {
                                    useVTROWS(paramValues[0] - 100);
                                }
                                else if (paramValues[0] == 997)
                                {
                                    HardReset();
                                }
                                else
                                {
                                    emuReqTermParms(paramValues[0]);
                                }

                                break;
                            case 'y':
                                break;
                        }
                    }

                    // Every final character, handled or not, ends the CSI and returns to state 0.
                    cursorRow = 0;
                    break;
                // After ESC space or ESC #, only '8' acts: it fills every cell with 0x45 in the
                // current attribute. The state returns to 0 either way.
                case 9:
                    if (c == '8')
                    {
                        for (int i = 0; i <= host.screen.logicalXLast; i++)
                        {
                            lineBuffer[i] = 0x45;
                        }

                        for (int i = 0; i <= host.screen.logicalXLast; i++)
                        {
                            attrBuffer[i] = (short) currentAttr;
                        }

                        for (int i = 0; i <= host.screen.logicalYLast; i++)
                        {
                            host.screen.moveCharsToScreen(lineBuffer, 0, i, 0, host.screen.logicalXSize);
                            host.screen.moveAttsToScreen(attrBuffer, 0, i, 0, host.screen.logicalXSize);
                        }
                    }

                    cursorRow = 0;
                    break;
                // State 5 appends characters to ctrlPrintChar, skipping DEL, until a carriage
                // return ends it.
                case 5:
                    if (c == 0x0d)
                    {
                        cursorRow = 0;
                    }
                    else if (c != 0x7f)
                    {
                        ctrlPrintChar += c;
                    }

                    break;
                // Single shift: the next character is raised by 0x80 (97 becomes 225) and then
                // goes through the normal printable range check.
                case 3:
                    cursorRow = 0;
                    c += 0x80;
                    interpCharVT(c);
                    break;
            }
        }

        /// <summary>
        /// Writes a number as ASCII digits for the key sequences. Two-digit values send the tens
        /// then the units digit, so 23 sends '2','3'.
        /// </summary>
        private void writeSetVT(int i)
        {
            if (i > 100)
            {
                charSendB(i / 100 + 0x30, false);
                i /= 10;
            }

            if (i > 10)
            {
                charSendB(i / 10 + 0x30, false);
            }

            charSendB(i % 10 + 0x30, false);
        }

        /// <summary>
        /// Sends ESC O followed by the given byte.
        /// </summary>
        private void ESCSendForVT(int a)
        {
            charSendB(0x1b, false);
            charSendB(0x4f, false);
            charSendB(a, false);
        }

        /// <summary>
        /// Sends ESC followed by the given byte; callers pass 91 to start an ESC [ sequence.
        /// </summary>
        private void ESCSendForVT52(int a)
        {
            charSendB(0x1b, false);
            charSendB(a, false);
        }

        /// <summary>
        /// Sends ESC [ n ~. In the application form the code is raised by 13, so 17 becomes ESC [
        /// 30 ~.
        /// </summary>
        private void numkeySendToHost(int a, bool app)
        {
            // In the application form, codes above 21 (23 and 24) send nothing at all.
            if (app && a > 0x15)
            {
                return;
            }

            ESCSendForVT52(91);
            if (app)
            {
                a += 0x0d;
            }

            writeSetVT(a);
            charSendB(126, false);
        }

        private void firSendToHostVip(int a)
        {
            charSendB(a, false);
        }

        /// <summary>
        /// It is assumed that the arg one depicted char is in unicode.
        /// It will then be sent with NRCS (if any) or as it is.
        /// </summary>
        internal override void SendCharacter(int c)
        {
            // UTF-8 mode hands the code to charSendB unchanged; otherwise the 8-bit conversion may
            // produce several bytes.
            if (host.config.emu.UTF8Encoding)
            {
                charSendB(c, false);
            }
            else
            {
                int[] a = convertUnicodeTo8Bit(c);
                for (int i = 0; i < a.Length; i++)
                {
                    charSendB(a[i], false);
                }
            }
        }

        /// <summary>
        /// Turns a key code into the bytes sent to the host and always flushes, unless local mode
        /// suppressed the key. Codes without a case send nothing but are still flushed.
        /// </summary>
        internal override void SendKeyCode(int i)
        {
            // In local mode, codes 20–43 (the function keys and their variants) are dropped before
            // anything, including the flush.
            if (isLocalMode())
            {
                if (i >= 20 && i <= 31 || i >= 32 && i <= 43)
                {
                    return;
                }
            }

            switch (i)
            {
                case 20:
                    ESCSendForVT(80); // - F1
                    break;
                case 21:
                    ESCSendForVT(81); // - F2
                    break;
                case 22:
                    ESCSendForVT(82); // - F3
                    break;
                case 23:
                    ESCSendForVT(83); // - F4
                    break;
                case 24:
                    ESCSendForVT(84); // - F5
                    break;
                // Each pair shares one number: the lower code sends the plain form and the higher
                // one (37–43) the application form.
                case 25:
                case 37:
                    numkeySendToHost(17, i == 37); // - F6
                    break;
                case 26:
                case 38:
                    numkeySendToHost(18, i == 38); // - F7
                    break;
                case 27:
                case 39:
                    numkeySendToHost(19, i == 39); // - F8
                    break;
                case 28:
                case 40:
                    numkeySendToHost(20, i == 40); // - F9
                    break;
                case 29:
                case 41:
                    numkeySendToHost(21, i == 41); // - F10
                    break;
                case 30:
                case 42:
                    numkeySendToHost(23, i == 42); // - F11
                    break;
                case 31:
                case 43:
                    numkeySendToHost(24, i == 43); // - F12
                    break;
                // Codes 32–36 send ESC [ 23 ~, 24 ~, 25 ~, 26 ~ and 28 ~.
                case 32:
                    ESCSendForVT52(91);
                    charSendB(50, false);
                    charSendB(51, false);
                    charSendB(126, false);
                    break; // - F13
                case 33:
                    ESCSendForVT52(91);
                    charSendB(50, false);
                    charSendB(52, false);
                    charSendB(126, false);
                    break; // - F14
                case 34:
                    ESCSendForVT52(91);
                    charSendB(50, false);
                    charSendB(53, false);
                    charSendB(126, false);
                    break; // - F15
                case 35:
                    ESCSendForVT52(91);
                    charSendB(50, false);
                    charSendB(54, false);
                    charSendB(126, false);
                    break; // - F16
                case 36:
                    ESCSendForVT52(91);
                    charSendB(50, false);
                    charSendB(56, false);
                    charSendB(126, false);
                    break; // - F17
                // Codes 51–54 send A, B, C and D, as ESC O x while bellPending is set and ESC [ x
                // otherwise.
                case 51:
                    if (bellPending)
                    {
                        ESCSendForVT(65);
                    }
                    else
                    {
                        ESCSendForVT52(91);
                        charSendB(65, false);
                    }

                    break;
                case 52:
                    if (bellPending)
                    {
                        ESCSendForVT(66);
                    }
                    else
                    {
                        ESCSendForVT52(91);
                        charSendB(66, false);
                    }

                    break;
                case 54:
                    if (bellPending)
                    {
                        ESCSendForVT(68);
                    }
                    else
                    {
                        ESCSendForVT52(91);
                        charSendB(68, false);
                    }

                    break;
                case 53:
                    if (bellPending)
                    {
                        ESCSendForVT(67);
                    }
                    else
                    {
                        ESCSendForVT52(91);
                        charSendB(67, false);
                    }

                    break;
                case 46:
                    ESCSendForVT52(91);
                    charSendB(52, false);
                    charSendB(126, false);
                    break;
                case 45:
                    ESCSendForVT52(91);
                    charSendB(72, false);
                    break;
                case 49:
                    ESCSendForVT52(91);
                    charSendB(75, false);
                    break;
                case 48:
                    ESCSendForVT52(91);
                    charSendB(74, false);
                    break;
                case 47:
                    ESCSendForVT52(91);
                    charSendB(74, false);
                    break;
                // Sends the opposite of the current insert state: ESC [ 4 l while insert mode is
                // on, ESC [ 4 h while it is off.
                case 50:
                    ESCSendForVT52(91);
                    charSendB(52, false);
                    if (isInsertMode())
                    {
                        charSendB(108, false);
                    }
                    else
                    {
                        charSendB(104, false);
                    }

                    break;
                case 189: // ALT DEL
                    charSendB(127, false);

                    break;
                case 55:
                    ESCSendForVT52(91);
                    charSendB(53, false);
                    charSendB(126, false);
                    break;
                case 56:
                    ESCSendForVT52(91);
                    charSendB(54, false);
                    charSendB(126, false);
                    break;
                case 58:
                    charSendB(9, false);
                    break; // TAB
                case 59:
                    ESCSendForVT52(91);
                    charSendB(90, false);
                    break;
                case 60:
                    charSendB(27, false);
                    charSendB(91, false);
                    charSendB(76, false);
                    break; // ESC [ L
                case 61:
                    charSendB(27, false);
                    charSendB(91, false);
                    charSendB(77, false);
                    break; // ESC [ M
                // Codes 57 and 44 send CR, plus LF when auto line feed is on.
                case 57:
                case 44:
                    charSendB(13, false);
                    if (isAutoLF())
                    {
                        charSendB(10, false);
                    }

                    break; // CR LF
            }

            host.com.comBFlush();
        }

        public override void comBreak()
        {
        }

        /// <summary>
        /// Clears the screen by feeding ESC [ 2 J through ProcessInputChar, so it follows vtEd mode
        /// 2 and homes the cursor. The lock serializes this with other code locking the same
        /// instance. While emuMode is set, the bytes go to the print path instead.
        /// </summary>
        internal override void SendClearScreenSequence()
        {
            lock (this)
            {
                // cmdOnScreen is forced false for the four characters and restored afterwards. The
                // leading ESC moves the parser to state 1 from states 0, 1 and 2, so a sequence
                // left partly received is dropped first.
                bool tmp = cmdOnScreen;
                cmdOnScreen = false;
                ProcessInputChar(27);
                ProcessInputChar('[');
                ProcessInputChar('2');
                ProcessInputChar('J');
                cmdOnScreen = tmp;
            }
        }
    }
}
