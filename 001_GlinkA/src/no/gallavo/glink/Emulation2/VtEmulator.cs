/*
 * Keeps a VT-style terminal's character-attribute and cursor state, and turns SGR parameters into
 * one packed screen attribute. ProcessAttributeChanges reads csiParams and paramCount, which are
 * filled elsewhere, and updates the style flags and colour indexes. ApplyGraphicRendition then
 * builds the attribute from the configured sgrMappings table plus any explicit colours. It stores
 * the result in currentAttribute and refills the screen's blank line from it. SaveCursorState and
 * RestoreCursorState copy cursor and style state into paired fields and back; restoring re-applies
 * the rendition. The rest switches the column count, scrolls a region that may have side margins,
 * draws function-key labels on the status line and echoes characters to print logging.
 */
using System.Collections.Generic;
using sc = Glink.Internal;
using no.gallavo.glink;
namespace no.gallavo.glink.Emulation2 {
    public partial class VtEmulator : Emulator {
        /// <summary>
        /// A value of -1 means no explicit colour, so the sgrMappings colour is kept. Values 0 to 7
        /// come from SGR 30-37 (foreground) or 40-47 (background).
        /// </summary>
        private int foregroundColor;
        private int backgroundColor;
        private int bufferTop;
        /// <summary>
        /// Parameter Count
        /// </summary>
        private int paramCount;
        private int activeCharset;
        private int savedCharset;
        private int cursorRow;
        private int cursorColumn;
        private int savedForeground;
        private int savedBackground;
        private bool autoPrintEnabled;
        private int savedRow;
        private int savedColumn;
        private int savedCursorX;
        private int savedCursorY;
        private int scrollTop;
        private int scrollBottom;
        private int OffsetX;
        private int rightMargin;
        private bool originMode;
        private int charsetSelect2;
        private bool keypadAppMode;
        private bool isBold;
        private bool applicationCursorKeys;
        private bool underlineOn;
        private bool dimOn;
        private bool boldOn;
        private bool inverseOn;
        private bool isReverse;
        private bool autoWrap;
        private bool concealOn;
        private bool canRespond;
        private bool cursorKeysAppMode;
        private bool cursorAppMode;
        private bool cursorSuppressed;
        private bool eightBitControls;
        private bool boldIntensity;
        private bool bracketedPaste;
        private bool cursorKeysApp;
        private bool savedItalic;
        private bool escapeSeqPending;
        private bool OriginMode;
        private bool savedGrMode;
        private bool isCursorVisible;
        private bool isRollModeRequested;
        private bool isScreenLocked;
        private bool graphicsCharsetMode;
        private bool savedDimOn;
        private bool savedStrikeOn;
        private bool savedUnderlineOn;
        private bool savedDimFlag;
        private bool savedInverseOn;
        private bool savedBoldOn;
        private bool savedAutoWrapFlag;
        private bool savedWrapPending;
        private bool savedCharsetFlag;
        private bool isVt52Mode;
        private short[] CharBuffer;
        private short[] AttrBuffer;
        private const int CommandCode = 144;
        private int TopRow;
        private int PageRows;
        private int CurrentPage;
        private bool WrapEnabled;
        private bool fullRedrawNeeded;
        private bool blinkAttr;
        private bool pendingBlink;
        private bool pendingOverline;
        private bool pendingScrollRegion;
        private int lastCharacter;
        private int attrBackground;
        private int attrIndex;
        private bool attrDirty;
        private int inputRow;
        private int inputColumn;
        private int inputLength;
        private bool inputEcho;
        private int outputRow;
        private bool outputPending;
        private int outputColumn;
        private bool blinkFlag;
        private bool conceallFlag;
        private bool blankUsesScrColor;
        private int charsetIndex;
        private int charsetSelect;
        private bool echoEnabled;
        const int AttrMask = 19200;
        private const int AttrKeepMask = 46335;
        const int HalfWordLimit = 32768;
        private const string DigitChars = "0123456789";
        private int cursorPosition;
        private bool inputPending;
        private int inputCount;
        private short[] charBuffer;
        private static Dictionary<string, int> keyboardLayoutIds;
        private readonly int[] graphicsTableHigh = new int[] {
            29, 16, 9, 26, 13, 10, 176, 177,
            7, 5, 132, 130, 129, 131, 139, 0,
            1, 2, 3, 4, 135, 134, 136, 133,
            138, 22, 21, 148, 149, 163, 151, 128
        };
        private readonly int[] secondaryKeyMap = new int[] {
            6, 16, 9, 111, 13, 10, 176, 177,
            7, 5, 20, 18, 17, 19, 27, 0,
            1, 2, 3, 4, 23, 22, 24, 21,
            26, 60, 62, 20, 21, 163, 149, 16
        };
        private readonly int[] controlCodeMap = new int[] {
            32, 32, 32, 128, 32, 32, 32, 32,
            176, 177, 11, 32, 247, 31, 0, 0,
            1, 2, 2, 3, 4, 4, 32, 32,
            32, 32, 32, 32, 32, 32, 32, 32,
            182
        };
        private readonly int[] escapeCodeMap = new int[] {
            191, 191, 191, 191, 191, 191, 191, 191,
            191, 191, 191, 191, 191, 191, 191, 191,
            191, 191, 132, 130, 129, 131, 139, 137,
            135, 134, 136, 133, 138, 191, 191, 191
        };
        private readonly string[] messageTable = new string[] {
            sc.StringTable.GetString2(60818),
            sc.StringTable.GetString2(60843),
            sc.StringTable.GetString2(60868),
            sc.StringTable.GetString2(60893),
            sc.StringTable.GetString2(60918),
            sc.StringTable.GetString2(60937),
            sc.StringTable.GetString2(60962),
            sc.StringTable.GetString2(60987),
            sc.StringTable.GetString2(61012),
            sc.StringTable.GetString2(61012),
            sc.StringTable.GetString2(61037),
            sc.StringTable.GetString2(60937),
            sc.StringTable.GetString2(61060)
        };
        /// <summary>
        /// Holds up to 12 numeric CSI parameters. ProcessAttributeChanges reads the first
        /// paramCount of them. ResetPendingAttributes rewrites zeros among the first six.
        /// </summary>
        private int[] csiParams = new int[12];
        private int[] inputBuffer = new int[1024];
        private char[] charMarkers = new char[] { 'B', 'B', '<', 'B' };
        private char[] charTemp = new char[4];
        private int[] colorTemp = new int[4];
        private bool firstPass = true;
        /// <summary>
        /// One flag per status label that SetFunctionKey manages. An index outside 0 to 3 makes the
        /// array access throw.
        /// </summary>
        private bool[] lineFlags = new bool[4];
        /// <summary>
        /// Scratch row buffers, LOGICALXMAX wide. ScrollRegion2 uses them to carry the characters
        /// and attributes of one row segment from one row to the row above.
        /// </summary>
        private short[] charBuffer2 = new short[Screen.LOGICALXMAX];
        private short[] attrBuffer = new short[Screen.LOGICALXMAX];
        private int BufferLength = Screen.LOGICALXMAX * CommandCode;
        private string escapeBuffer = string.Empty;
        private short[] savedRowChars = new short[Screen.LOGICALXMAX];
        private short[] savedRowAttrs = new short[Screen.LOGICALXMAX];
        public VtEmulator() {
        }
        internal override bool IsGrMode() {
            return false;
        }
        public override bool formsEmulation() {
            return false;
        }
        public bool vipEmulation() {
            return false;
        }
        /// <summary>
        /// short name
        /// </summary>
        /// <returns></returns>
        public override string emuShort() {
            return sc.StringTable.GetString2(41094);
        }
        /// <summary>
        /// long name
        /// </summary>
        /// <returns></returns>
        public override string emuLong() {
            return sc.StringTable.GetString2(59788);
        }
        public override bool isETXDelimited() {
            return false;
        }
        /// <summary>
        /// Returns at once when the flag already has the requested state, so no status redraw
        /// happens for a repeated call. For true the label is the 1-based number, so index 2 shows
        /// "3". For false a fixed string-table text is shown. The last argument is 56 + index,
        /// which is 58 for index 2.
        /// </summary>
        void SetFunctionKey(int index, bool state) {
            if (lineFlags[index] == state) {
                return;
            }
            lineFlags[index] = state;
            string label;
            if (state == true) {
                label = string.Empty + (index + 1);
            } else {
                label = sc.StringTable.GetString2(7339);
            }
            WriteStatusText(label, 1, 0, 56 + index);
            RefreshStatus();
        }
        void EchoCharacter(int character) {
            // Characters are passed to print only while printLogging is set; otherwise the call
            // does nothing.
            if (printLogging == true) {
                this.print(character, 0);
            }
        }
        void EchoCharacterUnlessEchoPlex(int character) {
            // The echo is dropped only when both checkEchoPlex is set and isEchoPlex() reports
            // true. In every other case the character goes on to EchoCharacter.
            if (checkEchoPlex) {
                if (isEchoPlex()) {
                    return;
                }
            }
            EchoCharacter(character);
        }
        /// <summary>
        /// playback CR LF
        /// </summary>
        void SendNewLine() {
            // Carriage return is sent before line feed, each through the same echo-plex check.
            EchoCharacterUnlessEchoPlex(13);
            EchoCharacterUnlessEchoPlex(10);
        }
        /// <summary>
        /// adjusts current column to be within bounds
        /// </summary>
        void ClampCursorColumn() {
            // Only the upper bound, rightMargin, is enforced; a value below zero passes unchanged.
            if (cursorLeftMargin > rightMargin) {
                cursorLeftMargin = rightMargin;
            }
        }
        /// <summary>
        /// When clear is set, the screen is cleared before the size check, honouring the
        /// sbackSaveOnClear setting. If the width already equals columns, that clear is the only
        /// effect. Otherwise the screen is rebuilt with the same row count and the new width, and
        /// the panel is recalculated. Without clear, the cursor and margins keep their old values
        /// even if they lie past the new width.
        /// </summary>
        void SetColumnMode(int columns, bool clear) {
            if (clear) {
                EmulatorHost.screen.clearScreen(EmulatorHost.config.screen.sbackSaveOnClear);
            }
            if (EmulatorHost.screen.logicalXSize == columns) {
                return;
            }
            EmulatorHost.screen.init(EmulatorHost.screen.logicalYSize, columns);
            EmulatorHost.recalcPanel();
            if (clear) {
                // After a resize the screen is cleared again, the cursor goes to the top-left
                // corner, and the margins open to the full new width.
                EmulatorHost.screen.clearScreen(false);
                cursorLeftMargin = 0;
                cursorTopMargin = 0;
                OffsetX = 0;
                rightMargin = EmulatorHost.screen.logicalXLast;
            }
        }
        void ApplyGraphicRendition() {
            int foreground, background, index;
            // Builds an index into sgrMappings. The base is 16 for isBold, 8 for dimOn, otherwise
            // 0. boldOn adds 1, inverseOn adds 2 and isReverse adds 4. For example isBold with
            // inverseOn gives 18. The highest possible index is 23, so the table needs at least 24
            // entries.
            if (isBold) {
                index = 16;
            } else {
                if (dimOn) {
                    index = 8;
                } else {
                    index = 0;
                }
            }
            if (boldOn) {
                index++;
            }
            if (inverseOn) {
                index += 2;
            }
            if (isReverse) {
                index += 4;
            }
            int attribute = EmulatorHost.config.screen.sgrMappings[index];
            foreground = foregroundColor;
            background = backgroundColor;
            // The attribute is handled as a byte: bits 0-2 hold the foreground and bits 4-6 the
            // background. Mask 0xf8 clears the foreground bits and 0x8f clears the background
            // bits. Under inverseOn each explicit colour goes into the opposite field.
            if (foreground >= 0) {
                // When only a foreground is given and it equals the mapped background, it is
                // flipped with ^7 so the text does not match its background. For example,
                // foreground 0 on background 0 becomes 7.
                if (background < 0 && foreground == attribute >> 4) {
                    foreground ^= 7;
                }
                if (inverseOn) {
                    attribute = attribute & 0x8f | foreground << 4;
                } else {
                    attribute = attribute & 0xf8 | foreground;
                }
            }
            if (background >= 0) {
                // The same flip applies to an explicit background that equals the mapped
                // foreground while no foreground is given.
                if (foreground < 0 && background == (attribute & 7)) {
                    background ^= 7;
                }
                if (inverseOn) {
                    attribute = attribute & 0xf8 | background;
                } else {
                    attribute = attribute & 0x8f | background << 4;
                }
            }
            if (underlineOn) {
                // With underlineOn, which parameter 8 sets, the background bits are kept and
                // copied into the foreground bits. For example 0x17 becomes 0x11, and 0x77 (119)
                // is then raised to 127.
                attribute = attribute & 0x70 | (attribute & 0x70) >> 4;
                if (attribute == 119) {
                    attribute = 127;
                }
            }
            currentAttribute = attribute;
            // Bit 128 is added only when both boldOn and conceallFlag are set. Bit 1024 is added
            // only when both isReverse and blinkFlag are set.
            if (boldOn && conceallFlag) {
                currentAttribute |= 128;
            }
            if (isReverse && blinkFlag) {
                currentAttribute |= 1024;
            }
            // Refills the screen's blank line for every logical column, so later cleared cells use
            // either the configured scrColor or the low seven bits of the current attribute.
            for (int i = 0; i < Screen.LOGICALXMAX; i++) {
                if (blankUsesScrColor) {
                    EmulatorHost.screen.blankLineA[i] = (short)EmulatorHost.config.screen.scrColor;
                } else {
                    EmulatorHost.screen.blankLineA[i] = (short)(currentAttribute & 127);
                }
            }
        }
        void ResetAttributes() {
            foregroundColor = -1;
            backgroundColor = -1;
            // Inverse returns to the configured default rather than to false, matching how
            // parameters 7 and 27 treat it.
            inverseOn = EmulatorHost.config.screen.inverse;
            isReverse = boldOn = isBold = dimOn = underlineOn = false;
        }
        void RestoreCursorState() {
            // Must follow an earlier SaveCursorState, since it copies back whatever the saved
            // fields hold. pendingBlink, pendingOverline and pendingScrollRegion carry
            // applicationCursorKeys, autoWrap and OriginMode here.
            cursorLeftMargin = savedCursorX;
            cursorTopMargin = savedCursorY;
            isRollModeRequested = savedWrapPending;
            boldIntensity = savedAutoWrapFlag;
            graphicsCharsetMode = savedCharsetFlag;
            setGrMode(savedGrMode);
            applicationCursorKeys = pendingBlink;
            autoWrap = pendingOverline;
            OriginMode = pendingScrollRegion;
            foregroundColor = savedForeground;
            backgroundColor = savedBackground;
            inverseOn = savedInverseOn;
            isReverse = savedStrikeOn;
            boldOn = savedBoldOn;
            isBold = savedDimOn;
            dimOn = savedDimFlag;
            underlineOn = savedUnderlineOn;
            // Recomputes the rendition so currentAttribute and the blank line match the restored
            // flags; without this they would keep the pre-restore style.
            ApplyGraphicRendition();
        }
        void SaveCursorState() {
            savedCursorX = cursorLeftMargin;
            savedCursorY = cursorTopMargin;
            savedWrapPending = isRollModeRequested;
            savedAutoWrapFlag = boldIntensity;
            savedCharsetFlag = graphicsCharsetMode;
            // The GR mode is read through isGrMode() and written back through setGrMode() in
            // RestoreCursorState.
            savedGrMode = isGrMode();
            pendingBlink = applicationCursorKeys;
            pendingOverline = autoWrap;
            pendingScrollRegion = OriginMode;
            savedForeground = foregroundColor;
            savedBackground = backgroundColor;
            savedInverseOn = inverseOn;
            savedStrikeOn = isReverse;
            savedBoldOn = boldOn;
            savedDimOn = isBold;
            savedDimFlag = dimOn;
            savedUnderlineOn = underlineOn;
        }
        void ProcessAttributeChanges() {
            // A sequence with no parameters is treated as one, so csiParams[0] alone is applied.
            // Parameters apply left to right, so "0;31" first resets and then sets foreground 4.
            if (paramCount == 0) {
                paramCount = 1;
            }
            for (int i = 0; i < paramCount; i++) {
                // Values not listed here are ignored. The colour indexes put blue in bit 0, green
                // in bit 1 and red in bit 2: 34 gives 1, 32 gives 2, 31 gives 4 and 33 gives 6.
                switch (csiParams[i]) {
                    case 0:
                        ResetAttributes();
                        break;
                    case 1:
                        isBold = true;
                        dimOn = false;
                        break;
                    case 2:
                        isBold = false;
                        dimOn = true;
                        break;
                    case 4:
                        boldOn = true;
                        break;
                    case 5:
                    case 6:
                        isReverse = true;
                        break;
                    case 7:
                        inverseOn = !EmulatorHost.config.screen.inverse;
                        break;
                    case 8:
                        underlineOn = true;
                        break;
                    case 10:
                        // Parameters 10 and 12 clear and set isRollModeRequested. Parameter 11
                        // only changes parseState, and only while cursorKeysApp is set.
                        isRollModeRequested = false;
                        break;
                    case 11:
                        if (cursorKeysApp) {
                            parseState = 22;
                        }
                        break;
                    case 12:
                        isRollModeRequested = true;
                        break;
                    case 21:
                        isBold = false;
                        dimOn = false;
                        break;
                    case 22:
                        isBold = false;
                        dimOn = false;
                        break;
                    case 24:
                        boldOn = false;
                        break;
                    case 25:
                    case 26:
                        isReverse = false;
                        break;
                    case 27:
                        inverseOn = EmulatorHost.config.screen.inverse;
                        break;
                    case 28:
                        underlineOn = false;
                        break;
                    case 30:
                        foregroundColor = 0;
                        break;
                    case 31:
                        foregroundColor = 4;
                        break;
                    case 32:
                        foregroundColor = 2;
                        break;
                    case 33:
                        foregroundColor = 6;
                        break;
                    case 34:
                        foregroundColor = 1;
                        break;
                    case 35:
                        foregroundColor = 5;
                        break;
                    case 36:
                        foregroundColor = 3;
                        break;
                    case 37:
                        foregroundColor = 7;
                        break;
                    case 39: // Default VT colour value
                        // Parameters 39 and 49 take the low or high colour field of the configured
                        // scrColor. This sets an explicit colour instead of going back to -1.
                        foregroundColor = EmulatorHost.config.screen.scrColor & 7;
                        break;
                    case 40:
                        backgroundColor = 0;
                        break;
                    case 41:
                        backgroundColor = 4;
                        break;
                    case 42:
                        backgroundColor = 2;
                        break;
                    case 43:
                        backgroundColor = 6;
                        break;
                    case 44:
                        backgroundColor = 1;
                        break;
                    case 45:
                        backgroundColor = 5;
                        break;
                    case 46:
                        backgroundColor = 3;
                        break;
                    case 47:
                        backgroundColor = 7;
                        break;
                    case 49: // Default VT colour value
                        backgroundColor = EmulatorHost.config.screen.scrColor >> 4 & 7;
                        break;
                }
            }
            // Runs once after all parameters, so only the final combined state is rendered.
            ApplyGraphicRendition();
        }
        void ResetPendingAttributes() {
            // A zero in any of the first six parameters becomes 1, so a zero count or position is
            // treated as 1. Later parameters are left as they are.
            for (int i = 0; i < 6; i++) {
                if (csiParams[i] == 0) {
                    csiParams[i] = 1;
                }
            }
        }
        void ScrollRegion2(int top, int bottom, int lines) {
            // The margin-aware path runs only when OriginMode is set and the side margins are
            // narrower than the full screen width. Otherwise the whole-width scrollScreenUp is
            // used.
            if (OriginMode) {
                if (OffsetX != 0 || rightMargin != EmulatorHost.screen.logicalXLast) {
                    // Scrolls one line per pass. Each pass copies columns OffsetX through
                    // rightMargin from the row below into every row from top to bottom-1, then
                    // blanks that segment of the bottom row. The segment width is rightMargin -
                    // OffsetX + 1, so margins 10 and 19 move 10 columns. The cost is lines times
                    // (bottom - top) row copies.
                    for (int n = 1; n <= lines; n++) {
                        for (int row = top; row <= bottom - 1; row++) {
                            EmulatorHost.screen.moveCharsFromScreen(row + 1, OffsetX, charBuffer2, rightMargin - OffsetX + 1);
                            EmulatorHost.screen.moveAttsFromScreen(row + 1, OffsetX, attrBuffer, rightMargin - OffsetX + 1);
                            EmulatorHost.screen.moveCharsToScreen(charBuffer2, 0, row, OffsetX, rightMargin - OffsetX + 1);
                            EmulatorHost.screen.moveAttsToScreen(attrBuffer, 0, row, OffsetX, rightMargin - OffsetX + 1);
                        }
                        EmulatorHost.screen.blanksToScreenX(bottom, OffsetX, rightMargin - OffsetX + 1);
                    }
                    return;
                }
            }
            EmulatorHost.screen.scrollScreenUp(top, bottom, lines);
        }
    }
}
