namespace no.gallavo.glink.com
{
	/// 	<summary> * Abstract class that defines standard features for a communication session. </summary>
    /// 	*/
	public abstract class Com
	{
		/// <summary> * flag that gives an EOF/ERR state </summary>
        /// 		*/
		public const int COMGET_NOMORE = -1;

		/// <summary>
		/// comBSend buffer
		/// </summary>
	    internal byte[] sendBuffer;

	    /// <summary>
	    /// index for buffer
	    /// </summary>
	    internal int bufferedCount;

	    /// <summary> * Inbound data buffer. </summary>
        /// 		*/
		internal byte[] receiveBuffer;

		/// <summary>
		/// Used by comGet() to bump data buffer get index
		/// </summary>
		internal int receiveReadIndex = 0;

		/// <summary>
		/// Data buffer put index
		/// </summary>
		internal int receiveWriteIndex = 0;

		/// <summary>
		/// Indicates whether comSendStr() is being used to send a job
		/// </summary>
		internal bool printingComms = false;

		/// <summary>
		/// Used to determine if the host need's an ETX when a job is sent
		/// </summary>
		internal bool commsNeedETX = false;

		/// <summary>
		/// Telnet LINEMODE known?
		/// </summary>
		internal bool turnKnown = false;

		/// <summary>
		/// true if running on a DPS7
		/// </summary>
		internal bool ibmOnDps7Flag = false;

		/// <summary>
		/// true if running on a DPS8
		/// </summary>
		internal bool ibmOnDps8Flag = false;

		/// <summary>
		/// mask to strip high bit if host is not 8bit
		/// </summary>
		internal int charMask;

		/// <summary>
		/// Owning main instance
		/// </summary>
		internal GlinkMain glinkMain;

		/// <summary> * Total number of bytes send to host. </summary>
        /// 		*/
		private static long totalBytesSent = 0;

		/// <summary> * Maximum size for comLineBuf-1. </summary>
        /// 		*/
		protected const int COMLINE_BUFMAX = 4095;

		/// <summary>
		/// Index to current byte in line buffer
		/// </summary>
		protected int comLineBufIndex;

		/// <summary> * Storage for the data received from host on each line. </summary>
        /// 		*/
		protected byte[] comLineBuf;

		/// <summary> * Flag to indicate whether to blank data saved to buffer. </summary>
        /// 		*/
		protected bool securingLineBuffer = false;

		/// <summary>
		/// flag to mark start of data on screen
		/// </summary>
		protected bool comIsReceiving = false;

		/// <summary>
		/// Flag when a thread is harvesting buffer (reader-writer type stuff)
		/// </summary>
		protected volatile bool lineIsLocked = false;

		/// <summary>
		/// saved character mask while pretending to be 8 bit
		/// </summary>
		private int savedCharMask = 0;

		/// <summary> * Indicates whether we are currently communicating with a host machine or not. </summary>
        /// 		*/
		protected bool comGoing = false;

		/// <summary> * Indicates whether the com module is currently busy sending stuff out. </summary>
        /// 		*/
		private bool busyComms = false;

		/// <summary> * A security token taken from the parameters. </summary>
        /// 		*/
		public string comSecurityToken;

		/// <summary>
		/// host line flag
		/// </summary>
		internal bool hostLineFlag;

		/// 		<summary> * initMain </summary>
        /// 		*/
		public abstract void initMain();

		/// 		<summary> * realComSendBuf </summary>
        /// 		*/
		public abstract void realComSendBuf(byte[] s, int l);

		/// 		<summary> * fillComBuffer </summary>
        /// 		*/
		public abstract void fillComBuffer(bool mayBlock);

		/// <summary> * a holder for commonly used literals </summary>
        /// 		*/
		internal byte commsFC1 = 0x20;

		/// <summary>
		/// a holder for commonly used literals
		/// </summary>
		internal byte commsFC2 = 0x20;

		/// <summary>
		/// used when sending an arbitrary byte
		/// </summary>
		private byte[] singleByteBuffer = new byte[2];

		/// <summary>
		/// class constructor
		/// </summary>
		protected Com()
		{
		}

	    protected static long charsReceived = 0; // total characters received

