/*
 * Speaks a length-prefixed packet protocol over the inherited TCP connection. Bytes typed at the
 * terminal are collected in serverBuffer by sendChar and flushed as typed packets when a
 * turn-ending character arrives. Incoming packets are parsed by fillComBuffer: the bodies of data
 * packets stay in receiveBuffer for comGet, while control packet bodies are copied into commands
 * and dispatched by handlePacket. onWorkerStart calls startSession to send the opening parameters,
 * and handlePacket then moves comState through a handshake driven by PacketInit replies. turnMode
 * records a send that had to wait; handlePacket flushes it with sendOutput once the server hands
 * back the turn, and every outgoing packet goes through SendPacket under a lock on the object.
 */
using no.gallavo.glink.ui;
using no.gallavo.glink.utils;
using System;
using Glink.Internal;

namespace no.gallavo.glink.com
{
    // 
    // Com for the GGate gateway protocol over TCP.
    // Every message is a two byte length followed by a one byte packet type and its data.
    // 
    public class ComGgate : TCP
    {
        // Packet types sent to the server
        internal const byte PacketData = 0;
        internal const byte PacketHello = 1;
        internal const byte PacketHelloAck = 2;
        internal const byte PacketCommand = 3;
        internal const byte PacketAck = 4;
        internal const byte PacketPing = 5;
        internal const byte PacketBreak = 6;
        internal const byte PacketEcho = 7;
        internal const byte PacketFlush = 8;
        internal const byte PacketStatus = 9;
        internal const byte PacketSysReq = 10;
        internal const byte PacketClose = 11;

        // Packet types sent from the server
        internal const byte PacketInit = 100;
        internal const byte PacketInitAck = 101;
        internal const byte PacketServerName = 102;
        internal const byte PacketReset = 103;
        internal const byte PacketTurnState = 200;
        internal const byte PacketRequestData = 201;
        internal const byte PacketTurnOff = 202;
        internal const byte PacketTurnOn = 203;
        internal const byte PacketTurnSwitch = 204;
        internal const byte PacketSpare = 205;
        internal const byte PacketSpareTwo = 206;
        internal const byte PacketTerminator = 3;

        // Connection states
        internal const int StateIdle = 0;
        internal const int StateSending = 1;
        internal const int StateWaiting = 2;
        internal const int StateReceiving = 3;
        internal const int StateAwaitAck = 4;
        internal const int StateConnected = 5;
        internal const int StateClosing = 6;
        internal const int StateFailed = 7;
        /// <summary>
        /// Link state. startSession sets Sending, handlePacket advances it through Waiting,
        /// AwaitAck, Receiving and Connected, and comStop returns it to Idle. sendChar,
        /// comSendBreak and comSendSysReq send nothing unless it is Connected.
        /// </summary>
        private int comState;

        // Turn modes
        internal const int ModeIdle = 0;
        internal const int ModeRun = 1;
        internal const int ModeHold = 2;
        /// <summary>
        /// Pending turn request set by sendChar. Run or Hold means collected output is waiting to
        /// go, and Idle means nothing is pending; sendOutput, comSendBreak and comSendSysReq reset
        /// it to Idle.
        /// </summary>
        private int turnMode;

        // Packet parsing states
        internal const int ParseStateLength = 0;
        internal const int ParseStateType = 1;
        internal const int ParseStateBody = 2;
        internal const int ParseStateDone = 3;
        /// <summary>
        /// Position in the incoming header as fillComBuffer uses it: the Length state reads the
        /// high length byte, the Type state reads the low length byte, the Body state reads the
        /// packet type byte, and Done means the remaining bytes are body.
        /// </summary>
        private int parseState;

        internal const int LineBufferSize = 2048;
        internal const int ReceiveBufferSize = 256;

