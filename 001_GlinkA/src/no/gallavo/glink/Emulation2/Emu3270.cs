/*
 * Emulates a field-formatted terminal screen on top of the Emulator base, and for configuration
 * model 7 a printer as well. Input bytes enter ProcessKeyCode. While localKeyboard is set it hands
 * them to localKey; otherwise it steps a stream state machine held in curState, with printState as
 * a sub-machine for printing. The stream machine writes characters and field attributes into the
 * screen and into the parallel attrValue and extAttrValue arrays. An end-of-message byte runs
 * endOfMessage, which recolours the screen through renderScreen, answers any pending read and
 * schedules the keyboard unlock. Local keys edit unprotected fields in place and return modified
 * fields through sendAid, after which changeToLocal locks the keyboard. The write cursor
 * bufferPos/outx/outy is shared by most helpers, so scanning helpers restore it with setPos.
 */
namespace no.gallavo.glink.Emulation2
{
    using System;

    public class Emu3270 : Emulator
    {
        /// <summary>
        /// Mask of the three attribute bits 16, 64 and 128 that applyHighlight sets. applyCharAttr,
        /// renderRow and sendFieldAttr use it to copy, clear or test just those bits.
        /// </summary>
        private const int V17_CHARSETS = 0xD0;
        /// <summary>
        /// Mask over the extended-attribute bits written by applyForeground and applyBackground:
        /// background colour in bits 13 to 15, background flag 8, explicit-colour flag 2048 and bit
        /// 32. applyCharAttr and renderRow move these bits between character and field attributes
        /// as a group.
        /// </summary>
        private const int V17_SCREENDIM = 0xE828;
        /// <summary>
        /// Set only by sfSetReplyMode and reset to 0 by eraseAll. sendFieldAttr emits the short
        /// one-byte attribute form while it is 0, and the longer pair form for any other value.
        /// </summary>
        private int replyMode;
        /// <summary>
        /// outx and outy are the write column and row. bufferPos is outy * Screen.LOGICALXMAX +
        /// outx, and setPos, advance and backup keep all three in step. Rows are LOGICALXMAX cells
        /// apart even when the visible screen is narrower.
        /// </summary>
        private int outx;
        private int outy;
        private int bufferPos;
        /// <summary>
        /// Cursor position captured when an AID byte goes out. sendReadBuffer reports this position
        /// rather than the current one.
        /// </summary>
        private int aidCursorX;
        private int aidCursorY;
        /// <summary>
        /// Count of bytes collected in sfBuffer for the order or structured field now being read.
        /// It is reset to 0 each time collection starts.
        /// </summary>
        private int sfLength;
        /// <summary>
        /// Character attribute built by ProcessKeyCode state 15 through parseAttributePairs. Bit
        /// 32768 means a highlight was given and 16384 means a colour was given; applyCharAttr
        /// tests both bits.
        /// </summary>
        private int charAttr;
        private int charExtAttr;
        /// <summary>
        /// Main input state. 0 waits for a command byte, 1 reads the byte after a write command and
        /// 2 writes data. 18 routes bytes into the printer sub-machine, and the other values
        /// collect operands of orders.
        /// </summary>
        private int curState;
        /// <summary>
        /// High-water mark of savedPrintBuffer. It grows as prtPos or prtSetPos move printBufferIdx
        /// past it, and only flushPrintBuffer and setPrintState reset it.
        /// </summary>
        private int printBufferLen;
        /// <summary>
        /// Set by the write control byte on non-printer models. endOfMessage then prints the screen
        /// once and clears the flag.
        /// </summary>
        private bool printPending;
        private int printBufferIdx;
        private int prtEscType;
        /// <summary>
        /// Bytes of a printer pass-through or escape sequence gathered in print states 22 and 25.
        /// exLength is the count announced by the stream, and exCount counts bytes received.
        /// </summary>
        private string exSeq;
        private int exCount;
        private int exLength;
        /// <summary>
        /// Attribute stored with every buffered print character. Print state 10 sets it to 2080 or
        /// 8, and prtPos prints characters carrying bit 32 or 2048 as spaces.
        /// </summary>
        private int prtAttr;
        /// <summary>
        /// Output slots for decodeFieldAttr and parseAttributePairs, which get their inputs by
        /// value. Callers read both slots right after the call.
        /// </summary>
        private int resultAttr;
        private int resultExtAttr;
        /// <summary>
        /// Print width selector: 0 after setPrintState, or 1 to 4 from the write control byte.
        /// printBufferToGlinkPrintdata wraps lines after 40, 64 or 80 columns for 2, 3 or 4, and
        /// after 132 otherwise.
        /// </summary>
        private int prtCsState;
        /// <summary>
        /// Records whether the escape byte came in state 0. ProcessKeyCode uses it to choose
        /// between returning to state 0 or to data state 2 once the escape ends.
        /// </summary>
        private bool escFromStart;
        private bool writeCommand;
        private bool readBufferPending;
        private bool readModifiedPending;
        private bool readModifiedAllPending;
        /// <summary>
        /// True right after an order or command. The byte-5 order in writeData pads the rest of the
        /// field with nulls only when data was written since the last order.
        /// </summary>
        private bool lastWasOrder;
        private bool charAttrActive;
        /// <summary>
        /// 0 means no unlock is pending and 1 means an unlock was requested. endOfMessage promotes
        /// 1 to 2, and only at 2 does ReleaseKeyboardAndRepaint unlock the keyboard and reset it to
        /// 0.
        /// </summary>
        private int keyboardRestore;
        /// <summary>
        /// Set by applyForeground and applyBackground. renderRow picks default colours for fields
        /// without an explicit colour differently once any colour has been used.
        /// </summary>
        private bool colorUsed;
        /// <summary>
        /// savedPrintBuffer holds print characters and printBuffer their attributes, index for
        /// index. prtInitV3 is their length, and stays 0 until the first print call allocates them.
        /// </summary>
        private int[] savedPrintBuffer;
        private int[] printBuffer;
        private int prtInitV3;
        /// <summary>
        /// Decimal number accumulated after the escape-bracket prefix, in localKey state 2 and
        /// ProcessKeyCode state 17. Value 997 resets the screen; any other value goes to
        /// executeLocalCommand.
        /// </summary>
        private int escNumber;
        /// <summary>
        /// Screen size for the configured model, filled by setModelSize. ResetScreen and
        /// sendQueryReplies read it.
        /// </summary>
        private int modelRows;
        private int modelCols;
        /// <summary>
        /// Walk position, current field length and end of data while processStructuredFields runs.
        /// The sf handlers read their field relative to sfOffset.
        /// </summary>
        private int sfOffset;
        private int sfFieldLength;
        private int sfEnd;
        /// <summary>
        /// Attribute of the last field-attribute cell that renderRow passed. Its value carries
        /// across rows so data cells inherit from the field that precedes them.
        /// </summary>
        private int fieldAttr;
        private int fieldExtAttr;
        /// <summary>
        /// 64-entry table indexed by a 6-bit value. sendAddress and sendFieldAttrByte use it to
        /// encode address halves and field attribute bytes for sending.
        /// </summary>
        private readonly int[] ebcdicAscii;
        private int printState;
        private int lastAid;
        private int orderByte1;
        private int orderByte2;
        /// <summary>
        /// Collection buffer for structured fields and attribute pairs. Writers stop storing once
        /// sfLength reaches 4096.
        /// </summary>
        private int[] sfBuffer;
        /// <summary>
        /// True while the screen holds no host-defined fields. In this mode sendAid sends bare data
        /// without addresses, endOfMessage builds its own fields, and startField clears the flag.
        /// </summary>
        private bool veryUnformatted;
        /// <summary>
        /// Scratch row buffers, Screen.LOGICALXMAX wide, reused to move one screen row of
        /// characters or display attributes in and out.
        /// </summary>
        private short[] lineBuffer;
        private short[] attrBuffer;
        /// <summary>
        /// Reply payloads for sendQueryReplies. snaPartition2 and snaPrintMsg are patched in place
        /// for the configured model before each send.
        /// </summary>
        private int[] snaScreenDim;
        private int[] snaPartition;
        private int[] snaPartition2;
        private int[] snaPartition3;
        private int[] snaQueryReply1;
        private int[] snaQueryReply2;
        private int[] snaQueryReply3;
        private int[] snaPrintMsg;
        private int[] sna1403Msg;
        /// <summary>
        /// Byte sequence fed back through ProcessKeyCode when the system-request key is pressed in
        /// TN3270 regime 2.
        /// </summary>
        private int[] sysReqMessage;

        public Emu3270()
        {
            ebcdicAscii = new int[] { 
                0x40, 0xc1, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 200, 0xc9, 0x4a, 0x4b, 0x4c, 0x4d, 0x4e, 0x4f, 
                80, 0xd1, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 90, 0x5b, 0x5c, 0x5d, 0x5e, 0x5f, 
                0x60, 0x61, 0xe2, 0xe3, 0xe4, 0xe5, 230, 0xe7, 0xe8, 0xe9, 0x6a, 0x6b, 0x6c, 0x6d, 110, 0x6f, 
                240, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0x7a, 0x7b, 0x7c, 0x7d, 0x7e, 0x7f
             };
            // 2 is the print sub-state that stores ordinary data bytes, so print data is accepted
            // from the first byte.
            printState = 2;
            lastAid = 32;
            orderByte1 = 32;
            orderByte2 = 32;
            sfBuffer = new int[4096];
            // The screen starts with no fields, so typed text and replies are handled as
            // unformatted until the host defines a field.
            veryUnformatted = true;
            lineBuffer = new short[Screen.LOGICALXMAX];
            attrBuffer = new short[Screen.LOGICALXMAX];
            snaScreenDim = new int[] { 
                0, 8, 0, 0xf4, 0xf1, 0xf1, 0xf2, 0xf2, 0xf3, 0xf3, 0xf4, 0xf4, 0xf5, 0xf5, 0xf6, 0xf6, 
                0xf7, 0xf7
             };
            snaPartition = new int[] { 4, 0, 240, 0xf1, 0xf1, 0xf2, 0xf2, 0xf4, 0xf4 };
            snaPartition2 = new int[] { 
                1, 0, 0, 80, 0, 0x18, 1, 0, 1, 0, 3, 0, 4, 0, 9, 9, 
                0x10, 0, 0
             };
            snaPartition3 = new int[] { 
                0, 0, 0, 0, 0x13, 2, 0, 1, 0, 80, 0, 0x20, 1, 0, 1, 0, 
                3, 0, 4, 0, 9, 9, 12
             };
            snaQueryReply1 = new int[] { 8, 0 };
            snaQueryReply2 = new int[] { 0, 10, 0, 4 };
            snaQueryReply3 = new int[] { 
                0, 0, 11, 3, 0, 0, 0, 7, 0x80, 0, 0, 7, 0x80
             };
            snaPrintMsg = new int[] { 0, 0, 11, 1, 0, 0, 80, 0, 0x18, 0, 80, 0, 0x20 };
            sna1403Msg = new int[] { 0, 0, 9, 0xc4, 9, 0xc4, 1, 1 };
            sysReqMessage = new int[] { 21, 226, 168, 162, 217, 133, 152, 122, 21, 3 };
        }

        internal override bool SupportsBlockMode()
        {
            return false;
        }

        public void setVeryUnformatted(bool b)
        {
            // Takes the instance lock, the same lock ResetLocked holds while clearing.
            lock (this)
            {
                veryUnformatted = b;
            }
        }

        public override bool formsEmulation()
        {
            return true;
        }

        public bool vipEmulation()
        {
            return false;
        }

        public override string emuShort()
        {
            return Glink.Internal.StringTable.GetString2(1287);
        }

        public override string emuLong()
        {
            return Glink.Internal.StringTable.GetString2(5827);
        }

        public override bool isETXDelimited()
        {
            return true;
        }

        /// <summary>
        /// Ends the outgoing transmission, turns insert mode off and locks the keyboard. Every
        /// reply path calls it last, so typing waits until the host grants a keyboard restore.
        /// </summary>
        private void changeToLocal()
        {
            host.com.comEndSignal();
            setInsertMode(false);
            setKeybLocked(true);
        }

        /// <summary>
        /// Sends a fixed five-byte reply and locks the keyboard. endOfMessage calls it for model 7
        /// when the TN3270 regime is not 2.
        /// </summary>
        private void cImms()
        {
            host.com.comBSend(1);
            host.com.comBSend(0x6c);
            host.com.comBSend(0xd9);
            host.com.comBSend(2);
            host.com.comBSend(0);
            changeToLocal();
        }

        /// <summary>
        /// Does nothing when printing is already active, so repeated requests don't discard
        /// buffered print data. Otherwise it resets the sub-state, the attribute, the width
        /// selector and the buffer indices without clearing contents.
        /// </summary>
        public override void setPrintState()
        {
            if (curState == 18)
            {
                return;
            }
            curState = 18;
            printState = 2;
            prtAttr = 8;
            prtCsState = 0;
            printBufferLen = 0;
            printBufferIdx = 0;
        }

        /// <summary>
        /// Allocates both print buffers with 2999 entries on first use and blanks them.
        /// </summary>
        private void initSavedPrintBuffer()
        {
            prtInitV3 = 2999;
            savedPrintBuffer = new int[prtInitV3];
            printBuffer = new int[prtInitV3];
            initPrintBuffer();
        }

        /// <summary>
        /// Resets every character to 32 and every attribute to 0. It returns at once before
        /// allocation, so eraseAll can call it unconditionally.
        /// </summary>
        private void initPrintBuffer()
        {
            if (prtInitV3 == 0)
            {
                return;
            }
            for (int i = 0; i < prtInitV3; i++)
            {
                savedPrintBuffer[i] = 0x20;
                printBuffer[i] = 0;
            }
        }