		/// <summary>
		/// Returns the low bytes of the characters of a string as a byte array.
		/// </summary>
		/// <param name="text"> A string to (dumbly) turn into a byte array </param>
		/// <returns> A byte array containing the low byte of each character from the input String </returns>
		internal byte[] StringToBytes(string text)
		{
			int a = text.Length;
			byte[] b = new byte[a];
			for (int c = 0; c < a; c++)
			{
				b[c] = (byte)(text[c] & 0x00FF);
			}
			return b;
		}

		/// <summary>
		/// Tidy up flags after comStop
		/// </summary>
		private void ResetFlags()
		{
			receiveReadIndex = 0;
			receiveWriteIndex = 0;
			printingComms = false;
			commsNeedETX = false;
			turnKnown = false;
			ibmOnDps7Flag = false;
			ibmOnDps8Flag = false;
			charMask = 0;
			charsReceived = 0;
			totalBytesSent = 0;
			securingLineBuffer = false;
			comIsReceiving = false;
			lineIsLocked = false;
			savedCharMask = 0;
			comGoing = false;
			busyComms = false;
		}

	    /// 		<summary> * Initialize and launch comms of a given type (e.g. TCP/IP with telnet, not) with a given params map for the comms mechanism. </summary>
        /// 		*/
		public static void comStart(GlinkMain glmain)
		{
			Com aacom = null;
			bool aaisComNone = false;
			string aacommsType = glmain.config.com.type;
			//
			// COMMSTYPE string matching is done here
			//
			if (aacommsType.Equals(Glink.Internal.StringTable.GetString2(37595)))
			{
				aacom = new ComGgate(); // G-Gate
			}
			else if (aacommsType.Equals(Glink.Internal.StringTable.GetString2(37622)))
			{
				aacom = new ComMinitel(); // Minitel
			}
			else if ((aacommsType.Equals(Glink.Internal.StringTable.GetString2(33316))) || (aacommsType.Equals(Glink.Internal.StringTable.GetString2(7355))))
			{
				aacom = new ComRaw(); // Raw TCP/IP connection
			}
			else if (aacommsType.Equals(Glink.Internal.StringTable.GetString2(7342)))
			{
				aacom = new ComTelnet(); // Telnet
			}
			else if (aacommsType.Equals(Glink.Internal.StringTable.GetString2(37637)))
			{
				aacom = new ComTN3270(); // TN3270
			}
			else if (aacommsType.Equals(Glink.Internal.StringTable.GetString2(37650)))
			{
				aacom = new ComTN5250(); // TN5250
			}
			else if (aacommsType.Equals(Glink.Internal.StringTable.GetString2(7301)))
			{
				aacom = new ComTNVIP(); // TNVIP
			}
			if (aacom == null)
			{
				aacom = new ComNone();
				aaisComNone = true;
			}
			//
			// More, let's get set up!
			//
			glmain.status.clearHostStatus(); // initialize error condition bits
			aacom.glinkMain = glmain;
			aacom.comSecurityToken = glmain.getParameter(Glink.Internal.StringTable.GetString2(39301));
			aacom.hostLineFlag = false;
			//
			// COMMS character length
			//
			if ((!glmain.config.emu.host8bit) || glmain.config.com.stripPar || glmain.config.com.parity == 0 || glmain.config.com.parity == 2)
			{
				aacom.charMask = 0x7F;
			}
			else
			{
				aacom.charMask = 0xFF;
			}
			//
			// Initialization
			//
			aacom.comLineBuf = new byte[COMLINE_BUFMAX + 1];
			for (int a = 0; a <= COMLINE_BUFMAX; a++)
			{
				aacom.comLineBuf[a] = 0x20;
			}
			//
			// G-Gate host type check
			//
			if ((aacommsType.Equals(Glink.Internal.StringTable.GetString2(37595))) && (glmain.config.com != null))
			{
				if ((glmain.config.com.ggateHm == null) || (glmain.config.com.ggateHm.Length == 0) || (glmain.config.com.ggateHm.ToUpper().Equals(Glink.Internal.StringTable.GetString2(39330))) || (glmain.config.com.ggateHm.ToUpper().Equals(Glink.Internal.StringTable.GetString2(37615))))
				{
					if (glmain.config.com.ggateTm != null)
					{
						if ((glmain.config.com.ggateTm.StartsWith(Glink.Internal.StringTable.GetString2(39339))) || (glmain.config.com.ggateTm.StartsWith(Glink.Internal.StringTable.GetString2(7760))))
						{
							aacom.ibmOnDps8Flag = true;
						}
					}
				}
			}
			//
			// Tell glmain about com instantiation
			//
			glmain.com = aacom;
			aacom.initMain();
			if (glmain.emu != null)
			{
				glmain.emu.comStart();
			}
			if (aaisComNone)
			{
				// No known comms type
				aacom.comStop();
				glmain.status.setComError(713, true);
			}
		}

