/*
 * Implements a Telnet protocol layer on top of TCP. It builds IAC command and subnegotiation byte
 * sequences and sends them through writeBytes. When advanced debugging is on, each outgoing byte
 * is first echoed to the protocol debug output. Most logic handles option code 60, the security
 * exchange, and is tied together by comState, which holds the option code currently being handled
 * and must be set before these methods run. Incoming subnegotiation values are collected with
 * StoreOption, then dispatched by ProcessOptions, which empties the buffer afterwards.
 */
namespace no.gallavo.glink.com
{
    public abstract class Telnet : TCP
    {
        internal const int EndOfRecordCode = 239;
        internal const int SubnegotiationEndCode = 240;
        internal const int BreakCode = 243;
        internal const int InterruptProcessCode = 244;
        internal const int AbortOutputCode = 245;
        internal const int SubnegotiationBeginCode = 250;
        internal const int WillCode = 251;
        internal const int WontCode = 252;
        internal const int DoCode = 253;
        internal const int DontCode = 254;
        internal const int InterpretAsCommandCode = 255;
        internal const int TransmitBinaryOption = 0;
        internal const int EchoOption = 1;
        internal const int SuppressGoAheadOption = 3;
        internal const int StatusOption = 6;
        internal const int TerminalTypeOption = 24;
        internal const int EndOfRecordOption = 25;
        internal const int WindowSizeOption = 31;
        internal const int NewEnvironmentOption = 39;
        internal const int AuthenticationOption = 40;
        internal const int ExpectedModeFlag = 60;
        internal const int SecurityNoneState = 0;
        internal const int SecurityRequestState = 1;
        internal const int SecurityResetState = 2;
        internal const int OptionOffState = 0;
        internal const int OptionOnState = 1;
        internal const int OptionEnabledState = 1;
        internal const int OptionRequestedState = 2;
        internal const int OptionAcceptedState = 2;
        internal const int OptionRefusedState = 3;
        internal const int OptionStatusOne = 1;
        internal const int OptionStatusTwo = 2;
        internal const int OptionStatusThree = 3;
        internal const int OptionStatusFour = 4;
        internal const int OptionStatusFive = 5;
        internal const int OptionStatusSix = 6;
        internal const int OptionStatusSeven = 7;
        internal const int OptionStatusEight = 8;
        internal const int OptionStatusNine = 9;
        internal bool echoEnabled;
        internal bool binaryEnabled;
        internal bool suppressGoAhead;
        internal bool endOfRecordEnabled;
        internal bool terminalTypeSent;
        internal bool securityNegotiated;
        internal bool windowSizeSent;
        internal bool environmentSent;
        internal bool authenticationSent;
        internal bool statusSent;
        internal bool securitySent;
        internal bool timingMarkSent;
        internal int optionCount;
        internal int optionIndex;
        internal int comState;
        internal int optionBufferLength;
        internal int sendCount;
        internal int receiveCount;
        internal int sequenceNumber;
        internal int lastCommand;
        /// <summary>
        /// Holds collected subnegotiation values: index 0 selects the action in ProcessOptions, and
        /// later entries are read by the security handlers.
        /// </summary>
        internal int[] optionBuffer = new int[100];
        internal byte[] receiveBuffer3 = new byte[4096];
        /// <summary>
        /// Sized 42, so SendSubnegotiation can take at most 36 data characters, since 6 framing
        /// bytes surround the data.
        /// </summary>
        private byte[] subnegotiationBuffer = new byte[42];
        private byte[] commandBuffer = new byte[3];

        protected Telnet() : base()
        {
            
        }