        /// <summary>
        /// Replays buffered characters through print, with num as the 1-based output column. Byte
        /// 30 or 21 gives CR LF, 13 a bare CR and 10 a bare LF. Other characters force CR LF first
        /// when the column passes the width from prtCsState. For example, with prtCsState 4 the
        /// 81st character on a line sees num 81 &gt; 80 and starts a new line.
        /// </summary>
        private void printBufferToGlinkPrintdata()
        {
            int num = 1;
            for (int i = 0; i <= printBufferLen - 1; i++)
            {
                // Byte 25 was stored by print state 2 as the end marker. Replay stops there and
                // ends the line only when something was buffered and the column is past 1.
                if (savedPrintBuffer[i] == 0x19)
                {
                    if (printBufferIdx != 0 && num != 1)
                    {
                        print(13, printBuffer[i]);
                        print(10, printBuffer[i]);
                    }
                    return;
                }
                if (savedPrintBuffer[i] == 12)
                {
                    // With no width selected, byte 12 becomes CR FF and resets the column.
                    if (prtCsState == 0)
                    {
                        print(13, printBuffer[i]);
                        print(12, printBuffer[i]);
                        num = 1;
                    }
                    else
                    {
                        // With a width selected, byte 12 starts a new page only at column 1 or
                        // past the width. Otherwise it prints as a space, except for a final entry
                        // at column 1, which ends the line.
                        if (num == 1 || (prtCsState == 2 && num > 40) || (prtCsState == 3 && num > 0x40) || (prtCsState == 4 && num > 80) || num > 132)
                        {
                            print(13, printBuffer[i]);
                            print(12, printBuffer[i]);
                            num = 1;
                        }
                        if ((num == 1) && (i == (printBufferLen - 1)))
                        {
                            print(13, printBuffer[i]);
                            print(10, printBuffer[i]);
                        }
                        else
                        {
                            print(0x20, printBuffer[i]);
                            num++;
                        }
                    }
                }
                else if ((savedPrintBuffer[i] == 30) || (savedPrintBuffer[i] == 0x15))
                {
                    print(13, printBuffer[i]);
                    print(10, printBuffer[i]);
                    num = 1;
                }
                else if (savedPrintBuffer[i] == 13)
                {
                    print(13, printBuffer[i]);
                    num = 1;
                }
                else if (savedPrintBuffer[i] == 10)
                {
                    print(10, printBuffer[i]);
                }
                else
                {
                    if ((prtCsState == 2 && num > 40) || (prtCsState == 3 && num > 0x40) || (prtCsState == 4 && num > 80) || num > 132)
                    {
                        print(13, printBuffer[i]);
                        print(10, printBuffer[i]);
                        num = 1;
                    }
                    // Characters are masked with dummyChar before printing.
                    print(savedPrintBuffer[i] & dummyChar, printBuffer[i]);
                    num++;
                }
            }
        }

        /// <summary>
        /// Runs only in print state with something buffered, allocating buffers if needed. After
        /// replaying, it empties the buffer so the next message starts at index 0.
        /// </summary>
        private void flushPrintBuffer()
        {
            if (curState != 18)
            {
                return;
            }
            if (printBufferLen == 0)
            {
                return;
            }
            if (prtInitV3 == 0)
            {
                initSavedPrintBuffer();
            }
            printBufferToGlinkPrintdata();
            printBufferLen = 0;
            printBufferIdx = 0;
        }

        /// <summary>
        /// Stores one character and its attribute at printBufferIdx and advances it, wrapping to 0
        /// at capacity. Characters whose attribute has bit 32 or 2048 (prtAttr 2080) are stored as
        /// 32, except byte 12, which keeps its page-break meaning.
        /// </summary>
        private void prtPos(int scr, int attr)
        {
            if (curState != 18)
            {
                return;
            }
            if (prtInitV3 == 0)
            {
                initSavedPrintBuffer();
            }
            if (printBufferIdx >= prtInitV3)
            {
                printBufferIdx = 0;
            }
            if ((attr & 32) != 0 || (attr & 2048) != 0)
            {
                if (scr != 12)
                {
                    scr = 32;
                }
            }
            savedPrintBuffer[printBufferIdx] = scr;
            printBuffer[printBufferIdx] = attr;
            printBufferIdx++;
            if (printBufferLen < printBufferIdx)
            {
                printBufferLen = printBufferIdx;
            }
        }

        private void prtBackspace()
        {
            if (curState != 18)
            {
                return;
            }
            if (printBufferIdx > 0)
            {
                printBufferIdx--;
            }
        }

        /// <summary>
        /// Decodes a two-byte print address. When the top two bits of high are clear the address is
        /// 14-bit binary; otherwise the low six bits of each byte are joined, so 0xC1, 0xC2 gives 1
        /// &lt;&lt; 6 | 2 = 66.
        /// </summary>
        private int decodePrintAddress(int high, int low)
        {
            int address;
            if ((high & 192) == 0)
            {
                address = high << 8 | low;
            }
            else
            {
                address = (high & 63) << 6 | low & 63;
            }
            return address;
        }

        /// <summary>
        /// Moves the print index to an address reduced modulo the buffer size, so 3000 lands on 1.
        /// The length grows to cover the new index.
        /// </summary>
        private void prtSetPos(int attr, int address)
        {
            if (curState != 18)
            {
                return;
            }
            if (prtInitV3 == 0)
            {
                initSavedPrintBuffer();
            }
            printBufferIdx = address % prtInitV3;
            if (printBufferLen < printBufferIdx)
            {
                printBufferLen = printBufferIdx;
            }
        }

        /// <summary>
        /// Fills print entries with one character until the index reaches the address. When the
        /// address lies behind the index, filling restarts from entry 0; for example, index 10 and
        /// address 15 write entries 10 to 14.
        /// </summary>
        private void prtRepeatTo(int scr, int attr, int address)
        {
            if (curState != 18)
            {
                return;
            }
            if (prtInitV3 == 0)
            {
                initSavedPrintBuffer();
            }
            address %= prtInitV3;
            if (address < printBufferIdx)
            {
                printBufferIdx = 0;
            }
            // After the possible reset, address 0 means nothing to fill.
            if (address == 0)
            {
                return;
            }
            do
            {
                prtPos(scr, attr);
            }
            while (printBufferIdx != address);
        }

        /// <summary>
        /// On a DPS8 link, values 187 and 106 are swapped and the result is remapped through
        /// hostToUnicode before sending. Other links send the value unchanged.
        /// </summary>
        private void sendByte(int chInt)
        {
            if (host.com.ibmOnDps8())
            {
                if (chInt == 187)
                {
                    chInt = 106;
                }
                else if (chInt == 106)
                {
                    chInt = 187;
                }
                chInt = host.config.emu.hostToUnicode[chInt & 255];
            }
            host.com.comBSend(chInt);
        }

        private void computeLinesPerInch(int length)
        {
            int linesPerInch = -1;
            if (length == 1)
            {
                linesPerInch = 0;
            }
            else if (length == 2)
            {
                int value = exSeq[0];
                switch (value)
                {
                    case 12:
                    case 0:
                        linesPerInch = 6;
                        break;
                    case 9:
                        linesPerInch = 5;
                        break;
                    case 18:
                        linesPerInch = 4;
                        break;
                    case 24:
                        linesPerInch = 3;
                        break;
                }
            }
            if (linesPerInch <= 0)
            {
                linesPerInch = 6;
            }
        }

        private void computePageLength(int length)
        {
            int pageLength = -1;
            if (length == 1)
            {
                pageLength = 66;
            }
            else if (length >= 2)
            {
                pageLength = exSeq[0];
            }
            if (pageLength <= 0)
            {
                pageLength = 66;
            }
        }

        /// <summary>
        /// Dispatches a collected printer escape on prtEscType, 194 or 198, passing the length byte
        /// read from the stream.
        /// </summary>
        private void handlePrinterEscape()
        {
            int length = exLength;
            int type = prtEscType;
            if (type == 194)
            {
                computePageLength(length);
            }
            else if (type == 198)
            {
                computeLinesPerInch(length);
            }
        }

        /// <summary>
        /// Sends only the AID byte, prefixed with 27 on a DPS8 link, with no cursor address or
        /// field data. It still records lastAid and the cursor for a later read-buffer reply, then
        /// locks the keyboard.
        /// </summary>
        private void sendShortAid(int aid)
        {
            lastAid = aid;
            aidCursorX = cursorLeftMargin;
            aidCursorY = cursorTopMargin;
            if (host.com.ibmOnDps8())
            {
                host.com.comBSend(27);
            }
            sendByte(aid);
            changeToLocal();
        }

        private void setModelSize()
        {
            // Maps the configured model number to rows and columns; unlisted models get 24 by 80.
            // For example, model 5 or 13 gives 43 by 80, and model 6 or 14 gives 27 by 132.
            switch (host.config.com.ibm3270Model)
            {
                case 1:
                case 4:
                case 9:
                case 12:
                    modelRows = 32;
                    modelCols = 80;
                    break;
                case 2:
                case 10:
                    modelRows = 12;
                    modelCols = 80;
                    break;
                case 5:
                case 13:
                    modelRows = 43;
                    modelCols = 80;
                    break;
                case 6:
                case 14:
                    modelRows = 27;
                    modelCols = 132;
                    break;
                default:
                    modelRows = 24;
                    modelCols = 80;
                    break;
            }
        }

        private void printerOut(int chInt)
        {
            if (printerEnabled)
            {
                print(chInt, 0);
            }
        }

        /// <summary>
        /// Printer echo of host-written data is suppressed while the keyboard is local, so local
        /// editing doesn't reach the printer.
        /// </summary>
        private void printerPut(int chInt)
        {
            if (!localKeyboard)
            {
                printerOut(chInt);
            }
        }

        private void printerNewLine()
        {
            printerPut(13);
            printerPut(10);
        }

        /// <summary>
        /// Prints one newline per row moved downward, or a single newline when the new row is at or
        /// above the old one. Moving from row 3 to row 7 prints four.
        /// </summary>
        private void printerLineFeeds(int oldRow, int newRow)
        {
            if (oldRow < newRow)
            {
                newRow -= oldRow;
            }
            else
            {
                newRow = 1;
            }
            for (int i = 1; i <= newRow; i++)
            {
                printerNewLine();
            }
        }

        /// <summary>
        /// Adds the buffer size until the position is non-negative, then reduces it modulo the
        /// size. A position of -1 therefore becomes the last cell of the last logical row.
        /// </summary>
        private void setPos(int pos)
        {
            while (pos < 0)
            {
                pos += Screen.LOGICALXMAX * host.screen.logicalYSize;
            }
            bufferPos = pos % (Screen.LOGICALXMAX * host.screen.logicalYSize);
            outx = bufferPos % Screen.LOGICALXMAX;
            outy = bufferPos / Screen.LOGICALXMAX;
        }

        private bool isSecondHalf()
        {
            return isSecondHalf(bufferPos);
        }

        /// <summary>
        /// Copies the write position into the base cursor fields. localKey reloads the write
        /// position from them before handling each key.
        /// </summary>
        private void saveCursor()
        {
            cursorLeftMargin = outx;
            cursorTopMargin = outy;
        }

        /// <summary>
        /// Steps one cell right, moving to column 0 of the next row after logicalXLast and to 0,0
        /// after the last row. bufferPos is recomputed on a row change so unused columns beyond the
        /// visible width are skipped. It returns false only on the wrap to 0,0, which scanning
        /// loops use as their end.
        /// </summary>
        private bool advance()
        {
            bool noWrap = true;
            outx++;
            bufferPos++;
            if (outx > host.screen.logicalXLast)
            {
                outx = 0;
                outy++;
                if (outy > host.screen.logicalYLast)
                {
                    outy = 0;
                    noWrap = false;
                }
                bufferPos = outy * Screen.LOGICALXMAX;
            }
            return noWrap;
        }

        /// <summary>
        /// Reverse of advance: from column 0 it moves to logicalXLast of the previous row, and from
        /// 0,0 to the last row. It reports no wrap.
        /// </summary>
        private void backup()
        {
            outx--;
            bufferPos--;
            if (outx < 0)
            {
                outx = host.screen.logicalXLast;
                outy--;
                if (outy < 0)
                {
                    outy = host.screen.logicalYLast;
                }
                bufferPos = outy * Screen.LOGICALXMAX + outx;
            }
        }

        private void clearAttributes()
        {
            // 16392 is the same plain attribute renderScreen starts from, so cleared cells carry
            // no field, data or modified bits.
            for (int i = 0; i < Screen.LOGICALYMAX * Screen.LOGICALXMAX; i++)
            {
                attrValue[i] = 16392;
                extAttrValue[i] = 0;
            }
            host.screen.atrMapChange();
            for (int i = host.screen.logicalYSize * Screen.LOGICALXMAX; i < 4 * Screen.LOGICALXMAX; i++)
            {
                attrValue[i] = extAttrValue[i] = 0;
            }
        }

        /// <summary>
        /// Clears screen, attributes and print buffer, and restores the short reply form. Setting
        /// VIP mode 1 leaves formatted mode, so field-based cursor moves stop until a field is
        /// defined again.
        /// </summary>
        private void eraseAll()
        {
            setVipMode(1);
            host.screen.clearScreen(host.config.screen.sbackSaveOnClear);
            clearAttributes();
            replyMode = 0;
            setPos(0);
            saveCursor();
            initPrintBuffer();
        }

        /// <summary>
        /// Chooses the model size when alternateSize is set, and 24 by 80 otherwise, except model
        /// 2, which always keeps its model size. The screen is rebuilt only when its size changes.
        /// The attribute arrays are reallocated, with two spare cells, only when the screen's
        /// maximum capacity grew. All emulation state is then reset.
        /// </summary>
        private void ResetScreen(bool alternateSize)
        {
            setModelSize();
            if (!alternateSize)
            {
                if (host.config.com.ibm3270Model != 2)
                {
                    modelRows = 24;
                    modelCols = 80;
                }
            }
            if (modelRows != host.screen.logicalYSize || modelCols != host.screen.logicalXSize)
            {
                int oldSize = Screen.LOGICALXMAX * Screen.LOGICALYMAX;
                host.screen.init(modelRows, modelCols);
                if (oldSize < Screen.LOGICALXMAX * Screen.LOGICALYMAX)
                {
                    attrValue = new int[Screen.LOGICALXMAX * Screen.LOGICALYMAX + 2];
                    extAttrValue = new int[Screen.LOGICALXMAX * Screen.LOGICALYMAX + 2];
                }
            }
            host.screen.clearScreen(host.config.screen.sbackSaveOnClear);
            curState = 0;
            cursorRow = 0;
            clearAttributes();
            host.status.clearTOD();
            setVipMode(1);
            setTXReturn(false);
            // Communication-dependent steps run only when a com object exists, and the keyboard is
            // unlocked only if the link is up and the keyboard is local.
            if (host.com != null)
            {
                if (host.com.isComGoing() && localKeyboard)
                {
                    setKeybLocked(false);
                }
            }
            setAutoLF(false);
            setNoStatusLine(host.config.emu.noStatusLine);
            setEchoPlex(false);
            setRollMode(false);
            host.screen.setCursorSuppress(false);
            setXBlockSize(0);
            writeCommand = false;
            readBufferPending = false;
            readModifiedPending = false;
            readModifiedAllPending = false;
            lastWasOrder = true;
            charAttrActive = false;
            setPos(0);
            saveCursor();
            orderByte1 = 32;
            orderByte2 = 32;
            if (host.com != null && host.com.isComGoing())
            {
                host.status.resetError();
            }
        }

        internal override void ResetScreen()
        {
            ResetScreen(false);
        }

