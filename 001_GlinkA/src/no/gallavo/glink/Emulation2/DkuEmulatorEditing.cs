using System;

namespace no.gallavo.glink.Emulation2
{
    public partial class DkuEmulator : Forms
    {
        // Brings the terminal back to its power-up state.
        internal override void Initialize()
        {
            // The line buffers are allocated only on the first call, and later calls such as the
            // reset from ProcessPendingInput reuse them. Each one is LOGICALXMAX long, which is
            // one full logical row, so InsertLine and DeleteLine2 can always stage a whole line in
            // them.
            if (savedLineChars == null)
            {
                savedLineChars = new short[Screen.LOGICALXMAX];
                savedLineAttrs = new short[Screen.LOGICALXMAX];
                lineIndexes = new int[Screen.LOGICALXMAX];
                lineFlags = new int[Screen.LOGICALXMAX];
                characterRing = new int[Screen.LOGICALXMAX];
            }
            ResetSession();
            host.screen.init(24, host.config.emu.initColumns);
            initialAttrMode = 0;
            lastCursorHint = -1;
            // Cells are numbered row * LOGICALXMAX + column, so this is the index of the last
            // usable cell. With logicalYLast 23 and logicalXLast 79 it is 23 * LOGICALXMAX + 79.
            // ProcessCharacter3 clamps to it outside form mode.
            cursorLimit = host.screen.logicalYLast * Screen.LOGICALXMAX + host.screen.logicalXLast;
            cursorRow = 0;
            for (int line = 0; line <= host.screen.logicalYLast; line++)
            {
                ResetLine(line);
            }
            host.status.clearTOD();
            setProtectedMode(false);
            SetScreenMode(1);
            setTXReturn(false);
            ansiMode = true;
            // The keyboard is unlocked only when a connection is running and form mode is on.
            // Otherwise the lock state is left as it was.
            if (host.com != null && host.com.isComGoing() && formMode)
            {
                setKeybLocked(false, false);
            }
            printerMode = false;
            setGrMode(false);
            ShowStatusLine(!host.config.emu.noStatusLine);
            pageMode = false;
            setEchoPlex(false);
            setRollMode(host.config.emu.dkuInitRoll);
            holdMode = false;
            host.screen.setCursorSuppress(false);
            setXBlockSize(0);
            scrollCount = 0;
            // The pending-operation flags are cleared only in form mode, so outside form mode they
            // keep their values across a reset.
            if (formMode)
            {
                needsReset = false;
                deferredDirty = false;
                deferredRefresh = false;
                commandPending = false;
                insertPending = false;
                pendingRead = false;
                highBitForced = false;
                aliasMode = false;
            }
            // The ring of deleted characters starts out blank.
            for (int index = 0; index < characterRing.Length; index++)
            {
                // Because the ring is filled with spaces, calling BackspaceRestore before anything
                // has been deleted inserts a blank.
                characterRing[index] = 32;
            }
            ResetAttrState(initialAttrMode);
            // The configured attention setting is copied into both the live flag and the saved
            // flag, so both start out the same.
            SdpAttention = host.config.emu.dkuSDPAtt;
            savedSdpAttEnabled = SdpAttention;
            ClearTabStops();
            ResetScreen();
            // The error indicator is cleared only while a connection is running, but
            // UpdateErrorStatus is refreshed either way.
            if (host.com != null && host.com.isComGoing())
            {
                host.status.resetError();
            }
            UpdateErrorStatus();
        }

        /// <summary>
        /// Both code handlers finish with this step, so a mode change always ends with tab stops
        /// cleared, screen mode 1 set and the screen reset.
        /// </summary>
        private void RestoreDisplayState()
        {
            pendingRead = false;
            highBitForced = false;
            aliasMode = false;
            ClearTabStops();
            SetScreenMode(1);
            ResetScreen();
        }

