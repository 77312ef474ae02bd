/*
 * Holds a terminal screen's character and attribute cells in two flat short arrays. Cell (row,
 * col) sits at row*LOGICALXMAX+col, with zero-based row and column. Writers such as
 * moveCharsToScreen, moveAttsToScreen, the blank, scroll and copyRect methods update the arrays
 * and set a per-line dirty flag, and readers copy cells back out. init must set the logical sizes
 * before the size-dependent methods run, and it may regrow the arrays. Attribute writes keep a
 * lower-half flag on the row under any double-height cells.
 */
namespace no.gallavo.glink
{
	using System;
	using no.gallavo.glink.Emulation2;
	using no.gallavo.glink.ext;
	using no.gallavo.glink.utils;
	//
	public class Screen : Markable
	{
		/// <summary>
		/// Bit masks over a 16-bit attribute cell: 15 covers bits 0-3, 112 covers bits 4-6, and
		/// SAT_NEEDFONT (896 = 128+256+512) covers bits 7-9, which is why SAT_FONTSHIFT is 7.
		/// </summary>
		public const int SAT_FOREGROUND = 15;
		public const int SAT_BOLD = 8;
		public const int SAT_BACKGROUND = 112;
		public const int SAT_UNDERLINE = 128;
		public const int SAT_DBLHEIGHT = 256;
		public const int SAT_DBLWIDTH = 512;
		public const int SAT_BLINK = 1024;
		public const int SAT_DBLHLOWER = 2048;
		public const int SAT_SIXEL = 4096;
		public const int SAT_SIXELSEP = 8192;
		public const int SAT_WIDELINE = 16384;
		public const int SAT_INVERSE = 32768;
		public const int SAT_NEEDFONT = 896;
		public const int SAT_FONTSHIFT = 7;
		public const int SAT_XBLINK = 64511; // ~SAT_BLINK
		public const int PAINT_TIMER = 5;
		/// <summary>
		/// Static, so every Screen instance shares one row stride and row capacity; the constructor
		/// and initScreen overwrite them.
		/// </summary>
		public static int LOGICALXMAX = 0;
		public static int LOGICALYMAX = 0;
		public int physicalXWSize = 0;
		public int physicalYWSize = 0;
		public int logicalXSize;
		public int logicalYSize;
		public int logicalXLast;
		public int logicalYLast;
		//
		// Accounting
		public int screenWindowY;
		/// <summary>
		/// Row-major arrays using LOGICALXMAX as the stride, not logicalXSize, so a row keeps its
		/// offsets even when the logical width is smaller.
		/// </summary>
		public short[] shadowChars;
		public short[] shadowAtts;
		// For saving three pages for VT510
		public short[][] shadowCharsPages = new short[10][];
		public short[][] shadowAttsPages = new short[10][];
		public short[] blankLineC;
		public short[] blankLineA;
		public GlinkMain glmain;
		private bool initDone = false;
		/// <summary>
		/// Indexed by zero-based row, so row indices must stay below 145.
		/// </summary>
		internal bool[] dirtyLines = new bool[145];
		public Marker marker;

		public Screen()
		{
			return;
		}

		public Screen(GlinkMain glinkMain, int logicalXmax, int logicalYmax)
		{
			// Save a reference to the main object
			// top left on an x/y basis is 1,1
			glmain = glinkMain;
			LOGICALXMAX = logicalXmax;
			LOGICALYMAX = logicalYmax;
			// 2448 is the width for a VT510, can be reduced in Options
			// 142 is ~VT132 or PROFS line length, see Commands.java(4250)
			//
			// These are constrained by the Emulator and GlinkMain.calculateFonts
			shadowChars = new short[LOGICALXMAX*LOGICALYMAX];
			shadowAtts = new short[LOGICALXMAX*LOGICALYMAX];
			blankLineC = new short[LOGICALXMAX];
			blankLineA = new short[LOGICALXMAX];
			marker = new Marker(glinkMain, this, 0, 0, 0, 0);
			return;
		}

		// Markable: the marked lines are painted again
		public void updateMark(int start, int end)
		{
			// The start and end arguments are not used; every line is marked dirty.
			updateAllLines();
			repaint(0);
		}

		public void setCursor(System.Windows.Forms.Cursor cursor)
		{
		}

		public void updateAllLines()
		{
			// The loop runs through logicalYSize, not logicalYLast, so the status row that
			// initScreen writes at index logicalYSize is included.
			for (int cnt = 0 ; cnt <= logicalYSize ; cnt++)
			{
				dirtyLines[cnt] = true;
			}

			return;
		}

