/*
 * Feeds each host byte through the VT emulator's escape-sequence parser, a state machine keyed on
 * parseState. State 0 sends text and control bytes to ProcessChar, and state 1 sends the byte
 * after an escape to ProcessInputChar. The other states collect CSI parameters, charset
 * designations, strings, cursor addresses and the last byte of multi-byte sequences, then call the
 * matching handler and usually drop back to state 0. Numbers and designations live in fields
 * shared with the handlers: csiParams and paramCount for parameters, charTemp and charMarkers
 * indexed by bufferTop for charsets, and several prefix flags.
 */
using Android.Content;
using Android.Util;

namespace no.gallavo.glink.Emulation2
{
    // Emulator module

    #region VtEmulator for VT100 emulator

    public partial class VtEmulator : Emulator
    {
        /// <summary>
        /// Each call handles one byte, and parser state carries over between calls in these fields,
        /// so a sequence split across host reads continues where it stopped.
        /// </summary>
        internal override void ProcessInputByte(int c)
        {
            // While host printing is on, every byte goes to ProcessEscapeChar and neither the
            // cancel check nor the parser below sees it, so parseState and charsetSelect2 keep
            // their values until printing ends.
            if (printFromHost)
            {
                ProcessEscapeChar(c);
                return;
            }
            // Byte 24 (CAN) abandons any sequence in progress by returning to state 0, and sets
            // charsetSelect2 to 0, which arms the pattern counter below; the CAN byte itself is
            // not counted.
            if (c == 24)
            {
                charsetSelect2 = 0;
                parseState = 0;
                return;
            }
            // charsetSelect2 counts positions in a byte pattern after CAN, with -1 meaning not
            // matching. Positions 1, 2, 3, 16 and 17 must hold fixed bytes, any byte is accepted
            // elsewhere, and a mismatch drops it to -1. The byte is not consumed here and still
            // goes through the parseState switch.
            if (charsetSelect2 >= 0)
            {
                charsetSelect2++;
                switch (charsetSelect2)
                {
                    case 1:
                        if (c != 66)
                            charsetSelect2 = -1;
                        break;
                    case 2:
                    case 3:
                        if (c != 48)
                            charsetSelect2 = -1;
                        break;
                    case 16:
                        if (c != 13)
                            charsetSelect2 = -1;
                        break;
                    // At position 17 a 0 byte steps the counter back to 16, so a run of NULs is
                    // skipped and the next byte is tested at 17 again; 10 or 138 completes the
                    // pattern.
                    case 17:
                        if (c == 0)
                            charsetSelect2--;
                        else if (c != 10 && c != 138)
                            charsetSelect2 = -1;
                        break;
                }
                // Reaching 17 ends the pattern, so the counter is back at -1 after a full match as
                // well as after a mismatch, and positions past 17 never occur.
                if (charsetSelect2 == 17)
                    charsetSelect2 = -1;
            }

            switch (parseState)
            {
                // Normal state: text and control characters.
                case 0:
                    ProcessChar(c);
                    break;

                // The byte after an escape.
                case 1:
                    ProcessInputChar(c);
                    break;

                // String collection: bytes from 32 up are stored in inputBuffer with cursorRow as
                // the write index, and storing stops one slot before the end, so an over-long
                // string is cut short. ESC moves to state 8 to look for a terminator, 156 ends the
                // string through ProcessCommand, 24 or 26 abandon it, and other control bytes are
                // dropped.
                case 7:
                    if (c == 27)
                        parseState = 8;
                    else if (c == 156)
                        ProcessCommand();
                    else if (c == 24 || c == 26)
                        parseState = 0;
                    else if (c >= 32 && cursorRow < inputBuffer.Length - 1)
                        inputBuffer[cursorRow++] = c;
                    break;

                // After an ESC inside a string: 92 completes it with ProcessCommand, a further ESC
                // keeps waiting, and any other byte is taken as the start of a new escape sequence
                // without ProcessCommand running.
                case 8:
                    if (c == 27)
                        parseState = 8;
                    else if (c == 92)
                        ProcessCommand();
                    else
                        ProcessInputChar(c);
                    break;

                // Charset designation after its first intermediate: NUL and DEL are ignored, ESC
                // restarts escape parsing, another intermediate (32-47) moves to state 13 with its
                // low four bits in csiParams[0], and a final byte (48-126) completes the
                // designation for slot bufferTop.
                case 11:
                    if (c == 0 || c == 127)
                    {
                        // ignored
                    }
                    else if (c == 27)
                    {
                        parseState = 1;
                    }
                    else if (c >= 32 && c <= 47)
                    {
                        parseState = 13;
                        csiParams[0] = c & 15;
                    }
                    else if (c >= 48 && c <= 126)
                    {
                        parseState = 0;
                        // The raw final byte is kept in charTemp before c is reduced to a marker
                        // below.
                        charTemp[bufferTop] = (char)c;
                        // The final byte is reduced to one of the markers 48, 60 or 62, or 66 for
                        // the rest. Examples: 49 becomes 66 and 50 becomes 48; 68 becomes 60
                        // except in slot 0, where it is dropped; 65 becomes 60 only with host8bit
                        // set and a slot other than 0, otherwise 66.
                        if (c == 49)
                            c = 66;
                        if (c == 50)
                            c = 48;
                        // Without host8bit, or when c is already 66, TryMapEscapeCode is tried,
                        // and a true result forces 66.
                        if (!host.config.emu.host8bit || c == 66)
                        {
                            if (TryMapEscapeCode(c))
                                c = 66;
                        }
                        // Returning here leaves charMarkers[0] as it was and skips ParseModeFlags;
                        // parseState is already 0.
                        if (c == 68 && bufferTop == 0)
                            return;
                        if (c == 68)
                            c = 60;
                        if (c == 65)
                        {
                            if (host.config.emu.host8bit)
                            {
                                if (bufferTop != 0)
                                    c = 60;
                            }
                            else
                            {
                                c = 66;
                            }
                        }
                        // Anything other than 48, 60 or 62 falls back to 66, so this state only
                        // ever stores one of those four markers.
                        if (c != 48 && c != 60 && c != 62)
                            c = 66;
                        charMarkers[bufferTop] = (char)c;
                        ParseModeFlags();
                    }
                    else if (c == 155)
                    {
                        // An 8-bit CSI in the middle of a designation starts a control sequence
                        // instead.
                        BeginCsi();
                    }
                    break;

                // Further intermediates of a designation: each one shifts csiParams[0] left by
                // four bits and adds its own low four bits, so intermediates 37 then 35 give 5 *
                // 16 + 3 = 83.
                case 13:
                    if (c == 0 || c == 127)
                    {
                        // ignored
                    }
                    else if (c == 27)
                    {
                        parseState = 1;
                    }
                    else if (c >= 32 && c <= 47)
                    {
                        csiParams[0] = (c & 15) + csiParams[0] * 16;
                    }
                    else if (c >= 48 && c <= 126)
                    {
                        parseState = 0;
                        // A single intermediate 37 leaves csiParams[0] at 37 & 15 = 5, so finals
                        // 54 and 53 after it pick these two branches, which call ParseEscapeFlags
                        // rather than ParseModeFlags.
                        if (c == 54 && csiParams[0] == 5)
                        {
                            charTemp[bufferTop] = '#';
                            TryMapEscapeCode(0);
                            charMarkers[bufferTop] = 'B';
                            ParseEscapeFlags();
                        }
                        else if (c == 53 && csiParams[0] == 5)
                        {
                            charTemp[bufferTop] = '%';
                            charMarkers[bufferTop] = '<';
                            ParseEscapeFlags();
                        }
                        else
                        {
                            // Other finals are packed on top as csiParams[0] * 256 + c and
                            // compared with the fixed codes below; a code matching neither sets no
                            // marker, though parseState is already back to 0.
                            csiParams[0] = (c & 255) + csiParams[0] * 256;
                            if (csiParams[0] == 1333)
                            {
                                charTemp[bufferTop] = '%';
                                charMarkers[bufferTop] = '<';
                                ParseEscapeFlags();
                            }
                            if (csiParams[0] == 43591)
                            {
                                charMarkers[bufferTop] = '+';
                                ParseModeFlags();
                            }
                        }
                    }
                    else if (c == 155)
                    {
                        BeginCsi();
                    }
                    break;

                // CSI parameters and final byte. Bytes 48-58 and 60-62 are added as decimal
                // digits, c - 48 each, to csiParams[paramCount - 1], so paramCount must be at
                // least 1 in this state; 49 then 50 builds 1 * 10 + 2 = 12.
                case 2:
                    if (c >= 48 && c <= 58 || c >= 60 && c <= 62)
                    {
                        // Under cursorKeysApp a 61 is not a digit; it only sets escapeSeqPending,
                        // which later selects the other handlers for the p and w finals.
                        if (cursorKeysApp && c == 61)
                            escapeSeqPending = true;
                        else
                            csiParams[paramCount - 1] = csiParams[paramCount - 1] * 10 + c - 48;
                        return;
                    }
                    // Control bytes are carried out at once by ProcessChar, and the sequence then
                    // continues in the same state.
                    if (c >= 0 && c <= 31)
                    {
                        ProcessChar(c);
                        return;
                    }
                    switch ((char)c)
                    {
                        // A separator opens the next parameter; paramCount stops at 12, so digits
                        // of any further parameters keep adding to the twelfth.
                        case ';':
                            if (paramCount < 12)
                                paramCount++;
                            return;
                        // These prefix bytes only set flags and keep collecting; the flags gate
                        // the v, W, ~ and } finals below.
                        case '"':
                            concealOn = true;
                            return;
                        case '?':
                            canRespond = true;
                            return;
                        case '\'':
                            cursorKeysAppMode = true;
                            return;
                        // These intermediates switch to a state that reads one more byte as the
                        // real final and acts on it there.
                        case '!':
                            parseState = 15;
                            return;
                        case '$':
                            parseState = 16;
                            return;
                        case '-':
                            parseState = 33;
                            return;
                        case ' ':
                            parseState = 29;
                            return;
                        case '&':
                            parseState = 6;
                            return;
                        case '*':
                            parseState = 17;
                            return;
                        case '@':
                            InsertLines();
                            break;
                        // Relative moves clear pending attributes and repeat the single-step move
                        // csiParams[0] times, so a parameter of 0 leaves the cursor in place.
                        case 'A':
                            ResetPendingAttributes();
                            for (int i = 0; i < csiParams[0]; i++)
                                MoveCursorUp();
                            break;
                        case 'B':
                            ResetPendingAttributes();
                            for (int i = 0; i < csiParams[0]; i++)
                                MoveCursorDown();
                            break;
                        case 'C':
                            ResetPendingAttributes();
                            for (int i = 0; i < csiParams[0]; i++)
                                MoveCursorRight();
                            break;
                        case 'D':
                            ResetPendingAttributes();
                            for (int i = 0; i < csiParams[0]; i++)
                                MoveCursorLeft();
                            break;
                        // Moves down and to column 0 only when the whole count fits: with
                        // logicalYLast 23, row 22 and a count of 3 gives 25, so the cursor stays
                        // put instead of stopping at the last row.
                        case 'E':
                            if (cursorTopMargin + csiParams[0] <= host.screen.logicalYLast)
                            {
                                cursorTopMargin += csiParams[0];
                                cursorLeftMargin = 0;
                            }
                            break;
                        // Moves up with the same all-or-nothing check against row 0.
                        case 'F':
                            if (cursorTopMargin - csiParams[0] >= 0)
                            {
                                cursorTopMargin -= csiParams[0];
                                cursorLeftMargin = 0;
                            }
                            break;
                        case 'G':
                            SetCursorColumn();
                            break;
                        case 'H':
                            SetCursorPosition();
                            break;
                        case 'I':
                            TabForwardCount();
                            break;
                        case 'J':
                            ClearDisplay();
                            break;
                        case 'K':
                            ScrollbackAndErase(false);
                            break;
                        case 'L':
                            ScrollLines();
                            break;
                        case 'M':
                            ScrollLinesFromCursor();
                            break;
                        case 'O':
                            EraseToLineEnd();
                            break;
                        case 'P':
                            DeleteLines();
                            break;
                        case 'S':
                            ScrollDownLine();
                            break;
                        case 'T':
                            ScrollUpLine();
                            break;
                        case 'U':
                            PageScrollDown();
                            break;
                        case 'V':
                            PageScrollUp();
                            break;
                        case 'W':
                            // Acts only after the ? prefix and with a parameter of 5.
                            if (canRespond && csiParams[0] == 5)
                                ResetTabStops();
                            break;
                        case 'X':
                            CursorForwardTab();
                            break;
                        case 'Z':
                            ResetPendingAttributes();
                            for (int i = 0; i < csiParams[0]; i++)
                                CursorBackwardTab();
                            break;
                        case '`':
                            SetCursorColumn();
                            break;
                        case 'a':
                            ResetPendingAttributes();
                            for (int i = 0; i < csiParams[0]; i++)
                                MoveCursorRight();
                            break;
                        case 'b':
                            RepeatLastCharacter();
                            break;
                        case 'c':
                            SendDeviceAttributes();
                            break;
                        case 'd':
                            SetCursorRow();
                            break;
                        case 'e':
                            ResetPendingAttributes();
                            for (int i = 0; i < csiParams[0]; i++)
                                MoveCursorDown();
                            break;
                        case 'f':
                            SetCursorPosition();
                            break;
                        case 'g':
                            ClearTabStop();
                            break;
                        case 'h':
                            EnableMode();
                            break;
                        case 'i':
                            HandlePrintCommand();
                            break;
                        case 'j':
                            ResetPendingAttributes();
                            for (int i = 0; i < csiParams[0]; i++)
                                MoveCursorLeft();
                            break;
                        case 'k':
                            ResetPendingAttributes();
                            for (int i = 0; i < csiParams[0]; i++)
                                MoveCursorUp();
                            break;
                        case 'l':
                            DisableMode();
                            break;
                        case 'm':
                            ProcessAttributeChanges();
                            break;
                        case 'n':
                            ProcessCsiCommand();
                            break;
                        case 'p':
                            // With the = prefix under cursorKeysApp this inserts characters;
                            // otherwise the sequence goes to ParseDecPrivateCode.
                            if (cursorKeysApp && escapeSeqPending)
                                InsertCharacters();
                            else
                                ParseDecPrivateCode();
                            break;
                        case 'q':
                            SetModes();
                            break;
                        case 'r':
                            SetScrollRegion();
                            break;
                        case 's':
                            SaveCursor();
                            break;
                        case 't':
                            // PrepareBuffers runs for parameters up to 48, and only 24, 25, 36,
                            // 48, 72 and 144 change PageRows; so 72 sets PageRows without
                            // PrepareBuffers, and 30 only runs PrepareBuffers. The resize and the
                            // restore of CurrentPage happen only when PageRows is at most
                            // CommandCode.
                            if (csiParams[0] <= 48)
                                PrepareBuffers();
                            switch (csiParams[0])
                            {
                                case 24:
                                case 25:
                                case 36:
                                case 48:
                                case 72:
                                case 144:
                                    PageRows = csiParams[0];
                                    break;
                            }
                            if (PageRows <= CommandCode)
                            {
                                SetScreenSize(PageRows, false);
                                RestorePage(CurrentPage);
                            }
                            // A scroll region that reaches past the new page length is reset to
                            // the whole screen.
                            if (scrollBottom > PageRows)
                            {
                                scrollTop = 0;
                                scrollBottom = host.screen.logicalYLast;
                            }
                            break;
                        case 'v':
                            // Reports the screen size only after the double-quote prefix.
                            if (concealOn)
                                ReportScreenSize();
                            break;
                        case 'w':
                            if (cursorKeysApp && escapeSeqPending)
                                SendDeviceAttributes2();
                            break;
                        case 'x':
                            // Parameter ranges: 0 and 1 send serial settings 2 and 3; 124-199 and
                            // 1024-1999 set the size to the parameter less 100 or 1000, so 132
                            // gives 32 and 1080 gives 80; 997 has its own request; anything else
                            // goes to ProcessExtendedParameter.
                            if (csiParams[0] == 0 || csiParams[0] == 1)
                                SendSerialConfig(csiParams[0] + 2);
                            else if (csiParams[0] >= 124 && csiParams[0] <= 199)
                                SetScreenSize(csiParams[0] - 100, true);
                            else if (csiParams[0] == 997)
                                HandleExtendedRequest();
                            else if (csiParams[0] >= 1024 && csiParams[0] <= 1999)
                                SetScreenSize(csiParams[0] - 1000, true);
                            else
                                ProcessExtendedParameter(csiParams[0]);
                            break;
                        case 'y':
                            break;
                        case '~':
                            // The ~ and } finals act only after the apostrophe prefix.
                            if (cursorKeysAppMode)
                                ScrollLinesDown();
                            break;
                        case '}':
                            if (cursorKeysAppMode)
                                ScrollLinesUp();
                            break;
                    }
                    // Every final repaints all lines, then the parser returns to state 0 unless
                    // the handler chose state 22, and lastCharacter is cleared.
                    host.screen.updateAllLines();
                    if (parseState != 22)
                        parseState = 0;
                    lastCharacter = 0;
                    break;

                // Byte 56 fills every visible cell with character 69 in the configured screen
                // colour, row by row, through the shared charBuffer2 and attrBuffer.
                case 9:
                    if (c == 56)
                    {
                        for (int i = 0; i <= host.screen.logicalXLast; i++)
                            charBuffer2[i] = 69;
                        for (int i = 0; i <= host.screen.logicalXLast; i++)
                            attrBuffer[i] = (short)host.config.screen.scrColor;
                        for (int i = 0; i <= host.screen.logicalYLast; i++)
                        {
                            host.screen.moveCharsToScreen(charBuffer2, 0, i, 0, host.screen.logicalXSize);
                            host.screen.moveAttsToScreen(attrBuffer, 0, i, 0, host.screen.logicalXSize);
                        }
                    }
                    else if (c >= 51 && c <= 54 && !originMode)
                    {
                        // Bytes 51-54 set the line attribute of the cursor row and are ignored in
                        // origin mode: the row's attributes are read, bits outside AttrKeepMask
                        // are cleared and lineAttr is ORed in, so 53, whose lineAttr is 0, only
                        // clears them, while 52 and 54 share one value.
                        int lineAttr = 16896;
                        switch (c)
                        {
                            case 51:
                                lineAttr = 17152;
                                break;
                            case 52:
                                lineAttr = 16896;
                                break;
                            case 53:
                                lineAttr = 0;
                                break;
                            case 54:
                                lineAttr = 16896;
                                break;
                        }
                        host.screen.moveAttsFromScreen(cursorTopMargin, 0, attrBuffer, host.screen.logicalXSize);
                        for (int i = 0; i <= host.screen.logicalXLast; i++)
                            attrBuffer[i] = (short)(attrBuffer[i] & AttrKeepMask | lineAttr);
                        host.screen.moveAttsToScreen(attrBuffer, 0, cursorTopMargin, 0, host.screen.logicalXSize);
                    }
                    // Any other byte is dropped, and this state always ends here.
                    parseState = 0;
                    break;

                // Message text up to a 13 byte: 127 is skipped, and every other byte, control
                // bytes included, is appended to pendingMessage.
                case 5:
                    if (c == 13)
                        parseState = 0;
                    else if (c != 127)
                        pendingMessage += c;
                    break;

                // One character from the set whose marker is charMarkers[2]. State 0 is restored
                // first, so later bytes are handled normally; controls and bytes above 127 go to
                // ProcessChar instead.
                case 3:
                    parseState = 0;
                    if (c < 32 || c > 127)
                    {
                        ProcessChar(c);
                        return;
                    }
                    // With cursorKeysApp the byte is raised by 128 and printed as it is, without
                    // mapping.
                    if (cursorKeysApp)
                    {
                        c += 128;
                        PrintCharacter(c);
                        return;
                    }
                    // Marker '<' maps the byte with its top bit set; marker '0' takes bytes 96-126
                    // from graphicsTableHigh, so 113 uses index 17; any other case is mapped into
                    // up to four characters, each printed in turn.
                    if (charMarkers[2] == '<')
                    {
                        c = MapCharacter(c | 128);
                    }
                    else if (charMarkers[2] == '0' && c >= 96 && c <= 126)
                    {
                        c = ToDisplayChar(graphicsTableHigh[c - 96]);
                    }
                    else
                    {
                        short[] mapped = new short[4];
                        int count = MapCharacter(c, mapped, 0, true);
                        for (int i = 0; i < count; i++)
                            PrintCharacter(mapped[i]);
                        break;
                    }
                    PrintCharacter(c);
                    break;

                // Same as state 3 for the set marked in charMarkers[3], without the cursorKeysApp
                // shortcut.
                case 4:
                    parseState = 0;
                    if (c < 32 || c > 127)
                    {
                        ProcessChar(c);
                        return;
                    }
                    if (charMarkers[3] == '<')
                    {
                        c = MapCharacter(c | 128);
                    }
                    else if (charMarkers[3] == '0' && c >= 96 && c <= 126)
                    {
                        c = ToDisplayChar(graphicsTableHigh[c - 96]);
                    }
                    else
                    {
                        short[] mapped = new short[4];
                        int count = MapCharacter(c, mapped, 0, true);
                        for (int i = 0; i < count; i++)
                            PrintCharacter(mapped[i]);
                        break;
                    }
                    PrintCharacter(c);
                    break;

                // Direct cursor address in two bytes, each taken as (c & 127) - 32: the first is
                // the row, held in cursorColumn, the second is the column. ESC in either byte
                // drops the address and starts a new escape.
                case 23:
                    if (c == 27)
                    {
                        parseState = 1;
                        return;
                    }
                    cursorColumn = (c & 127) - 32;
                    parseState = 24;
                    return;

                case 24:
                    if (c == 27)
                    {
                        parseState = 1;
                        return;
                    }
                    int column = (c & 127) - 32;
                    // Both values are checked against the logical screen size before the cursor
                    // moves: 33 then 42 sets row 1, column 10, while a byte below 32 gives a
                    // negative value and leaves the cursor where it was.
                    if (cursorColumn >= 0 && cursorColumn < host.screen.logicalYSize && column >= 0 && column < host.screen.logicalXSize)
                    {
                        cursorLeftMargin = column;
                        cursorTopMargin = cursorColumn;
                    }
                    parseState = 0;
                    break;

                // The byte after the ! intermediate; only 112 does anything, a reset.
                case 15:
                    parseState = 0;
                    if (c == 112)
                        ResetEmulator(true);
                    break;

                // The byte after the $ intermediate picks one of the rectangle, status-line and
                // report handlers; unlisted bytes are dropped.
                case 16:
                    parseState = 0;
                    if (c == 125)
                        ToggleScreenRegion();
                    else if (c == 126)
                        UpdateStatusLine();
                    else if (c == 124)
                        SendStatusReport();
                    else if (c == 112)
                        ReportMode();
                    else if (c == 114)
                        ChangeRectAttributes(false);
                    else if (c == 116)
                        ChangeRectAttributes(true);
                    else if (c == 117)
                        HandleDeviceReport();
                    else if (c == 118)
                        HandleCopyRect();
                    else if (c == 119)
                        HandleTabStopRequest();
                    else if (c == 120)
                        FillRectangle();
                    else if (c == 122)
                        EraseRectangle();
                    else if (c == 123)
                        ApplyLineAttributes();
                    break;

                // The byte after a space intermediate picks a line-start, page-offset or cursor
                // and screen style handler.
                case 29:
                    parseState = 0;
                    if (c == 64)
                        RunAtLineStart();
                    else if (c == 65)
                        RunAtLineStartWrapped();
                    else if (c == 80)
                        SetPageOffset();
                    else if (c == 82)
                        DecreasePageOffset();
                    else if (c == 81)
                        IncreasePageOffset();
                    else if (c == 113)
                        ApplyCursorStyle();
                    else if (c == 114)
                        SaveCursorStyle();
                    else if (c == 116)
                        SetScreenMode();
                    else if (c == 117)
                        SaveCursorMode();
                    break;

                // 70 turns 8-bit controls off; 71 turns them on unless isVt52Mode is set.
                case 20:
                    parseState = 0;
                    switch (c)
                    {
                        case 70:
                            eightBitControls = false;
                            break;
                        case 71:
                            if (!isVt52Mode)
                                eightBitControls = true;
                            break;
                    }
                    break;

                // One character, translated through escapeCodeMap when it is 32-63 (40 uses index
                // 8); other bytes pass unchanged. A CSI handler in state 2 can leave this state
                // set.
                case 22:
                    parseState = 0;
                    if (c >= 32 && c < 64)
                        c = ToDisplayChar(escapeCodeMap[c - 32]);
                    ProcessChar(c);
                    break;

                // After the & intermediate only 117 answers, with a device status report.
                case 6:
                    parseState = 0;
                    if (c == 117)
                        SendDeviceStatus();
                    break;

                // After the * intermediate: 124 sets the screen size to the parameter when it is
                // 24-98, while 120 and 121 run without a parameter check.
                case 17:
                    parseState = 0;
                    if (c == 124)
                    {
                        if (csiParams[0] >= 24 && csiParams[0] < 99)
                            SetScreenSize(csiParams[0], true);
                    }
                    else if (c == 120)
                    {
                        SetWrapMode();
                    }
                    else if (c == 121)
                    {
                        EraseRegion();
                    }
                    break;

                // After the - intermediate: 112 sets the left margin and 113 the top margin.
                case 33:
                    parseState = 0;
                    if (c == 112)
                        SetLeftMargin();
                    else if (c == 113)
                        SetTopMargin();
                    break;
            }
        }
    }

    #endregion
}
