using System;
using System.Collections;
using System.Collections.Generic;
using no.gallavo.glink.api;
using no.gallavo.glink.ext;
using StringTable = global::Glink.Internal.StringTable;

namespace no.gallavo.glink.Emulation2
{
	/// <summary>
	/// IBM 5250 display station, fed by ComTN5250 with the 5250 records that follow the GDS header, each ended by
	/// ETX (invite) or ETB: Clear Unit, Write To Display (SOH, SBA, SF, RA, EA, IC, TD), Write Error Code, Read
	/// Input/MDT Fields, Read Screen, Save/Restore Screen. Text is EBCDIC. AID keys answer with the cursor row and
	/// column, the AID byte and the input fields (SBA row col + data) and end the record with comEndSignal.
	/// </summary>
	public class Emu5250 : Emulator
	{
		/// <summary>An input field: first data cell (row * LOGICALXMAX + column), length, field format word</summary>
		private class Field
		{
			internal int start, len, ffw;
		}

		/// <summary>A saved screen (Save Screen answers with its number)</summary>
		private class Saved
		{
			internal short[] chars;
			internal int[] atts;
			internal List<Field> fields;
			internal int rows, cols, x, y;
		}

		private List<Field> fields = new List<Field>();
		private List<Saved> saved = new List<Saved>();
		private byte[] rec = new byte[2048];
		private int recLen;
		/// <summary>Write address</summary>
		private int addr;
		/// <summary>Insert Cursor address of the last Write To Display (home position), -1 if none</summary>
		private int icPos = -1;
		/// <summary>Pending read command: 0x42 Read Input Fields, 0x52/0x82 Read MDT Fields</summary>
		private int readCmd;
		/// <summary>Start of Header data: flags, reserved, resequence, error row, data included F24-F17, F16-F9, F8-F1</summary>
		private int[] soh = new int[7];
		private bool escTyped;
		private short[] errChars;
		private int[] errAtts;
		private int errRow;

		public override bool formsEmulation()
		{
			return true;
		}

		public override string emuShort()
		{
			return StringTable.GetString2(1296);
		}

		public override string emuLong()
		{
			return StringTable.GetString2(5842);
		}

		public override int getAtrMapVa(int pos)
		{
			return attrValue[pos];
		}

		public override int getAtrMapFa(int pos)
		{
			return extAttrValue[pos];
		}

		public override bool startOfField(int pos)
		{
			return pos > 0 && (attrValue[pos - 1] & 32768) != 0;
		}

		public override bool endOfField(int pos)
		{
			return screenAtt[pos] != screenAtt[next(pos)];
		}

		/// <summary>The input fields, 0-based screen coordinates</summary>
		public override ArrayList getVariableFields(ArrayList list, bool sim)
		{
			list = list == null ? new ArrayList() : list;
			list.Clear();
			foreach (Field f in fields)
			{
				int e = cellsOf(f)[f.len - 1];
				list.Add(new GlinkField(host, attrValue[f.start], new Point(f.start % Screen.LOGICALXMAX, f.start / Screen.LOGICALXMAX), new Point(e % Screen.LOGICALXMAX, e / Screen.LOGICALXMAX)));
			}
			return list;
		}

		internal override void ResetScreen()
		{
			clearUnit(false);
			readCmd = 0;
			soh = new int[7];
			recLen = 0;
		}

		// Host data

		/// <summary>Collects the record; the ETX/ETB that ComTN5250 puts at its end runs it</summary>
		internal override void WriteByte(int c)
		{
			if ((c == 3 || c == 23) && host.com.canTellARealETX() && host.com.isThisARealETX())
			{
				doRecord();
				recLen = 0;
				return;
			}
			if (recLen == rec.Length)
			{
				Array.Resize(ref rec, recLen * 2);
			}
			rec[recLen++] = (byte)c;
		}

		private int b(int i)
		{
			return i < recLen ? rec[i] : 0;
		}