		/// <summary>
		/// start is one-based. The method reads len characters to the end of the logical width,
		/// continues at column 0 of the next row, and wraps past the last row to row 0. For
		/// example, with width 80, start (79,1) and len 3 it reads row 0 columns 78 and 79, then
		/// row 1 column 0. A start row at or beyond logicalYSize returns an all-zero array.
		/// </summary>
		public char[] getShadowChars(Point start, int len)
		{
			char[] retchar = new char[len];
			int xpos = start.X - 1;
			int rcpos = 0;
			int ypos = start.Y - 1;
			while (ypos < logicalYSize)
			{
				while (xpos < logicalXSize)
				{
					if (rcpos >= len)
					{
						return retchar;
					}

					retchar[rcpos] = (char)shadowChars[ypos*LOGICALXMAX+xpos];
					xpos++;
					rcpos++;
				}

				xpos = 0;
				ypos++;
				if (ypos >= logicalYSize)
				{
					ypos = 0;
				}
			}

			return retchar;
		}

		public Point getMousePos()
		{
			Point point = new Point(0, 0);
			return point;
		}

		public void requestFocus()
		{
		}

		public void disableRequestFocus()
		{
		}

		/// <summary>
		/// When PYEnd is the status row index, this returns the whole physical height; otherwise it
		/// returns the distance from the window top.
		/// </summary>
		private int screenHeight(int PYEnd)
		{
			int PYHeight;
			if (PYEnd == logicalYSize)
			{
				PYHeight = physicalYWSize;
			}
			else
			{
				PYHeight = PYEnd - screenWindowY;
			}

			return PYHeight;
		}

		/// <summary>
		/// Copies the source attributes into the shadow but keeps the old shadow's DBLHLOWER bit.
		/// The return value reports whether any cell had double height in either the old or the new
		/// value, so clearing double height also triggers the lower-row update.
		/// </summary>
		private bool dblhgtCompare(short[] INPTC, int inoffs, short[] INPTA, int inaoffs, int len)
		{
			bool dblhgt = false;
			int cnt = 0;
			while (cnt < len)
			{
				if (((INPTC[inoffs] | INPTA[inaoffs])&SAT_DBLHEIGHT) != 0)
				{
					dblhgt = true;
				}
				INPTA[inaoffs] = (short)((INPTC[inoffs])|(INPTA[inaoffs]&SAT_DBLHLOWER));
				cnt++;
				inoffs++;
				inaoffs++;
			}
			return dblhgt;
		}

		private bool dblhgtSet(short[] INPTA, int inaoffs, int len)
		{
			int cnt = 0;
			while (cnt < len)
			{
				if ((INPTA[inaoffs]&SAT_DBLHEIGHT) != 0)
				{
					return true;
				}

				cnt++;
				inaoffs++;
			}

			return false;
		}

		public virtual void cursorOn(int cX, int cY)
		{
		}

		public virtual void cursorOff()
		{
		}

		public virtual void setCursorSuppress(bool b)
		{
		}

		public void moveCharsToScreen(short[] source, int offs, int destY, int destX, int length)
		{
			if (length <= 0)
			{
				return;
			}

			// Only destY is flagged, even if length runs past the end of that row.
			dirtyLines[destY] = true;
			Array.Copy(source, offs, shadowChars, destY*LOGICALXMAX+destX, length);
		}

		public void moveCharToScreen(int source, int destY, int destX)
		{
			short[] chars = new short[1];
			chars[0] = (short)source;
			moveCharsToScreen(chars, 0, destY, destX, 1);
			return;
		}

		public void moveAttsToScreen(short[] source, int offs, int destY, int destX, int length)
		{
			if (length <= 0)
			{
				return;
			}

			dirtyLines[destY] = true;
			int shOffs = destY*LOGICALXMAX+destX;
			// destY < logicalYLast guarantees the row below, destY+1, is still a logical row.
			if (dblhgtCompare(source, offs, shadowAtts, shOffs, length) && destY < logicalYLast)
			{
				int shAtts2 = shOffs+LOGICALXMAX;
				for (int cnt = 0 ; cnt < length ; cnt++)
				{
					// Setting the bit and then toggling it off when the upper cell lacks double
					// height leaves each lower cell's DBLHLOWER equal to the upper cell's
					// SAT_DBLHEIGHT.
					shadowAtts[shAtts2] |= (short)SAT_DBLHLOWER;
					if ((shadowAtts[shOffs]&SAT_DBLHEIGHT) == 0)
					{
						shadowAtts[shAtts2] ^= (short)SAT_DBLHLOWER;
					}
					shOffs = ++shOffs;
					shAtts2 = ++shAtts2;
				}
			}
		}