		/// <summary> * Ends communications. Subclasses should throw away any resources they might be holding before exiting. </summary>
        /// 		*/
		public virtual void comStop()
		{
			if (glinkMain.isDebugging())
			{
				glinkMain.debug.flush();
			}
			ResetFlags();
			glinkMain.emu.resetKeyboard();
		}

		/// <summary>
		/// Stop and start comms again.
		/// </summary>
		public void comRestart()
		{
			comStop();
			glinkMain.emu.reset();
			comStart(glinkMain);
		}

		/// <summary> * Indicates whether there's a connection going on or not. </summary>
        /// 		*/
		public bool isComGoing()
		{
			return comGoing;
		}

		/// <summary> * Set comms going status. </summary>
        /// 		*/
		internal virtual void SetComGoing(bool value)
		{
			comGoing = value;
			if (!comGoing)
			{
				if (glinkMain.emu != null)
				{
					glinkMain.emu.printStop();
				}
			}
			glinkMain.notifyGlinkApi(value ? (int)notify_state.COMMS_ON : (int)notify_state.COMMS_OFF);
			if (glinkMain.status != null)
			{
				glinkMain.status.setComGoing(value);
			}
		}

		/// <summary> * Is the comms unit busy sending data out? </summary>
        /// 		*/
		public bool isBusyComms()
		{
			return busyComms;
		}

		/// 		<summary> * True means com is busy sending out, false means idle. </summary>
        /// 		*/
		internal void SetBusyComms(bool value)
		{
			busyComms = value;
			glinkMain.emu.setBusyComms(value);
		}

		/// <summary> * Indicates whether comSendStr is being used to send a job. </summary>
        /// 		*/
		public bool isCommsPrint()
		{
			return printingComms;
		}

		/// 		<summary> * Does the host need an ETX when a job is sent? </summary>
        /// 		*/
		public bool isCommsNeedETX()
		{
			return commsNeedETX;
		}

		/// 		<summary> * Does this com module handle the given key itself? </summary>
        /// 		*/
		public virtual bool handlingKey(int key)
		{
			return false;
		}

		/// 		<summary> * Can the type of comms provide a reliable way of detecting a real ETX? </summary>
        /// 		*/
		public virtual bool canTellARealETX()
		{
			return false;
		}

		/// 		<summary> * Return true if this is a real ETX </summary>
        /// 		*/
		public virtual bool isThisARealETX()
		{
			return false;
		}

		/// 		<summary> * Running on a DPS7? </summary>
        /// 		*/
		public bool ibmOnDps7()
		{
			return ibmOnDps7Flag;
		}

		/// 		<summary> * Running on a DPS8? </summary>
        /// 		*/
		public bool ibmOnDps8()
		{
			return ibmOnDps8Flag;
		}

		/// <summary> * Indicates whether the telnet protocol knows if LINEMODE is IN or not. </summary>
        /// 		*/
		public bool isTurnKnown()
		{
			return turnKnown;
		}

		/// 		<summary> * Indicates whether the output buffer is in use or not </summary>
        /// 		*/
		public bool isBuffPending()
		{
	        return bufferedCount > 0;
	    }

		/// <summary>
		/// Returns the comms FC bit1 from the STX
		/// </summary>
		public byte getCommsFC1()
		{
			return commsFC1;
		}

		/// <summary>
		/// Sets the comms FC bit1 for the STX
		/// </summary>
		public void setCommsFC1(byte b)
		{
			commsFC1 = b;
		}

		/// <summary>
		/// Returns the comms FC bit2 from the STX
		/// </summary>
		public byte getCommsFC2()
		{
			return commsFC2;
		}

		/// <summary>
		/// Sets the comms FC bit2 for the STX
		/// </summary>
		public void setCommsFC2(byte b)
		{
			commsFC2 = b;
		}

		/// <summary> * In the case of TN3270, what screen device type is in effect? </summary>
        /// 		*/
		public virtual string getDevice()
		{
			return null;
		}

		/// <summary>
		/// Returns true if incoming host data is being blanked in the line buffer
		/// </summary>
		public bool isSecureLineBuffer()
		{
			return securingLineBuffer;
		}