        /// <summary>
        /// Builds IAC SB, comState, option, the data, then IAC SE. For example, two data characters
        /// produce 2 + 6 = 8 bytes written. Each char is cast to a byte, so only its low 8 bits are
        /// sent.
        /// </summary>
        internal void SendSubnegotiation(int option, char[] data)
        {
            subnegotiationBuffer[0] = InterpretAsCommandCode;
            subnegotiationBuffer[1] = SubnegotiationBeginCode;
            subnegotiationBuffer[2] = (byte)comState;
            subnegotiationBuffer[3] = (byte)option;
            for (int i = 0; i < data.Length; i++)
            {
                subnegotiationBuffer[i + 4] = (byte)data[i];
            }
            subnegotiationBuffer[4 + data.Length] = InterpretAsCommandCode;
            subnegotiationBuffer[5 + data.Length] = SubnegotiationEndCode;
            if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
            {
                for (int i = 0; i < 6 + data.Length; i++)
                {
                    glinkMain.debug.protocolOutput(subnegotiationBuffer[i], 0);
                }
            }
            writeBytes(subnegotiationBuffer, 6 + data.Length);
        }
        /// <summary>
        /// Sends the three-byte sequence IAC, command, comState. The option byte comes from
        /// comState, so callers must set comState first.
        /// </summary>
        internal void SendCommand(int command)
        {
            commandBuffer[0] = InterpretAsCommandCode;
            commandBuffer[1] = (byte)command;
            commandBuffer[2] = (byte)comState;
            if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
            {
                for (int i = 0; i < 3; i++)
                {
                    glinkMain.debug.protocolOutput(commandBuffer[i], 0);
                }
            }
            writeBytes(commandBuffer, 3);
        }
        /// <summary>
        /// Appends IAC WILL 60 to outgoing text only when a non-empty security token exists. It
        /// marks security as negotiated so a later HandleSecurityNegotiation does not send a second
        /// WILL.
        /// </summary>
        internal string AppendSecurityToken(string text)
        {
            if (comSecurityToken != null && comSecurityToken.Length > 0)
            {
                text += (char)InterpretAsCommandCode + string.Empty
                      + (char)WillCode + string.Empty
                      + (char)ExpectedModeFlag;
                securityNegotiated = true;
            }
            return text;
        }
        /// <summary>
        /// Replies to the host only if security was not already offered: WILL when a non-empty
        /// token exists, otherwise WONT. If it was already offered, no reply is sent, but
        /// securitySent is still set.
        /// </summary>
        internal void HandleSecurityNegotiation()
        {
            if (!securityNegotiated)
            {
                if (comSecurityToken != null && comSecurityToken.Length > 0)
                {
                    securityNegotiated = securitySent = true;
                    SendCommand(WillCode);
                }
                else
                {
                    securityNegotiated = securitySent = false;
                    SendCommand(WontCode);
                }
            }
            else
            {
                securitySent = true;
            }
            // hostLineFlag is raised only when the security reply counts as sent; with no token it
            // is left unchanged here.
            if (securitySent)
            {
                hostLineFlag = true;
            }
        }
        /// <summary>
        /// Sends WONT only if security had been negotiated, then clears both security flags and
        /// hostLineFlag.
        /// </summary>
        internal void ResetSecurity()
        {
            if (securityNegotiated)
            {
                SendCommand(WontCode);
            }
            securityNegotiated = securitySent = false;
            hostLineFlag = false;
        }
        private void HandleSecurityNone()
        {
        }
        /// <summary>
        /// Requests for any option other than 60 are refused with WONT. Option 60 goes to
        /// HandleSecurityNegotiation, and the early return skips that refusal.
        /// </summary>
        internal void OnSecurityRequest()
        {
            int state = comState;
            if (state != ExpectedModeFlag)
            {

            }
            else
            {
                HandleSecurityNegotiation();
                return;
            }
            SendCommand(WontCode);
        }

        /// <summary>
        /// Acts only when comState is 60; for any other option nothing is done and nothing is sent.
        /// </summary>
        internal void OnSecurityReset()
        {
            int state = comState;
            if (state != ExpectedModeFlag)
            {

            } else
            {
                ResetSecurity();
                return;
            }
            
        }
        /// <summary>
        /// Values past the 100-slot capacity are dropped without error.
        /// </summary>
        internal void StoreOption(int value)
        {
            if (optionBufferLength < optionBuffer.Length)
            {
                optionBuffer[optionBufferLength++] = value;
            }
        }
        /// <summary>
        /// Starts an IAC SB 60 reply. For every stored value from index 1 on that equals 1, it
        /// appends NUL, 0x01 and the token. It closes with IAC SE.
        /// </summary>
        private void SendSecurityToken()
        {
            string message = (char)InterpretAsCommandCode + string.Empty
                + (char)SubnegotiationBeginCode + string.Empty
                + (char)ExpectedModeFlag;
            for (int i = 1; i < optionBufferLength; i++)
            {
                int option = optionBuffer[i];
                if (option != 1)
                {
                    continue;
                }
                string previous = message;
                message = previous + '\0' + string.Empty
                      + '\u0001' + string.Empty
                      + comSecurityToken;
            }
            string head = message;
            message = head + (char)InterpretAsCommandCode + string.Empty
                   + (char)SubnegotiationEndCode;
            byte[] bytes = StringToBytes(message);
            if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    glinkMain.debug.protocolOutput(bytes[i], 0);
                }
            }
            writeBytes(bytes, bytes.Length);
        }
        /// <summary>
        /// Reads stored values from index 1 in (type, code) pairs. For each pair whose type is 1,
        /// it reports the code plus 4161 as a com error. It then stops the connection whether or
        /// not any pair matched.
        /// </summary>
        private void ReportSecurityErrors()
        {
            for (int i = 1; i < optionBufferLength; i += 2)
            {
                int option = optionBuffer[i];
                if (option != 1)
                {
                    continue;
                }
                glinkMain.status.setComError(optionBuffer[i + 1] + 4161, false);
            }
            comStop();
        }
        /// <summary>
        /// Dispatches only for option 60, choosing by the first stored value: 1 sends the token, 0
        /// does nothing, 2 reports errors. Any other value is ignored.
        /// </summary>
        internal void ProcessOptions()
        {
            int state = comState;
            if (state != ExpectedModeFlag)
            {

            }
            else
            {
                switch (optionBuffer[0])
                {
                    case 1:
                        SendSecurityToken();
                        break;
                    case 0:
                        HandleSecurityNone();
                        break;
                    case 2:
                        ReportSecurityErrors();
                        break;
                }
            }
            // The buffer is cleared after every call, whatever the option, so each subnegotiation
            // starts empty.
            optionBufferLength = 0;
            optionCount = 0;
        }
    }
}
