/*
 * Wraps one field of the emulator screen: the constructor takes a snapshot of the field's
 * characters, paint attributes, field-map attributes and length from the host emulator, and the
 * getters then decode those stored integers into flags. Positions are kept twice, zero-based for
 * emulator calls and one-based for callers and the API methods. Reads fall back from the snapshot
 * to a live screen read to blank text, and writes go through the emulator either as simulated
 * keystrokes or as a direct screen write, depending on the emulator's mode.
 */
using no.gallavo.glink.ext;
using no.gallavo.glink.utils;
using System;

namespace no.gallavo.glink.api
{
	public class GlinkField
	{
		public const int ATR_UNDERLINE = 128;

		public const int ATR_BLINK = 1024;

		public const int ATR_INVERSE = 32768;

		public const int ATR_FIELD_MUST_ENTER = 65536;

		public const int ATR_FIELD_MUST_FILL = 131072;

		public const int ATR_FIELD_RIGHT_JUSTIFY = 262144;

		public const int ATR_FIELD_ALPHABETIC = 524288;

		public const int ATR_FIELD_NUMERIC = 1048576;

		public const int ATR_FIELD_DIGITAL = 2097152;

		public const int ATR_HIDDEN = 8388608;

		public const int ATR_UNPROTECTED = 1073741824;

		public const int ATR_FIELD_ATTRIBUTE = -2147483648;

		/// <summary>
		/// Null when the constructor was given anything other than a GlinkMain; the data and write
		/// methods then have no emulator to call.
		/// </summary>
		private GlinkMain EmulatorHost;

		private int fldAtrVa;

		private int fldAtrMapFa;

		private int scrAtr;

		private int temp;

		private Point screenStart;

		private Point screenEnd;

		private int length;

		private Point start;

		private Point end;

		private short[] dataBuffer;

		private bool noAttributes = false;

		private bool hiddenAtr = false;

		private bool upperCase = false;

		/// <summary>
		/// Cached blank text built once by getEmptyChars.
		/// </summary>
		private char[] dBuf = null;

		public GlinkField(object _object, int fldAtrVa, Point start, Point end)
		{
			if (_object is GlinkMain)
			{
				this.EmulatorHost = (GlinkMain)_object;
				this.dataBuffer = this.EmulatorHost.emu.getCharsFromScreen(start, end);
				this.scrAtr = this.EmulatorHost.screen.getPaintAtts(start.Y * Screen.LOGICALXMAX + start.X);
				// Hidden when the low four bits of the paint attribute equal bits 4 to 6; for
				// example 0x77 gives 7 and 7, so hidden, while 0x17 gives 7 and 1, so not.
				this.hiddenAtr = ((this.scrAtr & 15) == (this.scrAtr >> 4 & 7));
				// Bit 14 of the field attribute marks an unprotected field (see isProtected), so
				// only input fields get the configured 3D handling and the upper-case rule.
				if ((fldAtrVa & 16384) != 0)
				{
					if (this.EmulatorHost.config.screen.variable3Ds == 1)
					{
						this.scrAtr = this.EmulatorHost.config.screen.scrColor;
					}
					else if (this.EmulatorHost.config.screen.variable3Ds == 3)
					{
						// Setting and then toggling bit 128 always clears ATR_UNDERLINE, whether
						// or not it was set.
						this.scrAtr = (this.scrAtr | ATR_UNDERLINE) ^ ATR_UNDERLINE;
					}
					this.upperCase = (!this.EmulatorHost.config.emu.allowLcase || (this.EmulatorHost.emu.emuShort().Equals(Glink.Internal.StringTable.GetString2(1296)) && (this.fldAtrMapFa & 16384) != 0));
				}
				this.fldAtrMapFa = this.EmulatorHost.emu.getAtrMapFa(start.Y * Screen.LOGICALXMAX + start.X);
				this.length = this.EmulatorHost.emu.getFieldLength(start, end);
			}
			else
			{
				this.EmulatorHost = null;
			}
			this.fldAtrVa = fldAtrVa;
			this.screenStart = new Point(start.X, start.Y);
			this.screenEnd = new Point(end.X, end.Y);
			// Public start and end are one-based, so screen cell (0,0) is reported as (1,1).
			this.start = new Point(start.X + 1, start.Y + 1);
			this.end = new Point(end.X + 1, end.Y + 1);
			// Only when both attribute words are -1 do the is... methods below all report false.
			if (fldAtrVa == -1 && this.fldAtrMapFa == -1)
			{
				this.noAttributes = true;
			}
		}