        /// <summary>
        /// Walks backward from the cursor to the nearest field attribute (bit 32768) and sets its
        /// modified bit 4096, or clears it when modified is false. The cursor is then restored.
        /// With no field attribute anywhere, the walk circles back to the start and changes
        /// nothing.
        /// </summary>
        private void setFieldModified(bool modified)
        {
            int start = bufferPos;
            do
            {
                if ((attrValue[bufferPos] & 32768) != 0)
                {
                    attrValue[bufferPos] = attrValue[bufferPos] | 4096;
                    if (!modified)
                    {
                        attrValue[bufferPos] = attrValue[bufferPos] ^ 4096;
                    }
                    host.screen.atrMapChange();
                    setPos(start);
                    return;
                }
                backup();
            }
            while (bufferPos != start);
        }

        private void putChar(int chInt)
        {
            host.screen.atrMapChange();
            // Marks the cell as character data: bit 256 is set and the field-attribute bit 32768
            // cleared in one step.
            attrValue[bufferPos] = (attrValue[bufferPos] | 33024) ^ 32768;
            // A null is shown as a space but loses bit 256, so send routines treat the cell as
            // empty.
            if (chInt == 0)
            {
                attrValue[bufferPos] = attrValue[bufferPos] ^ 256;
                chInt = 32;
            }
            lineBuffer[0] = (short) chInt;
            host.screen.moveCharsToScreen(lineBuffer, 0, outy, outx, 1);
            advance();
        }

        /// <summary>
        /// Finds the end of the field (next field attribute), needing at least two cells from the
        /// cursor. It then requires both cells just before the end to be spaces or nulls. The
        /// cursor is restored, so typeChar can insert two cells without pushing text out of the
        /// field.
        /// </summary>
        private bool hasRoomForDouble()
        {
            int start = bufferPos;
            while ((attrValue[bufferPos] & 32768) == 0 && bufferPos >= start)
            {
                advance();
            }
            if (start + 2 > bufferPos)
            {
                setPos(start);
                return false;
            }
            backup();
            bool room = false;
            if (host.screen.shadowChars[bufferPos] == 32 || (attrValue[bufferPos] & 256) == 0)
            {
                backup();
                if (host.screen.shadowChars[bufferPos] == 32 || (attrValue[bufferPos] & 256) == 0)
                {
                    room = true;
                }
            }
            setPos(start);
            return room;
        }

        /// <summary>
        /// Same end-of-field scan as hasRoomForDouble, only checking that at least two cells remain
        /// from the cursor.
        /// </summary>
        private bool fieldHasTwoPositions()
        {
            int start = bufferPos;
            while ((attrValue[bufferPos] & 32768) == 0 && bufferPos >= start)
            {
                advance();
            }
            bool room = start + 2 <= bufferPos;
            setPos(start);
            return room;
        }

        /// <summary>
        /// When the cursor cell holds data, insertion first looks forward for a null cell. If it
        /// reaches the field end or wraps, the last cell is freed only when it holds a space;
        /// otherwise the key is refused with an alarm. Characters are then copied one cell right,
        /// working back to the cursor, before the new character is written. Every insert marks the
        /// field modified.
        /// </summary>
        private void insertChar(int chInt)
        {
            if ((attrValue[bufferPos] & 256) != 0)
            {
                int start = bufferPos;
                do
                {
                    advance();
                    if ((attrValue[bufferPos] & 32768) != 0 || bufferPos <= start)
                    {
                        backup();
                        host.screen.atrMapChange();
                        if (host.screen.shadowChars[bufferPos] == 32)
                        {
                            attrValue[bufferPos] = attrValue[bufferPos] ^ 256;
                        }
                        else
                        {
                            soundAlarm();
                            setPos(start);
                            return;
                        }
                    }
                }
                while ((attrValue[bufferPos] & 256) != 0);
                // Each pass reads the cell before the current one, writes it one cell to the right
                // and steps back two. The gap thus moves left until it reaches the starting cell.
                do
                {
                    backup();
                    int shifted = host.screen.shadowChars[bufferPos];
                    advance();
                    putChar(shifted);
                    backup();
                    backup();
                }
                while (bufferPos > start);
            }
            setFieldModified(true);
            putChar(chInt);
        }

        /// <summary>
        /// Works only within the cursor row. It counts the run of data cells after the cursor up to
        /// the row end or the first null, and shifts that run left by one. The last cell of the run
        /// is then blanked and stripped of its data bit. With cells 6 and 7 holding data and 8 null
        /// and the cursor at 5, count becomes 3, so 6 and 7 move to 5 and 6 and cell 7 is cleared.
        /// </summary>
        private void deleteChar()
        {
            host.screen.moveCharsFromScreen(outy, 0, lineBuffer, host.screen.logicalXSize);
            int count = 0;
            while (true)
            {
                count++;
                if (outx + count == host.screen.logicalXSize)
                {
                    break;
                }
                if ((attrValue[bufferPos + count] & 256) == 0)
                {
                    break;
                }
            }
            if (count > 1)
            {
                Array.Copy(lineBuffer, outx + 1, lineBuffer, outx, count - 1);
            }
            lineBuffer[outx + count - 1] = 32;
            attrValue[bufferPos + count - 1] = (attrValue[bufferPos + count - 1] | 256) ^ 256;
            host.screen.atrMapChange();
            host.screen.moveCharsToScreen(lineBuffer, 0, outy, 0, host.screen.logicalXSize);
            setFieldModified(true);
        }

        /// <summary>
        /// Homes the cursor. In formatted mode it then moves to the first cell that is unprotected
        /// (16384) and not a field attribute, or stops at 0,0 after a full wrap when there is none.
        /// </summary>
        private void cursorToFirstInput()
        {
            setPos(0);
            if (getVipMode() != 2)
            {
                return;
            }
            bool more;
            do
            {
                if ((attrValue[bufferPos] & 49152) == 16384)
                {
                    return;
                }
                more = advance();
            }
            while (more);
        }

        /// <summary>
        /// Only in unformatted mode: attributes from the cursor to the end of the logical row are
        /// reset, and the visible rest of the row is blanked.
        /// </summary>
        private void eraseToEndOfLine()
        {
            if (!veryUnformatted)
            {
                return;
            }
            host.screen.atrMapChange();
            for (int i = bufferPos; i < (outy + 1) * Screen.LOGICALXMAX; i++)
            {
                attrValue[i] = 16392;
                extAttrValue[i] = 0;
            }
            host.screen.moveAttsToScreen(host.screen.blankLineA, 0, outy, outx, host.screen.logicalXSize - outx);
            host.screen.moveCharsToScreen(host.screen.blankLineC, 0, outy, outx, host.screen.logicalXSize - outx);
        }

        /// <summary>
        /// Makes one full circuit from the cursor. Protected cells are skipped, unprotected field
        /// attributes lose their modified bit, and unprotected data becomes null. The cursor then
        /// goes to the first input cell.
        /// </summary>
        private void eraseAllUnprotected()
        {
            int start = bufferPos;
            do
            {
                if ((attrValue[bufferPos] & 16384) == 0)
                {
                    advance();
                }
                else if ((attrValue[bufferPos] & 32768) != 0)
                {
                    host.screen.atrMapChange();
                    attrValue[bufferPos] = (attrValue[bufferPos] | 4096) ^ 4096;
                    advance();
                }
                else
                {
                    putChar(0);
                }
            }
            while (start != bufferPos);
            cursorToFirstInput();
        }

        /// <summary>
        /// Checks the current cell first and stops on the cell after the next field attribute that
        /// has both the attribute and unprotected bits. Without such a field, it stops at 0,0 when
        /// advance reports the wrap.
        /// </summary>
        private void skipToNextUnprotected()
        {
            do
            {
                if ((attrValue[bufferPos] & 49152) == 49152)
                {
                    advance();
                    return;
                }
            }
            while (advance());
        }

        /// <summary>
        /// Model 2 keeps its size. Any other screen not already 24 by 80 is reset to that size.
        /// </summary>
        private void useDefaultSize()
        {
            if (host.config.com.ibm3270Model == 2)
            {
                return;
            }
            if (host.screen.logicalXSize != 80 || host.screen.logicalYSize != 24)
            {
                ResetScreen(false);
            }
        }

        /// <summary>
        /// Only models outside the listed group switch, and only from 24 by 80, to their model
        /// size.
        /// </summary>
        private void useAlternateSize()
        {
            int model = host.config.com.ibm3270Model;
            if (model == 2 || model == 3 || model == 0 || model == 10 || model == 11 || model == 8 || model == 7)
            {
                return;
            }
            if (host.screen.logicalXSize == 80 && host.screen.logicalYSize == 24)
            {
                ResetScreen(true);
            }
        }

