/*
 * Runs a Telnet session in which application data travels as records ended by IAC EOR, each record
 * starting with a five-byte header. addSendByte collects outgoing bytes in sendBuffer behind a
 * reserved five-byte header and sends them as one record when a 3 or 4 arrives. fillComBuffer
 * reads the socket into receiveBuffer3 and hands bytes to the caller one at a time through
 * receiveBuffer. Along the way it answers option negotiation, collects host status text, and turns
 * IAC EOR and IAC GA into 23 and 3. Both directions share mode, commsFC1/commsFC2 and the busy and
 * keyboard-lock state: a received header starting with 96 enters data mode, status text can switch
 * to abort mode, and a received GA unlocks what a send locked. onWorkerStart must run first,
 * because startSession connects, writes the opening negotiation and sets sendLength to 5.
 */
namespace no.gallavo.glink.com
{
    using no.gallavo.glink.ui;

    public class ComTNVIP : Telnet
    {
        internal const int NegotiationNone = 0;
        internal const int NegotiationActive = 1;
        public const int TR_NONE = 0;
        public const int TR_TN3270 = 1;
        public const int TR_TN3270E = 2;
        /// <summary>
        /// Next free position in sendBuffer; positions 0 to 4 are reserved for the record header,
        /// so every send path resets this to 5 rather than 0.
        /// </summary>
        private int sendLength;
        /// <summary>
        /// Count of record bytes seen since the last record end, excluding IAC sequences; the first
        /// five fill headerBuffer, and later ones only advance the count.
        /// </summary>
        private int headerLength;
        /// <summary>
        /// True only while the byte being delivered came from IAC GA; it is cleared at the top of
        /// every fillComBuffer pass.
        /// </summary>
        private bool realEtx;
        private static int ModeNone;
        /// <summary>
        /// Set when a status record shows '+'; a later '-' is what moves mode to ModeAbort.
        /// </summary>
        private bool statusPlusSeen;
        private byte[] sendBuffer;
        /// <summary>
        /// Holds the incoming record header, and endRecord reuses its first four bytes to build a
        /// short reply.
        /// </summary>
        private readonly byte[] headerBuffer;
        /// <summary>
        /// One of ModeNone, ModeData or ModeAbort. Received headers and status text set it, and
        /// addSendByte, comSendBreak and GA handling read it.
        /// </summary>
        private int mode;
        /// <summary>
        /// Status text gathered from a record whose header starts with 98, published on IAC EOR.
        /// </summary>
        private string hostStatus;
        private static readonly int ModeData = 1;
        private static readonly int ModeAbort = 2;

        public ComTNVIP()
        {
            this.sendBuffer = new byte[8192];
            this.headerBuffer = new byte[5];
            this.mode = ModeNone;
            this.hostStatus = string.Empty;
        }

        /// <summary>
        /// Gives 992 when SSL is configured and 23 otherwise, the usual ports for Telnet over TLS
        /// and plain Telnet.
        /// </summary>
        internal override int defaultPort()
        {
            if (this.glinkMain.config.com.useSSL)
            {
                return 992;
            }
            return 23;
        }

        /// <summary>
        /// Writes a ready-made Telnet command sequence, first logging each byte as protocol output
        /// when advanced debugging is on.
        /// </summary>
        private void sendProtocol(byte[] data)
        {
            if (this.glinkMain.isDebugging() &&
                this.glinkMain.config.com.debugAdvanced)
            {
                for (var i = 0; i < data.Length; i++)
                {
                    this.glinkMain.debug.protocolOutput(data[i], 1);
                }
            }

            this.writeBytes(data, data.Length);
        }

        /// <summary>
        /// Masks each byte to 0..255 so that bytes stored as negative sbytes compare correctly
        /// against 255, 3 and 4 in addSendByte.
        /// </summary>
        public override void realComSendBuf(byte[] s, int l)
        {
            for (var i = 0; i < l; i++)
            {
                this.addSendByte(s[i] & 255);
            }
        }