        /// <summary>
        /// Environment.TickCount at the time SendPacket last wrote a packet.
        /// </summary>
        internal int lastActivityTick;
        private byte gStringType;
        /// <summary>
        /// Bytes of the current packet still to arrive. It includes the type byte until the Body
        /// state consumes it, and zero or less means the packet is complete.
        /// </summary>
        private int gStringExpectedLength;
        /// <summary>
        /// Body bytes copied into commands so far, never more than its 256 bytes.
        /// </summary>
        private int gStringReceivedLength;
        /// <summary>
        /// Number of output bytes collected at serverBuffer[3] onward and not yet sent.
        /// </summary>
        private int outputLength;
        /// <summary>
        /// Taken from commands[1] of the first accepted PacketInit; comSendBreak only behaves
        /// differently when it is above 2.
        /// </summary>
        private int serverLevel;
        /// <summary>
        /// Set when a PacketInitAck carries a nonzero first byte. While it is set, sendOutput does
        /// not mark comms busy after a turn switch.
        /// </summary>
        private bool wasLocked;
        /// <summary>
        /// Set by comSendBreak on servers above level 2 and cleared by PacketReset. While it is
        /// set, fillComBuffer skips data packet bodies and further breaks are not sent.
        /// </summary>
        private bool sentGlinkEtx;
        /// <summary>
        /// Set in onWorkerStart from a keyword in the connection parameters. It makes the handshake
        /// answer with PacketHelloAck and wait in AwaitAck, instead of answering with PacketAck.
        /// </summary>
        private bool wasKeybWaitMode;
        internal System.Threading.Thread commThread;
        /// <summary>
        /// True only while the latest fillComBuffer call has ended by appending a 3 for a complete
        /// TurnSwitch packet; isThisARealETX reports it.
        /// </summary>
        private bool comEtxLast;
        private const int G2_SHORTTOFF = 1;
        private const int G2_SHORTTON = 26;
        private const int G2_KEEPALIVE = 4;
        private const int G2_ASKID = 20;

        // Stuff for trace
        private bool sTraceOn;
        /// <summary>
        /// Server trace switches. csTrace sets them from the connection parameters, toggleSTrace
        /// and toggleDTrace flip them, and the getters report them.
        /// </summary>
        private bool dTraceOn;

        // Privates
        private byte[] commands = new byte[256];
        /// <summary>
        /// Assembly area for packets sent through sendCommand. Bytes 0 and 1 hold the length, byte
        /// 2 holds the type, and the body starts at index 3, which is also where addOutputChar
        /// collects output.
        /// </summary>
        private byte[] serverBuffer = new byte[2048];
        /// <summary>
        /// Small buffer for the fixed packets built by handlingKey and sendFieldChars.
        /// </summary>
        private byte[] serverCommand = new byte[12];

        //================================================================
        // Constructor and class basics
        //================================================================

        public ComGgate()
        {
        }

        //  
        //  get port  
        //  
        internal override int defaultPort()
        {
            // An SSL setting selects the second port number; otherwise the plain one is used.
            if (this.glinkMain.config.com.useSSL)
            {
                return 30851;
            }
            else
            {
                return 30841;
            }
        }

        //  
        //  write a packet to the server  
        //  
        internal void SendPacket(byte[] buffer, int length)
        {
            // Holding the lock keeps each packet's bytes together when senders on different
            // threads write at the same time.
            lock (this)
            {
                // In advanced debugging, the three header bytes are logged as protocol output and
                // the body bytes as comms data.
                if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
                {
                    /* complete debug info if in comms trace only */
                    glinkMain.debug.protocolOutput(buffer[0], 1);
                    glinkMain.debug.protocolOutput(buffer[1], 1);
                    glinkMain.debug.protocolOutput(buffer[2], 1);
                    for (int c = 3; c < length; c++)
                    {
                        glinkMain.debug.commsOutput(buffer[c]);
                    }
                }

                lastActivityTick = System.Environment.TickCount;
                writeBytes(buffer, length);
            }
        }

        //  
        //  send the output buffer with the given packet type and length  
        //  
        private void sendCommand(byte packetType, int length)
        {
            // The header is big-endian, and its length counts the type byte plus the body, so
            // length + 2 bytes go out. For example, sendCommand(PacketBreak, 1) writes 00 01 06.
            serverBuffer[0] = (byte)(length >> 8 & 255);
            serverBuffer[1] = (byte)(length & 255);
            serverBuffer[2] = packetType;
            SendPacket(serverBuffer, length + 2);
        }

        // send the field characters once, then reset them
        private void sendFieldChars()
        {
            // Both field characters are still spaces, so there is nothing to send.
            if (commsFC1 == 32 && commsFC2 == 32)
            {
                return;
            }
            // The packet has length 5 and type 200, followed by two fixed bytes and the two field
            // characters, for 7 bytes on the wire.
            serverCommand[0] = 0;
            serverCommand[1] = 5;
            serverCommand[2] = 200;
            serverCommand[3] = 96;
            serverCommand[4] = 0;
            serverCommand[5] = commsFC1;
            serverCommand[6] = commsFC2;
            SendPacket(serverCommand, 7);
            // Resetting to spaces means the characters go out once, until the next PacketTurnState
            // supplies new ones.
            commsFC2 = 32;
            commsFC1 = 32;
        }