		private void doRecord()
		{
			int i = 0;
			while (i + 1 < recLen)
			{
				if (rec[i] != 4)
				{
					i++;
					continue;
				}
				int cmd = rec[i + 1];
				i += 2;
				switch (cmd)
				{
				case 0x40:
				case 0x20:
					clearUnit(cmd == 0x20 && b(i) == 0 && (host.config.com.ibm5250Model == 1 || host.config.com.ibm5250Model == 3));
					setKeybLocked(true);
					i += cmd == 0x20 ? 1 : 0;
					break;
				case 0x23:	// Roll: not done, its parameters are skipped
					i += 3;
					break;
				case 0x50:
					fields.Clear();
					break;
				case 0x11:
					i = writeToDisplay(i);
					break;
				case 0x21:
					i = writeErrorCode(i);
					break;
				case 0x42:
				case 0x52:
				case 0x82:
					readCmd = cmd;
					control(b(i));
					i += 2;
					setKeybLocked(false);
					break;
				case 0x62:
					sendScreen();
					break;
				case 0x02:
				case 0x03:
					saveScreen();
					break;
				case 0x12:
				case 0x13:
					restoreScreen(b(i++));
					break;
				case 0xF3:
					i += b(i) << 8 | b(i + 1);
					break;
				}
			}
			render();
		}

		/// <summary>Screen offset of a 1-based row and column</summary>
		private int offset(int r, int c)
		{
			r = Math.Max(1, Math.Min(r, host.screen.logicalYSize));
			c = Math.Max(1, Math.Min(c, host.screen.logicalXSize));
			return (r - 1) * Screen.LOGICALXMAX + c - 1;
		}

		private int next(int p)
		{
			int x = p % Screen.LOGICALXMAX + 1, y = p / Screen.LOGICALXMAX;
			if (x >= host.screen.logicalXSize)
			{
				x = 0;
				y = y + 1 >= host.screen.logicalYSize ? 0 : y + 1;
			}
			return y * Screen.LOGICALXMAX + x;
		}

		private void put(int p, int ch, int attr)
		{
			host.screen.moveCharToScreen(ch, p / Screen.LOGICALXMAX, p % Screen.LOGICALXMAX);
			attData[p] = attr;
		}

		/// <summary>An EBCDIC data byte at the write address: attribute bytes 0x20-0x3F show as blanks</summary>
		private void putByte(int c)
		{
			if (c >= 0x20 && c < 0x40)
			{
				put(addr, 32, c);
			}
			else
			{
				put(addr, c == 0 ? 32 : fromHost(c), 0);
			}
			addr = next(addr);
		}

		private int fromHost(int c)
		{
			short[] g = new short[4];
			translateHostChar(c, g, 0);
			return g[0] & 0xFFFF;
		}

		private void clearUnit(bool alternate)
		{
			int rows = alternate ? 27 : 24, cols = alternate ? 132 : 80;
			if (rows != host.screen.logicalYSize || cols != host.screen.logicalXSize)
			{
				host.screen.init(rows, cols);
			}
			host.screen.clearScreen(host.config.screen.sbackSaveOnClear);
			Array.Clear(attData, 0, attData.Length);
			fields.Clear();
			addr = 0;
			icPos = -1;
			errChars = null;
			cursorLeftMargin = cursorTopMargin = 0;
			render();
		}

		/// <summary>Control character byte 1: reset MDT flags and/or null the input fields</summary>
		private void control(int cc1)
		{
			int op = cc1 >> 5 & 7;
			foreach (Field f in fields)
			{
				bool bypass = (f.ffw & 0x2000) != 0, mdt = (f.ffw & 0x0800) != 0;
				if (!bypass && (op == 5 || op == 7 || (op == 4 || op == 6) && mdt))
				{
					fill(f.start, f.len, 32);
				}
				if (op == 3 || op == 7 || (op == 2 || op >= 5) && !bypass)
				{
					f.ffw &= ~0x0800;
				}
			}
		}

		/// <summary>The screen offsets of a field's cells</summary>
		private int[] cellsOf(Field f)
		{
			int[] c = new int[f.len];
			c[0] = f.start;
			for (int i = 1; i < f.len; i++)
			{
				c[i] = next(c[i - 1]);
			}
			return c;
		}

		private void fill(int p, int n, int ch)
		{
			for (int i = 0; i < n; i++, p = next(p))
			{
				put(p, ch, 0);
			}
		}