        /// <summary>
        /// Treats 3 and 4 as end-of-record triggers and does not store them; any other byte is
        /// buffered only while the link is not busy or the key is not an input key, and is dropped
        /// otherwise.
        /// </summary>
        private void addSendByte(int value)
        {
            if ((value == 3) || (value == 4))
            {
                // In abort mode the terminator sends an abort instead, which also discards the
                // buffered bytes by resetting sendLength.
                if (this.mode == ModeAbort)
                {
                    this.sendAbort();
                    return;
                }
                // Locks the keyboard until the host answers with GA, unless timingMarkSent was set
                // during negotiation.
                if (!this.timingMarkSent)
                {
                    this.SetBusyComms(true);
                    this.glinkMain.emu.maybeKeybLocked();
                }
                this.mode = ModeNone;
                // IAC EOR closes the record; the header is then written into the reserved
                // positions 0 to 4, echoing back the flow-control bytes taken from the last
                // received header.
                this.sendBuffer[this.sendLength++] = 255;
                this.sendBuffer[this.sendLength++] = 239;
                this.sendBuffer[0] = 96;
                this.sendBuffer[1] = 0;
                this.sendBuffer[2] = this.commsFC1;
                this.sendBuffer[3] = this.commsFC2;
                // After the flow-control bytes are echoed once, they fall back to 32 until the
                // next received header supplies new ones.
                this.commsFC1 = 32;
                this.commsFC2 = 32;
                this.sendBuffer[4] = 2;
                if (this.glinkMain.isDebugging() &&
                    this.glinkMain.config.com.debugAdvanced)
                {
                    // Logs the five header bytes as protocol output and the rest, including the
                    // trailing IAC EOR, as comms output.
                    for (var i = 0; i < 5; i++)
                    {
                        this.glinkMain.debug.protocolOutput(
                            this.sendBuffer[i], 1);
                    }
                    for (var i = 5; i < this.sendLength; i++)
                    {
                        this.glinkMain.debug.commsOutput(this.sendBuffer[i]);
                    }
                }

                this.writeBytes(this.sendBuffer,
                    this.sendLength);
                // Keeps the header area reserved for the next record.
                this.sendLength = 5;
            }
            else if (!this.isBusyComms() || !this.glinkMain.emu.isInputKey())
            {
                // 8189 leaves room for the worst case: a 255 at index 8188 doubles to 8190, then
                // IAC EOR fills 8190 and 8191 of the 8192-byte buffer. Bytes beyond that are
                // silently dropped.
                if (this.sendLength < 8189)
                {
                    this.sendBuffer[this.sendLength++] =
                        (byte) value;
                    // A data byte of 255 is doubled so the host does not read it as the start of a
                    // Telnet command.
                    if (value == 255)
                    {
                        this.sendBuffer[this.sendLength++] =
                            (byte) value;
                    }
                }
            }
        }

        /// <summary>
        /// Called at IAC EOR or GA. When a full header arrived and bit 0 of its second byte is set,
        /// it replies with four bytes: the received first byte, 10, then IAC EOR. It always resets
        /// the header count and the option parser state.
        /// </summary>
        private void endRecord()
        {
            if (this.headerLength >= 5)
            {
                if ((this.headerBuffer[1] & 1) != 0)
                {
                    this.headerBuffer[1] = 10;
                    this.headerBuffer[2] = 255;
                    this.headerBuffer[3] = 239;
                    if (this.glinkMain.isDebugging() &&
                        this.glinkMain.config.com.debugAdvanced)
                    {
                        for (var i = 0; i < 4; i++)
                        {
                            this.glinkMain.debug.protocolOutput(
                                this.headerBuffer[i], 1);
                        }
                    }

                    this.writeBytes(this.headerBuffer, 4);
                }
            }
            this.optionCount = 0;
            this.headerLength = 0;
        }