		public int getAttribute()
		{
			// Moves bits 8 to 15 of fldAtrVa into bits 24 to 31 and bits 0 to 5 of fldAtrMapFa
			// into bits 16 to 21; for example fldAtrVa 0x4000 becomes 0x40000000, ATR_UNPROTECTED,
			// and fldAtrMapFa 0x30 becomes 0x300000, ATR_FIELD_NUMERIC plus ATR_FIELD_DIGITAL.
			this.temp = this.scrAtr + ((this.fldAtrVa << 16) & -16777216) + ((this.fldAtrMapFa << 16) & 4128768);
			if (this.isHidden())
			{
				this.temp += ATR_HIDDEN;
			}
			return this.temp;
		}

		public int[] getAttributes()
		{
			return this.EmulatorHost.glinkApi.getAttributes(this.start, this.length);
		}

		public byte[] getDataBytes()
		{
			return this.EmulatorHost.glinkApi.getDataBytes(this.start, this.length);
		}

		public char[] getDataChars()
		{
			return this.EmulatorHost.glinkApi.getDataChars(this.start, this.length);
		}

		public Point getEnd()
		{
			return this.end;
		}

		public int getLength()
		{
			return this.length;
		}

		public Point getStart()
		{
			return this.start;
		}

		/// <summary>
		/// Returns the text captured at construction when there is one, so later screen changes are
		/// not seen; otherwise it reads the screen now, and without a host it returns spaces.
		/// </summary>
		public string getString()
		{
			if (this.dataBuffer != null)
			{
				return GByteStringConv.shortArrayToString(this.dataBuffer);
			}
			if (this.EmulatorHost != null)
			{
				return GByteStringConv.shortArrayToString(this.EmulatorHost.emu.getCharsFromScreen(this.screenStart, this.screenEnd));
			}
			return new string(this.getEmptyChars());
		}

		public bool isHidden()
		{
			return this.hiddenAtr;
		}

		public bool isHighIntensity()
		{
			return !this.noAttributes && (this.fldAtrVa & 8) == 0;
		}

		public bool isNumeric()
		{
			return !this.noAttributes && (this.fldAtrMapFa & 48) != 0;
		}

		public bool isModified()
		{
			return !this.noAttributes && (this.fldAtrVa & 4096) != 0;
		}

		public bool isProtected()
		{
			return !this.noAttributes && (this.fldAtrVa & 16384) == 0;
		}

		public bool isUpperCase()
		{
			return this.upperCase;
		}

		public void setDataBytes(byte[] bytes)
		{
			// Writes to protected fields are silently dropped.
			if (this.isProtected())
			{
				return;
			}
			// In any mode other than 2 the text is typed as key data at wherever the cursor is,
			// not at this field's start.
			if (this.EmulatorHost.emu.getVipMode() != 2)
			{
				this.EmulatorHost.emu.simulateKeyData(this.EmulatorHost.emu.glinkToUnicode(bytes));
				return;
			}
			// A direct write is cut to the field length; a 5-cell field given 8 bytes writes 5.
			int num = (this.getLength() < bytes.Length) ? this.getLength() : bytes.Length;
			this.EmulatorHost.emu.setString(this.EmulatorHost.emu.glinkToUnicode(bytes), this.screenStart.X, this.screenStart.Y, num, true);
		}

		public void setString(string text)
		{
			if (this.isProtected())
			{
				return;
			}
			if (this.EmulatorHost.emu.getVipMode() != 2)
			{
				this.EmulatorHost.emu.simulateKeyData(text);
				return;
			}
			// Same truncation as setDataBytes: the shorter of the field length and the text
			// length.
			int num = (this.getLength() < text.Length) ? this.getLength() : text.Length;
			this.EmulatorHost.emu.setString(text, this.screenStart.X, this.screenStart.Y, num, true);
		}

		private char[] getEmptyChars()
		{
			if (this.dBuf != null)
			{
				return this.dBuf;
			}
			// Without a host the length stays 0, so this yields an empty array.
			int num = this.getLength();
			this.dBuf = new char[num];
			for (int i = 0; i < num; i++)
			{
				this.dBuf[i] = ' ';
			}
			return this.dBuf;
		}
	}
}