        // handlingKey
        public override bool handlingKey(int c)
        {
            // Keys 1, 26 and 4 send a type-3 packet with a five-byte body that differs only in its
            // last two bytes. The length is 6, so 8 bytes are written. Key 20 sends a bodyless
            // type-8 packet of 3 bytes. Any other key returns false and is left to the caller.
            if (c == 1 || c == G2_SHORTTON || c == 4) {
                serverCommand[0] = 0;
                serverCommand[2] = 3;
                serverCommand[3] = 36;
                serverCommand[4] = 42;
                serverCommand[5] = 36;
                if (c == 1) {
                    serverCommand[6] = 65;
                    serverCommand[7] = 49;
                    serverCommand[1] = 6;
                } else if (c == G2_SHORTTON) {
                    serverCommand[6] = 65;
                    serverCommand[7] = 50;
                    serverCommand[1] = 6;
                } else if (c == 4) {
                    serverCommand[6] = 73;
                    serverCommand[7] = 68;
                    serverCommand[1] = 6;
                }
            } else if (c == G2_ASKID)
            {
                serverCommand[0] = 0;
                serverCommand[1] = 1;
                serverCommand[2] = 8;
            } else {
                return false;
            }
            // The total packet size is the length field plus the two length bytes.
            SendPacket(serverCommand, serverCommand[1] + 2);
            return true;
        }


        // send the collected output

        private void sendOutput()
        {
            int comId;

            // A Hold request is sent as PacketTurnOn; anything else hands the turn over with
            // PacketTurnSwitch.
            if (turnMode == ModeHold)
            {
                comId = PacketTurnOn;
            }
            else
            {
                comId = PacketTurnSwitch;
            }
            // Output of more than three bytes that starts with the three command characters is
            // sent as PacketCommand and resets the keyboard, unless the configuration says to send
            // commands as data. Field characters only precede non-command output.
            if (!this.glinkMain.config.com.ggateCommandsAsData && outputLength > 3 &&
                serverBuffer[3] == '$' && serverBuffer[4] == '*' && serverBuffer[5] == '$')
            {
                comId = PacketCommand;
                this.glinkMain.emu.resetKeyboard();
            }
            else
            {
                sendFieldChars();
            }

            // The length counts the type byte as well. For example, 5 collected bytes give a
            // length of 6 and 8 bytes on the wire.
            sendCommand((byte)comId, outputLength + 1);
            outputLength = 0;
            // Marking comms busy makes later terminators wait in turnMode until the server's
            // PacketTurnSwitch arrives, which handlePacket uses to call sendOutput.
            if (comId == PacketTurnSwitch && !wasLocked)
            {
                SetBusyComms(true);
                this.glinkMain.emu.maybeKeybLocked();
            }
            turnMode = ModeIdle;
        }


        //  
        //  real com send bytes routine  
        //  
        public override void realComSendBuf(byte[] s, int l)
        {
            // Each byte is masked to 0–255 and fed through sendChar, so the turn rules apply to
            // every byte of the buffer.
            for (int a = 0; a < l; a++)
            {
                sendChar(s[a] & 255);
            }
        }

        public override bool canTellARealETX()
        {
            return true;
        }

        /// <summary>
        /// Reports whether the last 3 placed in the input came from a PacketTurnSwitch, not from
        /// the host data.
        /// </summary>
        public override bool isThisARealETX()
        {
            return comEtxLast;
        }

        //  
        //  get character from input line  
        //  
        public override int comGet()
        {
            int input = -1;

            // While the line is locked, or nothing is unread, -1 is returned and the buffered
            // bytes are left in place.
            if (!this.lineIsLocked)
            {
                if (receiveWriteIndex > receiveReadIndex)
                {
                    // charMask is set in startSession to 0x7F or 0xFF, which strips the top bit
                    // when 8-bit host data is off or parity stripping is on.
                    input = (int)(receiveBuffer[receiveReadIndex++] & charMask);
                }
            }
            if (input == -1)
            {
                return input;
            }
            // The first character after comIsReceiving was false is preceded by a 141 marker in
            // the circular line buffer.
            if (!this.comIsReceiving)
            {
                this.comIsReceiving = true;
                this.comLineBuf[this.comLineBufIndex] = 141;
                // The index runs from 0 up to COMLINE_BUFMAX inclusive and then wraps to 0.
                if (this.comLineBufIndex == COMLINE_BUFMAX)
                {
                    this.comLineBufIndex = 0;
                }
                else
                {
                    this.comLineBufIndex++;
                }
            }
            // Plain debugging logs each character here; advanced debugging logs it in
            // fillComBuffer instead.
            if (this.glinkMain.isDebugging() && !this.glinkMain.config.com.debugAdvanced)
            {
                this.glinkMain.debug.commsInput(input);
            }
            // While the line buffer is being secured, a space is recorded in place of the real
            // character.
            if (securingLineBuffer) {
                this.comLineBuf[this.comLineBufIndex] = (byte)' ';
            } else {
                this.comLineBuf[this.comLineBufIndex] = (byte)input;
            }
            if (this.comLineBufIndex == COMLINE_BUFMAX)
            {
                this.comLineBufIndex = 0;
            }
            else
            {
                this.comLineBufIndex++;
            }
            Com.charsReceived++;
            return input;
        }