        /// <summary>
        /// Returns the configured server target, with null treated as empty; when serverTargetIa is
        /// set, the user is prompted with that value as the default, and a null answer falls back
        /// to it.
        /// </summary>
        private string getServerTarget()
        {
            var target = this.glinkMain.config.com.serverTarget;
            if (target == null)
            {
                target = string.Empty;
            }
            if (!this.glinkMain.config.com.serverTargetIa)
            {
                return target;
            }
            return UI.genericInput(this.glinkMain, -1, -1, Texts.getText(4147),
                       Texts.getText(4194) + global::Glink.Internal.StringTable.GetString2(11458), target, 255, false,
                       false, false) ?? target;
        }

        /// <summary>
        /// Consumes socket data until one byte is ready for the caller in receiveBuffer[0], with
        /// receiveWriteIndex 1, or until no data is available. Header bytes, negotiation and status
        /// text are handled here and never delivered.
        /// </summary>
        public override void fillComBuffer(bool mayBlock)
        {
            while (true)
            {
                this.realEtx = false;
                if (!this.isComGoing())
                {
                    return;
                }
                // The read chunk is used up; a new read happens only when blocking is allowed, and
                // -1 or a stopped link ends the call.
                if (this.lastCommand >= this.sequenceNumber)
                {
                    if (!mayBlock)
                    {
                        return;
                    }
                    this.lastCommand = 0;
                    this.sequenceNumber =
                        this.readBytes(this.receiveBuffer3,
                            this.receiveBuffer3.Length);
                    if ((!this.isComGoing()) || (this.sequenceNumber == -1))
                    {
                        return;
                    }
                }
                while (this.sequenceNumber > this.lastCommand)
                {
                    // Each byte is staged at receiveBuffer[0] with write index 1, so a return
                    // anywhere below hands exactly that byte, possibly rewritten, to the caller.
                    this.receiveReadIndex = 0;
                    this.receiveWriteIndex = 1;
                    this.receiveBuffer[this.receiveReadIndex] =
                        this.receiveBuffer3[this.lastCommand++];
                    var value = (this.receiveBuffer[this.receiveReadIndex] & 255);
                    if (this.glinkMain.isDebugging() &&
                        this.glinkMain.config.com.debugAdvanced)
                    {
                        this.glinkMain.debug.commsInput(value);
                    }
                    // optionCount is the Telnet parser state: 0 is plain data, 1 follows IAC, 2
                    // expects an option after WILL/WONT/DO/DONT, 3 expects the subnegotiation
                    // option, and 4 and 5 collect subnegotiation bytes.
                    switch (this.optionCount)
                    {
                        case 0:
                            if (value == 255)
                            {
                                this.optionCount = 1;
                            }
                            else if (this.headerLength < 5)
                            {
                                this.headerBuffer[this.headerLength++] = (byte) value;
                                // In a status record the count is held at 4, so each further byte
                                // overwrites headerBuffer[3] and is added to hostStatus. For
                                // example, 98, x, y, '+', 'O', 'K' gives hostStatus "+OK" and sets
                                // statusPlusSeen.
                                if (this.headerBuffer[0] == 98)
                                {
                                    switch (this.headerLength)
                                    {
                                        case 1:
                                            this.hostStatus = string.Empty;
                                            this.glinkMain.status.setHostStatus(
                                                this.hostStatus, true, false);
                                            break;
                                        case 4:
                                            this.hostStatus += (char) value;
                                            if (this.headerBuffer[3] == '+')
                                            {
                                                this.statusPlusSeen = true;
                                            }
                                            else if ((this.headerBuffer[3] == '-') &&
                                                     this.statusPlusSeen)
                                            {
                                                this.mode =
                                                    ModeAbort;
                                            }
                                            this.headerLength--;
                                            break;
                                    }
                                }
                                else if (this.headerBuffer[0] == 96)
                                {
                                    this.mode = ModeData;
                                }
                                // Once the fifth header byte arrives, header bytes 2 and 3 become
                                // the flow-control values that addSendByte sends back with the
                                // next record.
                                if (this.headerLength == 5)
                                {
                                    this.printingComms = (this.headerBuffer[0] == 104);
                                    this.printingComms = false;
                                    this.commsFC1 = this.headerBuffer[2];
                                    this.commsFC2 = this.headerBuffer[3];
                                }
                            }
                            else
                            {
                                // Past the header, bytes are payload and are returned to the
                                // caller. The sixth byte of a record whose header starts with 104
                                // turns printing on unless it is 27.
                                this.headerLength++;
                                if ((this.headerLength == 6) && (value != 27) &&
                                    (this.headerBuffer[0] == 104))
                                {
                                    this.printingComms = true;
                                }
                                return;
                            }
                            break;

                        case 1:
                            switch (value)
                            {
                                // IAC IAC is an escaped data byte; receiveBuffer[0] already holds
                                // 255, so it is delivered as data.
                                case 255:
                                    this.optionCount = 0;
                                    return;

                                // End of record: status text beginning with '+' or '-' is
                                // published, then the byte is delivered as 23. In abort mode it is
                                // handled like GA instead and becomes 3.
                                case 239:
                                    if (this.hostStatus.Length > 0)
                                    {
                                        if ((this.hostStatus[0] == '+') ||
                                            (this.hostStatus[0] == '-'))
                                        {
                                            this.glinkMain.status.setHostStatus(
                                                this.hostStatus, true, false,
                                                this.glinkMain);
                                        }
                                        this.hostStatus = string.Empty;
                                    }
                                    this.endRecord();
                                    this.receiveBuffer[this.receiveReadIndex] = 23;
                                    if (this.mode == ModeAbort)
                                    {
                                        this.statusPlusSeen = false;
                                        goto case 249;
                                    }
                                    return;

                                // Go-ahead ends the turn: the byte is delivered as 3 and marked as
                                // a real ETX. In data or abort mode it also clears busy and
                                // unlocks the keyboard.
                                case 249:
                                    this.endRecord();
                                    this.receiveBuffer[this.receiveReadIndex] = 3;
                                    this.realEtx = true;
                                    if ((this.mode == ModeData) ||
                                        (this.mode == ModeAbort))
                                    {
                                        this.SetBusyComms(false);
                                        this.glinkMain.emu.setKeybLocked(false);
                                    }
                                    return;

                                // Subnegotiation start; optionBuffer[0] is preset to 255, so a
                                // SEND request is seen only if StoreOption puts a 1 there.
                                case 250:
                                    this.optionBuffer[0] = 255;
                                    this.optionBufferLength = 0;
                                    this.optionCount = 3;
                                    break;

                                case 251:
                                case 252:
                                case 253:
                                case 254:
                                    this.optionIndex = value;
                                    this.optionCount = 2;
                                    break;

                                // Other Telnet commands after IAC are ignored.
                                default:
                                    this.optionCount = 0;
                                    break;
                            }
                            break;

                        case 2:
                            this.optionCount = 0;
                            this.comState = value;
                            // WILL binary (0) or EOR (25) is accepted silently. A first WILL 3
                            // calls SendCommand with 253 and sets both flags, so it is answered
                            // once. Any other WILL calls SendCommand with 254.
                            switch (this.optionIndex)
                            {
                                case 251:
                                    switch (this.comState)
                                    {
                                        case 25:
                                        case 0:
                                            break;

                                        case 3:
                                            if (!this.authenticationSent)
                                            {
                                                this.authenticationSent = true;
                                                this.timingMarkSent = true;
                                                this.SendCommand(253);
                                            }
                                            break;

                                        default:
                                            this.SendCommand(254);
                                            break;
                                    }
                                    break;

                                case 252:
                                    // WONT 3 is answered by SendCommand with 254 only if the
                                    // earlier WILL 3 was accepted, and it clears the flags so a
                                    // later WILL 3 is accepted again.
                                    switch (this.comState)
                                    {
                                        case 25:
                                        case 0:
                                            break;

                                        case 3:
                                            if (this.authenticationSent)
                                            {
                                                this.authenticationSent = false;
                                                this.timingMarkSent = false;
                                                this.SendCommand(254);
                                            }
                                            break;
                                    }
                                    break;

                                case 253:
                                    // DO 24 is answered by SendCommand with 251 only while
                                    // suppressGoAhead is false; startSession sets it true after
                                    // sending its own opening, so no duplicate goes out. Any other
                                    // unknown DO calls SendCommand with 252.
                                    switch (this.comState)
                                    {
                                        case 25:
                                        case 0:
                                            break;

                                        case 24:
                                            if (!this.suppressGoAhead)
                                            {
                                                this.suppressGoAhead = true;
                                                this.SendCommand(251);
                                            }
                                            break;

                                        default:
                                            this.SendCommand(252);
                                            break;
                                    }
                                    break;

                                case 254:
                                    // DONT for 0, 25 or 24 is ignored, and any other DONT calls
                                    // SendCommand with 252.
                                    switch (this.comState)
                                    {
                                        case 25:
                                        case 0:
                                        case 24:
                                            break;

                                        default:
                                            this.SendCommand(252);
                                            break;
                                    }
                                    break;
                            }
                            break;

                        case 3:
                            this.comState = value;
                            this.optionCount = 4;
                            break;

                        // Subnegotiation bytes are stored until an IAC; after it, only 240 (SE)
                        // ends the block, and any other byte is not stored and collection
                        // continues.
                        case 4:
                            if (value == 255)
                            {
                                this.optionCount = 5;
                            }
                            else
                            {
                                this.StoreOption(value);
                            }
                            break;

                        case 5:
                            if (value != 240)
                            {
                                this.optionCount = 4;
                            }
                            else
                            {
                                this.optionCount = 0;
                                // A terminal-type request is answered with the configured type,
                                // with "@" and the server target added when one is set. For
                                // example, type "T" and target "H" send "T@H".
                                if ((this.comState == 24) &&
                                    (this.optionBuffer[0] == 1))
                                {
                                    var target = this.getServerTarget();
                                    var terminalType = this.glinkMain.config.com.telnetType;
                                    if (terminalType == null)
                                    {
                                        terminalType = string.Empty;
                                    }
                                    if (target.Length > 0)
                                    {
                                        terminalType = terminalType + '@' + target;
                                    }
                                    this.SendSubnegotiation(0, terminalType.ToCharArray());
                                    // Right after the terminal type, these bytes write IAC DO and
                                    // IAC WILL for option 25 and for option 0, and the flags are
                                    // set to match.
                                    byte[] reply =
                                    {
                                        255, 253, 25, 255, 251, 25, 255, 253, 0, 255, 251, 0
                                    };
                                    this.environmentSent = this.binaryEnabled =
                                        this.windowSizeSent =
                                            this.echoEnabled = true;
                                    if (this.glinkMain.isDebugging() &&
                                        this.glinkMain.config.com.debugAdvanced)
                                    {
                                        for (var i = 0; i < reply.Length; i++)
                                        {
                                            this.glinkMain.debug.protocolOutput(reply[i], 1);
                                        }
                                    }
                                    this.writeBytes(reply, reply.Length);
                                }
                            }

                            this.optionBufferLength = 0;
                            break;
                    }
                }
                // The chunk held no deliverable byte, so the pending count is cleared before the
                // next read.
                this.receiveWriteIndex = 0;
            }
        }