        // Writes one character at the cursor with the attribute that applies there.
        private void ProcessCharacter3(int character)
        {
            if (formMode)
            {
                // A negative markStartLine means nothing has been written yet, so only the first
                // write in form mode records where writing began.
                if (markStartLine < 0)
                {
                    markStartLine = cursorLine;
                    markStartColumn = columnPosition;
                }
            }
            else if (cursorPosition > cursorLimit)
            {
                // Outside form mode a cursor past the last cell is pulled back onto it. This keeps
                // the cell arrays from being indexed beyond cursorLimit.
                SetCursorPosition(cursorLimit);
            }

            int attribute;
            // The attribute comes from one of three sources. With attention off, it comes from the
            // cell after any special-character handling. With attention on and attrLocked, the
            // cell's stored attribute is kept. Otherwise currentAttr is stored into the cell.
            if (!SdpAttention)
            {
                if ((cellFlags[cursorPosition] & 32768) != 0)
                {
                    // The mask -32769 clears only bit 15 of the flags. The line is then
                    // re-rendered from this cell's own attribute.
                    cellFlags[cursorPosition] &= -32769;
                    RenderLineFrom(cellAttrs[cursorPosition], false);
                }
                // With dkuBlinkAv on, a '~' (126) switches rendering to attribute 32. Unless
                // dkuBlinkShow is set, the cell gets bit 8 and a space is drawn instead of the
                // tilde.
                if (host.config.emu.dkuBlinkAv && character == 126)
                {
                    RenderLineFrom(32, true);
                    currentAttr = 32;
                    if (!host.config.emu.dkuBlinkShow)
                    {
                        cellAttrs[cursorPosition] |= 256;
                        character = 32;
                        host.screen.atrMapChange();
                    }
                }
                else if (host.config.emu.dkuBlinkAv && character == 94)
                {
                    // A '^' (94) picks an attribute from attrMode: 2 gives 2, 3 gives 6, 4 gives
                    // 22, and any other mode gives 16. Unless dkuBlinkShow is set, it is hidden
                    // like the tilde but marked with bit 9.
                    switch (attrMode)
                    {
                        case 2:
                            currentAttr = 2;
                            break;
                        case 3:
                            currentAttr = 6;
                            break;
                        case 4:
                            currentAttr = 22;
                            break;
                        default:
                            currentAttr = 16;
                            break;
                    }
                    RenderLineFrom(currentAttr, true);
                    if (!host.config.emu.dkuBlinkShow)
                    {
                        cellAttrs[cursorPosition] |= 512;
                        character = 32;
                        host.screen.atrMapChange();
                    }
                }
                else if (!formMode && character == 32 && (cellAttrs[cursorPosition] & 1023) != expectedAttribute)
                {
                    // Outside form mode, a space whose low ten attribute bits differ from
                    // expectedAttribute sets flag bit 15. The line is then rendered with
                    // expectedAttribute.
                    cellFlags[cursorPosition] |= 32768;
                    RenderLineFrom(expectedAttribute, true);
                }
                int cell = cursorLine * Screen.LOGICALXMAX + columnPosition;
                attribute = ResolveCharAttr(cellAttrs[cell], cellFlags[cell]);
            }
            else if (attrLocked)
            {
                attribute = ResolveCharAttr(cellAttrs[cursorPosition], cellFlags[cursorPosition]);
            }
            else
            {
                attribute = ResolveCharAttr(currentAttr, cellFlags[cursorPosition]);
                // The mask 63488 (0xF800) keeps the cell's top five bits and replaces the rest
                // with currentAttr.
                cellAttrs[cursorPosition] = cellAttrs[cursorPosition] & 63488 | currentAttr;
                host.screen.atrMapChange();
            }

            if (character == 32 && getVipMode() == 2 && (cellAttrs[cursorPosition] & 16384) != 0)
            {
                // In VIP mode 2, a space typed into a cell with bit 14 set is replaced by
                // currentChar.
                character = currentChar;
            }

            host.screen.moveAttsFromScreen(cursorLine, columnPosition, attrCell, 1);
            // Only bit 13 of the attribute already on screen survives. The resolved attribute is
            // ORed in beside it.
            attrCell[0] = (short)(attrCell[0] & 8192 | attribute);
            host.screen.moveCharToScreen(character, cursorLine, columnPosition);
            WriteAttrsToScreen(attrCell, cursorLine, columnPosition, 1);
            // Bit 10 marks the cell as written. AdvanceCursorKey will not move left from a cell
            // with this bit set.
            cellAttrs[cursorPosition] |= 1024;
            AdvanceCursor();
            host.screen.atrMapChange();
        }