        //  
        // add character into output buffer (after the 3 byte header). 
        private void addOutputChar(int c)
        {
            // At 2045 collected bytes, 3 + 2045 fills the 2048-byte serverBuffer. The bytes are
            // sent as PacketRequestData with a length of 2046, which writes 2048 bytes, and
            // collection restarts at zero.
            if (outputLength >= 2045)
            {
                sendFieldChars();
                sendCommand(PacketRequestData, outputLength + 1);
                outputLength = 0;
            }
            serverBuffer[3 + outputLength++] = (byte)c;
        }

        // add character into output stream.
        private void sendChar(int c)
        {
            // Characters arriving before the handshake finishes are dropped.
            if (comState != StateConnected)
            {
                return;
            }
            // A 4 ends the turn exactly like a 3.
            if (c == 4)
            {
                c = 3;
            }
            // In EmuVIP mode 0, a backspace removes the last collected byte instead of being sent,
            // and does nothing when the buffer is empty.
            if (c == 8 && this.glinkMain.emu is no.gallavo.glink.Emulation2.EmuVIP)
            {
                if (this.glinkMain.emu.getVipMode() == 0)
                {
                    // scrap the deletion.
                    if (outputLength > 0)
                    {
                        outputLength--;
                    }
                    return;
                }
            }
            // 3, 23 and 13 end a turn, and all other bytes are collected.
            if (c == 3 || c == 23 || c == 13)
            {
                bool handleETX = true;
                // Forms emulation in a nonzero VIP mode keeps a return as data, but EmuVIP in mode
                // 1 with isTXReturn makes it end the turn again.
                if (this.glinkMain.emu.formsEmulation())
                {
                    if (this.glinkMain.emu.getVipMode() != 0)
                    {
                        handleETX = false;
                    }
                }
                if (this.glinkMain.emu is no.gallavo.glink.Emulation2.EmuVIP)
                {
                    if (this.glinkMain.emu.getVipMode() == 1)
                    {
                        if (this.glinkMain.emu.isTXReturn())
                        {
                            handleETX = true;
                        }
                    }
                }

                // A 3 requests Run, and a 13 requests Run only when handleETX holds; otherwise it
                // is stored as an ordinary byte. A 23 requests Hold, which sendOutput turns into
                // PacketTurnOn.
                if (c == 3)
                {
                    turnMode = ModeRun;
                }
                else if (c == 13)
                {
                    if (handleETX)
                    {
                        turnMode = ModeRun;
                    }
                    else
                    {
                        addOutputChar(c);
                        return;
                    }
                }
                else
                {
                    turnMode = ModeHold;
                }

                // When comms are busy, turnMode stays set and the output waits for the server's
                // turn switch.
                if (!isBusyComms())
                {
                    sendOutput();
                }
            }
            else
            {
                addOutputChar(c);
            }
        }

        //  
        //  protocol specific dispatching!  
        //  
        public override void comSendBreak()
        {
            base.comSendBreak();
            // The base break runs even when not connected; only the packet depends on the state.
            if (comState != StateConnected) {
                return;
            }
            if (sentGlinkEtx) {
                return;
            }
            // On servers above level 2, a single break is allowed until PacketReset, and status
            // error 134 is shown meanwhile. Lower levels may send repeated breaks.
            if (serverLevel > 2) {
                sentGlinkEtx = true;
                this.glinkMain.status.setComError(134, false);
            }
            // The bodyless packet takes 3 bytes. Clearing turnMode drops any pending turn request,
            // but the collected bytes stay in serverBuffer.
            sendCommand(PacketBreak, 1);
            turnMode = ModeIdle;
        }

        public override void comSendSysReq()
        {
            base.comSendSysReq();
            if (comState != StateConnected) {
                return;
            }
            // Like a break, this drops any pending turn request.
            sendCommand(PacketSysReq, 1);
            turnMode = ModeIdle;
        }