        /// <summary>
        /// Outside data mode a break becomes an abort. Otherwise IAC BRK (243) is sent and any
        /// buffered outgoing bytes are discarded by resetting sendLength.
        /// </summary>
        public override void comSendBreak()
        {
            if (this.isComGoing())
            {
                if (this.mode != ModeData)
                {
                    this.sendAbort();
                    return;
                }
                base.comSendBreak();
                byte[] data = {255, 243};
                this.sendProtocol(data);
                this.sendLength = 5;
            }
        }

        /// <summary>
        /// Sends IAC 245 and discards the buffered record. Like a normal send, it locks the
        /// keyboard until GA unless timingMarkSent is set.
        /// </summary>
        private void sendAbort()
        {
            if (this.isComGoing())
            {
                this.mode = ModeNone;
                byte[] data = {255, 245};
                this.sendProtocol(data);
                this.sendLength = 5;
                if (!this.timingMarkSent)
                {
                    this.SetBusyComms(true);
                    this.glinkMain.emu.maybeKeybLocked();
                }
            }
        }

        public override bool canTellARealETX()
        {
            return true;
        }

        /// <summary>
        /// Lets the caller tell a 3 made from IAC GA apart from a data byte 3; it is valid only for
        /// the byte just returned by fillComBuffer.
        /// </summary>
        public override bool isThisARealETX()
        {
            return this.realEtx;
        }

