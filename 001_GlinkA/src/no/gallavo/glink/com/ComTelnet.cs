/*
 * Runs Telnet on top of the TCP link. Outgoing data has 255 doubled and CR expanded, and command
 * sequences carry break, binary mode and window size. Incoming bytes pass one at a time through a
 * state machine that removes commands and answers option negotiation. onWorkerStart connects and
 * sends the opening offers. After that, the server's WILL, WONT, DO and DON'T set flags such as
 * windowSizeSent, statusSent and echoEnabled, which both the send path and the parser read. The
 * parser state is kept in optionCount, so a command split across reads or calls is still followed
 * correctly.
 */
namespace no.gallavo.glink.com
{
    public class ComTelnet : Telnet
    {
        /// <summary>
        /// Parser states stored in optionCount: plain data, just saw IAC, waiting for the option
        /// byte after a verb, waiting for the subnegotiation option, collecting subnegotiation
        /// data, IAC inside a subnegotiation, and the byte after a CR.
        /// </summary>
        private const int StateData = 0;
        private const int StateIac = 1;
        private const int StateCommand = 2;
        private const int StateSubOption = 3;
        private const int StateSubOptionData = 4;
        private const int StateSubOptionIac = 5;
        private const int StateAfterCr = 6;
        /// <summary>
        /// IAC (255) starts every Telnet command and SE (240) ends a subnegotiation; option 24 is
        /// terminal type.
        /// </summary>
        private const int Iac = 255;
        private const int Se = 240;
        private const int OptionTerminalType = 24;

