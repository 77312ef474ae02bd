/*
 * Translates key codes and characters into the byte sequences sent to the host, and feeds one
 * fixed escape sequence back through the emulator's own input parser. sendKey is the entry point
 * for keys: it maps each code to a helper that emits an escape sequence, a plain byte or a
 * character. The helpers sendSS3, sendTildeKey and WriteNumber build on sendCTRLChar, and every
 * helper writes through sendByte. Mode state shared with the rest of the class (isVt52Mode,
 * eightBitControls, cursorAppMode, keypadAppMode, insert mode, auto line feed) picks which form is
 * sent. sendKey flushes the port once after the bytes are queued.
 */
namespace no.gallavo.glink.Emulation2
{
    public partial class VtEmulator : Emulator
    {
        /// <summary>
        /// Writes a non-negative number as ASCII decimal digits by adding 48 ('0') to each digit
        /// value. For example, 17 skips the hundreds branch, sends '1' because 17 &gt; 10, then
        /// sends '7' from 17 % 10.
        /// </summary>
        private void WriteNumber(int number)
        {
            // The callers in this file only pass values from 1 to 37, so this hundreds branch is
            // not reached by them.
            if (number > 100)
            {
                sendByte(number / 100 + 48, false);
                number /= 10;
            }
            if (number > 10)
            {
                sendByte(number / 10 + 48, false);
            }
            sendByte(number % 10 + 48, false);
        }

        /// <summary>
        /// Starts a control sequence whose final introducer character is a. VT52 mode sends only
        /// ESC and leaves the character to the caller. With 8-bit controls, a &amp; 31 | 128 maps
        /// the character to its C1 code, so '[' (91) becomes 91 &amp; 31 = 27, then 27 | 128 = 155
        /// (CSI), and 'O' (79) becomes 143 (SS3). Otherwise the 7-bit pair ESC plus a is sent.
        /// </summary>
        private void sendCTRLChar(int a)
        {
            if (isVt52Mode)
            {
                sendByte(27, false);
            }
            else if (eightBitControls)
            {
                //send 8bit control char
                sendByte(a & 31 | 128, false);
            }
            else
            {
                //send 7bit control char
                sendByte(27, false);
                sendByte(a, false);
            }
        }

        /// <summary>
        /// Sends a single-shift-3 style sequence ending in a. Outside VT52 mode this is ESC O a, or
        /// 143 followed by a with 8-bit controls. In VT52 mode sendCTRLChar emits only ESC, and '?'
        /// (63) is added before a.
        /// </summary>
        private void sendSS3(int a)
        {
            sendCTRLChar(79);
            if (isVt52Mode)
            {
                sendByte(63, false);
            }
            sendByte(a, false);
        }

        /// <summary>
        /// Sends CSI, the decimal parameter and '~' (126). For example, 17 gives ESC [ 1 7 ~ with
        /// 7-bit controls.
        /// </summary>
        private void sendTildeKey(int fn1234size)
        {
            sendCTRLChar(91);
            WriteNumber(fn1234size);
            sendByte(126, false);
        }

        /// <summary>
        /// Sends one byte as it is, with no mode handling.
        /// </summary>
        private void sendPlain(int a)
        {
            sendByte(a, false);
        }

        /// <summary>
        /// Chooses the encoding by the UTF8Encoding setting. When the setting is true, the code
        /// point goes out as one sendByte call. Otherwise each value that getBytes returns is sent
        /// in order.
        /// </summary>
        internal override void sendChar(int a)
        {
            if (host.config.emu.UTF8Encoding)
            {
                sendByte(a, false);
            }
            else
            {
                int[] asB = getBytes(a);
                for (int i = 0; i < asB.Length; i++)
                {
                    sendByte(asB[i], false);
                }
            }
        }

