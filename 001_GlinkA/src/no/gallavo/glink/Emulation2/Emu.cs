using System;
using System.Collections;
using System.Text;
using no.gallavo.glink.ext;
using StringTable = global::Glink.Internal.StringTable;

namespace no.gallavo.glink.Emulation2
{
	/// <summary>
	/// The emulator as seen from outside (GlinkMain, Com, GlinkApi, Screen, Print, the UI): the host data input,
	/// the keyboard entry points and the modes. The terminal types derive from Emulator.
	/// </summary>
	public abstract class Emu
	{
		/// <summary>The session that owns this emulator</summary>
		public GlinkMain host;

		/// <summary>Printer driver while printing (see Print.printStart)</summary>
		public no.gallavo.glink.print.Print printer;

		/// <summary>Wait-for-string macro events, when a connect macro waits for host data</summary>
		public MacroEvents macroEvents;

		/// <summary>Cursor column and row</summary>
		internal int cursorLeftMargin;
		internal int cursorTopMargin;

		/// <summary>emu.type this emulator was started for</summary>
		internal string emuType;

		internal bool keybLocked;
		internal bool echoPlex;
		internal bool rollMode;
		internal bool insertMode;
		internal bool grMode;
		internal bool autoLF;
		internal bool localMode;
		internal bool txReturn;
		internal bool busyComms;
		internal bool printFromHost;
		internal bool printLogging;
		internal int vipMode;
		internal int xBlockSize;

		/// <summary>
		/// Creates the emulator that config.emu.type names, attaches it to the session and resets it.
		/// </summary>
		public static Emu emuStart(GlinkMain glmain)
		{
			string t = glmain.config.emu.type;
			Emulator e;
			if (t == null)
			{
				t = StringTable.GetString2(7490);
			}
			if (t.Equals(StringTable.GetString2(5857)))
			{
				e = new VtEmulator();
			}
			else if (t.Equals(StringTable.GetString2(7481)))
			{
				e = new EmuANSI();
			}
			else if (t.Equals(StringTable.GetString2(1287)))
			{
				e = new Emu3270();
			}
			else if (t.Equals(StringTable.GetString2(41077)))
			{
				e = new EmuViewData();
			}
			else if (t.Equals(StringTable.GetString2(37622)) || t.Equals("minitel"))
			{
				e = new EmuMinitel();
			}
			else if (t.Equals(StringTable.GetString2(7463)))
			{
				e = new DkuTerminalEmulator();
			}
			else if (t.Equals(StringTable.GetString2(1296)))
			{
				e = new Emu5250();
			}
			else if (t.Equals(StringTable.GetString2(7321)) || t.Equals(StringTable.GetString2(7472)))
			{
				e = new EmuVIP();
			}
			else if (t.Equals(StringTable.GetString2(37672)))
			{
				e = new Emu7700();
			}
			else if (t.Equals(StringTable.GetString2(7294)) || t.Equals(StringTable.GetString2(7270)) || t.Equals(StringTable.GetString2(7312)))
			{
				e = new DkuEmulator();
			}
			else
			{
				e = new EmuTTY();
			}
			if (glmain.emu != null)
			{
				glmain.emu.printStop();
				e.macroEvents = glmain.emu.macroEvents;
			}
			e.host = glmain;
			e.emuType = t;
			e.allocBuffers();
			glmain.emu = e;
			glmain.screen.setEmuType(e);
			e.initParams();
			e.reset();
			glmain.screen.updateAllLines();
			e.showCursor();
			return e;
		}

		public abstract string emuShort();

		public abstract string emuLong();

		public virtual bool formsEmulation()
		{
			return false;
		}

		public virtual bool isETXDelimited()
		{
			return false;
		}

		public virtual void initParams()
		{
		}

		/// <summary>Connection (re)started</summary>
		public virtual void comStart()
		{
			setKeybLocked(false);
		}

		/// <summary>Break key: the emulator's break sequence</summary>
		public virtual void comBreak()
		{
		}

		public virtual void setPrintState()
		{
		}

