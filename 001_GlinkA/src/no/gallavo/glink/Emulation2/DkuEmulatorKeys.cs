/*
 * Turns keyboard input into byte sequences for the host and decides whether the cursor may move on
 * screen, as part of DkuEmulator. Ordinary keys pass through MapKey and WriteByte, while function
 * and editing codes in OnStatusCode become escape sequences sent through host.com or SendKey and
 * then flushed. SendKey can intercept carriage return and repaint instead of sending it. comBreak
 * and Shutdown write under a lock on the instance, and allowMove checks the field flags and input
 * inhibition for a target cell.
 */
namespace no.gallavo.glink.Emulation2
{
    public partial class DkuEmulator : Forms
    {
        /// <summary>
        /// comBreak does anything only while this flag is true.
        /// </summary>
        private bool breakRequested = false;
        /// <summary>
        /// comBreak clears this count to zero while it holds the instance lock.
        /// </summary>
        private int pendingCount = 0;

        /**
         * Standard send a line of data to the host.
         */
        internal override void OnControlCode(int key)
        {
            // MapKey can give several bytes for one key, and the loop writes them in array order.
            int[] arr = MapKey(key);

            for (int i = 0; i < arr.Length; i++)
            {
                WriteByte(arr[i]);
            }
        }

        /**
         *	@param cmd 20-31 = F1h-F12x
         * 	@param cmd 32-43 = Shift+F1h-Shift+F12x
         */
        internal override void OnStatusCode(int cmd)
        {
            // The two ranges meet, so together they cover every code from 20 through 43: F1 to F12
            // and then their Shift forms.
            if (cmd >= 20 && cmd <= 31 || cmd >= 32 && cmd <= 43)
            {
                // In local mode the method returns here, so nothing is sent and the comBFlush at
                // the end is skipped as well.
                if (isLocalMode()) return;
                // Byte 27 and '[' open every function-key sequence; the switch adds the key's
                // characters and 'u' closes it.
                host.com.comBSend(27);
                host.com.comBSend('[');

                // Codes 20 to 28 send '1' to '9', and 29 to 31 go on with ':', ';' and '<', the
                // next characters after '9'. For example, cmd 25 sends 27 [ 6 u.
                switch (cmd)
                {
                    case 20:
                        host.com.comBSend('1');
                        break;
                    case 21:
                        host.com.comBSend('2');
                        break;
                    case 22:
                        host.com.comBSend('3');
                        break;
                    case 23:
                        host.com.comBSend('4');
                        break;
                    case 24:
                        host.com.comBSend('5');
                        break;
                    case 25:
                        host.com.comBSend('6');
                        break;
                    case 26:
                        host.com.comBSend('7');
                        break;
                    case 27:
                        host.com.comBSend('8');
                        break;
                    case 28:
                        host.com.comBSend('9');
                        break;
                    case 29:
                        host.com.comBSend(':');
                        break;
                    case 30:
                        host.com.comBSend(';');
                        break;
                    case 31:
                        host.com.comBSend('<');
                        break;
                    // Shift forms send '1' before the unshifted key's character. For example, cmd
                    // 41 (Shift+F10) sends 27 [ 1 : u.
                    case 32:
                        host.com.comBSend('1');
                        host.com.comBSend('1');
                        break;
                    case 33:
                        host.com.comBSend('1');
                        host.com.comBSend('2');
                        break;
                    case 34:
                        host.com.comBSend('1');
                        host.com.comBSend('3');
                        break;
                    case 35:
                        host.com.comBSend('1');
                        host.com.comBSend('4');
                        break;
                    case 36:
                        host.com.comBSend('1');
                        host.com.comBSend('5');
                        break;
                    case 37:
                        host.com.comBSend('1');
                        host.com.comBSend('6');
                        break;
                    case 38:
                        host.com.comBSend('1');
                        host.com.comBSend('7');
                        break;
                    case 39:
                        host.com.comBSend('1');
                        host.com.comBSend('8');
                        break;
                    case 40:
                        host.com.comBSend('1');
                        host.com.comBSend('9');
                        break;
                    case 41:
                        host.com.comBSend('1');
                        host.com.comBSend(':');
                        break;
                    case 42:
                        host.com.comBSend('1');
                        host.com.comBSend(';');
                        break;
                    case 43:
                        host.com.comBSend('1');
                        host.com.comBSend('<');
                        break;
                }
                // comEndSignal follows the closing 'u', so it comes after every function-key
                // sequence.
                host.com.comBSend('u');
                host.com.comEndSignal();
            }
            else { 
                // Codes outside 20 to 43 go through SendKey, so a 13 sent here is still open to
                // SendKey's carriage-return check. Codes that no case matches send nothing but are
                // still flushed.
                switch (cmd)
                {
                    case 51:
                        SendKey(27, false);
                        SendKey(91, false);
                        SendKey(65, false);
                        break;
                    case 52:
                        SendKey(27, false);
                        SendKey(91, false);
                        SendKey(66, false);
                        break;
                    case 54:
                        SendKey(27, false);
                        SendKey(91, false);
                        SendKey(68, false);
                        break;
                    case 53:
                        SendKey(27, false);
                        SendKey(91, false);
                        SendKey(67, false);
                        break;
                    case 45:
                        SendKey(27, false);
                        SendKey(91, false);
                        SendKey(72, false);
                        break;
                    case 46:
                        // Code 46 sends no bytes itself and leaves the work to gotoEndInput.
                        gotoEndInput();
                        break;
                    case 50:
                        SendKey(27, false);
                        SendKey(91, false);
                        SendKey('I', false);
                        break;
                    case 48:
                        SendKey(27, false);
                        SendKey(91, false);
                        SendKey('J', false);
                        break;
                    case 49:
                        SendKey(27, false);
                        SendKey(91, false);
                        SendKey('K', false);
                        break;
                    case 47:
                        // Code 47 sends the single byte 12, with no escape prefix.
                        SendKey(12, false);
                        break;
                    case 60:
                        SendKey(27, false);
                        SendKey(91, false);
                        SendKey('L', false);
                        break;
                    case 61:
                        SendKey(27, false);
                        SendKey(91, false);
                        SendKey('M', false);
                        break;
                    case 44:
                        // With xmtAlways set, code 44 sends 27 and 105 instead of a carriage
                        // return. Otherwise the 13 is written as is, because SendKey intercepts 13
                        // only when xmtAlways is set.
                        if (host.config.keyboard.xmtAlways)
                        {
                            SendKey(27, false);
                            SendKey(105, false);
                        }
                        else SendKey(13, false);
                        break;
                    case 57:
                        SendKey(27, false);
                        SendKey(105, false);
                        break;
                    case 59:
                        SendKey(27, false);
                        SendKey(91, false);
                        SendKey('Z', false);
                        break;
                    case 58:
                        // Code 58 sends byte 9 alone.
                        SendKey(9, false);
                        break;
                    case 189:
                        SendKey(27, false);
                        SendKey(91, false);
                        SendKey('P', false);
                        break;
                }
            }
            // Flushing runs after both branches, so the bytes buffered above go out together.
            host.com.comBFlush();
        }