        /// <summary>
        /// Set when a break is sent. While it is true, data bytes are dropped instead of returned,
        /// until the server answers WILL or WONT for option 6 (timing mark).
        /// </summary>
        bool discardUntilTimingMark = false;
        /// <summary>
        /// IAC DO TIMING-MARK, sent ahead of a break so that the server's reply shows where
        /// discarding can stop.
        /// </summary>
        internal readonly byte[] DataMarkSequence = new byte[] { (byte)255, (byte)253, (byte)6 };
        /// <summary>
        /// IAC IP and IAC BRK; comSendBreak picks one according to telnetUseIP.
        /// </summary>
        internal readonly byte[] InterruptSequence = new byte[] { (byte)0xff, (byte)0xf4 };
        internal readonly byte[] BreakSequence = new byte[] { (byte)0xff, (byte)0xf3 };
        /// <summary>
        /// IAC WILL BINARY followed by IAC DO BINARY, and below it the matching WONT/DONT pair,
        /// sent when switching into or out of 8-bit mode.
        /// </summary>
        internal readonly byte[] BinaryModeSequence = new byte[] { (byte)0xff, (byte)0xfb, (byte)0x00, (byte)0xff, (byte)0xfd, (byte)0x00 };
        internal readonly byte[] NonBinaryModeSequence = new byte[] { (byte)0xff, (byte)0xfc, (byte)0x00, (byte)0xff, (byte)0xfe, (byte)0x00 };
        /// <summary>
        /// Holds the window-size subnegotiation built by comWindowSize; only its first nine bytes
        /// are ever written.
        /// </summary>
        private byte[] windowSizeBuffer = new byte[12];
        public ComTelnet()
        {
        }
        /// <summary>
        /// With SSL the default is 23 + 969 = 992; otherwise it is 23.
        /// </summary>
        internal override int defaultPort()
        {
            if (glinkMain.config.com.useSSL)
            {
                return 23 + 969; // secure telnet
            }

            return 23;
        }
        /// <summary>
        /// Writes a command sequence directly through writeBytes, not realComSendBuf, so its IAC
        /// bytes are not doubled; debugging logs them as protocol output.
        /// </summary>
        void SendSequence(byte[] sequence)
        {
            if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
            {
                for (int i = 0; i < sequence.Length; i++)
                {
                    glinkMain.debug.protocolOutput(sequence[i], 1);
                }
            }

            writeBytes(sequence, sequence.Length);
        }
        /// <summary>
        /// Returns a copy one byte longer. realComSendBuf calls it whenever an inserted byte would
        /// not fit, so a full buffer is reallocated once for each inserted byte.
        /// </summary>
        byte[] GrowBuffer(byte[] buffer)
        {
            byte[] grown = new byte[buffer.Length + 1];
            global::System.Array.Copy(buffer, 0, grown, 0, buffer.Length);
            return grown;
        }
        /// <summary>
        /// Each inserted byte shifts the rest of the buffer right by one and raises l, and i steps
        /// past the inserted byte so it is not scanned again. The caller's array is changed in
        /// place unless it had to grow. Example: l = 3 and s = {'a', 255, 'b'} become {'a', 255,
        /// 255, 'b'} with l = 4.
        /// </summary>
        public override void realComSendBuf(byte[] s, int l)
        {
            int i;
            if (!isComGoing())
            {
                return;
            }

            for (i = 0; i < l; ++i)
            {
                // Parity simulation clears bit 7 and then sets it on every non-zero byte, so only
                // NUL goes out with bit 7 clear: 0x41 is sent as 0xC1, and 0x7F becomes 255 and is
                // then doubled below.
                if (glinkMain.config.com.telnetSimulateParity)
                {
                    // strip off MSB
                    s[i] &= (byte)127;
                    if (s[i] != 0)
                    {
                        s[i] |= (byte)128;
                    }
                }

                if (s[i] == (byte)255)
                {
                    // Make room for the extra byte when l already reaches the end of the array.
                    if (l >= s.Length)
                    {
                        s = GrowBuffer(s);
                    }

                    ++i;
                    // Shift the tail only if something follows; when the 255 was the last byte, i
                    // equals l and there is nothing to move.
                    if (i <= l - 1)
                    {
                        global::System.Array.Copy(s, i, s, i + 1, l - i);
                    }

                    ++l;
                    s[i] = (byte)0xff;
                }
                else
                {
                    // While windowSizeSent is false each CR gets a byte inserted after it. The CR
                    // is logged here and the inserted byte is logged at the end of the loop, so
                    // both appear in the debug output.
                    if (s[i] == (byte)13 &&
                        !windowSizeSent)
                    {
                        if (glinkMain.isDebugging() &&
                            glinkMain.config.com.debugAdvanced)
                        {
                            glinkMain.debug.commsOutput(s[i]);
                        }

                        if (l >= s.Length)
                        {
                            s = GrowBuffer(s);
                        }

                        ++i;
                        if (i <= l - 1)
                        {
                            global::System.Array.Copy(s, i, s, i + 1, l - i);
                        }

                        ++l;

                        // CR NUL when telnetCRNUL is set or forms emulation is in VIP mode 2; CR
                        // LF otherwise.
                        if (glinkMain.config.com.telnetCRNUL ||
                            (glinkMain.emu.formsEmulation() &&
                             glinkMain.emu.getVipMode() == 2))
                        {
                            s[i] = (byte)0;
                        }
                        else
                        {
                            s[i] = (byte)10;
                        }
                    }
                }

                if (glinkMain.isDebugging() &&
                    glinkMain.config.com.debugAdvanced)
                {
                    glinkMain.debug.commsOutput(s[i]);
                }
            }

            // The count written exceeds the caller's original l by one for each inserted byte.
            writeBytes(s, l);
        }
        /// <summary>
        /// Buffers one byte, flushing first when sendBuffer is already full so the new byte always
        /// has a slot.
        /// </summary>
        public override void comBSend(int ch)
        {
            if (bufferedCount >= sendBuffer.Length)
            {
                comBFlush();
            }

            sendBuffer[bufferedCount++] = (byte)ch;
        }


