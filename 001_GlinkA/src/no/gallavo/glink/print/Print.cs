namespace no.gallavo.glink.print
{
	/// <summary>
	/// Printer interface class.
	/// </summary>
	public abstract class Print
	{
		internal int printedCount = 0;

		internal int bufferLength = 0;

		private Glink.Internal.PrintTimer printTimer;

		/// <summary>The main object</summary>
		internal GlinkMain glinkMain;

		/// <summary>True if this printing is from a print screen.</summary>
		internal bool inPrintScreen;

		/// <summary>True when no print is in progress.</summary>
		public bool printStopped;

		/// <summary>Buffer for print simulation</summary>
		private short[] simChars = new short[30];
		/// <summary>Buffer for print simulation</summary>
		private int[] simSignals = new int[30];
		private int simCount;

		/// <summary>True while blank pages are being suppressed.</summary>
		internal bool spBlankPages;

		private int accumulateCount;

		private object printLock = new object();
		private int escState;

		/// <summary>
		/// Simulated printing for Ecma stuf
		/// </summary>
		/// <returns><c>true</c>, if to print, <c>false</c> otherwise.</returns>
		/// <param name="ch">The char to print.</param>
		/// <param name="signal">Form feed/line feed signal.</param>
		private bool simulatePrint(int ch, int signal)
		{

			if (ch == 32 || ch == 9 || ch == 10 || ch == 12 || ch == 13)
			{
				if (simCount < this.simChars.Length)
				{
					if (ch == 12)
					{
						this.simCount = 0;
					}
					this.simChars[this.simCount] = (short)ch;
					this.simSignals[this.simCount++] = signal;
					return true;
				}

			}
			this.spBlankPages = false;
			for (int i = 0; ((i < this.simCount)); i++)
			{
				if (this.bufferLength == 0 && i == 0 && this.simChars[i] == 12)
				{
					continue;
				}
				if (!this.processChar(this.simChars[i], this.simSignals[i]))
				{
					return false;
				}
			}
			this.simCount = 0;
			if (!this.processChar(ch, signal))
			{
				return false;
			}

			return true;
		}

		/// <summary>True if the single shift 2 code X'19' is obeyed.</summary>
		private bool ss2X19;
		/// <summary>True if ESC sequences are allowed in le second mode.</summary>
		private bool ss2EscE;
		/// <summary>True if ESC ESC is to be obeyed in the second mode.</summary>
		private bool ss2EscEsc;
		private bool isDku;
		private int ecmaValue;

		private int column;

		/// <summary>Emulating some DkuEmulator callbacks for those functions that are shared between Emulator and Print</summary>
		/// <returns><c>true</c> on success, <c>false</c> otherwise.</returns>
		/// <param name="ch">The char to process.</param>
		/// <param name="signal">Form feed/line feed signal.</param>
		private bool processEscape(int ch, int signal)
		{
			if (this.escState == 0)
			{

				if (!this.ss2X19 && ch == 25)
				{
					this.escState = -1;
					return this.processChar(ch, signal);
				}
				this.escState = ch == 25 ? 2 : 1;
				return true;
			}
			if (this.escState == 1)
			{
				this.escState = 0;
				switch (ch)
				{
					case 49:
						if (this.isDku)
						{
							if (this.column <= 132)
							{
								this.tabStops[this.column] = true;
							}
							return true;
						}

						break;
					case 50:
						if (this.isDku)
						{
							for (int i = 0; ((i <= 132)); i++)
							{
								this.tabStops[i] = false;
							}
							return true;
						}

						break;
					case 69:
						if (this.ss2EscE)
						{
							this.escState = 2;
							return true;
						}

						break;
					case 78:
						if (this.isDku)
						{
							return true;
						}

						break;
					case 27:
						if (this.ss2EscE && this.ss2EscEsc)
						{
							this.escState = 4;
							return true;
						}

						break;
				}
				this.escState = -1;
				this.processChar(27, 0);
				return this.processChar(ch, signal);
			}
			if (this.escState == 2)
			{
				this.escState = 0;
				this.ecmaValue = no.gallavo.glink.Emulation2.DkuEmulator.dsa156Ecma(ch);
				if (this.ecmaValue < 16)
				{
					this.escState = 3;
				}
				else
				{
					this.escState = -1;
					this.processChar(this.ecmaValue, signal);
				}
				return true;
			}
			if (this.escState == 3)
			{
				this.escState = -1;
				int decoded = no.gallavo.glink.Emulation2.DkuEmulator.dsa156EcmaD(ch, this.ecmaValue);
				return this.processChar(decoded, signal);
			}
			if (this.escState == 4)
			{
				this.escState = -1;
				this.processChar(27, 0);
				if (ch != 69)
				{
					this.escState = -1;
					this.processChar(27, 0);
				}
				return this.processChar(ch, signal);
			}
			this.escState = 0;
			return true;
		}
		/// <summary>Keeping track of control codes used by Ecma emulating printing</summary>
		/// <returns><c>true</c> on success, <c>false</c> otherwise.</returns>
		/// <param name="ch">The char to process.</param>
		/// <param name="signal">Form feed/line feed signal.</param>
		private bool processChar(int ch, int signal)
		{
			if (this.escState < 0)
			{
				this.escState = 0;
			}
			else if (this.escState > 0 || ch == 27 || ch == 25)
			{
				return this.processEscape(ch, signal);
			}
			switch (ch)
			{
				case 9:
					{
						int target;
						if (this.isDku)
						{
							target = this.nextTabStop(this.column);
						}
						else
						{
							target = this.column + 8 - this.column % 8;
						}
						bool result = true;
						for (int pos = this.column; ((pos < target)); pos++)
						{
							result = this.realPrint(32, signal);
							this.column++;
						}
						return result;
					}

				case 13:
					this.column = 0;
					return this.realPrint(ch, signal);
				case 12:
					this.column = 0;
					return this.realPrint(ch, signal);
				case 31:
					if (this.isDku)
					{
						this.skipNext = true;
						return true;
					}

					break;
			}
			this.column++;
			return this.realPrint(ch, signal);
		}

		private bool skipNext;

		/// <summary>Flags for what chars are on the form; true if char is used.</summary>
		private bool[] tabStops = new bool[133];

		/// <summary>
		/// Print a char.
		/// </summary>
		/// <param name = "c">The char to print</param>
		/// <param name = "a">Form feed/Line feed signal</param>
		public bool print(int c, int a)
		{
			lock (this.printLock)
			{
				if (this.printStopped)
				{
					loadConfig();
				}
				c &= 65535;
				if (this.skipNext)
				{
					this.skipNext = false;
					return true;
				}
				if (this.glinkMain.config.print.removeDel)
				{
					if (c == 0 || c == 3 || c == 23 || c == 127)
					{
						return true;
					}
				}
				this.printStopped = false;
				if (this.bufferLength == 0)
				{
					this.glinkMain.status.setPrintScreen(true);
				}
				if (c == 12 || c == 12 || c == 10)
				{
					this.spBlankPages = this.glinkMain.config.print.spBlankPages;
				}
				if (this.spBlankPages)
				{
					return this.simulatePrint(c, a);
				}
				if (!this.processChar(c, a))
				{
					return false;
				}
				if (!this.inPrintScreen)
				{
					this.printTimer.Start(1000 * this.glinkMain.config.print.timeout);
				}
				return true;
			}
		}

		/// <summary>
		/// Print a char.
		/// </summary>
		/// <param name = "c">The char to print</param>
		public bool printTransparent(int c)
		{
			lock (printLock)
			{
				if (this.printStopped)
				{
					loadConfig();
				}
				c &= 65535;
				this.printStopped = false;
				if (this.bufferLength == 0)
				{
					this.glinkMain.status.setPrintScreen(true);
				}
				if (!this.realPrint(c, 0))
				{
					return false;
				}
				if (!this.inPrintScreen)
				{
					this.printTimer.Start(1000 * this.glinkMain.config.print.timeout);
				}
				return true;
			}
		}

		private int nextTabStop(int fromColumn)
		{
			for (int pos = fromColumn + 1; ((pos <= 132)); pos++)
			{
				if (this.tabStops[pos])
				{
					return pos;
				}
			}
			return fromColumn;
		}

		/// <summary>
		/// Print start exqeuted when program starts to print.
		/// </summary>
		/// <returns>The class object or null</returns>
		/// <param name = "glmain">The main object.</param>
		/// <param name = "inPrintScreen">True if print is from print screen.</param>
		public static Print printStart(GlinkMain glmain, bool inPrintScreen)
		{
			Print printer;
			if (glmain.emu.printer != null)
			{
				printer = glmain.emu.printer;
				printer.inPrintScreen = inPrintScreen;
				return printer;
			}
			try
			{
				System.Type printerType = System.Type.GetType(Glink.Internal.StringTable.GetString2(61555) + glmain.config.print.type);
				printer = (Print)System.Activator.CreateInstance(printerType);
			}
			catch (System.Exception)
			{
				printer = new PrintNone();
			}
			printer.glinkMain = glmain;
			printer.inPrintScreen = inPrintScreen;
			printer.printTimer = new Glink.Internal.PrintTimer(printer);
			printer.printClear();
			if (!printer.realPrintStart())
			{
				return null;
			}
			if (inPrintScreen || glmain.config.print.pCtlHostData)
			{
				printer.sendControl(glmain.config.print.pccBefore);
			}
			printer.isDku = glmain.emu is no.gallavo.glink.Emulation2.DkuEmulator;
			printer.loadConfig();
			return printer;
		}

		private void loadConfig()
		{
			this.spBlankPages = this.glinkMain.config.print.spBlankPages;
			this.ss2X19 = this.glinkMain.config.print.ss2X19;
			this.ss2EscE = this.glinkMain.config.print.ss2EscE;
			this.ss2EscEsc = this.glinkMain.config.print.ss2EscEsc;
		}

		private void sendControl(int code)
		{
		}

		/// <summary>
		/// Stops the print.
		/// </summary>
		public void printStop()
		{
			lock (this.printLock)
			{
				if (this.printStopped)
				{
					return;
				}
				this.column = 0;
				this.accumulateCount++;
				if (this.accumulateCount < this.glinkMain.config.print.accumulate)
				{
					this.print(12, 0);
					return;
				}
				this.accumulateCount = 0;
				if (this.inPrintScreen || this.glinkMain.config.print.pCtlHostData)
				{
					this.sendControl(this.glinkMain.config.print.pccAfter);
				}
				this.realPrintStop();
				this.printedCount = this.bufferLength = 0;
				if (this.printTimer != null)
				{
					this.printTimer.Start(0);
				}
				this.inPrintScreen = false;
				this.spBlankPages = this.glinkMain.config.print.spBlankPages;
				this.printStopped = true;
				this.glinkMain.status.setPrintScreen(false);
			}
		}

		/// <summary>
		/// Prints the clear. Used when starting, or printing from the print menu.
		/// </summary>
		public virtual void printClear()
		{
		}

		/// <summary>
		/// Gets the data sent to print.
		/// </summary>
		/// <returns>A string containing the data and printer controlls as they were sent from the host system and printed by the emulator.</returns>
		public virtual string printData()
		{
			return null;
		}

		/// <summary>
		/// Stops the print for print screen.
		/// </summary>
		public void printScreenStop()
		{
			this.printTimer.Start(100);
			lock (this.printTimer)
			{
				try
				{
					System.Threading.Monitor.Wait(this.printTimer, System.TimeSpan.FromMilliseconds(1000.0));
				}
				catch (System.Threading.ThreadInterruptedException)
				{
				}
			}
		}

		/// <summary>
		/// Realy the start print.
		/// </summary>
		public abstract bool realPrintStart();

		/// <summary>
		/// Realy the stop print.
		/// </summary>
		public abstract void realPrintStop();

		/// <summary>
		/// Realy the print.
		/// </summary>
		/// <param name = "c">The character to print</param>
		/// <param name = "a">Form feed/line feed signal</param>
		public abstract bool realPrint(int c, int a);
	}
}