		/// <summary>
		/// Sets flag to indicate if incoming host data should be blanked in the line buffer
		/// </summary>
		public void setSecureLineBuffer(bool b)
		{
			securingLineBuffer = b;
		}

		/// <summary>
		/// Checks comms are going and marks the end of received data in the line buffer.
		/// </summary>
		private bool PrepareSend()
		{
			if (!isComGoing())
			{
				return false;
			}
			if (comIsReceiving)
			{
				comIsReceiving = false;
				comLineBuf[comLineBufIndex] = 0x8d; // data marker
				if (comLineBufIndex == COMLINE_BUFMAX)
				{
					comLineBufIndex = 0;
				}
				else
				{
					comLineBufIndex++;
				}
			}
			return true;
		}

		/// 		<summary>
		/// Send an arbitrary byte up the com link. </summary>
        /// 		*/
		public void comSend(int ch)
		{
			singleByteBuffer[0] = (byte)ch;
			SendBytes(singleByteBuffer, 1);
		}


		/// <summary>
		/// This is the actual workhorse of sending the buffer up the comms channel after everything has been readied.
		/// </summary>
		private void SendBytes(byte[] data, int length)
		{
			if (!PrepareSend())
			{
				return;
			}
			for (int a = 0; a < length; a++)
			{
				if (glinkMain.isDebugging() && !glinkMain.config.com.debugAdvanced)
				{
					glinkMain.debug.commsOutput(data[a] & 0xFF);
				}
				if (securingLineBuffer)
				{
					comLineBuf[comLineBufIndex] = 0x20;
				}
				else
				{
					comLineBuf[comLineBufIndex] = data[a];
				}
				if (comLineBufIndex == COMLINE_BUFMAX)
				{
					comLineBufIndex = 0;
				}
				else
				{
					comLineBufIndex++;
				}
				if (glinkMain.emu.isVIPScrewed())
				{
					switch (data[a])
					{
						case 0x0D:
							data[a] = 0x1A;
							break;
						case 27:
							data[a] = 0x16;
							break;
						case 0x03:
						case 0x04:
							data[a] = 0x0D;
							break;
					}
				}
			}
			realComSendBuf(data, length);
			totalBytesSent += length;
		}

		/// <summary>
		/// Flushes the communications buffer.
		/// </summary>
		public void comBFlush()
		{
			if (bufferedCount > 0)
			{
				SendBytes(sendBuffer, bufferedCount);
				bufferedCount = 0;
			}
		}

		/// <summary> * Send a character to the host machine, buffering the character if appropriate. To ensure that stuff gets * sent, call comBFlush when your message is done. </summary>
        /// 		*/
		public virtual void comBSend(int ch)
		{
			if (bufferedCount >= sendBuffer.Length)
			{
				comBFlush();
			}
			sendBuffer[bufferedCount++] = (byte)ch;
		}

		/// <summary>
		/// Send an end of transmission
		/// </summary>
		public virtual void comEndSignal()
		{
			comBSend(0x03); // ETX
			comBFlush();
		}

		/// <summary>
		/// Send out a job terminator
		/// </summary>
		public void comEndMessage()
		{
			comBSend(0x17); // ETB
			comBFlush();
		}

		/// 		<summary> * Send out a string as is, no change to the data. </summary>
        /// 		*/
		public void comSendStr(string s)
		{
			for (int a = s.Length, b = 0; b < a; b++)
			{
				comBSend(s[b]);
			}
			comBFlush();
		}

		/// <summary>
		/// Send a string, turning ^x sequences into control characters and ^^ into ^
		/// </summary>
		public void comSendIStr(string s)
		{
			bool aaescm = false;
			for (int a = s.Length, b = 0; b < a; b++)
			{
				int c = s[b];
				if (aaescm)
				{
					if (c == 0x5E)
					{
						comBSend(0x5E);
					}
					else
					{
						comBSend(c & 0x1f);
					}
					aaescm = false;
				}
				else if (c == 0x5E)
				{
					aaescm = true;
				}
				else
				{
					comBSend(c);
				}
			}
			comBFlush();
		}