		private int writeToDisplay(int i)
		{
			int cc2 = b(i + 1);
			control(b(i));
			i += 2;
			icPos = -1;
			while (i < recLen && rec[i] != 4)
			{
				int c = rec[i++], to;
				switch (c)
				{
				case 0x01:
					fields.Clear();
					for (int k = 0; k < soh.Length; k++)
					{
						soh[k] = k < b(i) ? b(i + 1 + k) : 0;
					}
					i += 1 + b(i);
					break;
				case 0x02:
					to = offset(b(i), b(i + 1));
					c = b(i + 2);
					i += 3;
					do
					{
						putByte(c);
					}
					while (addr != next(to));
					break;
				case 0x03:
					to = offset(b(i), b(i + 1));
					i += 2 + b(i + 2);
					do
					{
						putByte(0);
					}
					while (addr != next(to));
					break;
				case 0x10:
					to = i + 2 + (b(i) << 8 | b(i + 1));
					for (i += 2; i < to && i < recLen; i++)
					{
						put(addr, fromHost(rec[i]), 0);
						addr = next(addr);
					}
					break;
				case 0x11:
					addr = offset(b(i), b(i + 1));
					i += 2;
					break;
				case 0x12:
					i += 2;
					break;
				case 0x13:
				case 0x14:
					icPos = offset(b(i), b(i + 1));
					i += 2;
					break;
				case 0x15:
					i += b(i) << 8 | b(i + 1);
					break;
				case 0x1D:
					i = startField(i);
					break;
				default:
					if (c >= 0x20 || c == 0)
					{
						putByte(c);
					}
					else if (c == 0x1C || c == 0x1E)
					{
						put(addr, c == 0x1C ? '*' : ';', 0);
						addr = next(addr);
					}
					break;
				}
			}
			if (icPos >= 0 || (cc2 & 0x08) != 0)
			{
				setCursor(home());
			}
			if ((cc2 & 0x08) != 0)
			{
				setKeybLocked(false);
			}
			if ((cc2 & 0x04) != 0)
			{
				soundAlarm();
			}
			return i;
		}

		/// <summary>Start of Field: [field format word [control words]] attribute, length (2 bytes)</summary>
		private int startField(int i)
		{
			int ffw = 0;
			if ((b(i) & 0xC0) == 0x40)
			{
				ffw = b(i) << 8 | b(i + 1);
				i += 2;
				while ((b(i) & 0xE0) == 0x80)
				{
					i += 2;
				}
			}
			putByte(b(i));
			int len = b(i + 1) << 8 | b(i + 2);
			if (ffw != 0)
			{
				Field f = fields.Find(x => x.start == addr);
				if (f == null)
				{
					fields.Add(f = new Field());
				}
				f.start = addr;
				f.len = Math.Max(len, 1);
				f.ffw = ffw;
				int end = next(cellsOf(f)[f.len - 1]);
				if (attData[end] == 0)
				{
					put(end, 32, 0x20);
				}
			}
			return i + 3;
		}

		/// <summary>Write Error Code: the message goes on the error row until Reset</summary>
		private int writeErrorCode(int i)
		{
			errRow = soh[3] > 0 ? Math.Min(soh[3], host.screen.logicalYSize) - 1 : host.screen.logicalYLast;
			if (errChars == null)
			{
				errChars = new short[Screen.LOGICALXMAX];
				errAtts = new int[Screen.LOGICALXMAX];
				host.screen.moveCharsFromScreen(errRow, 0, errChars, Screen.LOGICALXMAX);
				Array.Copy(attData, errRow * Screen.LOGICALXMAX, errAtts, 0, Screen.LOGICALXMAX);
			}
			int save = addr;
			addr = errRow * Screen.LOGICALXMAX;
			for (; i < recLen && rec[i] != 4; i++)
			{
				if (rec[i] == 0x13)
				{
					icPos = offset(b(i + 1), b(i + 2));
					setCursor(icPos);
					i += 2;
				}
				else
				{
					putByte(rec[i]);
				}
			}
			addr = save;
			setKeybLocked(true);
			soundAlarm();
			return i;
		}