		public void moveAttToScreen(int source, int destY, int destX)
		{
			short[] atts = new short[1];
			atts[0] = (short)source;
			moveAttsToScreen(atts, 0, destY, destX, 1);
			return;
		}

		public void blanksToScreen(int destY, int destX, int length)
		{
			if (length <= 0)
			{
				return;
			}

			// Attributes go through moveAttsToScreen, which marks the line dirty and recomputes
			// the lower-half flags. blanksToScreenX overwrites the attributes directly instead.
			Array.Copy(blankLineC, 0, shadowChars, destY*LOGICALXMAX+destX, length);
			moveAttsToScreen(blankLineA, 0, destY, destX, length);
		}

		public void blanksToScreenX(int destY, int destX, int length)
		{
			if (length <= 0)
			{
				return;
			}

			dirtyLines[destY] = true;
			Array.Copy(blankLineC, 0, shadowChars, destY*LOGICALXMAX+destX, length);
			Array.Copy(blankLineA, 0, shadowAtts, destY*LOGICALXMAX+destX, length);
		}

		public void moveToScreen(short[] sourceC, short[] sourceA, int offs, int destY, int destX, int length)
		{
			if (length <= 0)
			{
				return;
			}

			Array.Copy(sourceC, offs, shadowChars, destY*LOGICALXMAX+destX, length);
			moveAttsToScreen(sourceA, offs, destY, destX, length);
		}

		public void moveFromScreen(int sourceY, int sourceX, short[] destC, short[] destA, int offs, int length)
		{
			if (length > 0)
			{
				int shoffs = sourceY*LOGICALXMAX+sourceX;
				Array.Copy(shadowChars, shoffs, destC, offs, length);
				Array.Copy(shadowAtts, shoffs, destA, offs, length);
			}
		}

		/// <summary>
		/// Coordinates are one-based and inclusive. For example, sY1=2, sY2=3, sX1=5, sX2=10 copies
		/// zero-based rows 1-2, columns 4-9, six cells per row. The call returns without copying if
		/// a page index is too large or the source page was never allocated.
		/// </summary>
		public void copyRect(int sY1, int sX1, int sY2, int sX2, int soureP, int dY1, int dX1, int destP)
		{
			// Only allow copying to valid pages
			if (soureP >= shadowCharsPages.Length || destP >= shadowCharsPages.Length)
			{
				return;
			}

			short[] sChars = soureP == 1 ? shadowChars : shadowCharsPages[soureP];
			short[] sAtts = soureP == 1 ? shadowAtts : shadowAttsPages[soureP];

			// Only copy to and from allocated pages
			if (sChars == null || sAtts == null)
			{
				return;
			}

			short[] dChars = destP == 1 ? shadowChars : shadowCharsPages[destP];
			short[] dAtts = destP == 1 ? shadowAtts : shadowAttsPages[destP];
			if (dChars == null)
			{
				dChars = new short[LOGICALXMAX * LOGICALYMAX];
				shadowCharsPages[destP] = dChars;
			}

			if (dAtts == null)
			{
				dAtts = new short[LOGICALXMAX * LOGICALYMAX];
				shadowAttsPages[destP] = dAtts;
			}

			// Validate zero index
			sY1 = sY1 > 0 ? sY1 - 1 : 0;
			sY2--;
			sX1 = sX1 > 0 ? sX1 - 1 : 0;
			sX2--;
			dY1 = dY1 > 0 ? dY1 - 1 : 0;
			dX1 = dX1 > 0 ? dX1 - 1 : 0;

			// Only copy actual lines
			// Each is a row from sX1,sY to sX2,sY2
			for (int l=0, lines=sY2-sY1+1; l<lines; l++)
			{
				Array.Copy(sChars, (sY1 + l) * LOGICALXMAX + sX1, dChars, (dY1 + l) * LOGICALXMAX + dX1, sX2-sX1+1);
				Array.Copy(sAtts, (sY1 + l) * LOGICALXMAX + sX1, dAtts, (dY1 + l) * LOGICALXMAX + dX1, sX2-sX1+1);
				//
				dirtyLines[dY1 + l] = true;
			}
		}

		public void screenOff()
		{
		}

		public void screenOn()
		{
		}

		public int getPaintAtts(int where)
		{
			return shadowAtts[where];
		}

		public void moveCharsFromScreen(int sourceY, int sourceX, short[] dest, int destOffs, int length)
		{
			if (length > 0)
			{
				Array.Copy(shadowChars, sourceY*LOGICALXMAX+sourceX, dest, destOffs, length);
			}
		}

