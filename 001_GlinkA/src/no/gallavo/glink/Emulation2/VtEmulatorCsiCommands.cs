/*
 * Answers host queries and edits the cursor row for the VT emulator, working on fields shared
 * across the partial class. ProcessCsiCommand and SendDeviceAttributes pick a reply by
 * csiParams[0] (and by mode flags or configuration) and write it through host.com, flushing at the
 * end. The cursor methods treat cursorTopMargin as the row and cursorLeftMargin as the column,
 * bounded by scrollTop, scrollBottom, OffsetX, rightMargin and the screen's logical size;
 * OriginMode makes positions relative to the scroll region and OffsetX. The edit methods copy the
 * cursor row into charBuffer2 and attrBuffer, shift the cells between the cursor and rightMargin,
 * and write the row back. Every method that reads csiParams expects it to hold the current
 * command's parameters before the call.
 */
using System;
using System.Collections.Generic;
using no.gallavo.glink;
using Glink.Internal;

namespace no.gallavo.glink.Emulation2
{
    public partial class VtEmulator : Emulator
    {
        /// <summary>
        /// Dispatches on csiParams[0] to build a reply; parameters with no case send nothing but
        /// still reach the flush at the end.
        /// </summary>
        void ProcessCsiCommand()
        {
            String xString = "", yString = "";
            switch (csiParams[0])
            {
                // This reply is sent even when canRespond is false, unlike most cases below.
                case 5: // Device status report
                    SendEscapeSequence();
                    host.com.comBSend(48 /* 0 */);
                    host.com.comBSend(110 /* n */);
                    break;
                case 50:
                case 53:
                case 55:
                    if (canRespond)
                    {
                        SendEscapeSequence();
                        SendReply(StringTable.GetString2(60126));
                    }
                    break;
                case 56:
                case 57:
                    if (canRespond)
                    {
                        SendEscapeSequence();
                        SendReply(StringTable.GetString2(60135));
                    }
                    break;
                case 6: // DSR cursor position report
                    // Row and column are reported 1-based. A column at or past logicalXSize is
                    // reported unchanged rather than plus one, so with 80 columns a cursor at
                    // column 80 reports 80, not 81.
                    xString = String.Empty + (cursorTopMargin + 1);
                    if (cursorLeftMargin >= host.screen.logicalXSize)
                        yString = String.Empty + cursorLeftMargin;
                    else
                        yString = String.Empty + (cursorLeftMargin + 1);

                    SendEscapeSequence();

                    String st = xString + ';' + yString;

                    // The page number is never below 1 and is appended only when canRespond is
                    // set. For example, row 0, column 4 and page 0 give "1;5;1R", or "1;5R"
                    // without canRespond.
                    int pageNum = CurrentPage;
                    if (pageNum <= 0)
                        pageNum = 1;
                    if (canRespond)
                        st = st + ';' + pageNum;

                    SendReply(st + 'R');
                    break;
                case 15: // Printer status report
                    if (canRespond)
                    {
                        // These bytes are written one at a time, so the eightBitControls
                        // conversion in SendString is not applied to them.
                        host.com.comBSend(27 /* ESC */);
                        host.com.comBSend(91 /* [ */);
                        host.com.comBSend(63 /* ? */);
                        host.com.comBSend(49 /* 1 */);
                        // A negative vtPrintNum sends '3'; otherwise firstPass chooses between '0'
                        // and '1'.
                        if (host.config.emu.vtPrintNum < 0)
                            host.com.comBSend(51 /* 3 */);
                        else if (firstPass)
                            host.com.comBSend(48 /* 0 */);
                        else
                            host.com.comBSend(49 /* 1 */);
                        host.com.comBSend(110 /* n */);
                    }
                    break;
                case 25:
                    if (canRespond)
                    {
                        host.com.comBSend(27 /* ESC */);
                        host.com.comBSend(91 /* [ */);
                        host.com.comBSend(63 /* ? */);
                        host.com.comBSend(50 /* 2 */);
                        host.com.comBSend(48 /* 0 */);
                        host.com.comBSend(110 /* n */);
                    }
                    break;
                case 26: // Keyboard language report
                    if (canRespond)
                    {
                        SendEscapeSequence();

                        // A keyboard name such as "xx-YY" splits into language "xx" and country
                        // "YY"; a name with no '-' leaves the country empty.
                        String[] langC = host.screen.keyboardLang().Split('-');
                        String deviceLang = langC[0];
                        String deviceCountry;
                        if (langC.Length > 1)
                            deviceCountry = langC[1];
                        else
                            deviceCountry = string.Empty;

                        // Stays 1 when the language is not found in the table.
                        int vt100KeyboardType = 1;
                        if (deviceLang != null)
                        {
                            // The language table is built once, on first use, and cached in
                            // keyboardLayoutIds for later reports.
                            if (keyboardLayoutIds == null)
                            {
                                // The position k of each string id in this array is the index that
                                // the switch below cases on, so reordering the ids changes which
                                // keyboard type each language reports.
                                int[] langIds = { 26370, 59990, 59995, 60000, 60005, 60010, 60015, 60020, 60025, 60030,
                                                  60035, 60040, 60045, 60050, 60055, 60060, 60065, 60070, 60075, 60080 };
                                Dictionary<string, int> layouts = new Dictionary<string, int>(20);
                                for (int k = 0; k < langIds.Length; k++)
                                    layouts.Add(StringTable.GetString2(langIds[k]), k);
                                keyboardLayoutIds = layouts;
                            }

                            int langIndex;
                            if (keyboardLayoutIds.TryGetValue(deviceLang, out langIndex))
                            {
                                // Some languages map to one fixed type; others also compare the
                                // country part against further table strings and fall back to a
                                // default for that language.
                                switch (langIndex)
                                {
                                    case 0:
                                        if (deviceCountry.Equals(StringTable.GetString2(60085)))
                                            vt100KeyboardType = 2;
                                        else if (deviceCountry.Equals(StringTable.GetString2(60090)))
                                            vt100KeyboardType = 28;
                                        else
                                            vt100KeyboardType = 1;
                                        break;
                                    case 1:
                                        if (deviceCountry.Equals(StringTable.GetString2(60095)))
                                            vt100KeyboardType = 3;
                                        else
                                            vt100KeyboardType = 8;
                                        break;
                                    case 2:
                                        if (deviceCountry.Equals(StringTable.GetString2(60090)))
                                            vt100KeyboardType = 4;
                                        else if (deviceCountry.Equals(StringTable.GetString2(60100)))
                                            vt100KeyboardType = 10;
                                        else if (deviceCountry.Equals(StringTable.GetString2(60095)))
                                            vt100KeyboardType = 14;
                                        else
                                            vt100KeyboardType = 14;
                                        break;
                                    case 3:
                                        vt100KeyboardType = 5;
                                        break;
                                    case 4:
                                        vt100KeyboardType = 6;
                                        break;
                                    case 5:
                                        if (deviceCountry.Equals(StringTable.GetString2(60100)))
                                            vt100KeyboardType = 11;
                                        else
                                            vt100KeyboardType = 7;
                                        break;
                                    case 6:
                                        vt100KeyboardType = 9;
                                        break;
                                    case 7:
                                        vt100KeyboardType = 12;
                                        break;
                                    case 8:
                                        vt100KeyboardType = 13;
                                        break;
                                    case 9:
                                        // An empty country and the one named country both give 15;
                                        // any other country gives 40.
                                        if (deviceCountry.Length == 0)
                                            vt100KeyboardType = 15;
                                        else if (deviceCountry.Equals(StringTable.GetString2(60105)))
                                            vt100KeyboardType = 15;
                                        else
                                            vt100KeyboardType = 40;
                                        break;
                                    case 10:
                                        vt100KeyboardType = 16;
                                        break;
                                    case 11:
                                        vt100KeyboardType = 19;
                                        break;
                                    case 12:
                                        vt100KeyboardType = 22;
                                        break;
                                    case 13:
                                        vt100KeyboardType = 29;
                                        break;
                                    case 14:
                                        vt100KeyboardType = 31;
                                        break;
                                    case 15:
                                        vt100KeyboardType = 33;
                                        break;
                                    case 16:
                                        vt100KeyboardType = 34;
                                        break;
                                    case 17:
                                        vt100KeyboardType = 35;
                                        break;
                                    case 18:
                                        vt100KeyboardType = 36;
                                        break;
                                    case 19:
                                        vt100KeyboardType = 39;
                                        break;
                                }
                            }
                        }
                        SendReply(StringTable.GetString2(60110) + vt100KeyboardType + StringTable.GetString2(60119));
                    }
                    break;
                case 62:
                    if (canRespond)
                    {
                        SendEscapeSequence();
                        SendReply(StringTable.GetString2(60148));
                    }
                    break;
                case 63:
                    if (canRespond)
                    {
                        SendStatusReply();
                        // Echoes the second parameter back ahead of the fixed suffix.
                        SendReply(String.Empty + csiParams[1] + StringTable.GetString2(60159));
                    }
                    break;
                case 75:
                    if (canRespond)
                    {
                        SendEscapeSequence();
                        SendReply(StringTable.GetString2(60172));
                    }
                    break;
                case 85:
                    if (canRespond)
                    {
                        SendEscapeSequence();
                        SendReply(StringTable.GetString2(60181));
                    }
                    break;
                default:
                    break;
            }

            // Flush it all, just to make sure
            host.com.comBFlush();
        }
        void ClearPending()
        {
        }
        /// <summary>
        /// At scrollBottom the region is handed to ScrollDownLine; otherwise the row advances until
        /// logicalYLast. A cursor below the scroll region therefore moves down without scrolling
        /// and stops at the last row.
        /// </summary>
        void LineFeed()
        {
            ClampCursorColumn();
            if (cursorTopMargin == scrollBottom)
                ScrollDownLine();
            else if (cursorTopMargin < host.screen.logicalYLast)
                cursorTopMargin++;
        }
        void CarriageReturn()
        {
            // In origin mode the return goes to OffsetX instead of column 0.
            if (OriginMode)
                cursorLeftMargin = OffsetX;
            else
                cursorLeftMargin = 0;
            // With vtAddLFs configured, every carriage return is also followed by a line feed.
            if (host.config.emu.vtAddLFs)
                LineFeed();
        }
        /// <summary>
        /// Sends each character through SendChar and flushes once at the end.
        /// </summary>
        void SendString(String s)
        {
            if (eightBitControls)
            {
                String tmp = string.Empty;
                int i = 0;
                while (i < s.Length)
                {
                    if (i < s.Length - 1 && s[i] == 27 && s[i + 1] >= '@' && s[i + 1] < '`')
                    {
                        tmp += (char)(s[i + 1] + 64);
                        i += 2;
                        continue;
                    }
                    tmp += s[i];
                    i++;
                }
                s = tmp;
            }
            for (int i = 0; i < s.Length; i++)
                SendChar(s[i]);
            host.com.comBFlush();
        }
        void SendDeviceAttributes()
        {
            // The checks run in order: VT52 mode first, then cursorKeysApp, then the 13/130 and
            // 14/140 parameters, and only then the configured alias.
            if (isVt52Mode)
            {
                SendString("\u001B" + StringTable.GetString2(60190));
            }
            else if (cursorKeysApp)
            {
                SendString("\u001B" + StringTable.GetString2(60195));
            }
            else if (csiParams[0] == 13 || csiParams[0] == 130)
            {
                SendStatusReply();
                SendReply(StringTable.GetString2(60244));
                SendCommandResponse();
            }
            else if (csiParams[0] == 14 || csiParams[0] == 140)
            {
                SendString("\u001B" + StringTable.GetString2(60269));
            }
            else
            {
                // vtAliasDA values 1 to 11 choose a reply string; any other value, 0 included,
                // uses the default string.
                switch (host.config.emu.vtAliasDA)
                {
                    default:
                        SendString("\u001B" + StringTable.GetString2(60589));
                        break;
                    case 1:
                        SendString("\u001B" + StringTable.GetString2(60290));
                        break;
                    case 2:
                        SendString("\u001B" + StringTable.GetString2(60303));
                        break;
                    case 3:
                        SendString("\u001B" + StringTable.GetString2(60316));
                        break;
                    case 4:
                        SendString("\u001B" + StringTable.GetString2(60325));
                        break;
                    case 5:
                        SendString("\u001B" + StringTable.GetString2(60358));
                        break;
                    case 6:
                        SendString("\u001B" + StringTable.GetString2(60367));
                        break;
                    case 7:
                        SendString("\u001B" + StringTable.GetString2(60402));
                        break;
                    case 8:
                        SendString("\u001B" + StringTable.GetString2(60441));
                        break;
                    case 9:
                        SendString("\u001B" + StringTable.GetString2(60476));
                        break;
                    case 10:
                        SendString("\u001B" + StringTable.GetString2(60515));
                        break;
                    case 11:
                        SendString("\u001B" + StringTable.GetString2(60550));
                        break;
                }
            }
        }
        void SetCursorPosition()
        {
            ResetPendingAttributes();
            // Parameters are 1-based, row first and column second, and are converted to 0-based
            // here.
            int cprx = csiParams[0] - 1;
            int cpry = csiParams[1] - 1;
            if (cpry > host.screen.logicalXLast)
                cpry = host.screen.logicalXLast;
            if (cpry < 0)
                cpry = host.screen.logicalXLast;
            // In origin mode the row is offset by scrollTop and capped at scrollBottom, and the
            // column is offset by OffsetX and capped at rightMargin. For example, with scrollTop 5
            // a requested row 3 becomes 2 + 5 = 7.
            if (OriginMode)
            {
                cprx += scrollTop;
                if (cprx > scrollBottom)
                    cprx = scrollBottom;
                cpry += OffsetX;
                if (cpry > rightMargin)
                    cpry = rightMargin;
            }
            if (cprx > host.screen.logicalYLast)
                cprx = host.screen.logicalYLast;
            if (cprx < 0)
                cprx = host.screen.logicalYLast;
            // When the row is locked only the column changes.
            if (!IsCursorRowLocked())
                cursorTopMargin = cprx;
            cursorLeftMargin = cpry;
        }
        void MoveCursorLeft()
        {
            ClampCursorColumn();
            // The cursor stops at OffsetX; it never wraps to the previous line.
            if (cursorLeftMargin > OffsetX)
                cursorLeftMargin--;
        }
        void MoveCursorRight()
        {
            ClampCursorColumn();
            // The cursor stops at rightMargin.
            if (cursorLeftMargin < rightMargin)
                cursorLeftMargin++;
        }
        void MoveCursorDown()
        {
            ClampCursorColumn();
            // The cursor stops at scrollBottom or at the last screen row, whichever it reaches
            // first, and never scrolls.
            if (cursorTopMargin != scrollBottom && cursorTopMargin < host.screen.logicalYLast)
                cursorTopMargin++;
        }
        void MoveCursorUp()
        {
            ClampCursorColumn();
            // The cursor stops at scrollTop, or at row 0 when it is above the region.
            if (cursorTopMargin != scrollTop)
                if (cursorTopMargin > 0)
                    cursorTopMargin--;
        }
        /// <summary>
        /// Moves to the region's top-left corner (scrollTop, OffsetX) in origin mode, otherwise to
        /// (0, 0).
        /// </summary>
        void MoveCursorHome()
        {
            cursorLeftMargin = 0;
            if (OriginMode)
            {
                cursorLeftMargin = OffsetX;
                cursorTopMargin = scrollTop;
            }
            else
            {
                cursorLeftMargin = 0;
                cursorTopMargin = 0;
            }
        }
        /// <summary>
        /// Works on the cursor row only: it removes n cells at the cursor, shifts the cells up to
        /// rightMargin left, and blanks the freed cells at the right end.
        /// </summary>
        void DeleteLines()
        {
            // A cursor past rightMargin marks the command invalid and leaves the screen unchanged.
            if (cursorLeftMargin > rightMargin)
            {
                host.status.setInvalidCommand();
                return;
            }

            ResetPendingAttributes();

            // n is capped at span, the number of cells from the cursor through rightMargin
            // inclusive. Example: rightMargin 79, cursor 70 and n 3 give span 10 and remaining 7.
            int n = csiParams[0];
            int span = rightMargin + 1 - cursorLeftMargin;
            if (n > span)
                n = span;
            int remaining = span - n;

            // The whole row is read and written back so that cells outside the
            // cursor-to-rightMargin range keep their contents.
            host.screen.moveCharsFromScreen(cursorTopMargin, 0, charBuffer2, host.screen.logicalXSize);
            host.screen.moveAttsFromScreen(cursorTopMargin, 0, attrBuffer, host.screen.logicalXSize);
            if (remaining > 0)
            {
                // Continuing the example, cells 73 to 79 move to 70 to 76. Array.Copy handles the
                // overlap within the same array correctly.
                Array.Copy(charBuffer2, cursorLeftMargin + n, charBuffer2, cursorLeftMargin, remaining);
                Array.Copy(attrBuffer, cursorLeftMargin + n, attrBuffer, cursorLeftMargin, remaining);
            }
            host.screen.moveCharsToScreen(charBuffer2, 0, cursorTopMargin, 0, host.screen.logicalXSize);
            host.screen.moveAttsToScreen(attrBuffer, 0, cursorTopMargin, 0, host.screen.logicalXSize);
            // Erases the last span - remaining cells; in the example these are 77 to 79, starting
            // at 70 + 7.
            EraseRange(cursorTopMargin, cursorLeftMargin + remaining, span - remaining, false);
        }
        /// <summary>
        /// Mirrors DeleteLines: it opens n blank cells at the cursor and pushes the cells up to
        /// rightMargin right. Cells pushed past rightMargin are lost, and cells beyond rightMargin
        /// are untouched.
        /// </summary>
        void InsertLines()
        {
            if (cursorLeftMargin > rightMargin)
            {
                host.status.setInvalidCommand();
                return;
            }

            ResetPendingAttributes();

            int n = csiParams[0];
            int span = rightMargin + 1 - cursorLeftMargin;
            if (n > span)
                n = span;
            int remaining = span - n;

            host.screen.moveCharsFromScreen(cursorTopMargin, 0, charBuffer2, host.screen.logicalXSize);
            host.screen.moveAttsFromScreen(cursorTopMargin, 0, attrBuffer, host.screen.logicalXSize);
            if (remaining > 0)
            {
                // Example: cursor 70, rightMargin 79, n 3 moves cells 70 to 76 to 73 to 79.
                // Array.Copy keeps the overlapping copy correct.
                Array.Copy(charBuffer2, cursorLeftMargin, charBuffer2, cursorLeftMargin + n, remaining);
                Array.Copy(attrBuffer, cursorLeftMargin, attrBuffer, cursorLeftMargin + n, remaining);
            }
            // Fills the n opened cells (70 to 72 in the example) from the screen's blank character
            // and attribute lines. When n is 0 nothing is filled.
            Array.Copy(host.screen.blankLineC, 0, charBuffer2, cursorLeftMargin, span - remaining);
            Array.Copy(host.screen.blankLineA, 0, attrBuffer, cursorLeftMargin, span - remaining);
            host.screen.moveCharsToScreen(charBuffer2, 0, cursorTopMargin, 0, host.screen.logicalXSize);
            host.screen.moveAttsToScreen(attrBuffer, 0, cursorTopMargin, 0, host.screen.logicalXSize);
        }
        void ScrollLinesFromCursor()
        {
            ResetPendingAttributes();

            // num counts the rows from the cursor through scrollBottom inclusive. The scroll runs
            // only when the cursor lies inside the region, and the count is capped at num.
            // Example: cursor row 10, scrollBottom 20 and parameter 50 give run 11.
            int num = scrollBottom + 1 - cursorTopMargin;
            if (num > 0 && cursorTopMargin >= scrollTop)
            {
                int run;
                if (csiParams[0] < num)
                    run = csiParams[0];
                else
                    run = num;

                ScrollRegion2(cursorTopMargin, scrollBottom, run);
            }
            // The column moves to OffsetX whether or not anything scrolled.
            cursorLeftMargin = OffsetX;
        }
    }
}