		/// <summary>The field list and maps: Va 32768 attribute cell, 16384 input cell, 64 reverse; Fa 16384 monocase
		/// and the GlinkField ATR_FIELD_* bits; screenAtt the field number. Then the screen attributes.</summary>
		private void render()
		{
			fields.Sort((p, q) => p.start - q.start);
			int n = Screen.LOGICALXMAX * host.screen.logicalYSize;
			Array.Clear(attrValue, 0, n);
			Array.Clear(extAttrValue, 0, n);
			Array.Clear(screenAtt, 0, n);
			for (int k = 0; k < fields.Count; k++)
			{
				Field f = fields[k];
				int sh = f.ffw >> 8 & 7, fa = ((f.ffw & 0x20) != 0 ? 16384 : 0) | ((f.ffw & 8) != 0 ? 1 : 0) | ((f.ffw & 7) == 7 ? 2 : 0) | ((f.ffw & 7) == 5 || (f.ffw & 7) == 6 ? 4 : 0) | (sh == 1 ? 8 : 0) | (sh == 2 || sh == 3 || sh == 7 ? 16 : 0) | (sh == 5 ? 32 : 0);
				for (int i = 0, p = f.start; i < f.len; i++, p = next(p))
				{
					attrValue[p] = (f.ffw & 0x2000) == 0 ? 16384 : 0;
					extAttrValue[p] = fa;
					screenAtt[p] = k + 1;
				}
			}
			int a = 0x20, bg = host.screen.blankLineA[0] & Screen.SAT_BACKGROUND;
			for (int y = 0; y < host.screen.logicalYSize; y++)
			{
				for (int x = 0; x < host.screen.logicalXSize; x++)
				{
					int p = y * Screen.LOGICALXMAX + x, s;
					if (attData[p] != 0)
					{
						a = attData[p];
						attrValue[p] |= 32768;
						s = 10 | bg;
					}
					else if ((a & 7) == 7)
					{
						s = bg >> 4 | bg;
					}
					else
					{
						int grp = a >> 3 & 3, hi = a & 2;
						s = (grp == 0 ? (hi != 0 ? 15 : 10) : grp == 1 ? 12 : grp == 2 ? (hi != 0 ? 14 : 11) : (hi != 0 ? 9 : 13)) | bg;
						s |= ((a & 1) != 0 ? Screen.SAT_INVERSE : 0) | ((a & 4) != 0 ? Screen.SAT_UNDERLINE : 0) | (grp == 1 && hi != 0 ? Screen.SAT_BLINK : 0);
						attrValue[p] |= (a & 1) != 0 ? 64 : 0;
					}
					host.screen.moveAttToScreen(s, y, x);
				}
			}
			setVipMode(fields.Count > 0 ? 2 : 1);
			host.screen.updateAllLines();
		}

		// Answers to the host

		private void sendScreen()
		{
			for (int y = 0; y < host.screen.logicalYSize; y++)
			{
				for (int x = 0; x < host.screen.logicalXSize; x++)
				{
					int p = y * Screen.LOGICALXMAX + x;
					host.com.comBSend(attData[p] != 0 ? attData[p] : host.config.emu.unicodeToHost(host.screen.shadowChars[p] & 0xFFFF));
				}
			}
			host.com.comEndSignal();
		}

		private void saveScreen()
		{
			Saved s = new Saved();
			s.chars = (short[])host.screen.shadowChars.Clone();
			s.atts = (int[])attData.Clone();
			s.fields = fields.ConvertAll(f => new Field { start = f.start, len = f.len, ffw = f.ffw });
			s.rows = host.screen.logicalYSize;
			s.cols = host.screen.logicalXSize;
			s.x = cursorLeftMargin;
			s.y = cursorTopMargin;
			if (saved.Count == 256)
			{
				saved.Clear();
			}
			saved.Add(s);
			host.com.comBSend(4);
			host.com.comBSend(0x12);
			host.com.comBSend(saved.Count - 1);
			host.com.comEndSignal();
		}