        // Shifts the rest of the field one step right and writes the character at the cursor.
        private void InsertCharacterAt(int character)
        {
            int start = cursorPosition;
            // The cursor goes to whichever comes first, the field end or the line end, and then
            // steps back one cell. For example, inserting at column 10 with that limit at column
            // 20 gives endColumn 19.
            SetCursorPosition(Math.Min(FieldEnd(), LineEnd()));
            if (cursorPosition > start)
            {
                CursorLeft();
            }
            int endColumn = columnPosition;
            if ((cellFlags[cursorPosition] & 32768) != 0)
            {
                RenderLineFrom(cellAttrs[cursorPosition], false);
            }
            while (cursorPosition > start)
            {
                // Walking leftward, each cell keeps its own top five attribute bits and ORs in its
                // left neighbour's low fifteen bits. It also takes the neighbour's flag bit 15.
                cellAttrs[cursorPosition] = cellAttrs[cursorPosition] & 63488 | cellAttrs[cursorPosition - 1] & 32767;
                cellFlags[cursorPosition] = cellFlags[cursorPosition] & 32767 | cellFlags[cursorPosition - 1] & 32768;
                CursorLeft();
            }
            // In the example, count is 9. Cells 10 to 19 are read and written back to columns 11
            // to 19, so the old character at column 19 drops out. Column 10 then receives the new
            // character, and the final CursorLeft undoes the advance.
            int count = endColumn - columnPosition;
            host.screen.moveFromScreen(cursorLine, columnPosition, lineChars, attrCell, 0, count + 1);
            WriteAttributes(lineChars, attrCell, cursorLine, columnPosition + 1, count);
            ProcessCharacter3(character);
            host.screen.atrMapChange();
            CursorLeft();
        }

        // Removes the character at the cursor and pulls the rest of the field one step left.
        private void DeleteCharacter()
        {
            if (formMode)
            {
                // In form mode the removed character goes into the ring at historyIndex. The index
                // wraps to 0 after logicalXLast, so only slots 0 to logicalXLast are used.
                characterRing[historyIndex] = host.screen.moveCharFromScreen(cursorLine, columnPosition);
                if (historyIndex >= host.screen.logicalXLast)
                {
                    historyIndex = 0;
                }
                else
                {
                    historyIndex++;
                }
            }
            // The whole line is copied into memory, shifted there, and written back in a single
            // call at the end.
            host.screen.moveFromScreen(cursorLine, 0, lineChars, attrCell, 0, host.screen.logicalXSize);
            if ((cellFlags[cursorPosition] & 32768) != 0)
            {
                RenderLineFrom(cellAttrs[cursorPosition], false);
            }
            int start = cursorPosition;
            int end = PositionBefore(Math.Min(FieldEnd(), LineEnd()));
            cellFlags[PositionBefore(FieldEnd())] &= -32769;
            while (cursorPosition < end)
            {
                lineChars[columnPosition] = lineChars[columnPosition + 1];
                attrCell[columnPosition] = attrCell[columnPosition + 1];
                // Each cell takes attribute bits 8 to 10 (mask 1792) and flag bit 15 from its
                // right neighbour. The mask 63743 keeps all of its other attribute bits.
                cellAttrs[cursorPosition] = cellAttrs[cursorPosition] & 63743 | cellAttrs[cursorPosition + 1] & 1792;
                cellFlags[cursorPosition] = cellFlags[cursorPosition] & -32769 | cellFlags[cursorPosition + 1] & 32768;
                AdvanceCursor();
            }

            int attribute;
            // The vacated last cell gets an attribute from one of three places. With attention on,
            // it is the cell's own low ten bits if attrLocked, and currentAttr if not. At column
            // 79 it is the cell's own value. Otherwise it comes from the cell to its right.
            if (SdpAttention)
            {
                attribute = attrLocked ? cellAttrs[cursorPosition] & 1023 : currentAttr;
            }
            else if (columnPosition == 79)
            {
                attribute = cellAttrs[cursorPosition] & 1023;
            }
            else
            {
                attribute = cellAttrs[cursorPosition + 1] & 1023;
            }
            int resolved = ResolveCharAttr(attribute, 0);
            // The vacated cell becomes a space that keeps bit 13. Its attribute bits 8 to 10 and
            // flag bit 15 are cleared.
            lineChars[columnPosition] = 32;
            attrCell[columnPosition] = (short)(attrCell[columnPosition] & 8192 | resolved);
            cellAttrs[cursorPosition] &= 63743;
            cellFlags[cursorPosition] &= -32769;
            WriteAttributes(lineChars, attrCell, cursorLine, 0, host.screen.logicalXSize);
            SetCursorPosition(start);
            host.screen.atrMapChange();
        }