        /// <summary>
        /// Maps one key code to its output. Codes with no case still reach the flush at the end and
        /// send nothing.
        /// </summary>
        internal override void sendKey(int a)
        {
            bool local = isLocalMode();
            // In local mode, codes 20 to 43 return before the switch. They send nothing and skip
            // the flush.
            if (local && ((a >= 20 && a <= 31) || (a >= 32 && a <= 43)))
            {
                return;
            }
            switch (a)
            {
                // Codes 20 to 24 use SS3 finals 'P' to 'T' (80 to 84). Codes 25 to 43 use numbered
                // '~' sequences.
                case 20:
                    sendSS3(80);
                    break;
                case 21:
                    sendSS3(81);
                    break;
                case 22:
                    sendSS3(82);
                    break;
                case 23:
                    sendSS3(83);
                    break;
                case 24:
                    sendSS3(84);
                    break;
                case 25:
                    sendTildeKey(17);
                    break;
                case 26:
                    sendTildeKey(18);
                    break;
                case 27:
                    sendTildeKey(19);
                    break;
                case 28:
                    sendTildeKey(20);
                    break;
                case 29:
                    sendTildeKey(21);
                    break;
                case 30:
                    sendTildeKey(23);
                    break;
                case 31:
                    sendTildeKey(24);
                    break;
                case 32:
                    sendTildeKey(23);
                    break;
                case 33:
                    sendTildeKey(24);
                    break;
                case 34:
                    sendTildeKey(25);
                    break;
                case 35:
                    sendTildeKey(26);
                    break;
                case 36:
                    sendTildeKey(28);
                    break;
                case 37:
                    sendTildeKey(29);
                    break;
                case 38:
                    sendTildeKey(31);
                    break;
                case 39:
                    sendTildeKey(32);
                    break;
                case 40:
                    sendTildeKey(33);
                    break;
                case 41:
                    sendTildeKey(34);
                    break;
                case 42:
                    sendTildeKey(36);
                    break;
                case 43:
                    sendTildeKey(37);
                    break;
                case 51:
                    // The four codes 51 to 54 follow one pattern. Cursor application mode sends
                    // SS3 plus a letter, and normal mode sends CSI plus the same letter, with 'A',
                    // 'B', 'C' and 'D' as 65 to 68. Codes 53 and 54 appear in swapped order but
                    // map to 'C' and 'D' respectively.
                    if (cursorAppMode)
                    {
                        sendSS3(65);
                    }
                    else
                    {
                        sendCTRLChar(91);
                        sendByte(65, false);
                    }
                    break;
                case 52:
                    if (cursorAppMode)
                    {
                        sendSS3(66);
                    }
                    else
                    {
                        sendCTRLChar(91);
                        sendByte(66, false);
                    }
                    break;
                case 54:
                    if (cursorAppMode)
                    {
                        sendSS3(68);
                    }
                    else
                    {
                        sendCTRLChar(91);
                        sendByte(68, false);
                    }
                    break;
                case 53:
                    if (cursorAppMode)
                    {
                        sendSS3(67);
                    }
                    else
                    {
                        sendCTRLChar(91);
                        sendByte(67, false);
                    }
                    break;
                case 46:
                    sendTildeKey(4);
                    break;
                case 45:
                    sendTildeKey(1);
                    break;
                case 49:
                    // Sends CSI 'K' (75). Codes 48 and 47 both send CSI 'J' (74).
                    sendCTRLChar(91);
                    sendByte(75, false);
                    break;
                case 48:
                    sendCTRLChar(91);
                    sendByte(74, false);
                    break;
                case 47:
                    sendCTRLChar(91);
                    sendByte(74, false);
                    break;
                case 50:
                    // Sends CSI '2' and then a final byte chosen by insert mode: 'l' (108) when
                    // isInsertMode is true, '~' (126) otherwise.
                    sendCTRLChar(91);
                    sendByte(50, false);
                    if (isInsertMode())
                    {
                        sendByte(108, false);
                    }
                    else
                    {
                        sendByte(126, false);
                    }
                    break;
                case 189:
                    sendTildeKey(3);
                    break;
                case 55:
                    sendTildeKey(5);
                    break;
                case 56:
                    sendTildeKey(6);
                    break;
                case 58:
                    // Sends a horizontal tab (9).
                    sendByte(9, false);
                    break;
                case 59:
                    // Sends CSI 'Z' (90), using sendCTRLChar so that the mode settings apply.
                    sendCTRLChar(91);
                    sendByte(90, false);
                    break;
                case 60:
                    // Codes 60 and 61 write ESC '[' directly instead of calling sendCTRLChar. They
                    // send the same 7-bit bytes in every mode, ending in 'L' (76) and 'M' (77).
                    sendByte(27, false);
                    sendByte(91, false);
                    sendByte(76, false);
                    break;
                case 61:
                    sendByte(27, false);
                    sendByte(91, false);
                    sendByte(77, false);
                    break;
                case 57:
                    // Sends a carriage return (13), followed by a line feed (10) only when
                    // isAutoLF is true.
                    sendByte(13, false);
                    if (isAutoLF())
                    {
                        sendByte(10, false);
                    }
                    break;
                case 44:
                    // In keypad application mode this sends SS3 'M'. Otherwise it behaves like
                    // code 57, sending CR with an optional LF.
                    if (keypadAppMode)
                    {
                        sendSS3(77);
                    }
                    else
                    {
                        sendByte(13, false);
                        if (isAutoLF())
                        {
                            sendByte(10, false);
                        }
                    }
                    break;
                case 500:
                    // Codes 500 to 512 form the keypad group. Application mode sends SS3 with
                    // finals 'p' to 'y' (112 to 121) for the digits 0 to 9, then 'l', 'm' and 'n'
                    // (108 to 110) for the last three codes. Numeric mode sends the printed
                    // character through sendChar, so the encoding setting applies.
                    if (keypadAppMode)
                    {
                        sendSS3(112);
                    }
                    else
                    {
                        sendChar((int)'0');
                    }
                    break;
                case 501:
                    if (keypadAppMode)
                    {
                        sendSS3(113);
                    }
                    else
                    {
                        sendChar((int)'1');
                    }
                    break;
                case 502:
                    if (keypadAppMode)
                    {
                        sendSS3(114);
                    }
                    else
                    {
                        sendChar((int)'2');
                    }
                    break;
                case 503:
                    if (keypadAppMode)
                    {
                        sendSS3(115);
                    }
                    else
                    {
                        sendChar((int)'3');
                    }
                    break;
                case 504:
                    if (keypadAppMode)
                    {
                        sendSS3(116);
                    }
                    else
                    {
                        sendChar((int)'4');
                    }
                    break;
                case 505:
                    if (keypadAppMode)
                    {
                        sendSS3(117);
                    }
                    else
                    {
                        sendChar((int)'5');
                    }
                    break;
                case 506:
                    if (keypadAppMode)
                    {
                        sendSS3(118);
                    }
                    else
                    {
                        sendChar((int)'6');
                    }
                    break;
                case 507:
                    if (keypadAppMode)
                    {
                        sendSS3(119);
                    }
                    else
                    {
                        sendChar((int)'7');
                    }
                    break;
                case 508:
                    if (keypadAppMode)
                    {
                        sendSS3(120);
                    }
                    else
                    {
                        sendChar((int)'8');
                    }
                    break;
                case 509:
                    if (keypadAppMode)
                    {
                        sendSS3(121);
                    }
                    else
                    {
                        sendChar((int)'9');
                    }
                    break;
                case 510:
                    if (keypadAppMode)
                    {
                        sendSS3(108);
                    }
                    else
                    {
                        sendChar((int)'+');
                    }
                    break;
                case 511:
                    if (keypadAppMode)
                    {
                        sendSS3(109);
                    }
                    else
                    {
                        sendChar((int)'-');
                    }
                    break;
                case 512:
                    if (keypadAppMode)
                    {
                        sendSS3(110);
                    }
                    else
                    {
                        sendChar((int)',');
                    }
                    break;
                case 197:
                    // Sends a lone ESC byte.
                    sendByte(27, false);
                    break;

            }
            // Runs once after any matched or unmatched code that gets past the local-mode check,
            // so a multi-byte sequence queued above is flushed together.
            host.com.comBFlush();
        }

        /// <summary>
        /// Overrides the base member with an empty body, so calling it on this emulator sends no
        /// bytes.
        /// </summary>
        public override void comBreak()
        {
        }

        /// <summary>
        /// Feeds ESC [ 2 J into this emulator's own input parser as if the host had sent it.
        /// VT100-style terminals use that sequence to erase the display.
        /// </summary>
        internal override void DiscSignaled()
        {
            // The lock serialises this method with any other code that locks the same instance.
            // That keeps the four bytes and the temporary flag change from interleaving with other
            // work done under the lock.
            lock (this)
            {
                // discSignaled is held false while the bytes are parsed, then restored to its
                // earlier value, whether that was true or false.
                bool disc = discSignaled;
                discSignaled = false;
                ProcessInputByte(27);
                ProcessInputByte(91);
                ProcessInputByte(50);
                ProcessInputByte(74);
                discSignaled = disc;
            }
        }
    }
}