        /// <summary>
        /// Judges whether sfBuffer holds whole structured fields, each starting with a two-byte
        /// big-endian length that counts itself. An end byte the link can confirm as real settles
        /// it first. Otherwise the lengths are walked: a zero length or a field running past
        /// sfLength means more bytes are needed, and any length over 4096 is accepted. Example:
        /// lengths 5 then 3 with sfLength 8 end exactly at 8, so the data is complete.
        /// </summary>
        private bool isSfComplete()
        {
            if (sfLength < 2)
            {
                return false;
            }
            if (host.com.canTellARealETX())
            {
                if (host.com.isThisARealETX())
                {
                    return true;
                }
            }
            int i = 0;
            while (i < sfLength)
            {
                if (i + 2 > sfLength)
                {
                    return false;
                }
                int length = (sfBuffer[i] & 255) * 256 + (sfBuffer[i + 1] & 255);
                i += length;
                if (length == 0)
                {
                    return false;
                }
                if (length > 4096)
                {
                    return true;
                }
            }
            if (i > sfLength)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Frames one reply as 0, data.Length + 4, 129, the id byte and then the data. The
        /// two-entry snaQueryReply1 therefore goes out with 6 in its second byte.
        /// </summary>
        private void sendQueryReply(int id, int[] data)
        {
            host.com.comBSend(0);
            host.com.comBSend(data.Length + 4);
            host.com.comBSend(129);
            host.com.comBSend((byte) id);
            for (int i = 0; i < data.Length; i++)
            {
                host.com.comBSend(data[i]);
            }
        }

        /// <summary>
        /// Writes value big-endian into two int slots, so 741 becomes 2 and 229.
        /// </summary>
        private void putShort(int[] data, int index, int value)
        {
            data[index] = (value & 65280) >> 8;
            data[index + 1] = value & 255;
        }

        /// <summary>
        /// Sends 136 and then the query replies, patching snaPartition2 for the configured model
        /// first. The patched arrays keep their contents between calls. It ends by locking the
        /// keyboard and homing the cursor.
        /// </summary>
        private void sendQueryReplies()
        {
            sendByte(136);
            sendQueryReply(134, snaScreenDim);
            sendQueryReply(135, snaPartition);
            setModelSize();
            // Entries 17 and 18 take the cell count; model 5 (43 by 80 = 3440) stores 13 and 112.
            putShort(snaPartition2, 17, modelCols * modelRows);
            int model = host.config.com.ibm3270Model;
            if (model == 3 || model == 11 || model == 4 || model == 12 || model == 5 || model == 13)
            {
                putShort(snaPartition2, 7, 2);
                putShort(snaPartition2, 9, 137);
                putShort(snaPartition2, 11, 2);
                putShort(snaPartition2, 13, 133);
            }
            else if (model == 6 || model == 14)
            {
                putShort(snaPartition2, 7, 1);
                putShort(snaPartition2, 9, 113);
                putShort(snaPartition2, 11, 2);
                putShort(snaPartition2, 13, 133);
            }
            else if (model == 0 || model == 8 || model == 1 || model == 9)
            {
                putShort(snaPartition2, 7, 10);
                putShort(snaPartition2, 9, 741);
                putShort(snaPartition2, 11, 2);
                putShort(snaPartition2, 13, 111);
            }
            else if (model == 7)
            {
                putShort(snaPartition2, 7, 1);
                putShort(snaPartition2, 9, 100);
                putShort(snaPartition2, 11, 2);
                putShort(snaPartition2, 13, 140);
            }
            else
            {
                putShort(snaPartition2, 7, 320);
                putShort(snaPartition2, 9, ATR_DBCd);
                putShort(snaPartition2, 11, 240);
                putShort(snaPartition2, 13, 768);
            }
            snaPartition2[15] = 11;
            snaPartition2[16] = 16;
            // Larger screens append snaPartition3 to snaPartition2. The sizes land at 28 and 30,
            // inside the appended part since snaPartition2 has 19 entries. Entries 7 to 16 are
            // copied to 32 to 41, so both halves carry the model values.
            if (modelRows > 24 || modelCols > 80)
            {
                int[] reply = new int[snaPartition2.Length + snaPartition3.Length];
                Array.Copy(snaPartition2, 0, reply, 0, snaPartition2.Length);
                Array.Copy(snaPartition3, 0, reply, snaPartition2.Length, snaPartition3.Length);
                reply[28] = (ushort) modelCols;
                reply[30] = (ushort) modelRows;
                Array.Copy(reply, 7, reply, 32, 10);
                sendQueryReply(129, reply);
            }
            else
            {
                // Screens up to 24 by 80 patch columns and rows directly into entries 3 and 5.
                snaPartition2[3] = (ushort) modelCols;
                snaPartition2[5] = (ushort) modelRows;
                sendQueryReply(129, snaPartition2);
            }
            sendQueryReply(147, snaQueryReply1);
            sendQueryReply(132, snaQueryReply2);
            if (model == 7)
            {
                sendQueryReply(166, snaQueryReply3);
            }
            else
            {
                snaPrintMsg[10] = (ushort) modelCols;
                snaPrintMsg[12] = (ushort) modelRows;
                sendQueryReply(166, snaPrintMsg);
            }
            sendQueryReply(149, sna1403Msg);
            changeToLocal();
            setPos(0);
        }

        /// <summary>
        /// The byte at offset 4 of the field is a command. For the four listed commands, the
        /// field's bytes from there to its end, clamped to the data collected, are replayed through
        /// ProcessKeyCode. curState is set to 0 first so the first replayed byte is read as a
        /// command.
        /// </summary>
        private void sfOutbound3270DS()
        {
            curState = 0;
            int command = sfBuffer[sfOffset + 4] & 255;
            if (command == 111 || command == 126 || command == 241 || command == 245)
            {
                int last = sfOffset + sfFieldLength - 1;
                if (last >= sfEnd)
                {
                    last = sfEnd - 1;
                }
                for (int i = sfOffset + 4; i <= last; i++)
                {
                    ProcessKeyCode(sfBuffer[i]);
                }
            }
        }

        private void sfEraseReset()
        {
            // Bit 128 of the flag byte at offset 3 selects the alternate (model) size over the
            // default before erasing.
            if ((sfBuffer[sfOffset + 3] & 128) != 0)
            {
                useAlternateSize();
            }
            else
            {
                useDefaultSize();
            }
            eraseAll();
        }

        private void sfSetReplyMode()
        {
            // Applies only when the byte at offset 3 is 0. Values other than 0, 1 and 2 leave
            // replyMode as it was.
            if (sfBuffer[sfOffset + 3] == 0)
            {
                switch (sfBuffer[sfOffset + 4] & 255)
                {
                    case 0:
                        replyMode = 0;
                        break;
                    case 1:
                        replyMode = 1;
                        break;
                    case 2:
                        replyMode = 2;
                        break;
                }
            }
        }

        /// <summary>
        /// Walks the collected fields by their two-byte length prefixes, dispatching each on its
        /// type byte at offset 2; unknown types are skipped. A length of 0 means the field runs to
        /// the end of the data. The walk stops when fewer than three bytes remain, when the header
        /// would pass sfBuffer, or when a length exceeds 4096.
        /// </summary>
        private void processStructuredFields()
        {
            sfOffset = 0;
            sfFieldLength = 0;
            sfEnd = sfLength;
            while (sfOffset < sfEnd)
            {
                // sfFieldLength starts at 0, so the first pass reads the field at offset 0.
                sfOffset += sfFieldLength;
                if (sfOffset + 2 >= sfEnd)
                {
                    return;
                }
                if (sfOffset + 4 >= sfBuffer.Length)
                {
                    return;
                }
                sfFieldLength = (sfBuffer[sfOffset] & 255) * 256 + (sfBuffer[sfOffset + 1] & 255);
                if (sfFieldLength > 4096)
                {
                    return;
                }
                if (sfFieldLength == 0)
                {
                    sfFieldLength = sfEnd - sfOffset;
                }
                switch (sfBuffer[sfOffset + 2] & 255)
                {
                    case 1:
                        sendQueryReplies();
                        break;
                    case 3:
                        sfEraseReset();
                        break;
                    case 9:
                        sfSetReplyMode();
                        break;
                    case 64:
                        sfOutbound3270DS();
                        break;
                }
                if (sfFieldLength == 0)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Decodes a two-byte address like decodePrintAddress, after mapping 187 to 106 on a DPS8
        /// link. The result is reduced modulo the visible screen and turned into a buffer index. On
        /// an 80-by-24 screen, 0xC1, 0x50 decodes to 80, which is row 1, column 0, and 2000 wraps
        /// to 80 as well.
        /// </summary>
        private int decodeAddress(int highByte, int lowByte)
        {
            int address;
            int high = highByte & 255;
            int low = lowByte & 255;
            if (host.com.ibmOnDps8())
            {
                if (high == 187)
                {
                    high = 106;
                }
                if (low == 187)
                {
                    low = 106;
                }
            }
            if ((high & 192) == 0)
            {
                address = high << 8 | low;
            }
            else
            {
                address = (high & 63) << 6 | low & 63;
            }
            address %= host.screen.logicalXSize * host.screen.logicalYSize;
            address = address / host.screen.logicalXSize * Screen.LOGICALXMAX + address % host.screen.logicalXSize;
            return address;
        }

        /// <summary>
        /// Clears the modified bit 4096 on every cell and forgets that colours were used.
        /// </summary>
        private void resetModifiedTags()
        {
            for (int i = 0; i < Screen.LOGICALXMAX * Screen.LOGICALYMAX; i++)
            {
                attrValue[i] = (attrValue[i] | 4096) ^ 4096;
            }
            host.screen.atrMapChange();
            colorUsed = false;
        }

        /// <summary>
        /// Turns a host field attribute byte into attribute bits. It forces the field-attribute
        /// (32768) and unprotected (16384) bits, and clears 4096, 2048, 32 and the extended bits 16
        /// and 64. Host bit 32 then clears unprotected, 16 sets extended 16, and 1 sets modified.
        /// The two-bit group 12 selects nothing, extended 64, extended 64 with bit 8 cleared, or
        /// bits 2080. sendFieldAttrByte performs the reverse mapping.
        /// </summary>
        private void decodeFieldAttr(int chInt, int attr, int extAttr)
        {
            attr = (attr | 55328) ^ 6176;
            extAttr = (extAttr | 80) ^ 80;
            if ((chInt & 32) != 0)
            {
                attr ^= 16384;
            }
            if ((chInt & 16) != 0)
            {
                extAttr |= 16;
            }
            switch (chInt & 12)
            {
                case 0:
                    break;
                case 4:
                    extAttr |= 64;
                    break;
                case 8:
                    extAttr |= 64;
                    attr &= -9;
                    break;
                case 12:
                    attr |= 2080;
                    break;
            }
            if ((chInt & 1) != 0)
            {
                attr |= 4096;
            }
            resultAttr = attr;
            resultExtAttr = extAttr;
        }

        /// <summary>
        /// Replaces the three highlight bits from the low bits of value: 4 gives 128, 2 gives 64
        /// and 1 gives 16. A value of 242 leaves only bit 64.
        /// </summary>
        private int applyHighlight(int value, int attr)
        {
            int result = (attr | V17_CHARSETS) ^ V17_CHARSETS;
            if ((value & 4) != 0)
            {
                result |= 128;
            }
            if ((value & 2) != 0)
            {
                result |= 64;
            }
            if ((value & 1) != 0)
            {
                result |= 16;
            }
            return result;
        }

        /// <summary>
        /// Maps a host colour code to a four-bit value. Codes 240, 247, 248 and 255 are
        /// special-cased, 240 and 247 through colorChart[0]. Otherwise host bits 4, 2 and 1 become
        /// 2, 4 and 1, and 8 is set when host bit 8 is clear, so 242 gives 4 | 8 = 12.
        /// </summary>
        private int translateColor(int color)
        {
            int result = 0;
            if (color == 240)
            {
                result = result | host.config.screen.colorChart[0] >> 4 & 7 | 8;
            }
            else if (color == 247)
            {
                result |= host.config.screen.colorChart[0] & 15;
            }
            else if (color == 248)
            {
                result |= 8;
            }
            else if (color == 255)
            {
                result = result | 7 | 8;
            }
            else
            {
                if ((color & 4) != 0)
                {
                    result |= 2;
                }
                if ((color & 2) != 0)
                {
                    result |= 4;
                }
                if ((color & 1) != 0)
                {
                    result |= 1;
                }
                if ((color & 8) == 0)
                {
                    result |= 8;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns attr in the low 16 bits and extAttr shifted left 16 so both updated values come
        /// back together. Code 0 removes the colour and the flags 32 and 2048. Otherwise the low
        /// three attribute bits take the colour, extended 32 is set only when the translated value
        /// lacks 8, and 2048 marks an explicit colour.
        /// </summary>
        private int applyForeground(int value, int attr, int extAttr)
        {
            int color = value & 255;
            if (color == 0)
            {
                attr &= 65528;
                extAttr &= -2081;
                return attr | extAttr << 16;
            }
            color = translateColor(color);
            attr = attr & 65528 | color & 7;
            if ((color & 8) == 0)
            {
                extAttr |= 32;
            }
            else
            {
                extAttr &= -33;
            }
            extAttr |= 2048;
            colorUsed = true;
            return attr | extAttr << 16;
        }

        /// <summary>
        /// Code 0 clears flags 2048 and 32 only. Any other code sets background flag 8 and stores
        /// the translated colour's low three bits in bits 13 to 15, replacing the previous
        /// background.
        /// </summary>
        private int applyBackground(int value, int extAttr)
        {
            int color = value & 255;
            if (color == 0)
            {
                extAttr &= -2081;
                return extAttr;
            }
            extAttr = extAttr & -57345 | 8;
            int background = translateColor(color) & 7;
            extAttr |= background << 13;
            colorUsed = true;
            return extAttr;
        }

        /// <summary>
        /// Writes the current character attribute onto the cell at the cursor. Extended bit 512
        /// records an explicit highlight and 256 an explicit colour; renderRow takes highlight or
        /// colour from the field wherever these are clear.
        /// </summary>
        private void applyCharAttr()
        {
            // With no character attribute active, the cell's own highlight and colour bits and its
            // 256 and 512 flags are removed, so the field's values apply.
            if (!charAttrActive)
            {
                host.screen.atrMapChange();
                attrValue[bufferPos] &= 65320;
                extAttrValue[bufferPos] &= 1239;
                return;
            }
            int value;
            if ((charAttr & 32768) != 0)
            {
                host.screen.atrMapChange();
                value = charAttr & V17_CHARSETS;
                attrValue[bufferPos] = attrValue[bufferPos] & 65327 | value;
                extAttrValue[bufferPos] |= 512;
                if (value == 0)
                {
                    extAttrValue[bufferPos] = extAttrValue[bufferPos] ^ 512;
                }
            }
            else
            {
                attrValue[bufferPos] = attrValue[bufferPos] & 65327;
            }
            if ((charAttr & 16384) != 0)
            {
                host.screen.atrMapChange();
                value = charAttr & 7;
                int extValue = charExtAttr & V17_SCREENDIM;
                attrValue[bufferPos] = attrValue[bufferPos] & 65528 | value;
                extAttrValue[bufferPos] = extAttrValue[bufferPos] & 6103 | 256 | extValue;
                // A colour attribute that carries neither a colour nor any colour flags leaves 256
                // clear, so the cell still inherits.
                if (value == 0 && extValue == 0)
                {
                    extAttrValue[bufferPos] ^= 256;
                }
            }
            else
            {
                attrValue[bufferPos] = attrValue[bufferPos] & 65528;
                extAttrValue[bufferPos] = extAttrValue[bufferPos] & 6103;
            }
        }

        /// <summary>
        /// Writes a field attribute at the cursor from the host byte, over a base of 8, then lays
        /// the active character attribute over it. The cell shows as a blank. The first field
        /// switches into formatted mode (VIP mode 2) and ends unformatted mode.
        /// </summary>
        private void startField(int chInt)
        {
            int attr = 8;
            int extAttr = 0;
            decodeFieldAttr(chInt, attr, extAttr);
            attr = resultAttr;
            extAttr = resultExtAttr;
            if (getVipMode() != 2)
            {
                setVipMode(2);
                veryUnformatted = false;
            }
            host.screen.atrMapChange();
            attrValue[bufferPos] = attr;
            extAttrValue[bufferPos] = extAttr;
            applyCharAttr();
            lineBuffer[0] = 32;
            host.screen.moveCharsToScreen(lineBuffer, 0, outy, outx, 1);
            advance();
            lastWasOrder = true;
        }

        /// <summary>
        /// Applies sfBuffer[0] type/value pairs stored at indexes 1-2, 3-4 and so on to attr and
        /// extAttr, returning through resultAttr and resultExtAttr. Types 65, 66 and 69 set
        /// highlight, foreground and background; 192 is a field attribute byte used only for
        /// fields; 0 resets a character attribute. When forCharacter is set, 32768 and 16384 record
        /// that a highlight or a colour was given. Unknown types are ignored.
        /// </summary>
        private void parseAttributePairs(bool forCharacter, int attr, int extAttr)
        {
            for (int i = 1; i <= sfBuffer[0] && i * 2 < sfBuffer.Length; i++)
            {
                int index = i * 2;
                int type = sfBuffer[index - 1] & 255;
                switch (type)
                {
                    case 0:
                        if (forCharacter)
                        {
                            attr = 16392;
                            extAttr = 0;
                            charAttrActive = false;
                            charAttr = 0;
                            charExtAttr = 0;
                        }
                        break;
                    case 65:
                        attr = applyHighlight(sfBuffer[index], attr);
                        if (forCharacter)
                        {
                            attr |= 32768;
                        }
                        break;
                    case 66:
                        int combined = applyForeground(sfBuffer[index], attr, extAttr);
                        extAttr = combined >> 16 & dummyChar;
                        attr = combined & dummyChar;
                        if (forCharacter)
                        {
                            attr |= 16384;
                        }
                        break;
                    case 69:
                        extAttr = applyBackground(sfBuffer[index], extAttr);
                        if (forCharacter)
                        {
                            attr |= 16384;
                        }
                        break;
                    case 192:
                        if (!forCharacter)
                        {
                            decodeFieldAttr(sfBuffer[index], attr, extAttr);
                            attr = resultAttr;
                            extAttr = resultExtAttr;
                        }
                        break;
                }
            }
            resultAttr = attr;
            resultExtAttr = extAttr;
        }

        private void startFieldExtended()
        {
            // Starts with the field-attribute, unprotected and 8 bits, so a field defined without
            // a 192 pair is unprotected.
            int attr = 49160;
            int extAttr = 0;
            parseAttributePairs(false, attr, extAttr);
            attr = resultAttr;
            extAttr = resultExtAttr;
            if (getVipMode() != 2)
            {
                setVipMode(2);
                veryUnformatted = false;
            }
            host.screen.atrMapChange();
            attrValue[bufferPos] = attr;
            extAttrValue[bufferPos] = extAttr;
            lineBuffer[0] = 32;
            host.screen.moveCharsToScreen(lineBuffer, 0, outy, outx, 1);
            advance();
            lastWasOrder = true;
        }

        /// <summary>
        /// Updates the field attribute under the cursor in place from the collected pairs, then
        /// steps past it. A cursor not on a field attribute sounds the alarm and changes nothing.
        /// </summary>
        private void modifyField()
        {
            if ((attrValue[bufferPos] & 32768) == 0)
            {
                soundAlarm();
                return;
            }
            host.screen.atrMapChange();
            parseAttributePairs(false, attrValue[bufferPos], extAttrValue[bufferPos]);
            attrValue[bufferPos] = resultAttr;
            extAttrValue[bufferPos] = resultExtAttr;
            advance();
            lastWasOrder = true;
        }

        private void sendAddressByte(int chInt)
        {
            // On a DPS8 link, 106 goes out as 124 and other bytes through the configuration's
            // ebcdicAscii table; other links send the byte as given.
            if (host.com.ibmOnDps8())
            {
                if (chInt == 106)
                {
                    host.com.comBSend(124);
                }
                else
                {
                    host.com.comBSend(no.gallavo.glink.config.Emulation.ebcdicAscii[chInt & 255]);
                }
            }
            else
            {
                host.com.comBSend(chInt);
            }
        }

        /// <summary>
        /// Uses the visible-screen linear address, sending its upper and lower six bits as two
        /// encoded bytes. On an 80-column screen, x 5 and y 1 give 85, sent as entries 1 and 21.
        /// </summary>
        private void sendAddress(int x, int y)
        {
            int address = y * host.screen.logicalXSize + x;
            sendAddressByte(ebcdicAscii[address >> 6 & 255]);
            sendAddressByte(ebcdicAscii[address & 63]);
        }

        private void transparentOp(int ch)
        {
            // On a DPS8 link without ibmTweakData the host code is sent directly, bypassing the
            // swap and remap in sendByte.
            if (!host.config.emu.ibmTweakData && host.com.ibmOnDps8())
            {
                host.com.comBSend(host.config.emu.unicodeToHost(ch));
            }
            else
            {
                sendByte(host.config.emu.unicodeToHost(ch));
            }
        }

        /// <summary>
        /// Maps 4, 5 and 6 to 28, 26 and 30, then sends the character. Values up to 255 go as one
        /// host byte under the default charset; others expand to a byte sequence through
        /// unicodeToGlink. On that path dummyChar, which typeChar writes as the second cell of a
        /// double-width character, is dropped.
        /// </summary>
        private void unformattedCmd(int chArg)
        {
            chArg &= dummyChar;
            if (chArg == 4)
            {
                chArg = 0x1c;
            }
            else if (chArg == 5)
            {
                chArg = 26;
            }
            else if (chArg == 6)
            {
                chArg = 30;
            }
            if (host.config.emu.defaultCharset && (chArg <= 255))
            {
                transparentOp(chArg);
            }
            else
            {
                if (chArg == dummyChar)
                {
                    return;
                }
                byte[] buffer = unicodeToGlink(chArg);
                for (int i = 0; i < buffer.Length; i++)
                {
                    transparentOp(buffer[i] & 0xff);
                }
            }
        }

        /// <summary>
        /// True when the step wrapped from the last cell to 0,0.
        /// </summary>
        private bool advanceWrapped()
        {
            return !advance();
        }

        /// <summary>
        /// Unformatted reply: every cell with the data bit is sent, row by row, with no addresses;
        /// null cells are left out.
        /// </summary>
        private void sendScreenData()
        {
            for (int row = 0; row <= host.screen.logicalYLast; row++)
            {
                host.screen.moveCharsFromScreen(row, 0, lineBuffer, host.screen.logicalXSize);
                int rowStart = row * Screen.LOGICALXMAX;
                for (int x = 0; x <= host.screen.logicalXLast; x++)
                {
                    if ((attrValue[rowStart + x] & 256) != 0)
                    {
                        unformattedCmd(lineBuffer[x]);
                    }
                }
            }
        }

        /// <summary>
        /// Called with the cursor on a modified field attribute. In formatted mode it sends 17 and
        /// the address of the field's first cell. The data cells up to the next field attribute
        /// follow, or none when skipData is set. It returns true when the walk wrapped past the
        /// end, which ends sendAid's scan.
        /// </summary>
        private bool sendModifiedField(bool skipData)
        {
            bool wrapped = false;
            if (!veryUnformatted)
            {
                sendByte(17);
            }
            if (advanceWrapped())
            {
                wrapped = true;
            }
            if (!veryUnformatted)
            {
                sendAddress(outx, outy);
            }
            while ((attrValue[bufferPos] & 32768) == 0)
            {
                if ((attrValue[bufferPos] & 256) != 0 && !skipData)
                {
                    unformattedCmd(host.screen.shadowChars[bufferPos]);
                }
                if (advanceWrapped())
                {
                    wrapped = true;
                }
            }
            return wrapped;
        }

        /// <summary>
        /// Sends the AID and cursor address, then every field whose attribute has both 32768 and
        /// the modified bit 4096, scanning once from 0,0 to the wrap. Unformatted screens send all
        /// data instead. The cursor is restored and the keyboard locked afterwards.
        /// </summary>
        private void sendAid(int aid, bool skipData)
        {
            bool done = false;
            lastAid = aid;
            aidCursorX = cursorLeftMargin;
            aidCursorY = cursorTopMargin;
            int start = bufferPos;
            if (!veryUnformatted)
            {
                if (host.com.ibmOnDps8())
                {
                    host.com.comBSend(27);
                }
                sendByte(aid);
                sendAddress(cursorLeftMargin, cursorTopMargin);
            }
            setPos(0);
            if (getVipMode() == 2)
            {
                do
                {
                    while (!done && (attrValue[bufferPos] & 36864) != 36864)
                    {
                        done = advanceWrapped();
                    }
                    if (!done)
                    {
                        done = sendModifiedField(skipData);
                    }
                }
                while (!done);
            }
            else
            {
                sendScreenData();
            }
            changeToLocal();
            setPos(start);
        }

        private void sendAid(int aid)
        {
            sendAid(aid, false);
        }

        /// <summary>
        /// Always moves at least one cell, then stops on the next field attribute.
        /// </summary>
        private void nextFieldStart()
        {
            do
            {
                advance();
            }
            while ((attrValue[outy * Screen.LOGICALXMAX + outx] & 32768) == 0);
        }

        private void backToFieldStart()
        {
            while ((attrValue[bufferPos] & 32768) == 0)
            {
                backup();
            }
        }

        /// <summary>
        /// Moves to the first data cell of the next unprotected field. From a protected cell it
        /// first jumps across field starts until one is unprotected. It then steps past consecutive
        /// attribute cells and the second half of a double-width character. If the search circles
        /// back without finding input, the cursor goes to 0.
        /// </summary>
        private void tabForward()
        {
            int start = bufferPos;
            do
            {
                if ((attrValue[bufferPos] & 16384) == 0)
                {
                    int fieldStart = bufferPos;
                    do
                    {
                        nextFieldStart();
                    }
                    while ((attrValue[bufferPos] & 16384) == 0 && bufferPos != fieldStart);
                    if (bufferPos == fieldStart)
                    {
                        setPos(0);
                        return;
                    }
                }
                advance();
                if (bufferPos == start)
                {
                    setPos(0);
                    return;
                }
            }
            while ((attrValue[bufferPos] & 32768) != 0);
            if (isSecondHalf())
            {
                advance();
            }
        }

        /// <summary>
        /// Steps past adjacent field attributes. If it lands on a protected cell with extended bit
        /// 16, it moves on to the next unprotected field.
        /// </summary>
        private void skipFieldAttributes()
        {
            int start = bufferPos;
            while ((attrValue[bufferPos] & 32768) != 0)
            {
                advance();
                if (bufferPos == start)
                {
                    return;
                }
            }
            if ((attrValue[bufferPos] & 16384) == 0 && (extAttrValue[bufferPos] & 16) != 0)
            {
                tabForward();
            }
        }

        /// <summary>
        /// Called when typing fills a field. It gives the same forward skip as skipFieldAttributes,
        /// whether or not the cursor is already past the attributes.
        /// </summary>
        private void afterFieldFull()
        {
            if ((attrValue[bufferPos] & 16384) == 0 && (extAttrValue[bufferPos] & 16) != 0)
            {
                tabForward();
            }
            else
            {
                skipFieldAttributes();
            }
        }

        /// <summary>
        /// Walks backward to the nearest field attribute that is unprotected and then steps onto
        /// the cell after it. When that cell is another attribute, it backs up and searches again.
        /// If a full circle finds no unprotected field, the cursor goes to 0.
        /// </summary>
        private void backTabToField()
        {
            int start = bufferPos;
            do
            {
                do
                {
                    backup();
                    if ((attrValue[bufferPos] & 32768) != 0 && (attrValue[bufferPos] & 16384) != 0)
                    {
                        break;
                    }
                }
                while (bufferPos != start);
                if (bufferPos == start && (attrValue[bufferPos] & 16384) == 0)
                {
                    setPos(0);
                    return;
                }
                advance();
                if ((attrValue[bufferPos] & 32768) != 0)
                {
                    backup();
                }
            }
            while ((attrValue[bufferPos] & 32768) != 0);
        }

        /// <summary>
        /// Only in formatted mode. On a field attribute or in protected data, it goes back to the
        /// previous unprotected field. In unprotected data it goes to the start of the current
        /// field, unless the cursor was already on that start, in which case it goes to the
        /// previous field.
        /// </summary>
        private void backTab()
        {
            if (getVipMode() != 2)
            {
                return;
            }
            if ((attrValue[bufferPos] & 32768) != 0)
            {
                backTabToField();
            }
            else if ((attrValue[bufferPos] & 16384) == 0)
            {
                backToFieldStart();
                backTabToField();
            }
            else
            {
                backup();
                if (isSecondHalf())
                {
                    backup();
                }
                if ((attrValue[bufferPos] & 32768) != 0)
                {
                    backTabToField();
                }
                else
                {
                    backToFieldStart();
                    advance();
                }
            }
            if (isSecondHalf())
            {
                advance();
            }
        }

        /// <summary>
        /// Sends the short AID first so the host is told before the local screen is wiped.
        /// </summary>
        private void clearKey()
        {
            sendShortAid(109);
            eraseAll();
            colorUsed = false;
        }

        /// <summary>
        /// Backing up one cell lets nextFieldStart count a field attribute under the cursor as the
        /// next field.
        /// </summary>
        private void tabKey()
        {
            if (getVipMode() != 2)
            {
                return;
            }
            backup();
            nextFieldStart();
            tabForward();
        }

        /// <summary>
        /// Moves to column 0 of the next row and stays there only if that cell is unprotected data;
        /// otherwise it tabs forward.
        /// </summary>
        private void newLineKey()
        {
            setPos((outy + 1) * Screen.LOGICALXMAX);
            if ((attrValue[bufferPos] & 32768) != 0)
            {
                tabForward();
            }
            else
            {
                if ((attrValue[bufferPos] & 16384) != 0)
                {
                    return;
                }
                tabKey();
            }
        }

        /// <summary>
        /// In formatted mode the search for the first unprotected data cell begins at cell 1,
        /// ending at 0,0 after a wrap if there is none.
        /// </summary>
        private void homeKey()
        {
            setPos(0);
            if (getVipMode() != 2)
            {
                return;
            }
            setPos(1);
            bool more;
            do
            {
                if ((attrValue[bufferPos] & 49152) == 16384)
                {
                    return;
                }
                more = advance();
            }
            while (more);
        }

        /// <summary>
        /// Accepts only unprotected data cells. It nulls from the cursor to the end of the field,
        /// or until the wrap to 0,0 in unformatted mode. The cursor returns to its start and the
        /// field is marked modified.
        /// </summary>
        private void eraseEof()
        {
            if ((attrValue[bufferPos] & 32768) != 0 || (attrValue[bufferPos] & 16384) == 0)
            {
                soundAlarm();
                return;
            }
            if (isSecondHalf(bufferPos) && (attrValue[bufferPos + 1] & 16384) != 0)
            {
                advance();
            }
            int stop;
            int start = bufferPos;
            if (getVipMode() == 2)
            {
                stop = bufferPos;
            }
            else
            {
                stop = 0;
            }
            do
            {
                putChar(0);
            }
            while ((attrValue[bufferPos] & 16384) != 0 && (attrValue[bufferPos] & 32768) == 0 && bufferPos != stop);
            if (bufferPos == start)
            {
                return;
            }
            setPos(start);
            setFieldModified(true);
        }

        /// <summary>
        /// Same pass as eraseAllUnprotected, stepping off the second half of a double-width
        /// character first, and ending at the first input cell through homeKey.
        /// </summary>
        private void eraseInput()
        {
            if (isSecondHalf(bufferPos))
            {
                if ((attrValue[bufferPos + 1] & 16384) != 0)
                {
                    advance();
                }
            }
            int start = bufferPos;
            do
            {
                if ((attrValue[bufferPos] & 16384) == 0)
                {
                    advance();
                }
                else if ((attrValue[bufferPos] & 32768) != 0)
                {
                    attrValue[bufferPos] = (attrValue[bufferPos] | 4096) ^ 4096;
                    advance();
                }
                else
                {
                    putChar(0);
                }
            }
            while (bufferPos != start);
            homeKey();
        }

        /// <summary>
        /// At cell 0 it only rings the bell. Otherwise it steps back, deleting both halves of a
        /// double-width character, and deletes the unprotected character found there. If that cell
        /// is protected or an attribute, the cursor steps forward again and the bell rings.
        /// </summary>
        private void backspaceKey()
        {
            if (bufferPos != 0)
            {
                if (isSecondHalf() && (attrValue[bufferPos] & 49152) == 16384)
                {
                    deleteChar();
                    backup();
                }
                else
                {
                    backup();
                    if (isSecondHalf() && (attrValue[bufferPos] & 49152) == 16384)
                    {
                        deleteChar();
                        backup();
                    }
                }
                if ((attrValue[bufferPos] & 49152) == 16384)
                {
                    deleteChar();
                    return;
                }
                advance();
            }
            keyboardBell();
        }

        /// <summary>
        /// Skips to the next cell when the cursor is on the second half of a double-width
        /// character. It then deletes one cell, or both halves of a double-width one, in
        /// unprotected data.
        /// </summary>
        private void deleteKey()
        {
            if (isSecondHalf())
            {
                advance();
            }
            if ((attrValue[bufferPos] & 49152) != 16384)
            {
                soundAlarm();
            }
            else
            {
                deleteChar();
                if (isSecondHalf())
                {
                    deleteChar();
                }
            }
        }

        /// <summary>
        /// A local keyboard unlocks at once; otherwise the unlock waits for endOfMessage through
        /// keyboardRestore.
        /// </summary>
        private void resetKey()
        {
            host.status.resetError();
            setInsertMode(false);
            if (localKeyboard)
            {
                setKeybLocked(false);
            }
            else
            {
                keyboardRestore = 1;
            }
        }

        /// <summary>
        /// In an unprotected field with extended bit 16, clears that bit from the field attribute
        /// through the last cell, so typeChar stops applying the numeric check. Anywhere else it
        /// sounds the alarm.
        /// </summary>
        private void clearFieldNumericFlag()
        {
            if (getVipMode() == 2)
            {
                if ((extAttrValue[bufferPos] & 16) != 0 && (attrValue[bufferPos] & 16384) != 0)
                {
                    int start = bufferPos;
                    backToFieldStart();
                    do
                    {
                        extAttrValue[bufferPos] = (extAttrValue[bufferPos] | 16) ^ 16;
                        advance();
                    }
                    while ((attrValue[bufferPos] & 32768) == 0);
                    host.screen.atrMapChange();
                    setPos(start);
                    return;
                }
            }
            soundAlarm();
        }

        /// <summary>
        /// Acts only on a field whose attribute lacks bit 32 and has extended bit 64, judged by its
        /// first character. Returns 126 or 125 when sendAid must follow, and 0 otherwise. Values 63
        /// and 62 swap places and set or clear the modified bit; a space or null marks it modified
        /// and yields 126; 38 yields 125.
        /// </summary>
        private int cursorSelect()
        {
            int aid = 0;
            if (getVipMode() != 2)
            {
                return aid;
            }
            int start = bufferPos;
            backToFieldStart();
            if ((attrValue[bufferPos] & 32) == 0 && (extAttrValue[bufferPos] & 64) == 64)
            {
                advance();
                switch (host.screen.shadowChars[bufferPos])
                {
                    case 63:
                        putChar(62);
                        setFieldModified(true);
                        break;
                    case 62:
                        putChar(63);
                        setFieldModified(false);
                        break;
                    case 0:
                    case 32:
                        setFieldModified(true);
                        aid = 126;
                        break;
                    case 38:
                        aid = 125;
                        break;
                    default:
                        soundAlarm();
                        break;
                }
            }
            else
            {
                soundAlarm();
            }
            setPos(start);
            return aid;
        }

        /// <summary>
        /// Level 0 accepts everything. Level 1 accepts only 48 to 57, 44, 45 and 46; level 2 also
        /// accepts 43; higher levels also accept 33 to 42 and 65 to 90. At level 2, 65 is rejected,
        /// while at level 3 it is accepted.
        /// </summary>
        private bool isNumericReject(int chInt)
        {
            int check = host.config.emu.numCheck3270;
            if (check == 0)
            {
                return false;
            }
            if (chInt >= 48 && chInt <= 57)
            {
                return false;
            }
            if (chInt == 45 || chInt == 46 || chInt == 44)
            {
                return false;
            }
            if (check == 1)
            {
                return true;
            }
            if (chInt == 43)
            {
                return false;
            }
            if (check == 2)
            {
                return true;
            }
            if (chInt >= 33 && chInt <= 42)
            {
                return false;
            }
            if (chInt >= 65 && chInt <= 90)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Types into unprotected data only, and applies the numeric check when the cell has
        /// extended bit 16. A double-width character takes two cells, the second holding dummyChar.
        /// In insert mode it needs room at the field end; in overtype mode it tabs to the next
        /// field first if fewer than two cells remain. Typing 28 tabs forward, and filling the
        /// field calls afterFieldFull.
        /// </summary>
        private void typeChar(int chInt)
        {
            if ((attrValue[bufferPos] & 49152) != 16384)
            {
                soundAlarm();
                return;
            }
            if ((extAttrValue[bufferPos] & 16) != 0 && isNumericReject(chInt))
            {
                soundAlarm();
                return;
            }
            if (doubleSpaceChar(chInt))
            {
                if (isInsertMode())
                {
                    if (!hasRoomForDouble())
                    {
                        keyboardBell();
                        return;
                    }
                    insertChar(chInt);
                    insertChar(dummyChar);
                }
                else
                {
                    if (!fieldHasTwoPositions())
                    {
                        tabKey();
                    }
                    setFieldModified(true);
                    putChar(chInt);
                    if ((attrValue[bufferPos] & 32768) == 0)
                    {
                        putChar(dummyChar);
                    }
                }
            }
            else if (isInsertMode())
            {
                insertChar(chInt);
            }
            else
            {
                setFieldModified(true);
                putChar(chInt);
            }
            if (chInt == 28)
            {
                tabKey();
            }
            else if ((attrValue[bufferPos] & 32768) != 0)
            {
                afterFieldFull();
            }
        }

        /// <summary>
        /// Decodes keys with cursorRow as the sub-state: 0 for plain keys, 1 after 27, and 2 after
        /// 27 then 91, collecting decimal digits into escNumber. The write position is reloaded
        /// from the displayed cursor first and saved back at the end, so editing always starts
        /// where the cursor is shown.
        /// </summary>
        private void localKey(int chInt)
        {
            outx = cursorLeftMargin;
            outy = cursorTopMargin;
            bufferPos = outy * Screen.LOGICALXMAX + outx;
            switch (cursorRow)
            {
                case 0:
                    // Printable bytes up to dummyChar are typed; the rest are control keys.
                    if (chInt >= 32 && chInt <= 126 || chInt >= 128 && chInt <= dummyChar)
                    {
                        typeChar(chInt);
                    }
                    else
                    {
                        switch (chInt)
                        {
                            case 1:
                                clearFieldNumericFlag();
                                break;
                            case 3:
                                switch (cursorSelect())
                                {
                                    case 125:
                                        sendAid(125);
                                        break;
                                    case 126:
                                        sendAid(126, true);
                                        break;
                                }
                                break;
                            case 4:
                                typeChar(28);
                                break;
                            case 6:
                                typeChar(30);
                                break;
                            case 8:
                                backspaceKey();
                                break;
                            case 9:
                                tabKey();
                                break;
                            case 10:
                            case 13:
                                newLineKey();
                                break;
                            case 19:
                                // On a TN3270 link in regime 2 the screen is cleared and
                                // sysReqMessage is fed through ProcessKeyCode as host data. The
                                // system request itself is then always sent.
                                if ((object) host.com is no.gallavo.glink.com.ComTN3270)
                                {
                                    if (((no.gallavo.glink.com.ComTN3270) (object) host.com).getTN3270Regime() == 2)
                                    {
                                        eraseAll();
                                        localKeyboard = false;
                                        for (int i = 0; i < sysReqMessage.Length; i++)
                                        {
                                            ProcessKeyCode(sysReqMessage[i]);
                                        }
                                        localKeyboard = false;
                                    }
                                }
                                host.com.comSendSysReq();
                                if (localKeyboard)
                                {
                                    setKeybLocked(false);
                                }
                                else
                                {
                                    keyboardRestore = 1;
                                }
                                colorUsed = false;
                                break;
                            case 27:
                                cursorRow = 1;
                                break;
                            case 127:
                                deleteKey();
                                break;
                        }
                    }
                    break;
                case 1:
                    cursorRow = 0;
                    switch (chInt)
                    {
                        // Second bytes produced by SendFunctionKey select an AID here; 65 to 68
                        // move the cursor and the later cases run editing functions.
                        case 48: sendAid(241); break;
                        case 50: sendAid(242); break;
                        case 54: sendAid(243); break;
                        case 56: sendAid(244); break;
                        case 58: sendAid(245); break;
                        case 60: sendAid(246); break;
                        case 62: sendAid(247); break;
                        case 80: sendAid(248); break;
                        case 82: sendAid(249); break;
                        case 84: sendAid(122); break;
                        case 92: sendAid(123); break;
                        case 94: sendAid(124); break;
                        case 49: sendAid(193); break;
                        case 53: sendAid(194); break;
                        case 55: sendAid(195); break;
                        case 57: sendAid(196); break;
                        case 59: sendAid(197); break;
                        case 61: sendAid(198); break;
                        case 63: sendAid(199); break;
                        case 81: sendAid(200); break;
                        case 83: sendAid(201); break;
                        case 86: sendAid(74); break;
                        case 93: sendAid(75); break;
                        case 95: sendAid(76); break;
                        case 65:
                            setPos(bufferPos - Screen.LOGICALXMAX);
                            if (isSecondHalf())
                            {
                                backup();
                            }
                            break;
                        case 66:
                            setPos(bufferPos + Screen.LOGICALXMAX);
                            if (isSecondHalf())
                            {
                                backup();
                            }
                            break;
                        case 67:
                            advance();
                            if (isSecondHalf())
                            {
                                advance();
                            }
                            break;
                        case 68:
                            backup();
                            if (isSecondHalf())
                            {
                                backup();
                            }
                            break;
                        case 72:
                            homeKey();
                            break;
                        case 74:
                            eraseInput();
                            break;
                        case 75:
                            eraseEof();
                            break;
                        case 96:
                            clearKey();
                            break;
                        case 98:
                            host.com.comSendBreak();
                            break;
                        case 101:
                            resetKey();
                            break;
                        case 105:
                            sendAid(125);
                            break;
                        case 91:
                            cursorRow = 2;
                            escNumber = 0;
                            break;
                    }
                    break;
                case 2:
                    // Bytes 48 to 63 add (chInt - 48) to escNumber times ten, so "997" builds 997.
                    // Accumulation continues until a final byte arrives.
                    if (chInt >= 48 && chInt <= 63)
                    {
                        escNumber = escNumber * 10 + (chInt - 48);
                        return;
                    }
                    switch (chInt)
                    {
                        case 73:
                            setInsertMode(true);
                            break;
                        case 74:
                            setInsertMode(false);
                            break;
                        case 80:
                            deleteKey();
                            break;
                        case 90:
                            backTab();
                            break;
                        case 97:
                            sendShortAid(108);
                            break;
                        case 98:
                            sendShortAid(110);
                            break;
                        case 99:
                            sendShortAid(107);
                            break;
                        case 120:
                            if (escNumber == 997)
                            {
                                ResetScreen();
                            }
                            else
                            {
                                executeLocalCommand(escNumber);
                            }
                            // A local command that changed cursorRow keeps that value and skips
                            // saveCursor.
                            if (cursorRow != 2)
                            {
                                return;
                            }
                            break;
                        default:
                            if (chInt >= 100 && chInt <= 106)
                            {
                                sendShortAid(chInt + 32);
                            }
                            break;
                    }
                    cursorRow = 0;
                    break;
            }
            saveCursor();
        }

        /// <summary>
        /// Inverse of decodeFieldAttr: protected gives 32, extended 16 gives 16, attribute bit 32
        /// gives 12, and a clear bit 8 gives 8, and modified adds 1. The result goes out through
        /// ebcdicAscii; a protected modified field sends entry 33.
        /// </summary>
        private void sendFieldAttrByte(int attr, int extAttr)
        {
            byte code = 0;
            if ((attr & 16384) == 0)
            {
                code |= 32;
            }
            if ((extAttr & 16) != 0)
            {
                code |= 16;
            }
            if ((attr & 32) != 0)
            {
                code |= 12;
            }
            else if ((attr & 8) == 0)
            {
                code |= 8;
            }
            if ((attr & 4096) != 0)
            {
                code |= 1;
            }
            sendByte(ebcdicAscii[(int) code]);
        }

        /// <summary>
        /// In reply mode 0 it sends 29 and the attribute byte. Otherwise it sends 41 and a pair
        /// count, a 192 pair with the attribute byte, and 65 and 66 pairs when highlight or colour
        /// bits are set. For example, highlight bit 64 sends 65 followed by 242.
        /// </summary>
        private void sendFieldAttr(int rowStart, int x, int y)
        {
            int attr = attrValue[rowStart + x];
            int extAttr = extAttrValue[rowStart + x];
            if (replyMode == 0)
            {
                sendByte(29);
                sendFieldAttrByte(attr, extAttr);
            }
            else
            {
                sendByte(41);
                int highlight = 0;
                int color = 0;
                if ((attr & V17_CHARSETS) != 0)
                {
                    highlight = 1;
                }
                if ((attr & 7) != 0)
                {
                    color = 1;
                }
                sendByte(1 + highlight + color);
                sendByte(192);
                sendFieldAttrByte(attr, extAttr);
                int value;
                if (highlight > 0)
                {
                    value = 240;
                    if ((attr & 16) != 0)
                    {
                        value |= 1;
                    }
                    if ((attr & 64) != 0)
                    {
                        value |= 2;
                    }
                    if ((attr & 128) != 0)
                    {
                        value |= 4;
                    }
                    sendByte(65);
                    sendByte(value);
                }
                if (color > 0)
                {
                    value = 240;
                    if ((attr & 1) != 0)
                    {
                        value |= 1;
                    }
                    if ((attr & 4) != 0)
                    {
                        value |= 2;
                    }
                    if ((attr & 2) != 0)
                    {
                        value |= 4;
                    }
                    sendByte(66);
                    sendByte(value);
                }
            }
        }

        /// <summary>
        /// Builds display attributes for one row and writes the merged values back into attrValue
        /// and extAttrValue. A field-attribute cell sets fieldAttr and shows in colorChart[0]. A
        /// field without an explicit colour gets a default chosen by unformatted mode, colorUsed,
        /// protection, bit 8 and colorOverride[20]. Data cells inherit from the running fieldAttr
        /// unless they carry their own colour (256) or highlight (512). It returns whether the row
        /// held a field attribute.
        /// </summary>
        private bool renderRow(int row)
        {
            int color;
            int attr;
            int extAttr;
            bool found = false;
            int rowStart = row * Screen.LOGICALXMAX;
            host.screen.moveAttsFromScreen(row, 0, attrBuffer, host.screen.logicalXSize);
            for (int x = 0; x <= host.screen.logicalXLast; x++)
            {
                if ((attrValue[rowStart + x] & 32768) != 0)
                {
                    found = true;
                    // Data cells inherit everything except the field-attribute, modified and data
                    // bits, which are cleared here.
                    fieldAttr = (attrValue[rowStart + x] | 4352) ^ 37120;
                    if ((fieldAttr & 32) != 0)
                    {
                        fieldAttr &= -65;
                    }
                    fieldExtAttr = extAttrValue[rowStart + x] & 59647;
                    attr = fieldAttr;
                    extAttr = fieldExtAttr;
                    if ((attr & 7) == 0 && (extAttr & 2048) == 0)
                    {
                        extAttr &= -57345;
                        if (veryUnformatted)
                        {
                            attr |= 2;
                        }
                        else if (colorUsed)
                        {
                            if ((fieldAttr & 16384) != 0 && (colorOverride[20] & 79) != 0)
                            {
                                attr = attr & colorOverrideMask[20] | colorOverride[20];
                            }
                            else if ((fieldAttr & 8) == 0)
                            {
                                attr |= 7;
                            }
                            else
                            {
                                attr |= 2;
                            }
                        }
                        else if ((fieldAttr & 16384) == 0)
                        {
                            if ((fieldAttr & 8) == 0)
                            {
                                attr |= 7;
                            }
                            else
                            {
                                attr |= 1;
                            }
                        }
                        else if ((colorOverride[20] & 79) != 0)
                        {
                            attr = attr & colorOverrideMask[20] | colorOverride[20];
                        }
                        else if ((fieldAttr & 8) == 0)
                        {
                            attr |= 4;
                        }
                        else
                        {
                            attr |= 2;
                        }
                    }
                    fieldAttr = attr;
                    fieldExtAttr = extAttr;
                    attrBuffer[x] = (short) (attrBuffer[x] & 4096 | host.config.screen.colorChart[0] | 8192);
                }
                else
                {
                    // Protection and bit 32 always come from the field; the cell's own data bit
                    // and colour bits are kept for the steps below.
                    attr = attrValue[rowStart + x] & 4575 | fieldAttr & 28192;
                    if ((attr & 32) != 0)
                    {
                        attr &= -65;
                    }
                    if ((extAttrValue[rowStart + x] & 256) == 0)
                    {
                        attr = attr & 65520 | fieldAttr & 15;
                    }
                    if ((extAttrValue[rowStart + x] & 512) == 0)
                    {
                        attr = attr & 65327 | fieldAttr & V17_CHARSETS;
                    }
                    attrValue[rowStart + x] = attr;
                    extAttr = extAttrValue[rowStart + x] & 65320 | fieldExtAttr & 215;
                    if ((extAttrValue[rowStart + x] & 256) == 0)
                    {
                        extAttr = extAttr & 6103 | fieldExtAttr & V17_SCREENDIM;
                    }
                    extAttrValue[rowStart + x] = extAttr;
                    host.screen.atrMapChange();
                    // Bit 64 adds 8 before the colorChart lookup.
                    if ((attr & 64) != 0)
                    {
                        attr |= 8;
                    }
                    color = host.config.screen.colorChart[attr & 255];
                    attrBuffer[x] = (short) (attrBuffer[x] & 4096 | color);
                    // Cells without bits 64 or 32 apply explicit foreground and background from
                    // the extended bits over the chart colour.
                    if ((attr & 64) == 0 && (attr & 32) == 0)
                    {
                        if ((extAttr & 2048) != 0 || (extAttr & 8) != 0)
                        {
                            if ((extAttr & 2048) != 0)
                            {
                                if ((attr & 7) == 0)
                                {
                                    attrBuffer[x] = (short) (attrBuffer[x] & 65520 | fieldAttr & 7);
                                }
                                else
                                {
                                    attrBuffer[x] = (short) (attrBuffer[x] & 65520 | attr & 7);
                                }
                                if (host.config.screen.noHigh)
                                {
                                    attrBuffer[x] = (short) (attrBuffer[x] & -9);
                                }
                                else if ((extAttr & 32) == 0)
                                {
                                    attrBuffer[x] = (short) (attrBuffer[x] & -9);
                                }
                                else
                                {
                                    attrBuffer[x] = (short) (attrBuffer[x] | 8);
                                }
                            }
                            if ((extAttr & 8) != 0)
                            {
                                attrBuffer[x] = (short) (attrBuffer[x] & 65423 | (extAttr & 57344) >> 9);
                            }
                            // When foreground equals background (bits 0 to 2 against 4 to 6), bit
                            // 8 is cleared.
                            if ((attrBuffer[x] & 7) == (attrBuffer[x] >> 4 & 7))
                            {
                                attrBuffer[x] = (short) (attrBuffer[x] & 65527);
                            }
                        }
                    }
                }
            }
            host.screen.moveAttsToScreen(attrBuffer, 0, row, 0, host.screen.logicalXSize);
            return found;
        }

        private void renderScreen()
        {
            int row;
            bool found = false;
            fieldAttr = 16392;
            fieldExtAttr = 0;
            for (row = 0; row <= host.screen.logicalYLast; row++)
            {
                if (renderRow(row))
                {
                    found = true;
                }
            }
            // When fields exist but cell 0 is not one, the cells before the first field belong to
            // the last field. A second pass, starting from the last field's attribute, repaints
            // rows up to the first row that contains a field.
            if (found && (attrValue[0] & 32768) == 0)
            {
                for (row = 0; row <= host.screen.logicalYLast; row++)
                {
                    if (renderRow(row))
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Sends lastAid and the saved AID cursor, then every cell: field attributes through
        /// sendFieldAttr, empty spaces as 0 and other characters through unformattedCmd.
        /// </summary>
        private void sendReadBuffer()
        {
            sendByte(lastAid);
            sendAddress(aidCursorX, aidCursorY);
            for (int row = 0; row <= host.screen.logicalYLast; row++)
            {
                host.screen.moveCharsFromScreen(row, 0, lineBuffer, host.screen.logicalXSize);
                int rowStart = row * Screen.LOGICALXMAX;
                for (int x = 0; x <= host.screen.logicalXLast; x++)
                {
                    if ((attrValue[rowStart + x] & 32768) != 0)
                    {
                        sendFieldAttr(rowStart, x, row);
                    }
                    else if ((attrValue[rowStart + x] & 256) == 0 && lineBuffer[x] == 32)
                    {
                        sendByte(0);
                    }
                    else
                    {
                        unformattedCmd(lineBuffer[x]);
                    }
                }
            }
            changeToLocal();
            setPos(0);
        }

        /// <summary>
        /// Completes a host message. In unformatted mode, field bits are stripped and a fresh
        /// unprotected field is placed after the last text, or on its trailing space. Cell 0
        /// becomes a protected field, and the cursor lands after the new input field. The screen is
        /// then recoloured and any pending read is answered unless the byte was 23. Model 7 may
        /// send a reply, other models run a pending print, and a requested keyboard unlock is
        /// promoted to 2.
        /// </summary>
        private void endOfMessage(int chInt)
        {
            if (curState == 18)
            {
                flushPrintBuffer();
            }
            curState = 0;
            if (veryUnformatted)
            {
                for (int i = 0; i < Screen.LOGICALYMAX * Screen.LOGICALXMAX; i++)
                {
                    // 12031 clears the field-attribute, unprotected, modified and data bits,
                    // leaving the text as plain characters.
                    attrValue[i] = attrValue[i] & 12031;
                }
                for (int i = host.screen.logicalYSize * Screen.LOGICALXMAX; i < 4 * Screen.LOGICALXMAX; i++)
                {
                    attrValue[i] = extAttrValue[i] = 0;
                }
                backup();
                if (host.screen.shadowChars[bufferPos] != 32)
                {
                    advance();
                }
                startField(0);
                int savedX = outx;
                int savedY = outy;
                setPos(0);
                startField(32);
                outx = savedX;
                outy = savedY;
                setPos(savedY * Screen.LOGICALXMAX + savedX);
                saveCursor();
                veryUnformatted = true;
            }
            renderScreen();
            if (chInt != 23)
            {
                if (readBufferPending)
                {
                    sendReadBuffer();
                }
                else if (readModifiedPending)
                {
                    sendAid(125);
                }
                else if (readModifiedAllPending)
                {
                    sendAid(lastAid);
                }
                readModifiedPending = false;
                readModifiedAllPending = false;
                readBufferPending = false;
            }
            writeCommand = false;
            lastWasOrder = true;
            if (host.config.com.ibm3270Model == 7)
            {
                if (((no.gallavo.glink.com.ComTN3270) (object) host.com).getTN3270Regime() != 2)
                {
                    cImms();
                }
            }
            else if (printPending)
            {
                printScreen(false);
                printPending = false;
            }
            if (keyboardRestore > 0)
            {
                keyboardRestore = 2;
            }
        }

        /// <summary>
        /// Unlocks only an unlock already promoted by endOfMessage, then repaints.
        /// </summary>
        internal override void ReleaseKeyboardAndRepaint()
        {
            if (keyboardRestore > 1)
            {
                setKeybLocked(false);
                keyboardRestore = 0;
            }
            host.screen.repaint(20);
        }

        /// <summary>
        /// Bytes of 64 or more, and all bytes in transparent mode, are characters: they are
        /// translated into up to four glyphs and written with the active character attribute. Lower
        /// bytes are orders, which either act at once or switch curState to collect operands in
        /// ProcessKeyCode.
        /// </summary>
        private void writeData(int chInt)
        {
            if (chInt >= 64 || transparentMode)
            {
                applyCharAttr();
                short[] glyphs = new short[4];
                int count = (short) translateHostChar(chInt, glyphs, 0);
                for (int i = 0; i < count; i++)
                {
                    putChar(glyphs[i]);
                }
                if (count > 0)
                {
                    lastWasOrder = false;
                }
                return;
            }
            switch (chInt)
            {
                case 0:
                    applyCharAttr();
                    putChar(chInt);
                    lastWasOrder = false;
                    break;
                case 23:
                case 3:
                    endOfMessage(chInt);
                    break;
                case 5:
                    // Unless the previous byte was an order, nulls fill the rest of the field,
                    // stopping at the last screen cell or a field attribute. The cursor then goes
                    // to the next unprotected field.
                    if (!lastWasOrder)
                    {
                        while ((outy < host.screen.logicalYLast || outy == host.screen.logicalYLast && outx < host.screen.logicalXLast) && (attrValue[bufferPos] & 32768) == 0)
                        {
                            putChar(0);
                        }
                    }
                    skipToNextUnprotected();
                    lastWasOrder = true;
                    break;
                case 17:
                    curState = 3;
                    break;
                case 18:
                    curState = 5;
                    break;
                case 19:
                    saveCursor();
                    lastWasOrder = true;
                    break;
                case 21:
                    // In unformatted mode, erases to the end of the row and moves to the next row,
                    // wrapping to the top from the last row.
                    if (veryUnformatted)
                    {
                        eraseToEndOfLine();
                        printerNewLine();
                        if (outy < host.screen.logicalYLast)
                        {
                            setPos((outy + 1) * Screen.LOGICALXMAX);
                        }
                        else
                        {
                            setPos(0);
                        }
                    }
                    else
                    {
                        putChar(32);
                        printerNewLine();
                    }
                    break;
                case 12:
                case 13:
                case 25:
                    putChar(32);
                    printerNewLine();
                    break;
                case 27:
                    escFromStart = false;
                    curState = 16;
                    break;
                case 28:
                    putChar(42);
                    break;
                case 29:
                    curState = 10;
                    break;
                case 30:
                    putChar(59);
                    break;
                case 14:
                case 40:
                    curState = 14;
                    break;
                case 15:
                case 41:
                    curState = 11;
                    sfLength = 0;
                    break;
                case 44:
                    curState = 12;
                    sfLength = 0;
                    break;
                case 60:
                    curState = 7;
                    break;
            }
        }

        /// <summary>
        /// Handles the first byte of a host message. Write and erase variants set state 1 to read
        /// the control byte; reads set a pending flag answered at end of message. 17 or 243
        /// collects structured fields, except 17 on DPS7, which is data. An unknown byte makes the
        /// stream unformatted text, erasing a formatted screen once and writing the byte as data.
        /// </summary>
        private void handleCommand(int command)
        {
            lastWasOrder = true;
            charAttrActive = false;
            bool wasUnformatted = veryUnformatted;
            veryUnformatted = false;
            writeCommand = false;
            int code = command & dummyChar;
            switch (code)
            {
                case 1:
                case 241:
                    writeCommand = true;
                    break;
                case 2:
                case 242:
                    if (!host.com.ibmOnDps7())
                    {
                        readBufferPending = true;
                    }
                    break;
                case 3:
                case 23:
                    endOfMessage(command);
                    return;
                case 4:
                    break;
                case 5:
                case 245:
                    writeCommand = true;
                    useDefaultSize();
                    eraseAll();
                    break;
                case 6:
                case 246:
                    readModifiedPending = true;
                    return;
                case 13:
                case 126:
                    writeCommand = true;
                    useAlternateSize();
                    eraseAll();
                    break;
                case 15:
                case 111:
                    eraseAllUnprotected();
                    if (localKeyboard)
                    {
                        setKeybLocked(false);
                    }
                    else
                    {
                        keyboardRestore = 1;
                    }
                    break;
                case 17:
                case 243:
                    if (host.com.ibmOnDps7() && code == 17)
                    {
                        curState = 2;
                        keyboardRestore = 1;
                        writeData(command);
                        return;
                    }
                    curState = 13;
                    sfLength = 0;
                    return;
                case 39:
                    if (host.com.ibmOnDps7())
                    {
                        return;
                    }
                    break;
                case 110:
                    readModifiedAllPending = true;
                    return;
                default:
                    // On model 7, byte 0 starts printing and 14 stops it.
                    if (host.config.com.ibm3270Model == 7 && command == 0)
                    {
                        setPrintState();
                        return;
                    }
                    if (host.config.com.ibm3270Model == 7 && command == 14)
                    {
                        printStop();
                        return;
                    }
                    veryUnformatted = true;
                    keyboardRestore = 1;
                    if (!wasUnformatted)
                    {
                        eraseAll();
                    }
                    curState = 2;
                    writeData(command);
                    return;
            }
            curState = 1;
        }

        /// <summary>
        /// Copies each field attribute's protection bit onto the data cells that follow it, going
        /// once around the buffer from the first field. Without any field it changes nothing and
        /// restores the cursor.
        /// </summary>
        private void propagateProtection()
        {
            int saved = bufferPos;
            setPos(0);
            while ((attrValue[bufferPos] & 32768) == 0)
            {
                if (!advance())
                {
                    setPos(saved);
                    return;
                }
            }
            int first = bufferPos;
            int protection = attrValue[bufferPos] & 16384;
            do
            {
                if ((attrValue[bufferPos] & 32768) != 0)
                {
                    protection = attrValue[bufferPos] & 16384;
                }
                else
                {
                    attrValue[bufferPos] = attrValue[bufferPos] & -16385 | protection;
                }
                advance();
            }
            while (bufferPos != first);
            setPos(saved);
        }

        /// <summary>
        /// Central byte entry. Local-keyboard bytes go to localKey. Otherwise the link buffer is
        /// flushed, the byte is remapped on DPS8, and it is dispatched on curState.
        /// </summary>
        internal override void ProcessKeyCode(int chInt)
        {
            int count;
            int address;
            int extAttr = 0;
            short[] glyphs = new short[4];
            if (localKeyboard)
            {
                localKey(chInt);
                return;
            }
            host.com.comBFlush();
            // Bytes 27 and 23 keep their value so escape and end detection still work on DPS8.
            if (host.com.ibmOnDps8() && chInt != 27 && chInt != 23)
            {
                chInt = host.config.emu.unicodeToHost(chInt);
                if (chInt == 187)
                {
                    chInt = 106;
                }
                else if (chInt == 106)
                {
                    chInt = 187;
                }
            }
            switch (curState)
            {
                case 0:
                    if (chInt == 27)
                    {
                        escFromStart = true;
                        curState = 16;
                        return;
                    }
                    // On a DPS8 link, a first byte that is neither 23 nor 3 switches to VIP7800
                    // mode through setEmuMode and is not processed here.
                    if (host.com.ibmOnDps8() && chInt != 23 && chInt != 3)
                    {
                        setEmuMode(EmuMode.VIP7800, true);
                        return;
                    }
                    handleCommand(chInt);
                    break;
                case 1:
                    // Bits of the control byte: 1 clears modified flags, 2 (or 64 with ibmUnlock)
                    // requests a keyboard unlock, 4 sounds the alarm, and 8 requests printing. On
                    // model 7 the print width is bits 4 and 5 plus 1, so 0x18 gives prtCsState 2
                    // and 40-column lines.
                    if (!writeCommand && (chInt == 3 || chInt == 23))
                    {
                        endOfMessage(chInt);
                        break;
                    }
                    if ((chInt & 1) != 0)
                    {
                        resetModifiedTags();
                    }
                    if ((chInt & 2) != 0)
                    {
                        keyboardRestore = 1;
                    }
                    if (host.config.emu.ibmUnlock && (chInt & 64) != 0)
                    {
                        keyboardRestore = 1;
                    }
                    if ((chInt & 4) != 0)
                    {
                        soundAlarm();
                    }
                    curState = 2;
                    if ((chInt & 8) != 0 && !host.config.emu.ibm3270NoPrint)
                    {
                        if (host.config.com.ibm3270Model == 7)
                        {
                            setPrintState();
                            prtCsState = (chInt >> 4 & 3) + 1;
                        }
                        else
                        {
                            printPending = true;
                        }
                    }
                    break;
                case 18:
                    // End of message ends printing only from the normal or end-marker print state.
                    if ((chInt == 3 || chInt == 23) && (printState == 2 || printState == 20))
                    {
                        if (printState == 20)
                        {
                            printState = 2;
                        }
                        endOfMessage(chInt);
                        setPos(0);
                        break;
                    }
                    switch (printState)
                    {
                        // Normal print state: printable bytes are translated and stored, bytes
                        // under 64 without a case store 88, and the listed controls enter order
                        // states that read their operands next.
                        case 2:
                            switch (chInt)
                            {
                                case 0:
                                    prtPos(32, prtAttr);
                                    break;
                                case 1:
                                case 4:
                                    printState = 5;
                                    break;
                                case 12:
                                    prtPos(chInt, prtAttr);
                                    break;
                                case 17:
                                    printState = 3;
                                    break;
                                case 10:
                                case 13:
                                case 21:
                                case 30:
                                case 37:
                                    // With a width selector above 1, line controls are stored as
                                    // spaces; otherwise they are kept, with 37 stored as 10.
                                    if (prtCsState > 1)
                                    {
                                        prtPos(32, prtAttr);
                                    }
                                    else
                                    {
                                        prtPos(chInt == 37 ? 10 : chInt, prtAttr);
                                    }
                                    break;
                                case 22:
                                    prtBackspace();
                                    break;
                                case 25:
                                    prtPos(25, prtAttr);
                                    printState = 20;
                                    break;
                                case 29:
                                    printState = 10;
                                    break;
                                case 40:
                                    printState = 14;
                                    break;
                                case 43:
                                    printState = 23;
                                    break;
                                case 53:
                                    printState = 21;
                                    break;
                                case 60:
                                    printState = 7;
                                    break;
                                default:
                                    if (chInt < 64 || chInt > dummyChar)
                                    {
                                        prtPos(88, prtAttr);
                                    }
                                    else
                                    {
                                        count = (short) translateHostChar(chInt, glyphs, 0);
                                        for (int i = 0; i < count; i++)
                                        {
                                            prtPos(glyphs[i], prtAttr);
                                        }
                                    }
                                    break;
                            }
                            break;
                        case 3:
                            orderByte1 = chInt;
                            printState = 4;
                            break;
                        case 4:
                            address = decodePrintAddress(orderByte1, chInt);
                            prtSetPos(prtAttr, address);
                            printState = 2;
                            break;
                        case 7:
                            orderByte1 = chInt;
                            printState = 8;
                            break;
                        case 8:
                            orderByte2 = chInt;
                            printState = 9;
                            break;
                        case 9:
                            address = decodePrintAddress(orderByte1, orderByte2);
                            count = (short) translateHostChar(chInt, glyphs, 0);
                            if (count == 0)
                            {
                                break;
                            }
                            for (int i = 0; i < count; i++)
                            {
                                prtRepeatTo(glyphs[i], prtAttr, address);
                            }
                            printState = 2;
                            break;
                        case 10:
                            // Only the 12 pattern in the attribute byte matters: it selects 2080,
                            // which prtPos prints as blanks.
                            if ((chInt & 12) == 12)
                            {
                                prtAttr = 2080;
                            }
                            else
                            {
                                prtAttr = 8;
                            }
                            printState = 2;
                            break;
                        // Discards one operand byte.
                        case 5:
                            printState = 2;
                            break;
                        case 14:
                            orderByte1 = chInt;
                            printState = 15;
                            break;
                        case 15:
                            sfBuffer[0] = 1;
                            sfBuffer[1] = orderByte1;
                            sfBuffer[2] = chInt;
                            sfLength = 3;
                            parseAttributePairs(true, prtAttr, extAttr);
                            prtAttr = resultAttr;
                            extAttr = resultExtAttr;
                            printState = 2;
                            break;
                        case 20:
                            break;
                        case 21:
                            // A length byte of 0 ends the pass-through immediately; otherwise that
                            // many bytes are collected and sent through printTransparent.
                            exCount = 1;
                            exSeq = string.Empty;
                            exLength = chInt;
                            if (exLength > 0)
                            {
                                printState = 22;
                            }
                            else
                            {
                                printState = 2;
                            }
                            break;
                        case 22:
                            exSeq = exSeq + (char) chInt;
                            exCount++;
                            if (exCount > exLength)
                            {
                                for (int i = 0; i < exLength; i++)
                                {
                                    printTransparent(exSeq[i]);
                                }
                                // A two-byte sequence of 27 then 'E' also stops printing after
                                // being sent.
                                if (exLength == 2 && exSeq[0] == 27 && exSeq[1] == 'E')
                                {
                                    printStop();
                                }
                                exSeq = string.Empty;
                                printState = 2;
                            }
                            break;
                        case 23:
                            printState = 24;
                            prtEscType = chInt;
                            break;
                        case 24:
                            // The length byte counts itself, so a length of 3 collects two more
                            // bytes before the escape is handled.
                            exSeq = string.Empty;
                            exLength = chInt;
                            if (exLength > 1)
                            {
                                printState = 25;
                            }
                            else
                            {
                                printState = 2;
                                handlePrinterEscape();
                            }
                            break;
                        case 25:
                            exSeq = exSeq + (char) chInt;
                            if (exSeq.Length == exLength - 1)
                            {
                                printState = 2;
                                handlePrinterEscape();
                            }
                            break;
                        case 26:
                            printState = 2;
                            prtPos(45, prtAttr);
                            break;
                    }
                    break;
                case 2:
                    writeData(chInt);
                    break;
                case 3:
                case 5:
                case 7:
                case 14:
                    // Stores the first operand and moves to the next state: 3 to 4, 5 to 6, 7 to 8
                    // and 14 to 15.
                    orderByte1 = chInt;
                    curState++;
                    break;
                case 4:
                    {
                        // Sets the write position from the two address bytes, printing the rows
                        // moved as newlines.
                        int oldRow = outy;
                        bufferPos = decodeAddress(orderByte1, chInt);
                        setPos(bufferPos);
                        printerLineFeeds(oldRow, outy);
                        lastWasOrder = true;
                        curState = 2;
                    }
                    break;
                case 6:
                    // Nulls unprotected data cells and skips protected ones until the address.
                    // propagateProtection runs first so data cells carry their field's protection.
                    propagateProtection();
                    address = decodeAddress(orderByte1, chInt);
                    do
                    {
                        if ((attrValue[bufferPos] & 49152) == 16384)
                        {
                            if (!charAttrActive)
                            {
                                applyCharAttr();
                            }
                            putChar(0);
                        }
                        else
                        {
                            advance();
                        }
                    }
                    while (bufferPos != address);
                    curState = 2;
                    lastWasOrder = true;
                    break;
                case 10:
                    startField(chInt);
                    curState = 2;
                    break;
                case 8:
                    orderByte2 = chInt;
                    curState++;
                    break;
                // Repeats the glyphs until the address is reached; the inner loop stops partway
                // through a multi-glyph character at the address. At 10 with address 13 and one
                // glyph, cells 10 to 12 are written. With zero glyphs the state stays 9, so the
                // next byte is read as the character.
                case 9:
                    address = decodeAddress(orderByte1, orderByte2);
                    glyphs = new short[4];
                    count = (short) translateHostChar(chInt, glyphs, 0);
                    if (count == 0)
                    {
                        break;
                    }
                    do
                    {
                        for (int i = 0; i < count && (i == 0 || bufferPos != address); i++)
                        {
                            applyCharAttr();
                            putChar(glyphs[i]);
                        }
                    }
                    while (bufferPos != address);
                    curState = 2;
                    lastWasOrder = true;
                    break;
                case 11:
                case 12:
                    // The first byte is the pair count n; the order is applied when the byte at
                    // index 2n is stored, after 1 + 2n bytes. For n = 2 that is the fifth byte.
                    if (sfLength < 4096)
                    {
                        sfBuffer[sfLength] = chInt;
                    }
                    if (sfLength >= (sfBuffer[0] & 255) * 2)
                    {
                        if (curState == 11)
                        {
                            startFieldExtended();
                        }
                        else
                        {
                            modifyField();
                        }
                        curState = 2;
                    }
                    else
                    {
                        sfLength++;
                    }
                    break;
                case 13:
                    // An end byte finishes the structured fields only when isSfComplete accepts
                    // them; otherwise it is stored as data.
                    if (chInt == 3 || chInt == 23)
                    {
                        if (isSfComplete())
                        {
                            processStructuredFields();
                            endOfMessage(chInt);
                            return;
                        }
                    }
                    if (sfLength < 4096)
                    {
                        sfBuffer[sfLength++] = chInt;
                    }
                    break;
                case 15:
                    // Builds the active character attribute from one pair; later data and repeat
                    // writes use it through applyCharAttr.
                    charAttrActive = true;
                    sfBuffer[0] = 1;
                    sfBuffer[1] = orderByte1;
                    sfBuffer[2] = chInt;
                    sfLength = 3;
                    parseAttributePairs(true, charAttr, charExtAttr);
                    charAttr = resultAttr;
                    charExtAttr = resultExtAttr;
                    lastWasOrder = true;
                    curState = 2;
                    break;
                case 16:
                    // After an escape, 91 begins a numbered command. An escape from state 0
                    // returns there, handling the byte as a command on a DPS8 link; otherwise the
                    // stream resumes at state 2.
                    if (chInt == 91)
                    {
                        curState = 17;
                        escNumber = 0;
                    }
                    else if (escFromStart)
                    {
                        curState = 0;
                        if (host.com.ibmOnDps8())
                        {
                            handleCommand(chInt);
                            return;
                        }
                    }
                    else
                    {
                        curState = 2;
                    }
                    break;
                case 17:
                    if (chInt >= 48 && chInt <= 63)
                    {
                        escNumber = escNumber * 10 + (chInt - 48);
                        return;
                    }
                    // The number followed by 120 runs the local command. When that sets cursorRow
                    // to 5, the following bytes are collected into commandString until 13.
                    if (chInt == 120)
                    {
                        cursorRow = 0;
                        if (escNumber == 997)
                        {
                            ResetScreen();
                        }
                        else
                        {
                            executeLocalCommand(escNumber);
                        }
                        if (cursorRow == 5)
                        {
                            curState = 19;
                            return;
                        }
                    }
                    if (escFromStart)
                    {
                        curState = 0;
                    }
                    else
                    {
                        curState = 2;
                    }
                    break;
                case 19:
                    // Collection ends at 13, returning to state 0 or 2 depending on where the
                    // escape began; 127 is skipped.
                    if (chInt == 13)
                    {
                        if (escFromStart)
                        {
                            curState = 0;
                        }
                        else
                        {
                            curState = 2;
                        }
                    }
                    else if (chInt != 127)
                    {
                        commandString = commandString + chInt;
                    }
                    break;
                case 20:
                    break;
            }
        }

        internal override void SendInputKey(int chInt)
        {
            // dummyChar is the filler for second halves, so it is never typed.
            if (chInt == dummyChar)
            {
                return;
            }
            ProcessKeyCode(chInt);
        }

        /// <summary>
        /// Turns a function key number into the 27-prefixed byte sequences that localKey decodes,
        /// then flushes the link. Key 20, for example, sends 27 then 48, which localKey sends as
        /// AID 241. The bytes pass through ProcessKeyCode, so they act as keys only while
        /// localKeyboard is set.
        /// </summary>
        internal override void SendFunctionKey(int key)
        {
            int code = -1;
            switch (key)
            {
                case 20: code = 48; break;
                case 32: code = 49; break;
                case 21: code = 50; break;
                case 33: code = 53; break;
                case 22: code = 54; break;
                case 34: code = 55; break;
                case 23: code = 56; break;
                case 35: code = 57; break;
                case 24: code = 58; break;
                case 36: code = 59; break;
                case 25: code = 60; break;
                case 37: code = 61; break;
                case 26: code = 62; break;
                case 38: code = 63; break;
                case 27: code = 80; break;
                case 39: code = 81; break;
                case 28: code = 82; break;
                case 40: code = 83; break;
                case 29: code = 84; break;
                case 41: code = 86; break;
                case 30: code = 92; break;
                case 42: code = 93; break;
                case 31: code = 94; break;
                case 43: code = 95; break;
                case 45: code = 72; break;
                case 46:
                    gotoEndInput();
                    break;
                case 50:
                    ProcessKeyCode(27);
                    ProcessKeyCode(91);
                    if (isInsertMode())
                    {
                        ProcessKeyCode(74);
                    }
                    else
                    {
                        ProcessKeyCode(73);
                    }
                    break;
                case 47: code = 96; break;
                case 48: code = 74; break;
                case 49: code = 75; break;
                case 51: code = 65; break;
                case 52: code = 66; break;
                case 54: code = 68; break;
                case 53: code = 67; break;
                case 44:
                    // With xmtAlways the Enter key sends AID 125; otherwise it acts as a newline.
                    if (host.config.keyboard.xmtAlways)
                    {
                        code = 105;
                    }
                    else
                    {
                        ProcessKeyCode(13);
                    }
                    break;
                case 57: code = 105; break;
                case 58:
                    ProcessKeyCode(9);
                    break;
                case 59:
                    ProcessKeyCode(27);
                    ProcessKeyCode(91);
                    ProcessKeyCode(90);
                    break;
                case 189:
                    ProcessKeyCode(27);
                    ProcessKeyCode(91);
                    ProcessKeyCode(80);
                    break;
                case 124:
                    ProcessKeyCode(19);
                    break;
                case 120:
                    ProcessKeyCode(27);
                    ProcessKeyCode(91);
                    ProcessKeyCode(97);
                    break;
                case 121:
                    ProcessKeyCode(27);
                    ProcessKeyCode(91);
                    ProcessKeyCode(98);
                    break;
                case 122:
                    ProcessKeyCode(27);
                    ProcessKeyCode(91);
                    ProcessKeyCode(99);
                    break;
                case 400: code = 101; break;
            }
            if (code >= 0)
            {
                ProcessKeyCode(27);
                ProcessKeyCode(code);
            }
            host.com.comBFlush();
        }

        public override void comStart()
        {
            base.comStart();
        }

        internal override void SendKeyWithFlag(int chInt, bool flag)
        {
            ProcessKeyCode(chInt);
        }

        internal override void ResetLocked()
        {
            // Sends the clear AID and wipes the screen under the instance lock.
            lock (this)
            {
                clearKey();
            }
        }

        public bool isVeryUnformatted()
        {
            return veryUnformatted;
        }
    }
}