        public override void comStop()
        {
            // kill polling thread
            if (commThread != null)
            {
                // The worker thread is cleared first, so a later start finds no stale thread.
                commThread.Abort();
                commThread = null;
            }

            if (isComGoing())
            {
                if (glinkMain.isDebugging())
                {
                    glinkMain.debug.commsMessage(Texts.getText(995));
                }
            }
            // Back to Idle, so sendChar and the break and sysreq senders stay silent until a new
            // handshake.
            comState = StateIdle;
            base.comStop();
            SetBusyComms(false);
        }


        private void startSession(bool reconnect)
        {
            // Connect(false) is used for a server redirect from handlePacket; the first start uses
            // Connect().
            if (reconnect)
            {
                Connect(false);
            }
            else
            {
                Connect();
            }
            if (!isComGoing())
            {
                return;
            }

            // The mask chosen here is applied by comGet to every received byte.
            if (!this.glinkMain.config.emu.host8bit ||
                this.glinkMain.config.com.stripPar)
            {
                charMask = 0x7F;
            }
            else
            {
                charMask = 0xFF;
            }
            // The opening string is built from table text around the security token (when one is
            // set), gateway type, release number, keep-alive interval (when positive), user and OS
            // user name.
            string parameters = string.Empty;
            if (comSecurityToken != null)
            {
                if (comSecurityToken.Length > 0)
                {
                    parameters = StringTable.GetString2(39346) + comSecurityToken + StringTable.GetString2(39359);
                }
            }
            parameters += StringTable.GetString2(39364) + this.glinkMain.config.com.ggateType +
                          StringTable.GetString2(39373) + GlinkVersion.releaseNumber + StringTable.GetString2(2010);
            if (this.glinkMain.config.com.ggateKeepAliveInt > 0)
            {
                parameters += StringTable.GetString2(39400) +
                              this.glinkMain.config.com.ggateKeepAliveInt;
            }
            parameters += StringTable.GetString2(39411) + this.glinkMain.user.toString() + StringTable.GetString2(2010);
            string userName = Environment.UserName;
            parameters += StringTable.GetString2(39424) + userName + StringTable.GetString2(2010);
            int length = parameters.Length;
            // The body is the PacketCommand byte followed by the string, so the length is string
            // length + 2. For example, a 40-character string gives a length of 42 and 44 bytes on
            // the wire.
            serverBuffer[3] = PacketCommand;
            Array.Copy(StringToBytes(parameters),
                       0, serverBuffer, 4, length);
            sendCommand(PacketData, length + 2);
            // The parser is reset, and comState Sending makes the next PacketInit start the
            // handshake.
            parseState = ParseStateLength;
            comState = StateSending;
        }