		private void restoreScreen(int n)
		{
			if (n >= saved.Count)
			{
				return;
			}
			Saved s = saved[n];
			host.screen.init(s.rows, s.cols);
			Array.Copy(s.chars, host.screen.shadowChars, Math.Min(s.chars.Length, host.screen.shadowChars.Length));
			Array.Copy(s.atts, attData, Math.Min(s.atts.Length, attData.Length));
			fields = s.fields.ConvertAll(f => new Field { start = f.start, len = f.len, ffw = f.ffw });
			cursorLeftMargin = s.x;
			cursorTopMargin = s.y;
		}

		/// <summary>An AID: cursor row and column, AID byte, then the fields the pending read asks for</summary>
		private void sendAid(int aid)
		{
			if (isKeybLocked() || host.com == null)
			{
				return;
			}
			host.com.comBSend(cursorTopMargin + 1);
			host.com.comBSend(cursorLeftMargin + 1);
			host.com.comBSend(aid);
			int fn = aid >= 0x31 && aid <= 0x3C ? aid - 0x30 : aid >= 0xB1 && aid <= 0xBC ? aid - 0xA4 : 0;
			if (aid == 0xF1 || fn > 0 && (soh[6 - (fn - 1) / 8] >> (fn - 1) % 8 & 1) == 0)
			{
				foreach (Field f in fields)
				{
					if (readCmd != 0x42 && (f.ffw & 0x0800) == 0)
					{
						continue;
					}
					int[] c = cellsOf(f);
					int n = f.len;
					if (readCmd != 0x42)
					{
						host.com.comBSend(0x11);
						host.com.comBSend(f.start / Screen.LOGICALXMAX + 1);
						host.com.comBSend(f.start % Screen.LOGICALXMAX + 1);
						while (n > 0 && host.screen.shadowChars[c[n - 1]] <= 32)
						{
							n--;
						}
					}
					for (int i = 0; i < n; i++)
					{
						host.com.comBSend(host.config.emu.unicodeToHost(host.screen.shadowChars[c[i]] & 0xFFFF));
					}
				}
			}
			host.com.comEndSignal();
			readCmd = 0;
			setKeybLocked(true);
		}

		/// <summary>Attention (0x40) or System Request (0x04): a record with only the header flag</summary>
		private void sendFlags(int flags)
		{
			host.com.commsFC1 = (byte)flags;
			host.com.comEndSignal();
			host.com.commsFC1 = 0;
		}

		internal override void sendBreakSequence()
		{
			sendFlags(0x40);
		}

		// Keyboard

		private int cursor()
		{
			return cursorTopMargin * Screen.LOGICALXMAX + cursorLeftMargin;
		}

		private void setCursor(int p)
		{
			cursorLeftMargin = p % Screen.LOGICALXMAX;
			cursorTopMargin = p / Screen.LOGICALXMAX;
		}

		private Field fieldAt(int p)
		{
			return screenAtt[p] > 0 && screenAtt[p] <= fields.Count ? fields[screenAtt[p] - 1] : null;
		}

		/// <summary>Home position: the Insert Cursor address, else the first input field</summary>
		private int home()
		{
			if (icPos >= 0)
			{
				return icPos;
			}
			Field f = fields.Find(x => (x.ffw & 0x2000) == 0);
			return f == null ? 0 : f.start;
		}

		/// <summary>Cursor to the start of the next (dir 1) or previous (dir -1) input field</summary>
		private void tab(int dir)
		{
			List<Field> l = fields.FindAll(x => (x.ffw & 0x2000) == 0);
			if (l.Count == 0)
			{
				return;
			}
			int p = cursor();
			Field f = dir > 0 ? l.Find(x => x.start > p) ?? l[0] : l.FindLast(x => x.start < p) ?? l[l.Count - 1];
			setCursor(f.start);
		}