        /// <summary>
        /// Does nothing when the state is unchanged. On stop it ends printing, clears busy, unlocks
        /// the keyboard and sends notification 4. On start it sends 3, and then either locks the
        /// keyboard when initialTurn is 0 or 2, so the host speaks first, or sends notification 7.
        /// </summary>
        internal override void SetComGoing(bool going)
        {
            if (this.comGoing == going)
            {
                return;
            }
            var hostStarts = (this.glinkMain.config.com.initialTurn == 2) ||
                    (this.glinkMain.config.com.initialTurn == 0);
            this.comGoing = going;
            if ((!this.comGoing) && (this.glinkMain.emu != null))
            {
                this.glinkMain.emu.printStop();
            }
            if (going)
            {
                this.glinkMain.notifyGlinkApi(3);
            }
            else
            {
                this.SetBusyComms(false);
                if (this.glinkMain.emu != null)
                {
                    this.glinkMain.emu.setKeybLocked(false);
                }
                this.glinkMain.notifyGlinkApi(4);
            }
            if (going && hostStarts)
            {
                this.SetBusyComms(true);
                this.glinkMain.emu.setKeybLocked(true, false);
            }
            if (going && (!hostStarts))
            {
                this.glinkMain.notifyGlinkApi(7);
            }
            if (this.glinkMain.status != null)
            {
                this.glinkMain.status.setComGoing(going);
            }
        }