        /* This is where we read in communications messages and take action */
        private void handlePacket()
        {
            switch (gStringType)
            {
                case PacketInit:
                    // PacketInit needs at least a status byte and a second byte.
                    if (gStringReceivedLength < 2)
                    {
                        return;
                    }
                    // Once past the first reply, a nonzero second byte means the server is ready.
                    // A PacketStatus is sent the first time and the link becomes Connected, then
                    // control falls through to the host status update.
                    if (commands[1] != 0 && comState != StateSending)
                    {
                        if (comState != StateConnected)
                        {
                            sendCommand(PacketStatus, 1);
                            comState = StateConnected;
                        }
                    }
                    else if (comState == StateSending)
                    {
                        // First reply while Sending: status 0 accepts, commands[1] is kept as
                        // serverLevel, and the target text is sent in PacketHello.
                        if (commands[0] == 0)
                        {
                            serverLevel = commands[1];
                            string target;
                            string parameters = UI.getGgateParams(this.glinkMain, true);
                            csTrace(parameters);
                            // From level 2 on, a configured server target is sent ahead of any
                            // user parameters.
                            if (serverLevel >= 2 && this.glinkMain.config.com.serverTarget != null)
                            {
                                target = StringTable.GetString2(39437) +
                                         this.glinkMain.config.com.serverTarget +
                                         StringTable.GetString2(2010);
                                if (parameters != null)
                                {
                                    target += StringTable.GetString2(7339) + parameters;
                                }
                            }
                            else
                            {
                                target = parameters;
                            }
                            int length;
                            // Without parameters or target, PacketHello is sent with no body.
                            if (target == null)
                            {
                                length = 0;
                            }
                            else
                            {
                                length = target.Length;
                                Array.Copy(StringToBytes(target),
                                           0, serverBuffer, 3, length);
                            }
                            sendCommand(PacketHello, length + 1);
                            comState = StateWaiting;
                            // A KeepAlive is started only for a positive interval.
                            if (this.glinkMain.config.com.ggateKeepAliveInt > 0)
                            {
                                var keepAlive = new KeepAlive(this,
                                                              this.glinkMain.config.com.
                                                              ggateKeepAliveInt);
                                keepAlive.Start();
                            }
                            return;
                        }
                        // A nonzero status stops the link, then falls through to the host status
                        // update.
                        comStop();
                    }
                    else if (comState == StateWaiting)
                    {
                        // The Hello reply: keyboard-wait mode answers PacketHelloAck and waits in
                        // AwaitAck; otherwise PacketAck is sent and receiving starts.
                        if (commands[0] == 0)
                        {
                            if (wasKeybWaitMode)
                            {
                                comState = StateAwaitAck;
                                sendCommand(PacketHelloAck, 1);
                            }
                            else
                            {
                                comState = StateReceiving;
                                sendCommand(PacketAck, 1);
                            }
                            return;
                        }
                        comStop();
                    }
                    else if (comState == StateAwaitAck)
                    {
                        // The final reply in keyboard-wait mode moves to Receiving.
                        if (commands[0] == 0)
                        {
                            comState = StateReceiving;
                            return;
                        }
                        comStop();
                    }
                    else
                    {
                        // In any other state, keyboard-wait mode waits for an acknowledgement, and
                        // anything else stops the link.
                        if (wasKeybWaitMode)
                        {
                            comState = StateAwaitAck;
                            return;
                        }
                        comStop();
                    }
                    // Reached only from the first branch or after comStop, because every other
                    // branch returns. For example, 10 received bytes give 8 bytes of host status
                    // text starting at commands[2].
                    if (gStringReceivedLength > 2)
                    { /* update host status (if there is something) */
                        this.glinkMain.status.resetComError();
                        string hostStatus =
                            GByteStringConv.byteArrayToString(commands, 2, gStringReceivedLength - 2);
                        this.glinkMain.status.setHostStatus(hostStatus,
                                                            commands[0] != 0, false, this.glinkMain);
                    }
                    break;
                case PacketInitAck:
                    if (gStringReceivedLength < 2)
                    {
                        return;
                    }
                    // Only this line sets wasLocked, which changes how sendOutput treats later
                    // turn switches.
                    if (commands[0] != 0)
                    {
                        wasLocked = true;
                    }

                    // With initialTurn 1 the keyboard starts unlocked; otherwise it stays locked
                    // from SetComGoing until the server's turn switch.
                    if (this.glinkMain.config.com.initialTurn == 1)
                    {
                        SetBusyComms(false);
                        this.glinkMain.emu.setKeybLocked(false);
                    }
                    comState = StateConnected;
                    break;
                case PacketReset:
                    // Allows another break and clears the error 134 shown by comSendBreak.
                    sentGlinkEtx = false;
                    if (this.glinkMain.status.getError() == 134)
                    {
                        this.glinkMain.status.resetComError();
                    }
                    break;
                case PacketServerName:
                    // Only valid during the opening exchange: the session is reconnected to the
                    // received server name. The configured names are restored after startSession
                    // returns, so the redirect is not kept in the configuration.
                    if (comState == StateSending)
                    {
                        closeStreams();
                        string serverName = this.glinkMain.config.com.serverName;
                        string altServerName = this.glinkMain.config.com.altServerName;
                        this.glinkMain.config.com.serverName = GByteStringConv.byteArrayToString(commands, 0, gStringReceivedLength);
                        this.glinkMain.config.com.altServerName = null;

                        startSession(true);

                        this.glinkMain.config.com.serverName = serverName;
                        this.glinkMain.config.com.altServerName = altServerName;
                    }
                    else
                    {
                        comStop();
                    }
                    break;
                case PacketTurnState:
                    // At least four bytes are needed. commands[1] equal to 26 turns on printing,
                    // and bytes 2 and 3 become the field characters that sendFieldChars sends
                    // before the next output.
                    if (gStringReceivedLength < 4)
                    {
                        return;
                    }
                    printingComms = commands[1] == G2_SHORTTON;
                    commsFC1 = commands[2];
                    commsFC2 = commands[3];
                    break;
                case PacketTurnOff:
                case PacketTurnOn:
                    printingComms = false;
                    break;
                case PacketTurnSwitch:
                    // While printing, the switch is answered with PacketEcho. Otherwise the
                    // keyboard unlocks and any output held by turnMode is sent now.
                    if (printingComms)
                    {
                        printingComms = false;
                        sendCommand(PacketEcho, 1);
                    }
                    else
                    {
                        SetBusyComms(false);
                        this.glinkMain.emu.setKeybLocked(false);
                        if (turnMode != ModeIdle)
                        {
                            sendOutput();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        // fillComBuffer
        public override void fillComBuffer(bool mayBlock)
        {
            // Loops until the input is exhausted for a non-blocking call, until data bytes are
            // ready for comGet, or until the connection stops.
            for (; ; )
            {
                comEtxLast = false;
                // A complete packet is dispatched before more is read, and parsing restarts at the
                // length bytes.
                if (parseState == ParseStateDone)
                {
                    if (gStringExpectedLength <= 0)
                    {
                        handlePacket();
                        parseState = ParseStateLength;
                        if (!isComGoing())
                        {
                            return;
                        }
                    }
                }
                // A non-blocking caller returns as soon as nothing is waiting on the socket.
                if (!mayBlock && checkDataAvailable() == 0)
                {
                    return;
                }
                int serverInQ;
                // Reads two bytes for the length, one byte in the Type state, and otherwise the
                // rest of the packet, capped at one less than receiveBuffer's length.
                if (parseState == ParseStateLength)
                {
                    serverInQ = 2;
                }
                else if (parseState == ParseStateType)
                {
                    serverInQ = 1;
                }
                else if (gStringExpectedLength >= receiveBuffer.Length)
                {
                    serverInQ = receiveBuffer.Length - 1;
                }
                else
                {
                    serverInQ = gStringExpectedLength;
                }
                readToBuffer(serverInQ);

                if (!isComGoing())
                {
                    return;
                }

                // See where we are
                while (receiveWriteIndex > receiveReadIndex)
                {
                    if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced
                        && parseState != ParseStateDone)
                    {
                        glinkMain.debug.protocolInput(receiveBuffer[receiveReadIndex], 1);
                    }
                    switch (parseState)
                    {
                        case ParseStateLength:
                            // Example: 00 03 CA 41 42 gives 0 here and 3 in the next state. The
                            // type byte 202 (PacketTurnOff) then leaves 2. Both data bytes stay
                            // for comGet, and the next call dispatches the packet.
                            gStringExpectedLength = (receiveBuffer[receiveReadIndex++] & 255) << 8;
                            parseState = ParseStateType;
                            continue;
                        case ParseStateType:
                            gStringExpectedLength += receiveBuffer[receiveReadIndex++] & 255;
                            parseState = ParseStateBody;
                            continue;
                        case ParseStateBody:
                            // The type byte counts toward the length, so the expected count drops
                            // by one.
                            gStringType = receiveBuffer[receiveReadIndex++];
                            parseState = ParseStateDone;
                            gStringReceivedLength = 0;
                            gStringExpectedLength--;
                            // With more bytes waiting, the loop goes on to the Done case. With
                            // nothing left and nothing expected, the switch falls to the code
                            // below with no body bytes.
                            if (gStringExpectedLength != 0 || receiveWriteIndex != receiveReadIndex)
                            {
                                continue;
                            }
                            break;
                        case ParseStateDone:
                            break;
                        default:
                            continue;
                    }

                    // Every byte now in the buffer belongs to the current packet, because each
                    // read is capped at the bytes still expected.
                    int availableInString = receiveWriteIndex - receiveReadIndex;
                    gStringExpectedLength -= availableInString;
                    if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
                    {
                        for (int e = 0; e < availableInString; e++)
                        {
                            glinkMain.debug.commsInput(receiveBuffer[e + receiveReadIndex]);
                        }
                    }
                    // Data packet bodies are left in receiveBuffer for comGet instead of going to
                    // commands.
                    if (gStringType == PacketRequestData || gStringType == PacketTurnOff ||
                        gStringType == PacketTurnOn || gStringType == PacketTurnSwitch)
                    {
                        if (sentGlinkEtx)
                        {
                            // Data arriving after a break on a level 3 or higher server is
                            // skipped, and parsing continues.
                            receiveReadIndex += availableInString;  // ignore server data
                        }
                        else
                        {
                            // At the end of the packet, PacketTurnOn or a printing turn switch
                            // appends a 23, and a plain PacketTurnSwitch appends a 3 and sets
                            // comEtxLast. The return keeps parseState Done, so the next call
                            // dispatches the packet.
                            if (gStringExpectedLength <= 0)
                            {
                                if (gStringType == PacketTurnOn ||
                                    (gStringType == PacketTurnSwitch && printingComms))
                                {
                                    receiveBuffer[receiveWriteIndex++] = 23;
                                }
                                else if (gStringType == PacketTurnSwitch)
                                {
                                    receiveBuffer[receiveWriteIndex++] = 3;
                                    comEtxLast = true;
                                }
                            }
                            return;
                        }
                    }
                    else
                    {
                        /* Copy data to command buffer */
                        int a;
                        // Control bodies beyond the 256 bytes of commands are consumed but not
                        // stored.
                        if (gStringReceivedLength + availableInString > commands.Length)
                        {
                            a = commands.Length - gStringReceivedLength;
                        }
                        else
                        {
                            a = availableInString;
                        }
                        if (a > 0)
                        {
                            Array.Copy(receiveBuffer, receiveReadIndex, commands, gStringReceivedLength, a);
                            gStringReceivedLength += a;
                        }
                        receiveReadIndex += availableInString;
                    }
                }
            }
        }

        internal override void onWorkerStart()
        {
            // The turn is known and an end-of-text is needed for this protocol; the upper-cased
            // parameters decide the trace switches and keyboard-wait mode before the session
            // starts.
            turnKnown = true;
            commsNeedETX = true;
            string parameters = UI.getGgateParams(glinkMain, false);
            csTrace(parameters);
            if (parameters != null)
            {
                parameters = parameters.ToUpper();
                wasKeybWaitMode = parameters.IndexOf(StringTable.GetString2(39448)) >= 0;
            }
            if (glinkMain.isDebugging()) {
                glinkMain.debug.commsMessage(StringTable.GetString2(39455));
            }
            startSession(false);
        }

        public override void comConnectMenu()
        {
            // The connect menu is offered only while the connection is up.
            if (isComGoing())
            {
                UI.ggateConnectMenu(this.glinkMain, this);
            }
        }

        public void toggleSTrace()
        {
            string trace = string.Empty;
            // The flag flips first, and the packet sent matches its new value.
            sTraceOn = !sTraceOn;
            if (!sTraceOn)
            {
                trace = StringTable.GetString2(39476);
            }
            else
            {
                trace = StringTable.GetString2(39491);
            }
            int length = trace.Length;
            // The trace text is written as the body at serverBuffer[3] and sent as PacketHello
            // with length + 1.
            System.Array.Copy(StringToBytes(trace), 0, serverBuffer, 3,
                              length);
            sendCommand(PacketHello, length + 1);
        }

        public void toggleDTrace()
        {
            // The flag flips first, and the packet sent matches its new value.
            dTraceOn = !dTraceOn;
            string trace = string.Empty;
            if (!dTraceOn)
            {
                trace = StringTable.GetString2(39504);
            }
            else
            {
                trace = StringTable.GetString2(39519);
            }
            int length = trace.Length;
            System.Array.Copy(StringToBytes(trace), 0, serverBuffer, 3,
                              length);
            sendCommand(PacketHello, length + 1);
        }

        public bool getSTrace()
        {
            return sTraceOn;
        }

        public bool getDTrace()
        {
            return dTraceOn;
        }

        //  
        //  read trace switches from the connection parameters  
        //  
        private void csTrace(string parameters)
        {
            // Both switches start off. Each is set only when its enabling keyword is present and
            // its disabling keyword is absent.
            dTraceOn = sTraceOn = false;
            if (parameters == null)
            {
                return;
            }

            string upper = parameters.ToUpper();
            if (upper.IndexOf(StringTable.GetString2(39532)) < 0)
            {
                if (upper.IndexOf(StringTable.GetString2(39547)) >= 0)
                {
                    dTraceOn = true;
                }
            }

            if (upper.IndexOf(StringTable.GetString2(39554)) < 0)
            {
                if (upper.IndexOf(StringTable.GetString2(39569)) >= 0)
                {
                    sTraceOn = true;
                }
            }
        }

        internal override void SetComGoing(bool going)
        {
            comGoing = going;
            // Stopping also stops any printing the emulator is doing.
            if (!comGoing && this.glinkMain.emu != null)
            {
                this.glinkMain.emu.printStop();
            }
            // A new connection starts busy with the keyboard locked, until the server's turn
            // switch or an initialTurn of 1 in PacketInitAck releases it.
            if (going)
            {
                SetBusyComms(true);
                this.glinkMain.emu.setKeybLocked(true, false);
            }
            // The API is told 3 on start and 4 on stop.
            this.glinkMain.notifyGlinkApi(going ? 3 : 4);
            if (this.glinkMain.status != null)
            {
                this.glinkMain.status.setComGoing(going);
            }
        }
    }
}