		public void moveCharsFromScreen(int sourceY, int sourceX, short[] dest, int length)
		{
			moveCharsFromScreen(sourceY, sourceX, dest, 0, length);
		}

		public int moveCharFromScreen(int sourceY, int sourceX)
		{
			// Only the low 8 bits come back, so 0x141 reads as 0x41.
			return shadowChars[sourceY*LOGICALXMAX+sourceX] & 0xFF;
		}

		public void moveAttsFromScreen(int sourceY, int sourceX, short[] dest, int destOffs, int length)
		{
			if (length <= 0)
			{
				return;
			}

			Array.Copy(shadowAtts, sourceY*LOGICALXMAX+sourceX, dest, destOffs, length);
		}

		public void moveAttsFromScreen(int sourceY, int sourceX, short[] dest, int length)
		{
			moveAttsFromScreen(sourceY, sourceX, dest, 0, length);
			return;
		}

		public int moveAttFromScreen(int sourceY, int sourceX)
		{
			return shadowAtts[sourceY*LOGICALXMAX+sourceX];
		}

		public virtual void clearScreen(bool sSave)
		{
			// Rows 0 through logicalYLast are blanked across the full stride, which leaves the
			// status row at logicalYSize untouched; sSave is not used here.
			for (int cnt1 = 0 ; cnt1 <= logicalYLast ; cnt1++)
			{
				blanksToScreen(cnt1, 0, LOGICALXMAX);
			}

			return;
		}

		public void atrMapChange()
		{
		}

		/// <summary>
		/// tl and bl are zero-based inclusive rows, and d is the line count. The top d rows go to
		/// scrollback before they are overwritten.
		/// </summary>
		public void scrollScreenUp(int tl, int bl, int d)
		{
			// Get ready by moving lines into scrollback
			if (glmain.scrollback != null)
			{
			    for (int l=tl; l<tl+d; l++)
			    {
					glmain.scrollback.moveToScrollback(l, 1);
			    }
			}

			//
			// Shift display top to bottom
			int bytesToScrollTop = d*LOGICALXMAX;
			// For example, with tl=0, bl=23, d=1 and stride 80: sourceOffset=80, bCnt=1920,
			// moveBytes=1840 and clearOffs=1840, so rows 1-23 move up and row 23 is blanked.
			int ttlLanes = tl*LOGICALXMAX;
			int sourceOffset = bytesToScrollTop+ttlLanes;
			int bCnt = (bl+1)*LOGICALXMAX;
			int moveBytes = bCnt-sourceOffset;
			int clearOffs = bCnt-bytesToScrollTop;
			Array.Copy(shadowChars, sourceOffset, shadowChars, ttlLanes, moveBytes);
			Array.Copy(shadowAtts, sourceOffset, shadowAtts, ttlLanes, moveBytes);
			//
			// Clear newly exposed lines at the bottom
			for (int cnt = 0 ; cnt < d ; cnt++)
			{
				Array.Copy(blankLineC, 0, shadowChars, clearOffs, LOGICALXMAX);
				Array.Copy(blankLineA, 0, shadowAtts, clearOffs, LOGICALXMAX);

				clearOffs += LOGICALXMAX;
			}
			//
			// Mark all lines changed
			for (int line = tl ; line <= bl ; line++)
			{
				dirtyLines[line] = true;
			}
		}

		public void scrollScreenDown(int tl, int bl, int d)
		{
			int bytesToScrollTop = d*LOGICALXMAX;
			int ttlLanes = tl*LOGICALXMAX;
			int sourceTotal = (bl+1)*LOGICALXMAX;
			int moveBytes = sourceTotal-bytesToScrollTop-ttlLanes;
			int destOffset = ttlLanes;
			// Array.Copy handles the overlapping ranges in one array correctly, which makes this
			// downward shift possible. For example, with tl=0, bl=23, d=1 it moves 1840 cells from
			// offset 0 to offset 80, and the loop below then blanks row 0.
			Array.Copy(shadowChars, ttlLanes, shadowChars, ttlLanes+bytesToScrollTop, moveBytes);
			Array.Copy(shadowAtts, ttlLanes, shadowAtts, ttlLanes+bytesToScrollTop, moveBytes);
			for (int cnt = 1 ; cnt <= d ; cnt++)
			{
				Array.Copy(blankLineC, 0, shadowChars, destOffset, LOGICALXMAX);
				Array.Copy(blankLineA, 0, shadowAtts, destOffset, LOGICALXMAX);
				destOffset += LOGICALXMAX;
			}

			for (int line = tl ; line <= bl ; line++)
			{
				dirtyLines[line] = true;
			}

			return;
		}