		/// <summary>Typed characters: into the input field under the cursor; ESC a / ESC s are Attention / SysReq</summary>
		internal override void SendInputKey(int c)
		{
			if (escTyped)
			{
				escTyped = false;
				if (c == 'a' || c == 's')
				{
					sendFlags(c == 'a' ? 0x40 : 0x04);
				}
				return;
			}
			switch (c)
			{
			case 27:
				escTyped = true;
				return;
			case 8:
				SendFunctionKey(54);
				return;
			case 9:
				tab(1);
				return;
			case 10:
			case 13:
				sendAid(0xF1);
				return;
			}
			int p = cursor();
			Field f = fieldAt(p);
			if (c < 32 || isKeybLocked())
			{
				return;
			}
			if (f == null || (f.ffw & 0x2000) != 0)
			{
				host.status.setError(848, true);
				soundAlarm();
				return;
			}
			int sh = f.ffw >> 8 & 7;
			if ((sh == 3 || sh == 5 || sh == 7) && !char.IsDigit((char)c) && (sh == 5 || " +-,.".IndexOf((char)c) < 0))
			{
				soundAlarm();
				return;
			}
			if (!host.config.emu.allowLcase || (f.ffw & 0x20) != 0)
			{
				c = char.ToUpper((char)c);
			}
			int[] cells = cellsOf(f);
			int last = cells[f.len - 1];
			if (isInsertMode())
			{
				if (host.screen.shadowChars[last] > 32)
				{
					soundAlarm();
					return;
				}
				for (int j = f.len - 1; cells[j] != p; j--)
				{
					put(cells[j], host.screen.shadowChars[cells[j - 1]], 0);
				}
			}
			put(p, c, 0);
			f.ffw |= 0x0800;
			if (p != last)
			{
				setCursor(next(p));
			}
			else if ((f.ffw & 0x80) != 0)
			{
				sendAid(0xF1);
			}
			else
			{
				tab(1);
			}
		}

		/// <summary>Glink keys: 57/44 Enter, 20-31 F1-F12, 32-43 F13-F24, 47 Clear, 58/59 tab, 51-54 arrows,
		/// 45 home, 48 erase input, 49 erase to end of field, 50 insert, 189 delete, 400 reset, 124 SysReq</summary>
		internal override void SendFunctionKey(int key)
		{
			int p = cursor(), x = cursorLeftMargin, y = cursorTopMargin;
			Field f = fieldAt(p);
			if (key >= 20 && key <= 43)
			{
				sendAid(key < 32 ? 0x31 + key - 20 : 0xB1 + key - 32);
				return;
			}
			switch (key)
			{
			case 44:
			case 57:
				sendAid(0xF1);
				return;
			case 47:
				sendAid(0xBD);
				return;
			case 58:
			case 59:
				tab(key == 58 ? 1 : -1);
				return;
			case 51:
				y = y > 0 ? y - 1 : host.screen.logicalYLast;
				break;
			case 52:
				y = y < host.screen.logicalYLast ? y + 1 : 0;
				break;
			case 53:
				setCursor(next(p));
				return;
			case 54:
				x--;
				if (x < 0)
				{
					x = host.screen.logicalXLast;
					y = y > 0 ? y - 1 : host.screen.logicalYLast;
				}
				break;
			case 45:
				setCursor(home());
				return;
			case 48:
				foreach (Field g in fields)
				{
					if ((g.ffw & 0x2000) == 0)
					{
						fill(g.start, g.len, 32);
						g.ffw &= ~0x0800;
					}
				}
				setCursor(home());
				return;
			case 49:
			case 189:
				if (f != null && (f.ffw & 0x2000) == 0)
				{
					int[] c = cellsOf(f);
					for (int j = Array.IndexOf(c, p); j < f.len; j++)
					{
						put(c[j], key == 49 || j == f.len - 1 ? 32 : host.screen.shadowChars[c[j + 1]], 0);
					}
					f.ffw |= 0x0800;
				}
				return;
			case 50:
				setInsertMode(!isInsertMode());
				return;
			case 400:
				if (errChars != null)
				{
					host.screen.moveCharsToScreen(errChars, 0, errRow, 0, host.screen.logicalXSize);
					Array.Copy(errAtts, 0, attData, errRow * Screen.LOGICALXMAX, Screen.LOGICALXMAX);
					errChars = null;
					render();
				}
				setInsertMode(false);
				setKeybLocked(false);
				host.status.resetError();
				return;
			case 124:
				sendFlags(0x04);
				return;
			default:
				return;
			}
			cursorLeftMargin = x;
			cursorTopMargin = y;
		}
	}
}