        /// <summary>
        /// Clears every negotiation flag before connecting, so guards such as authenticationSent
        /// and suppressGoAhead start fresh for each session.
        /// </summary>
        private void startSession()
        {
            this.windowSizeSent = this.echoEnabled =
                this.environmentSent = this.binaryEnabled =
                    this.suppressGoAhead = this.authenticationSent = false;
            this.timingMarkSent = false;
            this.Connect();
            if (!this.isComGoing())
            {
                return;
            }
            this.glinkMain.status.resetComError();
            if (this.sendBuffer == null)
            {
                this.comStop();
                this.glinkMain.status.setComError(732, false);
                return;
            }
            var text = string.Empty + 'ÿ' + string.Empty + 'û' + string.Empty + '\u0018';
            text = AppendSecurityToken(text);
            var data = StringToBytes(text);
            // Set before writing, so the host's DO 24 gets no second WILL in fillComBuffer.
            this.suppressGoAhead = true;
            if (this.glinkMain.isDebugging() &&
                this.glinkMain.config.com.debugAdvanced)
            {
                for (var i = 0; i < data.Length; i++)
                {
                    this.glinkMain.debug.protocolOutput(data[i], 1);
                }
            }

            this.writeBytes(data, data.Length);
            // Reserves the header area before the first outgoing byte is buffered.
            this.sendLength = 5;
        }
        internal override void onWorkerStart()
        {
            // Marks the turn as known before startSession connects and sends the opening
            // negotiation.
            this.turnKnown = true;
            this.startSession();
        }
    }
}