        private void InsertBlank()
        {
            // In VIP mode 2 the cell must have bit 14 set. If it does not, error 849 is raised and
            // nothing is inserted.
            if (getVipMode() == 2 && (cellAttrs[cursorPosition] & 16384) == 0)
            {
                host.status.setError(849, true);
                return;
            }
            InsertCharacterAt(32);
            if (isInsertMode())
            {
                HandleLineFeed();
            }
        }

        // Puts back the character most recently taken into the ring.
        private void BackspaceRestore()
        {
            if (getVipMode() == 2 && (cellAttrs[cursorPosition] & 16384) == 0)
            {
                host.status.setError(849, true);
                return;
            }
            // This steps historyIndex back with the same wrap that DeleteCharacter uses going
            // forward, so the most recent deletion comes back first. For example, if 'a' and then
            // 'b' were deleted into slots 0 and 1, the first restore inserts 'b' and the next
            // inserts 'a'.
            if (historyIndex == 0)
            {
                historyIndex = host.screen.logicalXLast;
            }
            else
            {
                historyIndex--;
            }
            InsertCharacterAt(characterRing[historyIndex]);
            if (isInsertMode())
            {
                HandleLineFeed();
            }
        }

        private void AdvanceCursorKey()
        {
            // The cursor moves left only when insert mode is off, the cell's bit 10 is clear, and,
            // in VIP mode 2, the cursor is not at the field start.
            if (isInsertMode())
            {
                return;
            }
            if ((cellAttrs[cursorPosition] & 1024) != 0)
            {
                return;
            }
            if (getVipMode() == 2 && cursorPosition == GetFieldStart())
            {
                return;
            }
            CursorLeft();
        }

        // Copies the character from the line above, or a blank on the top line.
        private void BackspaceCursor()
        {
            int character;
            if (cursorLine == 0)
            {
                character = 32;
            }
            else
            {
                character = host.screen.moveCharFromScreen(cursorLine - 1, columnPosition);
            }
            // Going through ProcessCharacter3 means the copied character gets the usual attribute
            // handling and the cursor advances.
            ProcessCharacter3(character);
        }

        private void EraseLine()
        {
            if (getVipMode() == 2)
            {
                host.status.setError(857, true);
            }
            else
            {
                // Whatever savedLineChars, savedLineAttrs, lineIndexes and lineFlags hold, as last
                // filled by InsertLine or DeleteLine2, is written across the full width of the
                // cursor line.
                InsertLine2();
                WriteAttributes(savedLineChars, savedLineAttrs, cursorLine, 0, Screen.LOGICALXMAX);
                WriteColours(lineIndexes, lineFlags, 0, cursorLine * Screen.LOGICALXMAX, Screen.LOGICALXMAX);
            }
        }