		/// 		<summary> * Receive a character from the host machine, or -1 if there's nothing to get. </summary>
        /// 		*/
		public virtual int comGet()
		{
			int ch = -1;
			if (!lineIsLocked)   // Don't grab bytes while a thread is collecting the line
			{
				if (receiveWriteIndex > receiveReadIndex)
				{
					// We have buffered data for comGet
					ch = receiveBuffer[receiveReadIndex++] & charMask;
				}
				else
				{
					fillComBuffer(false);
					if (receiveWriteIndex > receiveReadIndex)
					{
						ch = receiveBuffer[receiveReadIndex++] & charMask;
					}
				}
			}
			if (ch == COMGET_NOMORE) return ch;
			// Mark the start of data if we have to
			if (!comIsReceiving)
			{
				comIsReceiving = true;
				comLineBuf[comLineBufIndex] = (byte) 0x8D;
				if (comLineBufIndex == COMLINE_BUFMAX)
				{
					comLineBufIndex = 0;
				}
				else
				{
					comLineBufIndex++;
				}
			}
			if (glinkMain.isDebugging() && !glinkMain.config.com.debugAdvanced)
			{
				glinkMain.debug.commsInput(ch);
			}
			if (securingLineBuffer)
			{
				comLineBuf[comLineBufIndex] = (byte) 0x20;
			}
			else
			{
				comLineBuf[comLineBufIndex] = (byte) ch;
			}
			if (comLineBufIndex == COMLINE_BUFMAX)
			{
				comLineBufIndex = 0;
			}
			else
			{
				comLineBufIndex++;
			}
			charsReceived++;
			return ch;
		}

		/// <summary>
		/// Restarts the emulator until it accepts comms data, then waits for the line to be unlocked.
		/// </summary>
		internal void EnsureEmuReady()
		{
			OnBeforeComOp();
			while (!glinkMain.emu.comData())
			{
				glinkMain.emu = no.gallavo.glink.Emulation2.Emu.emuStart(glinkMain);
			}
			OnAfterComOp();
			WaitForLineUnlock();
		}

		/// <summary>
		/// Hook called before a comms operation; does nothing by default.
		/// </summary>
		internal void OnBeforeComOp()
		{
		}

		/// <summary>
		/// Hook called after a comms operation; does nothing by default.
		/// </summary>
		internal void OnAfterComOp()
		{
		}

		/// <summary>
		/// Handle CON key; does nothing by default.
		/// </summary>
		public virtual void comConnectMenu()
		{
		}

		/// <summary>
		/// Send a break and discard buffered input
		/// </summary>
		public virtual void comSendBreak()
		{
			OnBeforeComOp();
			glinkMain.emu.comBreak();
			do
			{
				try
				{
					System.Threading.Thread.Sleep(100);
				}
				catch (System.Threading.ThreadInterruptedException)
				{
					break;
				}
				receiveReadIndex = receiveWriteIndex = 0;
			} while (receiveReadIndex != receiveWriteIndex);
			OnAfterComOp();
		}

		/// <summary>
		/// Send a (mainframe) system request.
		/// </summary>
		public virtual void comSendSysReq()
		{
		}

		/// <summary>
		/// Returns true if the host is sending 8 bit data.
		/// </summary>
		public bool comEightBit()
		{
			if ((glinkMain.config.com.parity != 0) && (glinkMain.config.com.parity != 2) && (charMask == 0xFF))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Servant for a PC VIP having to pretend to be an 8 bit mf.
		/// </summary>
		public virtual void com8bit()
		{
			savedCharMask = charMask;
			charMask = 0xFF;
		}

		/// <summary>
		/// Servant for a PC VIP leaving the job of pretending to be 8 bit host.
		/// </summary>
		public virtual void comXbit()
		{
			charMask = savedCharMask;
		}

		/// <summary>
		/// Lock com line, for collecting the line
		/// </summary>
		public void comLockLine()
		{
			lock(this)
			{
				lineIsLocked = true;
			}
		}

		/// <summary>
		/// Unlock com line after collecting the line
		/// </summary>
		public void comUnlockLine()
		{
			lock(this)
			{
				if (lineIsLocked)
				{
					lineIsLocked = false;
					System.Threading.Monitor.PulseAll(this);
				}
			}
		}

		/// <summary>
		/// Wait while comLine is locked.
		/// </summary>
		private void WaitForLineUnlock()
		{
			while (lineIsLocked)
			{
				lock(this)
				{
					try
					{
						if (lineIsLocked)	// not unlocked (and pulsed) since the loop's check
						    System.Threading.Monitor.Wait(this);
					}
					catch (System.Threading.ThreadInterruptedException)
					{
					}
				}
			}
		}
	}
}