        /// <summary>
        /// Returns as soon as one data byte is ready in receiveBuffer[0] with receiveWriteIndex =
        /// 1. The rest of the chunk stays in receiveBuffer3 between lastCommand and sequenceNumber
        /// and is picked up on the next call. Command and negotiation bytes are used up here
        /// without returning. Without mayBlock, only the chunk already read is used; with mayBlock,
        /// new chunks are read until a data byte turns up or the link stops.
        /// </summary>
        public override void fillComBuffer(bool mayBlock)
        {
            for (; ; )
            {
                if (!isComGoing())
                {
                    return;
                }

                // The previous chunk is used up, so give up in non-blocking mode or else read a
                // fresh chunk into receiveBuffer3.
                if (lastCommand >= sequenceNumber)
                {
                    if (!mayBlock)
                    {
                        return;
                    }

                    lastCommand = 0;
                    // A result of -1, or the link stopping during the read, ends the call with no
                    // data; a result of 0 just loops and reads again.
                    sequenceNumber = readBytes(receiveBuffer3, receiveBuffer3.Length);
                    if (!isComGoing() ||
                        sequenceNumber == -1)
                    {
                        return;
                    }
                }

                while (sequenceNumber > lastCommand)
                {
                    // Each byte is staged in receiveBuffer[0], and receiveWriteIndex = 1 marks it
                    // as available if the method returns now.
                    receiveWriteIndex = 1;
                    receiveReadIndex = 0;
                    int ch; // current character being read
                    receiveBuffer[receiveReadIndex] = receiveBuffer3[lastCommand++];
                    // Convert to unsigned.
                    ch = receiveBuffer[receiveReadIndex] & 0xff;

                    if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
                    {
                        glinkMain.debug.commsInput(ch);
                    }

                    switch (optionCount)
                    {
                        case StateData:
                            switch (ch)
                            {
                                case Iac:
                                    // IAC
                                    optionCount = StateIac;
                                    break;
                                case 0x0d:
                                    // With windowSizeSent false, a CR moves to StateAfterCr so
                                    // that a NUL following it is dropped; the CR itself is still
                                    // returned.
                                    if (!windowSizeSent)
                                    {
                                        optionCount = StateAfterCr;
                                    }

                                    // While a break's discard phase is on, the byte is dropped and
                                    // the loop goes on to the next one.
                                    if (!discardUntilTimingMark)
                                    {
                                        return;
                                    }

                                    break;
                                default:
                                    if (!discardUntilTimingMark)
                                    {
                                        return;
                                    }

                                    break;
                            }
                            break;

                        case StateIac:
                            switch (ch)
                            {
                                // Any other command after IAC is ignored, and parsing goes back to
                                // plain data.
                                default:
                                    // normal
                                    optionCount = StateData;
                                    break;

                                // Begins collecting a subnegotiation: optionBuffer[0] is set to
                                // IAC and the stored length is reset before the option byte
                                // arrives.
                                case 250: // IAC SB 
                                    optionBuffer[0] = Iac;
                                    optionBufferLength = 0;
                                    optionCount = StateSubOption;
                                    break;

                                case 251: // IAC WILL
                                case 252: // IAC WON'T
                                case 253: // IAC DO
                                case 254: // IAC DON'T
                                    // The verb is kept in optionIndex; the next byte names the
                                    // option and is handled in StateCommand.
                                    optionIndex = ch;
                                    optionCount = StateCommand;
                                    break;

                                // An escaped 255 is real data; receiveBuffer[0] already holds 255,
                                // so it is returned like any other byte.
                                case 255: // IAC IAC
                                    optionCount = StateData;
                                    if (!discardUntilTimingMark)
                                    {
                                        return;
                                    }

                                    break;
                            }
                            break;

                        case StateCommand:
                            // The option byte is kept in comState, and replies go out through
                            // SendCommand with only the reply verb.
                            optionCount = StateData;          // complete
                            comState = ch;                    // option

                            switch (optionIndex)
                            {
                                // WILL
                                case 251:

                                    // Each handled option is acknowledged with DO only the first
                                    // time, guarded by its flag so repeated WILLs do not start a
                                    // loop; any unknown option gets DON'T.
                                    switch (comState)
                                    {
                                        // Binary
                                        case 0:
                                            // DO
                                            if (!windowSizeSent)
                                            {
                                                // The server's WILL for option 0 sets
                                                // windowSizeSent, which turns off CR expansion on
                                                // send and CR NUL handling on receive.
                                                windowSizeSent = true;
                                                SendCommand(253);
                                            }
                                            break;
                                        // Echo
                                        case 1:
                                            // Server echo: answer DO once and switch the emulator
                                            // to echo-plex, under the same lock on the emulator
                                            // that StartNegotiation uses.
                                            if (!statusSent)
                                            {
                                                statusSent = true;
                                                // re-do who is echoing
                                                SendCommand(253);
                                                lock (glinkMain.emu)
                                                {
                                                    glinkMain.emu.setEchoPlex(true); // if the server is echoing, so are we
                                                }
                                            }

                                            break;
                                        // supress go ahead
                                        case 3:
                                            if (!authenticationSent)
                                            {
                                                authenticationSent = true;
                                                SendCommand(253);
                                            }
                                            break;
                                        // The server's answer to the timing mark sent by
                                        // comSendBreak ends the discard phase; no reply is sent.
                                        case 6:
                                            discardUntilTimingMark = false;
                                            break;
                                        // Unrecognized
                                        default:
                                            SendCommand(254);
                                            break;
                                    }
                                    break;

                                // WONT
                                case 252:

                                    // WONT undoes the matching state and confirms with DON'T, but
                                    // only if the option was on; for other options only timing
                                    // mark has any effect.
                                    switch (comState)
                                    {
                                        // Binary
                                        case 0:
                                            if (windowSizeSent)
                                            {
                                                windowSizeSent = false;
                                                SendCommand(254);
                                            }
                                            break;

                                        // Echo
                                        case 1:
                                            if (statusSent)
                                            {
                                                statusSent = false;
                                                // re-do who is echoing
                                                SendCommand(254);
                                                lock (glinkMain.emu)
                                                {
                                                    glinkMain.emu.setEchoPlex(false);
                                                }
                                            }
                                            break;

                                        // A refused timing mark also ends discarding, so a break
                                        // cannot leave input blocked when the server declines
                                        // option 6.
                                        case 6:
                                            discardUntilTimingMark = false;
                                            break;
                                    }
                                    break;

                                // DO
                                case 253:

                                    // DO is answered with WILL once per handled option, guarded by
                                    // a flag; options not listed go to OnSecurityRequest instead
                                    // of being refused.
                                    switch (comState)
                                    {
                                        // Binary
                                        case 0:
                                            if (!echoEnabled)
                                            {
                                                echoEnabled = true;
                                                SendCommand(251);
                                            }
                                            break;

                                        case 3:
                                            if (!endOfRecordEnabled)
                                            {
                                                endOfRecordEnabled = true;
                                                SendCommand(251);
                                            }

                                            break;
                                        case 24:
                                            if (!suppressGoAhead)
                                            {
                                                suppressGoAhead = true;
                                                SendCommand(251);
                                            }

                                            break;
                                        case 31:
                                            if (!terminalTypeSent)
                                            {
                                                // Resetting sendCount to -1 makes the size
                                                // comparison in comWindowSize fail for any
                                                // non-negative width, so the size is sent straight
                                                // away.
                                                terminalTypeSent = true;
                                                SendCommand(251);
                                                sendCount = -1; // Force update
                                                comWindowSize();
                                            }

                                            break;
                                        default:
                                            OnSecurityRequest();
                                            break;
                                    }
                                    break;
                                // DON'T
                                case 254:

                                    // DON'T for option 0 turns echoEnabled off and confirms with
                                    // WON'T; every other option is handed to OnSecurityReset.
                                    switch (comState)
                                    {
                                        case 0:
                                            if (echoEnabled)
                                            {
                                                echoEnabled = false;
                                                SendCommand(252);
                                            }

                                            break;
                                        default:
                                            OnSecurityReset();
                                            break;

                                    }
                                    break;
                            }
                            break;
                        // part of option
                        case StateSubOption:
                            // The first byte after IAC SB names the option, and it replaces
                            // whatever comState held before.
                            comState = ch;
                            optionCount = StateSubOptionData;
                            break;
                        // collecting suboption
                        case StateSubOptionData:
                            // Bytes up to the next IAC are stored through StoreOption.
                            if (ch == Iac)
                            {
                                optionCount = StateSubOptionIac;
                            }
                            else
                            {
                                StoreOption(ch);
                            }
                            break;
                        // IAC SB option IAC
                        case StateSubOptionIac:
                            // IAC
                            if (ch == Se)
                            {
                                // SE
                                optionCount = StateData;
                                // Only a terminal-type subnegotiation is answered here, with code
                                // 0 followed by the configured name; any other goes to
                                // ProcessOptions. Either way the stored length is cleared for the
                                // next one.
                                switch (comState)
                                {
                                    // transmit termina ltype (RFC 779: TELNET TERMINAL-TYPE OPTION)
                                    case OptionTerminalType:
                                        string name = glinkMain.config.com.telnetType;
                                        if (name == null) // can happen when restoring from preferences when running in emulation mode
                                        {
                                            name = string.Empty;
                                        }
                                        SendSubnegotiation(0, name.ToCharArray());
                                        break;
                                    default:
                                        ProcessOptions();
                                        break;
                                }
                                optionBufferLength = 0;
                            }
                            else
                            {
                                // error: IAC were trashed during transfer
                                ProcessOptions();
                                optionBufferLength = 0;
                            }
                            break;

                        // Reached only while windowSizeSent is false: a NUL after a CR is dropped,
                        // an IAC starts a command, and any other byte is returned as data.
                        case StateAfterCr:
                            // CRNUL, CRLF, CRの直後の文字
                            if (ch == Iac)
                            {
                                optionCount = StateIac;
                            }
                            else
                            {
                                optionCount = StateData;
                                if (ch != 0 && !discardUntilTimingMark)
                                {
                                    // CRNULのCRじゃない
                                    return;
                                }
                            }

                            break;
                    } //  switch (How)		
                }

                // The chunk held no data to return, so clear the pending-byte marker before
                // reading more or returning.
                receiveWriteIndex = 0;
            }
        }
        /// <summary>
        /// Sends IAC DO TIMING-MARK, starts discarding incoming data, then sends IP or BRK; the
        /// server's WILL or WONT for option 6 ends the discard.
        /// </summary>
        public override void comSendBreak()
        {
            if (isComGoing())
            {
                SendSequence(DataMarkSequence);
                discardUntilTimingMark = true;
                if (glinkMain.config.com.telnetUseIP)
                {
                    SendSequence(InterruptSequence);
                }
                else
                {
                    SendSequence(BreakSequence);
                }
            }
        }
        /// <summary>
        /// Connects and clears every negotiation flag. It then sends the opening offers in one
        /// write: suppress go-ahead both ways, binary both ways if telnetBinary is set, a DO for
        /// option 1 when echo-plex is on, and whatever AppendSecurityToken adds.
        /// </summary>
        void StartNegotiation()
        {
            Connect();
            if (!isComGoing())
            {
                return;
            }

            glinkMain.status.resetComError();
            echoEnabled = windowSizeSent = suppressGoAhead = terminalTypeSent = statusSent = authenticationSent = endOfRecordEnabled = false;
            string x =
                "\u00ffû\u0003" + // WILL suppress go ahead
                "\u00ffý\u0003"; // DO suppress go ahead

            if (glinkMain.config.com.telnetBinary)
            {
                x +=
                 "\u00ffû\0" + // WILL binary
                 "\u00ffý\0"; // DO binary
            }

            lock (glinkMain.emu)
            {
                if (glinkMain.emu.isEchoPlex()) // server sends our local echo?
                {
                    x += "\u00ffý\u0001"; // Let me do local echo
                }
            }

            x = AppendSecurityToken(x);
            byte[] s = StringToBytes(x);
            if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
            {
                for (int i = 0; i < s.Length; i++)
                {
                    glinkMain.debug.protocolOutput(s[i], 1);
                }
            }
            writeBytes(s, s.Length);
        }
        /// <summary>
        /// Sends the screen size as an option 31 subnegotiation: IAC SB 31, then the width and the
        /// height as two bytes each, high byte first, then IAC SE. This happens only after the
        /// server has asked for it and only when the size has changed. Example: 80 by 24 goes out
        /// as 255 250 31 0 80 0 24 255 240, and a width of 300 becomes 1 44.
        /// </summary>
        public void comWindowSize()
        {
            if (!terminalTypeSent)
            // negotiated?
            {
                return;
            }

            if (!isComGoing())
            {
                return;
            }

            // sendCount and receiveCount hold the width and height last sent.
            if (sendCount == glinkMain.screen.logicalXSize &&
                receiveCount == glinkMain.screen.logicalYSize)
            {
                return; // no change
            }

            sendCount = glinkMain.screen.logicalXSize;
            receiveCount = glinkMain.screen.logicalYSize;
            windowSizeBuffer[0] = (byte)255;
            windowSizeBuffer[1] = (byte)250;
            windowSizeBuffer[2] = (byte)31;
            windowSizeBuffer[3] = (byte)(sendCount >> 8);
            windowSizeBuffer[4] = (byte)(sendCount & 0xff);
            windowSizeBuffer[5] = (byte)(receiveCount >> 8);
            windowSizeBuffer[6] = (byte)(receiveCount & 0xff);
            windowSizeBuffer[7] = (byte)255;
            windowSizeBuffer[8] = (byte)240;
            writeBytes(windowSizeBuffer, 9);
        }
        /// <summary>
        /// After the base class switches to 8-bit, offer and request binary mode if connected.
        /// </summary>
        public override void com8bit()
        {
            base.com8bit();
            if (isComGoing())
            {
                SendSequence(BinaryModeSequence);
            }
        }
        /// <summary>
        /// After the base class switches back, send WONT and DON'T for binary if connected.
        /// </summary>
        public override void comXbit()
        {
            base.comXbit();
            if (isComGoing())
            {
                SendSequence(NonBinaryModeSequence);
            }
        }
        /// <summary>
        /// Starting the worker connects and sends the opening negotiation through StartNegotiation.
        /// </summary>
        internal override void onWorkerStart()
        {
            StartNegotiation();
        }
    }
}