        // Opens a new line below the cursor, carrying the rest of the current line with it.
        private void InsertLine()
        {
            if (getVipMode() == 2)
            {
                host.status.setError(858, true);
                return;
            }
            // There is no line below the last line, so error 859 is raised and the screen is left
            // untouched.
            if (cursorLine >= host.screen.logicalYLast)
            {
                host.status.setError(859, true);
                return;
            }
            int nextLineStart = (cursorLine + 1) * Screen.LOGICALXMAX;
            // The tail of the line from the cursor column is staged, along with its field
            // information, before the cursor moves. Both use the same cell count.
            host.screen.moveFromScreen(cursorLine, columnPosition, savedLineChars, savedLineAttrs, 0, host.screen.logicalXSize - columnPosition);
            SaveFieldInfo(cursorPosition, lineIndexes, lineFlags, 0, host.screen.logicalXSize - columnPosition);
            MoveCursorTo(nextLineStart, false);
            // The cursor is stepped down one line around InsertLine2 and then stepped back, so
            // InsertLine2 acts relative to that lower line.
            SetCursorPosition(cursorPosition + Screen.LOGICALXMAX);
            InsertLine2();
            SetCursorPosition(cursorPosition - Screen.LOGICALXMAX);
            WriteAttributes(savedLineChars, savedLineAttrs, cursorLine + 1, 0, host.screen.logicalXSize - columnPosition);
            WriteColours(lineIndexes, lineFlags, 0, nextLineStart, host.screen.logicalXSize - columnPosition);
        }

        // Joins the next line onto the current one and removes it.
        private void DeleteLine2()
        {
            if (getVipMode() == 2)
            {
                host.status.setError(860, true);
                return;
            }
            int nextLineStart = (cursorLine + 1) * Screen.LOGICALXMAX;
            // The count is the number of cells from the trimmed field position to the end of the
            // line. For example, a position at column 60 with logicalXSize 80 gives 20. Those
            // first 20 cells of the next line are appended there.
            int fieldPosition = TrimFieldEnd(nextLineStart);
            int count = host.screen.logicalXSize - fieldPosition % Screen.LOGICALXMAX;
            // The bottom-line check comes after the count is computed but before anything is
            // written, so error 861 leaves the screen unchanged.
            if (cursorLine >= host.screen.logicalYLast)
            {
                host.status.setError(861, true);
                return;
            }
            if (count > 0)
            {
                host.screen.moveFromScreen(cursorLine + 1, 0, savedLineChars, savedLineAttrs, 0, count);
                WriteAttributes(savedLineChars, savedLineAttrs, cursorLine, fieldPosition % Screen.LOGICALXMAX, count);
                CopyFieldInfo(nextLineStart, fieldPosition, count);
            }
            // The cursor is stepped down one line so that DeleteLine removes the line that was
            // just joined. It is then stepped back.
            SetCursorPosition(cursorPosition + Screen.LOGICALXMAX);
            DeleteLine();
            SetCursorPosition(cursorPosition - Screen.LOGICALXMAX);
        }

        private void ResetCursorPosition()
        {
            // The cursor is moved to the field start first, so LineEnd is evaluated from that
            // position before the final move.
            SetCursorPosition(GetFieldStart());
            SetCursorPosition(TrimFieldEnd(LineEnd()));
        }

        // Applies the codes that switch an attribute mode on.
        private void ProcessFunctionKeys()
        {
            // Only the first codeCount entries are read, and codes other than 240 to 243 and 253
            // are ignored. If several mode codes appear, the last one wins.
            for (int index = 0; index < codeCount; index++)
            {
                switch (codeList[index])
                {
                    case 240:
                        ResetAttrState(0);
                        break;
                    case 241:
                        ResetAttrState(1);
                        break;
                    case 242:
                        ResetAttrState(2);
                        break;
                    case 243:
                        ResetAttrState(3);
                        break;
                    case 253:
                        SdpAttention = true;
                        break;
                }
            }
            RestoreDisplayState();
        }

        // Applies the codes that switch an attribute mode off; a lone -1 resets the terminal.
        private void ProcessPendingInput()
        {
            // A lone -1 runs the full Initialize. RestoreDisplayState still runs afterwards.
            if (codeCount == 1 && codeList[codeCount - 1] == -1)
            {
                Initialize();
            }
            else
            {
                for (int index = 0; index < codeCount; index++)
                {
                    switch (codeList[index])
                    {
                        case 240:
                            // Code 240 returns to initialAttrMode rather than to a fixed mode.
                            // Code 253 turns attention back off.
                            ResetAttrState(initialAttrMode);
                            break;
                        case 253:
                            SdpAttention = false;
                            break;
                    }
                }
            }
            RestoreDisplayState();
        }
    }
}