		/// <summary>
		/// Takes every byte the com module has for us; false when the configured emulation has changed and a new
		/// emulator must be started.
		/// </summary>
		public virtual bool comData()
		{
			if (emuType != null && !emuType.Equals(host.config.emu.type))
			{
				return false;
			}
			lock (this)
			{
				bool any = false;
				int c;
				while ((c = host.com.comGet()) != no.gallavo.glink.com.Com.COMGET_NOMORE)
				{
					if (macroEvents != null)
					{
						macroEvents.HandleInput(c);
					}
					if (host.glinkApi == null || host.glinkApi.processHostChar(c))
					{
						comChar(c);
					}
					any = true;
				}
				if (any)
				{
					showCursor();
				}
			}
			return true;
		}

		/// <summary>One host byte to the emulator's input hook</summary>
		internal abstract void comChar(int c);

		/// <summary>Puts the cursor on screen and asks for a repaint</summary>
		internal void showCursor()
		{
			Point p = getCursorPos();
			host.screen.cursorOn(p.X, p.Y);
			host.screen.repaint(Screen.PAINT_TIMER);
		}

		/// <summary>Full reset of the terminal</summary>
		public abstract void reset();

		internal abstract void allocBuffers();

		/// <summary>A typed character (Unicode)</summary>
		public void simulateKeyData(int c)
		{
			if (host.glinkApi != null)
				host.glinkApi.upCheckKey(c);
			lock (this)
			{
				keyChar(c);
				if (host.com != null)
				{
					host.com.comBFlush();
				}
			}
			showCursor();
		}

		/// <summary>Typed text, as from the clipboard, a hotspot or the API</summary>
		public void simulateKeyData(string s)
		{
			for (int i = 0; i < s.Length; i++)
			{
				simulateKeyData(s[i]);
			}
		}

		/// <summary>A function/action key (Glink key number: 20-43 F1-F24, 44 transmit, 51-54 arrows, ...)</summary>
		public void actionKey(int key, bool b)
		{
			if (host.glinkApi != null)
				host.glinkApi.upCheckCommandKey(key);
			lock (this)
			{
				functionKey(key);
				if (host.com != null)
				{
					host.com.comBFlush();
				}
			}
			showCursor();
		}

		internal abstract void keyChar(int c);

		internal abstract void functionKey(int key);

		/// <summary>Runs a macro: text, ^x control characters, &lt;cmdN} commands, &lt;N&gt; keys, {sp=N} cursor positions</summary>
		public void processMacro(string m)
		{
			int i = 0;
			while (i < m.Length)
			{
				int end;
				if (m[i] == '<' && m.IndexOf("<cmd", i) == i && (end = m.IndexOf('}', i)) > 0)
				{
					int id = int.Parse(m.Substring(i + 4, end - i - 4));
					host.commands.commands[id].doAction(id, false);
					i = end + 1;
				}
				else if (m[i] == '<' && (end = m.IndexOf('>', i)) > i + 1 && int.TryParse(m.Substring(i + 1, end - i - 1).Replace(".", ""), out int k))
				{
					simulateKeyData(k);
					i = end + 1;
				}
				else if (m[i] == '{' && m.IndexOf("{sp=", i) == i && (end = m.IndexOf('}', i)) > 0)
				{
					int pos = int.Parse(m.Substring(i + 4, end - i - 4));
					moveCursor(pos % Screen.LOGICALXMAX, pos / Screen.LOGICALXMAX);
					i = end + 1;
				}
				else if (m[i] == '^' && i + 1 < m.Length)
				{
					simulateKeyData(m[i + 1] == '^' ? '^' : m[i + 1] & 31);
					i += 2;
				}
				else
				{
					simulateKeyData(m[i++]);
				}
			}
		}

		/// <summary>Runs keyboard macro n (1-based macro profile keys macro1...)</summary>
		public void processMacro(int n)
		{
			System.Reflection.FieldInfo f = host.config.keyboard.GetType().GetField("macro" + (n + 1));
			string m = f == null ? null : (string)f.GetValue(host.config.keyboard);
			if (m != null)
			{
				processMacro(m);
			}
		}

		/// <summary>Set from an empty connect macro (its password is being asked) until the macro comes</summary>
		private bool connectMacroWaiting;