		public string getFontName()
		{
			return "Courier";
		}

		public void recalculateFonts()
		{
		}

		public void calculateFonts(int width, int height)
		{
			return;
		}

		private void setBackground()
		{
		}

		public void setPhysicalHeight(int h)
		{
			if (h != physicalYWSize)
			{
				physicalYWSize = h;
				// Re-initialises with the current logical sizes so that only the physical height
				// changes.
				init(logicalYSize, logicalXSize, h);
			}

			return;
		}

		public void setWindowY(int y)
		{
			if (screenWindowY != y)
			{
				screenWindowY = y;
			}

			return;
		}

		public void init(int CY, int CX)
		{
			// The physical height is set to CY+1, which leaves room for the status row after the
			// CY logical rows.
			init(CY, CX, CY+1);
			checkImageSize();
		}

		public virtual void setEmuType(Emu emu)
		{
		}

		public virtual void checkImageSize()
		{
		}
		
		private void initScreen(int PY, int PX, int h)
		{
			// Ensure the image is large enough
			if (PY >= LOGICALYMAX || PX > LOGICALXMAX)
			{
				if (PX > LOGICALXMAX)
				{
					LOGICALXMAX = PX;
				}
				
				if (PY >= LOGICALYMAX)
				{
					LOGICALYMAX = PY+1;
				}
				
				shadowChars = new short[LOGICALXMAX*LOGICALYMAX];
				shadowAtts = new short[LOGICALXMAX*LOGICALYMAX];
				blankLineC = new short[LOGICALXMAX];
				blankLineA = new short[LOGICALXMAX];
			}

			// Future application can really only change its mind later
			if (PY >= LOGICALYMAX)
			{
				PY = LOGICALYMAX-1;
			}

			if (PX > LOGICALXMAX)
			{
				PX = LOGICALXMAX;
			}

			// logicalYSize is the row count and also the status row index; logicalYLast is the
			// last ordinary row.
			logicalYSize = PY;
			physicalXWSize = logicalXSize = PX;
			logicalYLast = PY-1;
			logicalXLast = PX-1;
			physicalYWSize = h;
			screenWindowY = 0;
			// The screen is cleared only on the first initialisation.
			if (!initDone)
			{
				clearScreen(glmain.config.screen.sbackSaveOnClear);
			}
			short[] chars = new short[LOGICALXMAX];
			short[] atts = new short[LOGICALXMAX];
			for (int cnt = 0 ; cnt < LOGICALXMAX ; cnt++)
			{
				chars[cnt] = 32;
				atts[cnt] = (short)glmain.config.screen.stsColor;
			}
			// The status row is filled with spaces (32) in the configured status colour, and
			// moveToScreen also marks it dirty.
			moveToScreen(chars, atts, 0, logicalYSize, 0, LOGICALXMAX);
		}

		public void init(int CY, int CX, int h)
		{
			// Repeated calls with unchanged sizes return early, without reallocating or rewriting
			// the status row.
			if (initDone && CY == logicalYSize && CX == logicalXSize && h == physicalYWSize)
			{
				return;
			}

			initScreen(CY, CX, h);
			initDone = true;
		}

		public bool maybeUpdateScreen(int cCount)
		{
			return false;
		}
		
		private void refreshScreen()
		{
			return;
		}

		public virtual void repaint(int timer)
		{
			return;
		}

		public Point screenToEmu(int x, int y)
		{
			return new Point(x, y);
		}

		public Point emuToScreen(int x, int y)
		{
			return new Point(x, y);
		}
		//
		// Detect whether the character is some special character used by Glink.
		// Used to determine which font to use when painting characters.
		public bool isSpecialCharacter(int c, int a)
		{
			// With the isoCharset setting off, no character counts as special. Otherwise a cell is
			// special if its code is in 0x7f-0x8f or is one of the listed values, or if any of the
			// sixel, double-width, double-height or lower-half attribute bits is set.
			if (!glmain.config.EmulationProfile.isoCharset)
			{
				return false;
			}
			
			return c >= 0x7f && c <= 0x8f || (c == 0x00 || c == 0x0b || c == 0x1c || c == 0x93 || c == 0x96 || c == 0x9a || c == 0x9b || c == 0x9e || c == 0xa4 || (a&SAT_SIXEL) != 0 || (a&SAT_DBLWIDTH) != 0 || (a&SAT_DBLHEIGHT) != 0 || (a&SAT_DBLHLOWER) != 0);
		}

		public virtual void doCopy()
		{
		}

		public virtual void doPaste()
		{
		}

		public virtual String keyboardLang()
		{
			return "EN";
		}
	}
}
