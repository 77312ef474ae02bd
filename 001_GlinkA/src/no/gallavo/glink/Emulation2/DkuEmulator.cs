/*
 * Interprets one byte of the host stream per call and keeps the parser state in fields between
 * calls, mainly cursorRow together with commandCode, codeCount and codeList. ETX and 0x17 are
 * checked first and can suspend or resume the stream. After that the byte goes one of three ways:
 * to the printer while printFromHost is set, to a limited line-edit parser while stateSaved is
 * set, or to the general state machine. That machine handles plain characters, ESC letters, ESC [
 * commands with parameters and DC3 cursor addressing. A byte that the general path handles ends
 * with the cursor kept inside cursorLimit, followed by CompleteOutput(false).
 */
using System;

using no.gallavo.glink.com;

namespace no.gallavo.glink.Emulation2
{
    public partial class DkuEmulator : Forms
    {
        /// <summary>
        /// Most sub-states consume the byte and return at once, so only some bytes reach the cursor
        /// clamp and output step at the end. cursorPosition is the linear cell index cursorLine *
        /// Screen.LOGICALXMAX + columnPosition, and any change to one of the three must keep them
        /// consistent.
        /// </summary>
        internal override void WriteByte(int data)
        {
            // Scratch counters and lengths shared by several branches below.
            int i, j;

            // Moves the cursor to the margin cell, which is cursorTopMargin * LOGICALXMAX +
            // cursorLeftMargin (row 2, column 5 gives 2 * LOGICALXMAX + 5). When the current line
            // and column already equal the margins, the existing cursorPosition is used instead.
            if (cursorTopMargin == cursorLine && cursorLeftMargin == columnPosition) SetCursor(cursorPosition);
            else SetCursor(cursorTopMargin * Screen.LOGICALXMAX + cursorLeftMargin);

            UpdateErrorStatus();

            // ETX is handled before the suspended check, so it is the only byte that can end a
            // suspension.
            if (data == 0x03) { // ETX
                // If the com layer cannot tell a real ETX apart, every ETX resumes. Otherwise only
                // a real one resumes, and any other ETX sets suspended. Deferred actions run
                // before the state machine is advanced.
                if (!host.com.canTellARealETX() || (host.com.canTellARealETX() && host.com.isThisARealETX())) {
                    suspended = false;
                    RunDeferredActions();
                    RunStateMachine();
                } else
                    suspended = true;
                return;
            }

            // While suspended, every byte other than ETX is dropped without any state change.
            if (suspended)
                return;

            // 0x17 is tested before the print branch, so it resets print state even while bytes
            // are going to the printer.
            if (data == 0x17) {
                ResetPrintState();
                RunStateMachine();
                return;
            }

            // Host print mode. In transparent print every byte goes to the printer unchanged, and
            // no end sequence is watched for here.
            if (printFromHost) {
                if (transparentPrint) {
                    print(data, 0);
                } else if (!localEditMode) {
                    // set when a started end sequence turned out not to be one and must be printed
                    bool replay = false;
                    // cursorRow tracks a possible end-of-print sequence. State 1 follows ESC, 2
                    // follows ESC [, 5 follows ESC [ <, and 17, 18 and 19 follow ESC [ 9, ESC [ 9
                    // 7 and ESC [ 9 7 7. States 3 and 12 are the two-byte dsa156Ecma conversion.
                    switch (cursorRow) {
                        case 0:
                            // A locked screen swallows printable data completely while no sequence
                            // is in progress.
                            if (screenLocked)
                                return;
                            if (data == 0x1B) { cursorRow = 1; return; }        // ESC
                            // EM while the keyboard is locked ends printing and locks the screen,
                            // except on a ComTNVIP connection, where EM is printed like other
                            // data.
                            if (keyLocked && data == 0x19 && !(host.com is ComTNVIP)) { // EM
                                keyLocked = false;
                                screenLocked = true;
                                setPrintFromHost(false);
                                return;
                            }
                            // SO ends a pending host print and sets printSettingsDirty, which the
                            // general state 0 path clears on a later byte.
                            if (hostPrintPending && data == 0x0E) { // SO
                                hostPrintPending = false;
                                printSettingsDirty = true;
                                setPrintFromHost(false);
                                return;
                            }
                            break;
                        case 3:
                            if (data == 0x1B) { cursorRow = 1; return; }        // ESC
                            // A converted value of 0 to 15 is a prefix that waits for a second
                            // byte in state 12. Larger values are printed through interpVT below.
                            data = dsa156Ecma(data);
                            if (data <= 15) {
                                commandCode = data;
                                cursorRow = 12;
                                return;
                            }
                            break;
                        case 12:
                            if (data == 0x1B) { cursorRow = 1; return; }        // ESC
                            // The second byte is combined with the stored prefix, and state 0 is
                            // restored at the end of the block.
                            data = dsa156EcmaD(data, commandCode);
                            break;
                        case 1:
                            if (data == 0x5B) { cursorRow = 2; return; }        // [
                            // ESC Z is swallowed only when escZEndsPrint is set, and printing then
                            // continues. Without that setting, ESC Z is printed like any unknown
                            // ESC pair.
                            if (escZEndsPrint && data == 0x5A) { cursorRow = 0; return; } // Z
                            if (data == 0x62) { // b
                                cursorRow = 0;
                                setPrintFromHost(false);
                                return;
                            }
                            // Not an end sequence, so the ESC held back earlier is printed before
                            // the current byte is replayed.
                            print(0x1B, 0);
                            replay = true;
                            break;
                        case 2:
                            if (data == 0x3C) { cursorRow = 5; return; }        // <
                            if (data == 0x39) { cursorRow = 17; return; }       // 9
                            // The held ESC [ is printed, because neither < nor 9 followed it.
                            print(0x1B, 0);
                            print(0x5B, 0);
                            replay = true;
                            break;
                        case 17:
                            if (data == 0x37) { cursorRow = 18; return; }       // 7
                            // Each deeper state prints every byte it held back, so the printer
                            // gets the exact stream that turned out not to be an end sequence.
                            print(0x1B, 0);
                            print(0x5B, 0);
                            print(0x39, 0);
                            replay = true;
                            break;
                        case 18:
                            if (data == 0x37) { cursorRow = 19; return; }       // 7
                            print(0x1B, 0);
                            print(0x5B, 0);
                            print(0x39, 0);
                            print(0x37, 0);
                            replay = true;
                            break;
                        case 19:
                            // ESC [ 9 7 7 x ends printing. Any other final byte flushes the five
                            // held bytes.
                            if (data == 0x78) { // x
                                cursorRow = 0;
                                setPrintFromHost(false);
                                return;
                            }
                            print(0x1B, 0);
                            print(0x5B, 0);
                            print(0x39, 0);
                            print(0x37, 0);
                            print(0x37, 0);
                            replay = true;
                            break;
                        case 5:
                            // ESC [ < p ends printing. Any other byte flushes ESC [ <.
                            if (data == 0x70) { // p
                                cursorRow = 0;
                                setPrintFromHost(false);
                                return;
                            }
                            print(0x1B, 0);
                            print(0x5B, 0);
                            print(0x3C, 0);
                            replay = true;
                            break;
                    }
                    // During a replay, a new ESC starts recognition again in state 1 instead of
                    // being printed, so ESC ESC b still ends printing. Any other byte is printed
                    // raw, without interpVT, and the state returns to 0.
                    if (replay) {
                        if (data == 0x1B) {
                            cursorRow = 1;
                        } else {
                            print(data, 0);
                            cursorRow = 0;
                        }
                        return;
                    }
                    // interpVT writes count codes into this four-slot buffer, and they are printed
                    // in order.
                    short[] codes = new short[4];
                    int count = interpVT(data, codes, 0, true);
                    for (j = 0; j < count; j++)
                        print(codes[j], 0);
                    // Resets the recognizer after an ordinary byte, which also ends a state 3 or
                    // state 12 prefix.
                    cursorRow = 0;
                    return;
                }
            } else if (stateSaved) {
                switch (cursorRow) {
                    case 0:
                        // DC3 starts cursor addressing: the row byte comes in state 7 and the
                        // column byte in state 8.
                        if (data == 0x13) { cursorRow = 7; return; }        // DC3, cursor addressing
                        if (data == 0x1B) { cursorRow = 1; return; }        // ESC
                        // A printable byte is written only while columnPosition is below
                        // logicalXSize. Past the line end it is dropped and the cursor stays where
                        // it is.
                        if (data >= 0x20 && data <= 0x7E) {
                            if (columnPosition < host.screen.logicalXSize) {
                                if (localEditMode) {
                                    // savedRowMark of -1 means no edit has started yet. The first
                                    // printable byte sets both marks to the cursor column, so the
                                    // edited span is savedRowMark up to, but not including,
                                    // savedColMark.
                                    if (savedRowMark == -1) {
                                        savedRowMark = columnPosition;
                                        savedColMark = columnPosition;
                                    }
                                    // The end mark grows when inserting or typing exactly at the
                                    // end. Overtyping inside the span leaves it unchanged: with
                                    // marks 10 and 12, a byte at column 11 keeps the end at 12.
                                    if (isInsertMode() || columnPosition == savedColMark)
                                        savedColMark++;
                                }
                                // Reads from the cursor to the line end and writes it back one
                                // column to the right, so logicalXLast - columnPosition cells move
                                // and the last cell falls off. Field info is shifted the same way.
                                if (isInsertMode() && localEditMode) {
                                    // shift the rest of the line one position to the right
                                    host.screen.moveFromScreen(cursorLine, columnPosition, lineChars, attrCell, 0, host.screen.logicalXSize - columnPosition);
                                    WriteAttributes(lineChars, attrCell, cursorLine, columnPosition + 1, host.screen.logicalXLast - columnPosition);
                                    CopyFieldInfo(cursorPosition, cursorPosition + 1, host.screen.logicalXLast - columnPosition);
                                    host.screen.atrMapChange();
                                }
                                // With SdpAttention, the current attribute is stored in the cell
                                // before the character is placed.
                                if (SdpAttention)
                                    SetCellAttribute(currentAttr, cursorLine, columnPosition);
                                host.screen.moveCharToScreen(data, cursorLine, columnPosition);
                                columnPosition++;
                                cursorPosition++;
                            }
                        } else if (data == 0x06) {
                            if (host.config.emu.dkuExtensions)
                                RestoreScreenState();
                        } else if (data == 0x08) { // BS
                            // In insert edit mode, backspace first moves left, but never before
                            // the start of the edited span.
                            if (isInsertMode() && localEditMode && columnPosition > savedRowMark) {
                                columnPosition--;
                                cursorPosition--;
                            }
                            // If the cursor is inside the span, the character under it is deleted.
                            // The end mark shrinks by one and the rest of the line shifts left by
                            // one cell.
                            if (columnPosition < savedColMark) {
                                savedColMark--;

                                host.screen.moveFromScreen(cursorLine, 0, lineChars, attrCell, 0, host.screen.logicalXSize);

                                // At the last column there is nothing to shift, and only the
                                // closing step below runs.
                                if (columnPosition < host.screen.logicalXLast) {
                                    i = host.screen.logicalXLast - columnPosition;
                                    Array.Copy(lineChars, columnPosition + 1, lineChars, columnPosition, i);
                                    Array.Copy(attrCell, columnPosition + 1, attrCell, columnPosition, i);
                                    // Field info is addressed by linear cell index, so the line
                                    // offset is added to both source and target.
                                    CopyFieldInfo((cursorLine * Screen.LOGICALXMAX) + columnPosition + 1,
                                            (cursorLine * Screen.LOGICALXMAX) + columnPosition, i);
                                    host.screen.atrMapChange();
                                }
                                // close the line
                                lineChars[host.screen.logicalXLast] = 0x20; // space
                                attrCell[host.screen.logicalXLast] = attrCell[host.screen.logicalXLast - 1];
                                i = cursorLine * Screen.LOGICALXMAX + host.screen.logicalXLast;
                                screenAttributes[i] = screenAttributes[i - 1] & 0x7FFF;
                                fieldFlags[i] = fieldFlags[i - 1];
                                // The whole line is rewritten, because the shift touched every
                                // cell from the cursor onward.
                                WriteAttributes(lineChars, attrCell, cursorLine, 0, host.screen.logicalXSize);
                                host.screen.atrMapChange();
                            }
                        }
                        UpdateErrorStatus();
                        break;
                    case 3:
                        if (data == 0x1B) { cursorRow = 1; return; }        // ESC
                        data = dsa156Ecma(data);
                        if (data <= 15) {
                            commandCode = data;
                            cursorRow = 12;
                            return;
                        }
                        break;
                    case 12:
                        if (data == 0x1B) { cursorRow = 1; return; }        // ESC
                        data = dsa156EcmaD(data, commandCode);
                        break;
                    case 7: // row
                        if (data == 0x1B) { cursorRow = 1; return; }        // ESC
                        // The row is stored in commandCode as (data & 0x7F) - 0x20. For example,
                        // '%' (0x25) gives row 5.
                        commandCode = (data & 0x7F) - 0x20;
                        cursorRow = 8;
                        return;
                    case 8: { // column
                        if (data == 0x1B) { cursorRow = 1; return; }        // ESC
                        // Both values must be non-negative, the row at most logicalYLast and the
                        // column at most logicalXSize. Only the column is applied here, and
                        // cursorLine stays unchanged. An out-of-range pair marks the command
                        // invalid.
                        int column = (data & 0x7F) - 0x20;
                        if (commandCode < 0 || column < 0 || commandCode > host.screen.logicalYLast || column > host.screen.logicalXSize) {
                            host.status.setInvalidCommand();
                        } else {
                            columnPosition = column;
                            cursorPosition = cursorLine * Screen.LOGICALXMAX + columnPosition;
                            UpdateErrorStatus();
                        }
                        cursorRow = 0;
                        break;
                    }
                    case 1: // inside ESC sequence
                        // ESC [ is handed to ResetState and consumed.
                        if (data == 0x5B) { // [
                            ResetState();
                            return;
                        }
                        if (localEditMode) {
                            // ESC i in local edit sets state 0 and sends the edited span. Each
                            // character read from the screen is masked with dummyChar, and
                            // CompleteOutput(true) then ends the output. If the span is empty, the
                            // byte continues to the general path.
                            if (data == 0x69) { // i
                                cursorRow = 0;
                                // send the edited part of the line
                                if (savedRowMark != savedColMark) {
                                    int length = savedColMark - savedRowMark;
                                    host.screen.moveCharsFromScreen(cursorLine, savedRowMark, lineChars, length);
                                    for (j = 0; j < length; j++)
                                        SendChar(lineChars[j] & dummyChar);
                                    CompleteOutput(true);
                                    return;
                                }
                            }
                        } else if (data != 0x1B) {
                            cursorRow = 0;
                            return;
                        }
                        break;
                    case 2: // inside command sequence
                        // Parameter bytes. The first parameter is also built in decimal in
                        // commandCode. Every parameter that fits codeList is built in base 16 of
                        // (data - 0x30), where -1 marks an empty slot. For "12", the slot goes
                        // from -1 to 0, then 1, then 18.
                        if ((data >= 0x30 && data <= 0x3A) || (data >= 0x3C && data <= 0x3F)) { // 0-9 : < = > ?
                            if (codeCount == 1)
                                commandCode = commandCode * 10 + data - 0x30;
                            if (codeCount <= codeList.Length) {
                                j = codeCount - 1;
                                if (codeList[j] == -1)
                                    codeList[j] = 0;
                                codeList[j] = codeList[j] * 16 + data - 0x30;
                            }
                            return;
                        }
                        switch (data) {
                            // Each ; moves on to the next parameter slot. Slots past
                            // codeList.Length are parsed but not stored.
                            case 0x3B: // ;  separates parameters
                                codeCount++;
                                return;
                            case 0x1B: // ESC
                                cursorRow = 1;
                                return;
                            // Cursor right is limited to the end mark of the edited span.
                            case 0x43: // C
                                cursorRow = 0;
                                if (columnPosition < savedColMark) {
                                    columnPosition++;
                                    cursorPosition++;
                                    UpdateErrorStatus();
                                }
                                return;
                            case 0x44: // D
                                cursorRow = 0;
                                // Cursor left and home are limited to the start mark of the edited
                                // span.
                                if (columnPosition > savedRowMark) {
                                    columnPosition--;
                                    cursorPosition--;
                                    UpdateErrorStatus();
                                }
                                return;
                            case 0x48: // H
                                cursorRow = 0;
                                if (columnPosition > savedRowMark) {
                                    columnPosition = savedRowMark;
                                    cursorPosition = cursorLine * Screen.LOGICALXMAX + columnPosition;
                                    UpdateErrorStatus();
                                }
                                return;
                            // Blanks from the cursor to the end mark, keeping the attributes as
                            // read, then pulls the end mark back to the cursor.
                            case 0x4B: { // K  delete from cursor to end of the edited part
                                cursorRow = 0;
                                if (columnPosition < savedColMark) {
                                    int length = savedColMark - columnPosition;
                                    host.screen.moveFromScreen(cursorLine, columnPosition, lineChars, attrCell, 0, length);
                                    for (j = 0; j < length; j++)
                                        lineChars[j] = 0x20;
                                    WriteAttributes(lineChars, attrCell, cursorLine, columnPosition, length);
                                    savedColMark = columnPosition;
                                }
                                return;
                            }
                            case 0x49: // I
                                // Toggles insert mode and consumes the byte.
                                setInsertMode(!isInsertMode());
                                cursorRow = 0;
                                return;
                            case 0x6D: // m
                                ParseAttrCodes();
                                cursorRow = 0;
                                return;
                            case 0x76: // v
                                ToggleScreenState();
                                cursorRow = 0;
                                return;
                        }
                        break;
                }
            }

            // General processing, reached by every byte that was not consumed above.
            if (localEditMode)
                RefreshLocalEdit(false);

            // FeedByte can consume the byte completely, and in that case nothing else happens to
            // it.
            if (FeedByte(data))
                return;

            // While a break is pending, ESC and [ are ignored. The first other byte unlocks the
            // line, leaves local edit, resets the screen and error state, and locks the keyboard.
            if (breakRequested) {
                if (data == 0x1B || data == 0x5B)
                    return;
                host.com.comUnlockLine();
                localEditMode = false;
                ResetScreen();
                breakRequested = false;
                awaitingReply = false;
                host.status.resetError();
                // The incoming byte is replaced by pendingCount. If that is zero, the cursor is
                // re-placed and the NUL check below drops it.
                data = pendingCount;
                if (data == 0) {
                    SetCursor(cursorPosition);
                    UpdateErrorStatus();
                }
                setKeybLocked(true);
            }

            // NUL is always dropped. DEL is dropped except in state 3, where it goes through
            // dsa156Ecma.
            if (data == 0 || (data == 0x7F && cursorRow != 3))
                return;

            switch (cursorRow) {

                case 0:
                    // Clears the dirty flag that SO set while ending a host print.
                    if (printSettingsDirty)
                        printSettingsDirty = false;
                    // A false result from HandleKeyCode skips the cursor clamp and the output step
                    // at the end.
                    if (!HandleKeyCode(data))
                        return;
                    break;

                // State 4 passes the byte to DuplicateLines.
                case 4:
                    DuplicateLines(data);
                    break;

                // Single-letter ESC commands. Most end in state 0 through the reset after the
                // switch. E and [ set their own state and return, as does a letter that
                // TryHandleCommandLetter accepts.
                case 1:  // inside ESC sequence
                    switch (data) {
                        // ESC ESC stays in state 1, so the next byte is still read as an ESC
                        // letter.
                        case 0x1B:
                            return;
                        case 0x31: // 1
                            SetTabStop();
                            break;
                        case 0x32: // 2
                            if (getVipMode() != 2)
                                ClearTabStops();
                            break;
                        case 0x45: // E
                            // ESC E starts the two-byte dsa156Ecma sequence only when dkuExtend is
                            // configured.
                            if (host.config.emu.dkuExtend)
                                cursorRow = 3;
                            else
                                cursorRow = 0;
                            return;
                        case 0x46: // F
                            setKeybLocked(false);
                            break;
                        case 0x47: // G
                            setKeybLocked(true);
                            break;
                        case 0x48: // H
                            if (localEditMode)
                                SetTabStop();
                            else
                                CarriageReturn();
                            break;
                        case 0x4A: // J
                            if (host.config.emu.dkuExtensions)
                                FlushCharacters(false);
                            break;
                        case 0x4B: // K
                            if (host.config.emu.dkuExtensions)
                                ProcessPrintableChar();
                            break;
                        case 0x4D: // M
                            ApplyPendingRefresh();
                            break;
                        case 0x4E: // N
                            ResetEmulationState();
                            break;
                        case 0x4F: // O
                            deferredRefresh = true;
                            break;
                        case 0x54: // T
                            SaveCursorPosition();
                            break;
                        case 0x55: // U
                            SaveCursorFlags();
                            break;
                        // ESC Z locks the keyboard and starts non-transparent host printing. The
                        // following bytes take the print branch at the top, which watches for end
                        // sequences.
                        case 0x5A: // Z  start printing
                            keyLocked = true;
                            setPrintFromHost(true);
                            transparentPrint = false;
                            break;
                        case 0x5B: // [  begin command
                            ResetState();
                            return;
                        case 0x60: // `
                            ClearTabStops();
                            ResetScreen();
                            break;
                        case 0x63: // c
                            Initialize();
                            break;
                        case 0x65: // e
                            RestoreDisplayState();
                            break;
                        case 0x67: // g
                            ansiMode = false;
                            break;
                        case 0x68: // h
                            ansiMode = true;
                            break;
                        case 0x69: // i
                            PaintRegion(true, false);
                            break;
                        case 0x6F: // o
                            commandPending = true;
                            break;
                        case 0x71: // q
                            setRollMode(false);
                            break;
                        case 0x72: // r
                            setRollMode(true);
                            break;
                        case 0x74: // t
                            RestoreCursor();
                            break;
                        case 0x7C: // |
                            highBitForced = true;
                            break;
                        default:
                            if (TryHandleCommandLetter(data))
                                return;
                            break;
                    }
                    cursorRow = 0;
                    break;

                case 7: // row
                    // A control byte during addressing cancels the sequence and is handled as an
                    // ordinary key code, skipping the final clamp.
                    if (data < 0x20) {
                        cursorRow = 0;
                        HandleKeyCode(data);
                        return;
                    }
                    commandCode = (data & 0x7F) - 0x20;
                    cursorRow = 8;
                    return;

                case 8: { // column
                    if (data < 0x20) {
                        cursorRow = 0;
                        HandleKeyCode(data);
                        return;
                    }
                    // leftOffset is added to the column but not to the row. With leftOffset 0,
                    // bytes 0x21 and 0x30 give row 1, column 16, and so cursor cell LOGICALXMAX +
                    // 16.
                    int column = (data & 0x7F) - 0x20 + leftOffset;
                    if (commandCode < 0 || column < 0 || commandCode > host.screen.logicalYLast || column > host.screen.logicalXSize)
                        host.status.setInvalidCommand();
                    else {
                        // SendNewLines gets the old and new line before cursorLine changes.
                        // wrapPending is cleared even when the address was rejected.
                        if (cursorLine != commandCode)
                            SendNewLines(cursorLine, commandCode);
                        cursorLine = commandCode;
                        columnPosition = column;
                        cursorPosition = cursorLine * Screen.LOGICALXMAX + columnPosition;
                    }
                    wrapPending = false;
                    cursorRow = 0;
                    break;
                }

                case 6:
                    if (data == 0x1B) {
                        cursorRow = 1;  // ESC
                        return;
                    }
                    // State 6 takes the next byte as a display attribute, except in VIP mode 2,
                    // where the byte is consumed without effect.
                    if (getVipMode() != 2)
                        SetDisplayAttribute(data);
                    cursorRow = 0;
                    break;

                case 2:  // inside command sequence
                    // Parameters are collected exactly as in the line-edit parser above: decimal
                    // in commandCode and base 16 per slot in codeList.
                    if ((data >= 0x30 && data <= 0x3A) || (data >= 0x3C && data <= 0x3F)) { // 0-9 : < = > ?
                        if (codeCount == 1)
                            commandCode = commandCode * 10 + data - 0x30;
                        if (codeCount <= codeList.Length) {
                            j = codeCount - 1;
                            if (codeList[j] == -1)
                                codeList[j] = 0;
                            codeList[j] = codeList[j] * 16 + data - 0x30;
                        }
                        return;
                    }
                    switch (data) {
                        case 0x3B: // ;  separates parameters
                            codeCount++;
                            return;

                        case 0x1B:
                            cursorRow = 1;  // ESC inside command sequence
                            return;

                        case 0x40: // @
                            if (localEditMode)
                                InsertBlank();
                            break;

                        case 0x41: // A
                            if (localEditMode)
                                PageUp();
                            break;

                        case 0x42: // B
                            if (localEditMode)
                                PageDown();
                            break;

                        // Outside local edit, ProcessCursorCommand runs with state 0. If it sets
                        // another state, the return keeps that state.
                        case 0x43: // C
                            if (localEditMode)
                                HandleLineFeed();
                            else {
                                cursorRow = 0;
                                ProcessCursorCommand();
                                if (cursorRow != 0)
                                    return;
                            }
                            break;

                        case 0x44: // D
                            if (localEditMode)
                                MoveCursorLeft();
                            break;

                        case 0x48: // H
                            CarriageReturn();
                            break;

                        case 0x49: // I
                            setInsertMode(!isInsertMode());
                            break;

                        case 0x4A: // J
                            RunCodesMode();
                            break;

                        case 0x4B: // K
                            RunCodesNonVip();
                            break;

                        case 0x4C: // L
                            InsertLine2();
                            break;

                        case 0x4D: // M
                            DeleteLine();
                            break;

                        case 0x4E: // N
                            RunVipModeTwoCodes();
                            break;

                        case 0x50: // P
                            // In VIP mode 2, a cell whose screenAttributes lack bit 0x4000 raises
                            // status error 849 instead of deleting a character.
                            if (getVipMode() == 2 && (screenAttributes[cursorPosition] & 0x4000) == 0)
                                host.status.setError(849, true);
                            else
                                DeleteCharacter();
                            break;

                        case 0x57: // W  keyboard unlock
                            // Keyboard unlock and lock take effect only with a first parameter of
                            // 0, and only in local edit or when the com layer does not know the
                            // turn.
                            if (commandCode == 0) {
                                if (localEditMode || !host.com.isTurnKnown()) {
                                    setKeybLocked(false);
                                }
                            }
                            break;

                        case 0x58: // X  keyboard lock
                            if (commandCode == 0) {
                                if (localEditMode || !host.com.isTurnKnown()) {
                                    setKeybLocked(true);
                                    awaitingReply = false;
                                }
                            }
                            break;

                        case 0x5A: // Z
                            TabBackward(true);
                            break;

                        case 0x63: // c
                            // The last slot must equal 15. Because slots build in base 16, that
                            // comes from a lone '?' (0x3F - 0x30), while "15" gives 0x15 = 21.
                            if (codeCount <= codeList.Length && codeList[codeCount - 1] == 15)
                                deferredReset = true;
                            break;

                        case 0x67: // g
                            ClearTabStop();
                            break;

                        case 0x68: // h
                            ProcessFunctionKeys();
                            break;

                        case 0x6C: // l
                            ProcessPendingInput();
                            break;

                        case 0x6D: // m
                            ParseAttrCodes();
                            break;

                        case 0x6E: // n
                            ArmPendingSwitch();
                            break;

                        case 0x6F: // o
                            QueueAttrCode();
                            break;

                        case 0x70: // p
                            ExecutePrintCommand();
                            break;

                        case 0x71: // q
                            ApplyModeParameter(commandCode);
                            break;

                        case 0x72: // r
                            UpdateCursorSuppress();
                            break;

                        case 0x73: // s
                            host.status.setInvalidCommand();
                            break;

                        case 0x74: // t
                            // t is accepted and ignored.
                            break;

                        case 0x76: // v
                            ToggleScreenState();
                            cursorRow = 0;
                            return;

                        case 0x78: // x
                            // Parameters 124 to 199 set a screen height of commandCode - 100, so
                            // 124 gives 24. 997 reinitializes, and other values go to
                            // ApplyExtendedCommand.
                            if (commandCode >= 124 && commandCode <= 199)
                                SetScreenHeight(commandCode - 100);
                            else if (commandCode == 997)
                                Initialize();
                            else
                                ApplyExtendedCommand(commandCode);
                            // If a handler left a state other than 2, that state is kept and the
                            // clamp is skipped.
                            if (cursorRow != 2)
                                return;
                            break;
                    }
                    cursorRow = 0;
                    break;

                case 5:
                    // State 5 adds each byte, including the closing CR, to collectedData, and the
                    // CR returns to state 0.
                    if (data == 0x0D) // CR
                        cursorRow = 0;
                    collectedData = collectedData + data;
                    break;

                case 3:
                    cursorRow = 0;
                    if (data == 0x1B) {
                        cursorRow = 1;  // ESC
                        return;
                    }
                    // Outside printing, a converted value above 15 is handled as an ordinary key
                    // code. Values 0 to 15 wait for the second byte in state 12.
                    data = dsa156Ecma(data);
                    if (data > 15) {
                        if (!HandleKeyCode(data))
                            return;
                    } else {
                        commandCode = data;
                        cursorRow = 12;
                        return;
                    }
                    break;

                case 12:
                    cursorRow = 0;
                    if (data == 0x1B) {
                        cursorRow = 1;  // ESC
                        return;
                    }
                    // The second byte is combined with the stored prefix and then handled as an
                    // ordinary key code.
                    data = dsa156EcmaD(data, commandCode);
                    if (!HandleKeyCode(data))
                        return;
                    break;

                default:
                    // Any other state is passed to ProcessCommandByte, which can consume the byte.
                    if (ProcessCommandByte(data))
                        return;
                    break;
            }

            // A negative cursor is moved to cell 0.
            if (cursorPosition < 0)
                SetCursor(0);
            if (cursorPosition > cursorLimit) {
                // Past cursorLimit with the keyboard locked or outside local edit, only cursorLine
                // and columnPosition change. The line goes to logicalYLast and the column to
                // cursorPosition % LOGICALXMAX.
                if (isKeybLocked() || !localEditMode) {
                    cursorLine = host.screen.logicalYLast;
                    columnPosition = cursorPosition % Screen.LOGICALXMAX;
                }
                else if (getVipMode() == 2)
                    SetCursor(cursorLimit);
                else if (isRollMode())
                    ScrollUp();
                else
                    SetCursor(cursorLimit);
            }

            // Every byte that reaches here refreshes the status and ends with
            // CompleteOutput(false), unlike the send path for ESC i, which passes true.
            UpdateErrorStatus();
            CompleteOutput(false);
        }
    }
}