		/// <summary>
		/// Connect macro: waits for host strings when it has wait-for parts. An empty one (GlinkControl.statusComGoing,
		/// while the password is asked) starts keeping the host data, so the macro that comes later finds its strings.
		/// </summary>
		public void processConnectMacro(string m)
		{
			if (m == null)
			{
				return;
			}
			bool keep = connectMacroWaiting && macroEvents != null;
			connectMacroWaiting = m.Length == 0;
			if (m.Length == 0 || m.IndexOf("^\"?") >= 0)
			{
				if (!keep)
				{
					macroEvents = new MacroEvents(host);
				}
				if (m.Length > 0)
				{
					macroEvents.addEvent(m);
				}
			}
			else
			{
				processMacro(m);
			}
		}

		public void executeCommand(int id)
		{
			host.commands.commands[id].doAction(id, false);
		}

		/// <summary>A host data stream to the emulator, as if the host had sent it (GlinkApi.emulate)</summary>
		public void eStringHost(string s)
		{
			lock (this)
			{
				foreach (char c in s)
				{
					comChar(c);
				}
			}
			showCursor();
		}

		/// <summary>Text as typed keys (ComTN5250: ESC a / ESC s for Attention / SysReq)</summary>
		public void eStringC(string s)
		{
			simulateKeyData(s);
		}

		public virtual void setKeybLocked(bool b)
		{
			keybLocked = b;
		}

		public void setKeybLocked(bool b, bool alarm)
		{
			setKeybLocked(b);
		}

		public bool isKeybLocked()
		{
			return keybLocked;
		}

		public void maybeKeybLocked()
		{
			if (host.config.emu.vipSuppressLock)
			{
				return;
			}
			setKeybLocked(true);
		}

		public void resetKeyboard()
		{
			setKeybLocked(false);
		}

		public void setEchoPlex(bool b)
		{
			echoPlex = b;
		}

		public bool isEchoPlex()
		{
			return echoPlex;
		}

		public int getVipMode()
		{
			return vipMode;
		}

		public bool isTXReturn()
		{
			return txReturn;
		}

		public virtual bool isInputKey()
		{
			return !keybLocked;
		}

		public bool isVIPScrewed()
		{
			return vipMode != 0 && host.config.emu.vipScrewyForms;
		}

		public void setBusyComms(bool b)
		{
			busyComms = b;
		}

		public bool isEbcdicSession()
		{
			return this is Emu3270 || this is Emu5250;
		}

		public bool isStatusLineMessage()
		{
			return host.status.getError() != 0;
		}

		/// <summary>Local mode: keys go to the screen, not to the host. Returns the previous state.</summary>
		public bool doSetLocalMode(bool b)
		{
			bool was = localMode;
			localMode = b;
			return was;
		}

		public void printStop()
		{
			if (printer != null)
			{
				printer.printStop();
			}
			printFromHost = false;
		}

		public void setupAttributeTables()
		{
			host.screen.atrMapChange();
			host.screen.updateAllLines();
		}