        /**
         * Handle a completely break the connection.
         */
        override public void comBreak()
        {
            // With the flag clear, a break request does nothing.
            if (breakRequested)
            {
                // The lock is the same one Shutdown takes, so the reset and the write of byte 12
                // cannot interleave with the shutdown sequence.
                lock (this)
                {
                    pendingCount = 0;
                    WriteByte(12);
                }
            }
        }

        /// <summary>
        /// Passing true for h skips the carriage-return check, so the 13 is always written.
        /// </summary>
        internal override void SendKey(int key, bool h)
        {
            // When xmtAlways is set, an unflagged 13 is never written. It causes PaintRegion(true,
            // false) instead.
            if (key == 13 && host.config.keyboard.xmtAlways && !h)
            {
                PaintRegion(true, false);
                return;
            }

            WriteByte(key);
        }

        internal override void Shutdown()
        {
            lock (this)
            {
                // Byte 27 followed by 'e' is sent under the instance lock. Since h is false and
                // neither byte is 13, both go straight to WriteByte.
                SendKey(27, false);
                SendKey('e', false);
            }
        }

        /**
         * Handle screen movement test.
         */
        override public bool allowMove(int x, int y)
        {
            // The cursor is moved to the margin cell, top margin times LOGICALXMAX plus left
            // margin, before any check, so this happens even when the move is refused.
            SetCursorPosition(cursorTopMargin * Screen.LOGICALXMAX + cursorLeftMargin);

            // fieldFlags is stored row by row: cell (x, y) is at y * LOGICALXMAX + x. A cell with
            // bit 128 set always refuses the move.
            if ((fieldFlags[y * Screen.LOGICALXMAX + x] & 128) != 0) return false;

            // Even an unflagged cell is refused while input is inhibited. Only when both checks
            // pass does the method return true.
            if (IsInputInhibited())
            {
                return false;
            }

            return true;
        }
    }
}