		/// <summary>The screen colour changed from attribute oldAtt to newAtt: repaint the cells that had the old one</summary>
		public void fixScreenColors(int oldAtt, int newAtt)
		{
			short[] a = host.screen.shadowAtts;
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] == oldAtt)
				{
					a[i] = (short)newAtt;
				}
			}
			setupAttributeTables();
			host.screen.repaint(0);
		}

		public Point getCursorPos()
		{
			return new Point(cursorLeftMargin, cursorTopMargin);
		}

		public Point getCursorPos1Based()
		{
			return new Point(cursorLeftMargin + 1, cursorTopMargin + 1);
		}

		/// <summary>Cursor to column x, row y (0-based)</summary>
		public void moveCursor(int x, int y)
		{
			lock (this)
			{
				if (x >= 0 && x < host.screen.logicalXSize && y >= 0 && y < host.screen.logicalYSize)
				{
					cursorLeftMargin = x;
					cursorTopMargin = y;
				}
			}
			showCursor();
		}

		/// <summary>A tap on the screen: moves the cursor there; true when it moved</summary>
		public bool cursorSmartMove(int x, int y, bool b1, bool b2, bool b3)
		{
			if (!formsEmulation() || y > host.screen.logicalYLast || x > host.screen.logicalXLast)
			{
				return false;
			}
			moveCursor(x, y);
			return true;
		}

		public int getScreenOffset(Point p, bool oneBased)
		{
			return oneBased ? (p.Y - 1) * Screen.LOGICALXMAX + p.X - 1 : p.Y * Screen.LOGICALXMAX + p.X;
		}

		public int getFieldLength(Point start, Point end)
		{
			return (end.Y - start.Y) * host.screen.logicalXSize + end.X - start.X + 1;
		}

		public short[] getCharsFromScreen(Point start, Point end)
		{
			int len = getFieldLength(start, end);
			short[] r = new short[len > 0 ? len : 0];
			for (int i = 0; i < r.Length; i++)
			{
				int x = start.X - 1 + i, y = start.Y - 1 + x / host.screen.logicalXSize;
				r[i] = host.screen.shadowChars[y * Screen.LOGICALXMAX + x % host.screen.logicalXSize];
			}
			return r;
		}

		public virtual int getAtrMapVa(int pos)
		{
			return host.screen.shadowAtts[pos];
		}

		public virtual int getAtrMapFa(int pos)
		{
			return 0;
		}

		public virtual bool startOfField(int pos)
		{
			return false;
		}

		public virtual bool endOfField(int pos)
		{
			return false;
		}

		/// <summary>Input fields; a character terminal has none</summary>
		public virtual ArrayList getVariableFields(ArrayList list, bool sim)
		{
			return list == null ? new ArrayList() : list;
		}

		public ArrayList getAllFields(ArrayList list, bool sim)
		{
			return getVariableFields(list, sim);
		}

		public string getVariableFieldString(Point p)
		{
			return null;
		}

		/// <summary>Screen line n (1-based) as text</summary>
		public string readField(int n)
		{
			if (n < 1 || n > host.screen.logicalYSize)
			{
				return null;
			}
			StringBuilder sb = new StringBuilder();
			for (int x = 0; x < host.screen.logicalXSize; x++)
			{
				sb.Append((char)host.screen.moveCharFromScreen(n - 1, x));
			}
			return sb.ToString();
		}

		/// <summary>Types text at column x, row y (1-based), at most len characters</summary>
		public void setString(string s, int x, int y, int len, bool b)
		{
			moveCursor(x - 1, y - 1);
			simulateKeyData(s.Length > len ? s.Substring(0, len) : s);
		}

		/// <summary>Glink's own 8-bit text (Latin-1, as the API, printers and Emu3270.transparentOp take it) to Unicode; host codes are config.emu's</summary>
		public string glinkToUnicode(byte[] b)
		{
			return Encoding.Latin1.GetString(b);
		}

		public byte[] unicodeToGlink(string s)
		{
			return Encoding.Latin1.GetBytes(s);
		}

		public byte[] unicodeToGlink(int c)
		{
			return unicodeToGlink(string.Empty + (char)c);
		}

		/// <summary>Writes the screen (size, characters, attributes) to a file</summary>
		public bool saveScreenContent(string file)
		{
			try
			{
				using (System.IO.BinaryWriter w = new System.IO.BinaryWriter(System.IO.File.Create(file)))
				{
					w.Write(host.screen.logicalYSize);
					w.Write(host.screen.logicalXSize);
					w.Write(cursorLeftMargin);
					w.Write(cursorTopMargin);
					for (int i = 0; i < host.screen.shadowChars.Length; i++)
					{
						w.Write(host.screen.shadowChars[i]);
						w.Write(host.screen.shadowAtts[i]);
					}
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool restoreScreenContent(string file)
		{
			try
			{
				using (System.IO.BinaryReader r = new System.IO.BinaryReader(System.IO.File.OpenRead(file)))
				{
					int rows = r.ReadInt32(), cols = r.ReadInt32();
					host.screen.init(rows, cols);
					cursorLeftMargin = r.ReadInt32();
					cursorTopMargin = r.ReadInt32();
					for (int i = 0; i < host.screen.shadowChars.Length && r.BaseStream.Position < r.BaseStream.Length; i++)
					{
						host.screen.shadowChars[i] = r.ReadInt16();
						host.screen.shadowAtts[i] = r.ReadInt16();
					}
				}
				host.screen.updateAllLines();
				showCursor();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
