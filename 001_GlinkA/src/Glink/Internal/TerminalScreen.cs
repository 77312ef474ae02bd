/*
 * Draws the emulator's character grid onto a Graphics surface from a background thread, and also
 * handles cursor display, copying and pasting of the marked area, and clickable hotspots. Callers
 * ask for drawing through repaint, which sets shared flags under paintLock and wakes PaintLoop;
 * the loop waits in WaitForRepaint and then hands this screen to graphics.RefreshFor. PaintScreen
 * walks only the dirty rows and groups neighbouring cells with equal colours, attributes, marking,
 * frame and hotspot state into runs. For each run it fills the background, draws text or line and
 * sixel graphics, and adds hotspot highlights and 3D field frames; the cursor is drawn last. Each
 * painted row first rebuilds its part of hotspotMap, which ActivateHotspot later reads when a cell
 * is clicked.
 */
using System;
using System.Threading;

using no.gallavo.glink;
using no.gallavo.glinkui;
using no.gallavo.glink.Emulation2;
using no.gallavo.glink.utils;
using no.gallavo.glink.ext;

namespace Glink.Internal
{
	class TerminalScreen : Screen {
		
		/// <summary>
		/// Column and row of the visible cursor. cursorOff sets both to -1, and painting and dirty
		/// marking skip a negative row.
		/// </summary>
		private int cursorColumn;
		private int cursorRow;
		private bool screenInitialized;
		/// <summary>
		/// Read in place of shadowChars and shadowAtts when useShadowBuffers is false.
		/// </summary>
		private short []savedChars;
		private short []savedAtts;
		private bool variableFont;
		/// <summary>
		/// Horizontal shift for glyphs with code 12288 and above when a variable font is used, so a
		/// glyph narrower than two cells sits centred in them.
		/// </summary>
		private float wideCharOffset;
		/// <summary>
		/// Cycles 0 to 3, one step per painted frame while timed repaints are running. Blinking
		/// text is hidden on ticks 2 and 3, and a blinking cursor is hidden on even ticks.
		/// </summary>
		private int blinkTick;
		private const int BlinkInterval = 500;
		private bool useShadowBuffers = true;
		/// <summary>
		/// Timeout PaintLoop waits after a frame. PaintScreen resets it to blinkDelay and raises it
		/// to BlinkInterval when it meets a blinking cell; 0 means wait until pulsed.
		/// </summary>
		private int nextRepaintDelay;
		private int blinkDelay;
		private bool cursorBlink;
		/// <summary>
		/// Passed to graphics.RefreshFor. repaint sets it and PaintScreen clears it at the end of
		/// every frame.
		/// </summary>
		private bool fullRepaint;
		private bool showShiftOutIn;
		private float barCursorWidth = 2f;
		private bool paused;
		private int extraPixelsX;
		private int extraPixelsY;
		private bool cursorSuppressed;
		internal bool hasMarker;
		internal Graphics graphics;
		/// <summary>
		/// Delay in milliseconds asked for by the latest repaint. While it is above 0, PaintLoop
		/// keeps waiting and PaintScreen stops before its next row.
		/// </summary>
		private int pendingRepaintDelay;
		/// <summary>
		/// One byte per cell, row-major with LOGICALXMAX columns per row. 0 means no hotspot, 1 a
		/// function-key pattern, configured values mark number and assignment patterns, and
		/// hotspotUrl + 2 marks a link.
		/// </summary>
		private byte[] hotspotMap;
		/// <summary>
		/// Monitor for Wait and PulseAll between repaint callers and the paint thread; it guards
		/// repaintRequested and pendingRepaintDelay.
		/// </summary>
		private object paintLock = new object();
		private bool repaintRequested;
		private EmulatorFamily emulatorFamily;
		private bool hotspotsEnabled = true;
		
		/// <summary>
		/// Loads settings at once. Unlike the other constructor, this one starts no paint thread.
		/// </summary>
		public TerminalScreen() {
			LoadConfiguration();
		}
		
		/// <summary>
		/// The paint thread starts here and blocks in WaitForRepaint until the first repaint
		/// request.
		/// </summary>
		public TerminalScreen(GlinkMain main, int xSize, int ySize) : base(main, xSize, ySize) {
			glmain = main;
			hasMarker = true;
			StartPaintThread();
		}
		
		/// <summary>
		/// Copies screen settings into fields and marks every line dirty through updateAllLines, so
		/// the next frame redraws everything with the new values. A variable font is used whenever
		/// the charset is not ISO, or when the setting forces it.
		/// </summary>
		public void LoadConfiguration() {
			extraPixelsX = glmain.config.screen.extraPixelsX;
			extraPixelsY = glmain.config.screen.extraPixelsY;
			variableFont = ! (glmain.config.emu.isoCharset) || glmain.config.screen.variableFont;
			if (variableFont && graphics != null) {
				// Centres a wide glyph in two cells. Example: CharWidth 10 and a measured width of
				// 14 give (20 - 14) / 2 = 3, which lies within 0 to 5 and is kept; a measured
				// width of 22 gives -1 and is reset to 0.
				wideCharOffset = (2f * graphics.CharWidth - graphics.MeasureCharWidth()) / 2f;
				if (wideCharOffset < 0f || wideCharOffset > graphics.CharWidth / 2f) {
					wideCharOffset = 0f;
				}
			}
			cursorBlink = glmain.config.screen.cursorBlink;
			// Blinking restarts from tick 0 with the new setting.
			blinkDelay = cursorBlink ? BlinkInterval : 0;
			blinkTick = 0;
			showShiftOutIn = glmain.config.emu.ibmShowSoSi;
			// The bar cursor is one eighth of a cell wide; an 8-pixel cell gives a 1-pixel bar.
			barCursorWidth = graphics.CharWidth / 8f;
			updateAllLines();
		}
		/// <summary>
		/// Maps the emulator instance onto the family that hotspot scanning and activation test.
		/// Vip and Dku accept "/"-shifted function keys, and Vt moves keys above 10 up by 2. Any
		/// unmatched emulator gets Default.
		/// </summary>
		public override void setEmuType(Emu emu) {
			if (emu is Emu3270) {
				emulatorFamily = EmulatorFamily.Model3270;
			} else if (emu is Emu5250) {
				emulatorFamily = EmulatorFamily.Model5250;
			} else if (emu is DkuTerminalEmulator) {
				emulatorFamily = EmulatorFamily.Dku;
			} else if (emu is DkuEmulator) {
				emulatorFamily = EmulatorFamily.Dku;
			} else if (emu is VtEmulator) {
				emulatorFamily = EmulatorFamily.Vt;
			} else if (emu is EmuANSI) {
				emulatorFamily = EmulatorFamily.Vt;
			} else if (emu is EmuVIP) {
				emulatorFamily = EmulatorFamily.Vip;
			} else if (emu is Emu7700) {
				emulatorFamily = EmulatorFamily.Vip;
			} else {
				emulatorFamily = EmulatorFamily.Default;
			}
		}
		
		public override void checkImageSize() {
			if (graphics != null) {
				// Passes logicalYSize + 1 rows, which leaves room for the extra row that
				// PaintScreen draws from logical row logicalYSize.
				graphics.checkImageSize(glmain.config.screen.fontSize, glmain.config.screen.fontStyle, glmain.screen.logicalXSize, glmain.screen.logicalYSize + 1, extraPixelsY);
			}
		}
		
		/// <summary>
		/// A second call starts no second thread; it only asks for an immediate repaint.
		/// </summary>
		private void StartPaintThread() {
			if (paintThread == null) {
				ThreadStart a = new ThreadStart(PaintLoop);
				paintThread = new Thread(a);
				paintThread.Name = "gscreen";
				paintThread.Start();
			} else {
				repaint(0);
			}
		}
		private Thread paintThread;
		private bool running = true;
		/// <summary>
		/// Clears running and then wakes the loop, so a Wait with no timeout returns and the loop
		/// condition ends the thread. Setting repaintRequested also makes a later WaitForRepaint
		/// return at once.
		/// </summary>
		internal void StopPaintThread() {
			running = false;
			lock (paintLock) {
				repaintRequested = true;
				System.Threading.Monitor.PulseAll(paintLock);
			}
		}
		/// <summary>
		/// Waits for the first request before drawing anything. In each pass it first honours any
		/// delayed request; a newer repaint that arrives during that wait replaces the delay and
		/// the wait starts over. It then refreshes unless paused, and waits nextRepaintDelay.
		/// Example: repaint(100) makes WaitForRepaint(100) clear the delay and sleep up to 100 ms,
		/// and the refresh follows.
		/// </summary>
		private void PaintLoop() {
			WaitForRepaint(0);
			while (running) {
				while (pendingRepaintDelay > 0) {
					WaitForRepaint(pendingRepaintDelay);
				}
				if (! (paused)) {
					graphics.RefreshFor(this, fullRepaint);
				}
				// A delayed request that arrived during the refresh is handled by the inner while
				// loop of the next pass, so no extra wait is added here.
				if (pendingRepaintDelay == 0) {
					WaitForRepaint(nextRepaintDelay);
				}
			}
		}
		/// <summary>
		/// A negative timeout returns at once. A request that is already flagged with no delay
		/// skips the wait, so a pulse sent while the thread was painting is not lost. A timeout of
		/// 0 waits until pulsed. In every case the request flag is cleared on return.
		/// </summary>
		private void WaitForRepaint(int timeout) {
			if (timeout < 0) {
				return;
			}
			lock (paintLock) {
				bool requested = repaintRequested && pendingRepaintDelay == 0;
				pendingRepaintDelay = 0;
				try {
					if (timeout == 0 && !requested) {
						System.Threading.Monitor.Wait(paintLock);
					} else if (!requested) {
						System.Threading.Monitor.Wait(paintLock, timeout);
					}
				} catch (ThreadInterruptedException) {
				}
				repaintRequested = false;
			}
		}
		
		/// <summary>
		/// Requests made while paused are dropped. Otherwise the delay is stored (0 means as soon
		/// as the thread wakes), a full repaint is flagged, and the paint thread is woken.
		/// </summary>
		public override void repaint(int timer) {
			if (paused) {
				return;
			}
			lock (paintLock) {
				pendingRepaintDelay = timer;
				repaintRequested = true;
				fullRepaint = true;
				System.Threading.Monitor.PulseAll(paintLock);
			}
		}
		
		/// <summary>
		/// The argument means visible, and paused is its inverse. On becoming visible, hotspots are
		/// turned on only outside the lite version and only if at least one of the tested hotspot
		/// options is set; blinking resumes and a repaint follows after 100 ms. Hiding sets
		/// blinkDelay to 0, so timed repaints stop.
		/// </summary>
		public void SetPaused(bool visible) {
			paused = ! (visible);
			if (visible) {
				if (GlinkI.GlinkIViewController.liteVersion) {
					hotspotsEnabled = false;
				} else {
					hotspotsEnabled = glmain.config.screen.hotspotFn || glmain.config.screen.hotspotNn != 0 || glmain.config.screen.hotspotN2 != 0 || glmain.config.screen.hotspotUrl != 0;
				}
				blinkDelay = cursorBlink ? BlinkInterval : 0;
				repaint(100);
			} else {
				blinkDelay = 0;
			}
		}
		
		public void NotifyTick(int tick) {
		}
		
		/// <summary>
		/// Marks the old cursor row dirty so the old cursor image is painted over, then the new
		/// row. A column past logicalXLast is clamped to it. While suppressed, the cursor is hidden
		/// instead.
		/// </summary>
		public override void cursorOn(int cX, int cY) {
			if (cursorRow >= 0) {
				dirtyLines[cursorRow] = true;
			}
			if (cursorSuppressed) {
				cursorOff();
			} else {
				if (cX > logicalXLast) {
					cursorColumn = logicalXLast;
				} else {
					cursorColumn = cX;
				}
				cursorRow = cY;
				dirtyLines[cursorRow] = true;
				if (!paused) {
					graphics.SetCursorPosition(cursorColumn, cursorRow);
				}
			}
		}
		
		public override void cursorOff() {
			// A column of -1 means the cursor is already hidden, so repeated calls do nothing.
			if (cursorColumn != -1) {
				dirtyLines[cursorRow] = true;
				cursorColumn = cursorRow = -1;
				if (!paused) {
					graphics.SetCursorPosition(cursorColumn, cursorRow);
				}
			}
		}

		public override void setCursorSuppress(bool b) {
			cursorSuppressed = b;
		}
		/// <summary>
		/// Copies count characters from shadowChars, starting at cell row * LOGICALXMAX + column. A
		/// count of 0 or less copies nothing.
		/// </summary>
		private void CopyShadowChars(int row, int column, ref short []buffer, int count) {
			if (count > 0) {
				Array.Copy((Array) shadowChars, row * LOGICALXMAX + column, (Array) buffer, 0, count);
			}
		}
		
		/// <summary>
		/// With sSave, the whole logical screen goes to scrollback, but only after the first clear,
		/// so the first clear adds nothing. Every row is then blanked across the full LOGICALXMAX
		/// width.
		/// </summary>
		public override void clearScreen(bool sSave) {
			if (sSave) {
				if (screenInitialized) {
					glmain.scrollback.moveToScrollback(0, logicalYSize);
				}
			}
			screenInitialized = true;
			for (int a = 0; a <= logicalYLast; a++) {
				blanksToScreen(a, 0, LOGICALXMAX);
			}
		}
		/// <summary>
		/// On a SAT_WIDELINE row each stored character spans two columns. An even column reads the
		/// stored cell at column / 2, and an odd column yields 32 (space). Example: column 6 with
		/// count 3 gives stored cell 3, then 32, then stored cell 4.
		/// </summary>
		internal void FillLineBuffer(int attribute, int row, int column, ref short []buffer, int count) {
			if ((attribute & SAT_WIDELINE) == 0) {
				if (useShadowBuffers) {
					moveCharsFromScreen(row, column, buffer, 0, count);
				} else {
					CopyShadowChars(row, column, ref buffer, count);
				}
			} else {
				for (int a = 0; a < count; a++) {
					if ((column + a) % 2 == 0) {
						buffer[a] = (useShadowBuffers ? shadowChars : savedChars)[row * LOGICALXMAX + (column + a) / 2];
					} else {
						buffer[a] = 32;
					}
				}
			}
		}
		/// <summary>
		/// If the cell carries SAT_WIDELINE, the attribute is read again at x / 2, because a wide
		/// row stores half as many cells; x = 10 reads cell 5.
		/// </summary>
		private int GetAttribute(int x, int y) {
			int a = (useShadowBuffers ? shadowAtts : savedAtts)[y * LOGICALXMAX + x];
			if ((a & SAT_WIDELINE) != 0) {
				a = (useShadowBuffers ? shadowAtts : savedAtts)[y * LOGICALXMAX + x / 2];
			}
			return a;
		}
		private int GetCharacter(int x, int y, int attribute) {
			if ((attribute & SAT_WIDELINE) == 0) {
				// Masking with 65535 gives the short as an unsigned code, so values above 32767
				// don't turn negative.
				return ((useShadowBuffers ? shadowChars : savedChars))[y * LOGICALXMAX + x] & 65535;
			}
			if (x % 2 == 0) {
				return ((useShadowBuffers ? shadowChars : savedChars))[y * LOGICALXMAX + x / 2] & 65535;
			}
			return 32;
		}
		/// <summary>
		/// Decides whether a cell belongs to a framed 3D field. Emu7700 needs SAT_SIXELSEP in
		/// shadowAtts. 3270 and 5250 cells with SAT_INVERSE are excluded. Every other case needs
		/// SAT_WIDELINE in the emulator's attribute map.
		/// </summary>
		private bool HasFieldFrame(int position) {
			if (glmain.emu is Emu7700) {
				if ((shadowAtts[position] & SAT_SIXELSEP) == 0) {
					return false;
				}
			} else {
				if (glmain.emu is Emu3270 || glmain.emu is Emu5250) {
					if ((glmain.emu.getAtrMapVa(position) & SAT_INVERSE) != 0) {
						return false;
					}
				}
				if ((glmain.emu.getAtrMapVa(position) & SAT_WIDELINE) == 0) {
					return false;
				}
			}
			return true;
		}
		private bool IsFieldStart(int position) {
			// Column 0 always starts a field. After that, 7700 and Dku test for a missing
			// SAT_SIXELSEP on the previous cell, 5250 tests for SAT_INVERSE on the previous cell,
			// and other emulators decide for themselves.
			if (position % LOGICALXMAX == 0) {
				return true;
			}
			if (glmain.emu is Emu7700 || glmain.emu is DkuEmulator) {
				return (shadowAtts[position - 1] & SAT_SIXELSEP) == 0;
			} else if (glmain.emu is Emu5250) {
				return (glmain.emu.getAtrMapVa(position - 1) & SAT_INVERSE) != 0;
			}
			return glmain.emu.startOfField(position);
		}
		private bool IsFieldEnd(int position) {
			// Callers pass the cell after the run. A position in column 0 means the run reached
			// the end of its row, which always closes the field.
			if (position % LOGICALXMAX == 0) {
				return true;
			}
			if (glmain.emu is Emu7700 || glmain.emu is DkuEmulator) {
				return (shadowAtts[position] & SAT_SIXELSEP) == 0;
			}
			return glmain.emu.endOfField(position);
		}
		private no.gallavo.glink.ext.Color InvertColor(no.gallavo.glink.ext.Color color) {
			// Keeps the 24 RGB bits and subtracts them from 0xFFFFFFFF. This keeps alpha at 255
			// and complements each channel: RGB 0x102030 becomes 0xFFEFDFCF.
			int a = (color.ToArgb() & 16777215);
			return no.gallavo.glink.ext.Color.FromArgb((int) (4294967295L - a));
		}
		
		private void FillSixelCell(Graphics g, int attribute, float x, float y, float offsetX, float offsetY, float width, float height) {
			// With SAT_SIXELSEP each block loses a pixel of width and height and moves one pixel
			// right, which leaves visible gaps between blocks. Blocks with no size left are
			// skipped.
			if ((attribute & SAT_SIXELSEP) != 0) {
				width--;
				height--;
				offsetX++;
			}
			if (width > 0f && height > 0f) {
				g.DrawFilledRect(x + offsetX, y + offsetY, width, height);
			}
		}
		
		/// <summary>
		/// Splits the cell into 2 columns and 3 rows. Bits 0 to 5 select top-left, top-right,
		/// middle-left, middle-right, bottom-left and bottom-right. The left half gets whatever
		/// width/2 leaves over. When height % 3 is 1 the middle band gets one extra unit: height 16
		/// gives a middle of 6.33 and top and bottom bands of 4.83 each.
		/// </summary>
		private void DrawSixel(Graphics g, int pattern, int attribute, float x, float y, float width, float height, bool firstLine, bool lastLine) {
			if ((attribute & SAT_DBLWIDTH) != 0) {
				width = 2f * width;
			}
			if ((attribute & SAT_DBLHEIGHT) != 0) {
				height = 2f * height;
			}
			float rightWidth = width / 2f;
			float leftWidth = width - rightWidth;
			float topHeight;
			float middleHeight = height / 3f;
			if (height % 3f == 1f) {
				middleHeight++;
			}
			float bottomHeight = topHeight = (height - middleHeight) / 2f;
			int bits = pattern;
			if ((bits & 1) != 0) {
				FillSixelCell(g, attribute, x, y, 0f, 0f, leftWidth, topHeight);
			}
			if ((bits & 2) != 0) {
				FillSixelCell(g, attribute, x, y, leftWidth, 0f, rightWidth, topHeight);
			}
			if ((bits & 4) != 0) {
				FillSixelCell(g, attribute, x, y, 0f, bottomHeight, leftWidth, middleHeight);
			}
			if ((bits & 8) != 0) {
				FillSixelCell(g, attribute, x, y, leftWidth, bottomHeight, rightWidth, middleHeight);
			}
			if ((bits & 16) != 0) {
				FillSixelCell(g, attribute, x, y, 0f, bottomHeight + middleHeight, leftWidth, bottomHeight);
			}
			if ((bits & 32) != 0) {
				FillSixelCell(g, attribute, x, y, leftWidth, bottomHeight + middleHeight, rightWidth, bottomHeight);
			}
		}
		
		private void DrawLineCharacter(Graphics g, int character, float x, float y, float width, float height) {
			// Shifts the drawing up one pixel, then maps the code: 0 becomes 16 (a top quarter
			// bar), 127 becomes 0 (a full block), and any other code keeps its low 4 bits. The
			// caller's range 128 to 143 therefore gives cases 0 to 15.
			y--;
			if (character == 0) {
				character = 16;
			} else if (character == 127) {
				character = 0;
			} else {
				character &= 15;
			}
			float midX = x + width / 2f;
			float midY = y + height / 2f;
			float right = x + width;
			float bottom = y + height;
			switch (character) {
				case 0:
					g.DrawFilledRect(x, y, width, height);
					break;
				// Cases 1 to 8 draw two segments that meet at the centre to form corners and tees;
				// 9 to 11 draw a horizontal line, a vertical line and a cross; 12 to 15 fill the
				// left, right, top or bottom half.
				case 1:
					g.DrawGridLine(midX, midY, midX, bottom);
					g.DrawGridLine(midX, midY, right, midY);
					break;
				case 2:
					g.DrawGridLine(x, midY, midX, midY);
					g.DrawGridLine(midX, midY, midX, bottom);
					break;
				case 3:
					g.DrawGridLine(midX, midY, midX, y);
					g.DrawGridLine(midX, midY, right, midY);
					break;
				case 4:
					g.DrawGridLine(midX, midY, midX, y);
					g.DrawGridLine(x, midY, midX, midY);
					break;
				case 5:
					g.DrawGridLine(x, midY, right, midY);
					g.DrawGridLine(midX, midY, midX, bottom);
					break;
				case 6:
					g.DrawGridLine(midX, y, midX, bottom);
					g.DrawGridLine(x, midY, midX, midY);
					break;
				case 7:
					g.DrawGridLine(midX, y, midX, bottom);
					g.DrawGridLine(midX, midY, right, midY);
					break;
				case 8:
					g.DrawGridLine(x, midY, right, midY);
					g.DrawGridLine(midX, y, midX, midY);
					break;
				case 9:
					g.DrawGridLine(x, midY, right, midY);
					break;
				case 10:
					g.DrawGridLine(midX, y, midX, bottom);
					break;
				case 11:
					g.DrawGridLine(x, midY, right, midY);
					g.DrawGridLine(midX, y, midX, bottom);
					break;
				case 12:
					g.DrawFilledRect(x, y, width / 2f, height);
					break;
				case 13:
					g.DrawFilledRect(midX, y, width / 2f, height);
					break;
				case 14:
					g.DrawFilledRect(x, y, width, height / 2f);
					break;
				case 15:
					g.DrawFilledRect(x, midY, width, height / 2f);
					break;
				case 16:
					g.DrawFilledRect(x, y, width, height / 4f);
					break;
			}
		}
		
		/// <summary>
		/// Advances x by one cell width per character and uses only the low 8 bits of each code.
		/// Sixel attributes override everything else. Cells with SAT_DBLHEIGHT draw nothing here.
		/// SAT_DBLHLOWER cells draw at twice the height, starting one cell height higher, so the
		/// glyph spans this row and the one above.
		/// </summary>
		private void DrawGraphicRun(Graphics g, short[] chars, float x, float y, int attribute, float width, float height, float ascent) {
			y -= ascent;
			for (int i = 0; i < chars.Length; x += width, i++) {
				int ch = chars[i] & 255;
				if ((attribute & SAT_SIXEL) != 0) {
					DrawSixel(g, ch, attribute, x, y, width, height, false, false);
					continue;
				}
				if ((attribute & SAT_DBLHEIGHT) != 0) {
					continue;
				}
				if ((attribute & SAT_DBLHLOWER) != 0) {
					if ((attribute & SAT_DBLWIDTH) != 0) {
						// Code 0 and codes 127 to 143 are drawn as line graphics by
						// DrawLineCharacter; every other code goes to the font.
						if (ch == 0 || (ch >= 127 && ch <= 143)) {
							DrawLineCharacter(g, ch, x, y - height + ascent, 2f * width, 2f * height);
						} else {
							// Double-width lower halves scale the font by 2 for this glyph only,
							// and the scale is set back to 1 straight after.
							g.SetTextScale(2);
							g.DrawSingleChar(ch, x, y - height / 4f + extraPixelsY / 2);
							g.SetTextScale(1);
						}
					} else if (ch == 0 || (ch >= 127 && ch <= 143)) {
						DrawLineCharacter(g, ch, x, y - height + ascent, width, 2f * height);
					} else {
						g.DrawSingleChar(ch, x, y - height / 2f);
					}
				} else if ((attribute & SAT_DBLWIDTH) != 0) {
					if (ch == 0 || (ch >= 127 && ch <= 143)) {
						DrawLineCharacter(g, ch, x, y + ascent, 2f * width, height);
					} else {
						g.DrawSingleChar(ch, x, y + ascent);
					}
				} else if (ch == 0 || (ch >= 127 && ch <= 143)) {
					DrawLineCharacter(g, ch, x, y + ascent, width, height);
				} else {
					g.DrawSingleChar(ch, x, y + ascent);
				}
			}
		}
		
		/// <summary>
		/// With a fixed font and no extra horizontal pixels, the whole run is drawn in one call.
		/// Otherwise each character is placed at its own cell, so glyph widths cannot shift the
		/// columns that follow.
		/// </summary>
		private void DrawTextRow(Graphics g, short[] chars, int x, int y) {
			if (!variableFont && extraPixelsX == 0) {
				g.DrawShortRow(chars, x * g.CharWidth, y * g.CharHeight + extraPixelsY / 2);
			} else {
				for (int i = 0; i < chars.Length; x++, i++) {
					int ch = chars[i] & 65535;
					if (variableFont) {
						// When the setting asks for it, shift codes 14 and 15 are replaced by 8250
						// and 8249 and drawn as those characters.
						if (ch == 14 && showShiftOutIn) {
							ch = 8250;
						} else if (ch == 15 && showShiftOutIn) {
							ch = 8249;
						}
					}
					// Code 65535 draws nothing, and its cell stays as the background fill left it.
					if (ch == 65535) {
						continue;
					}
					if (variableFont && ch >= 12288) {
						// Glyphs at 12288 and above move right by wideCharOffset and down 3
						// pixels. Every row also moves down by half of extraPixelsY, using integer
						// division (5 gives 2).
						g.DrawSingleChar(ch, x * g.CharWidth + wideCharOffset, y * g.CharHeight + 3f + extraPixelsY / 2);
					} else {
						g.DrawSingleChar(ch, x * g.CharWidth, y * g.CharHeight + extraPixelsY / 2);
					}
				}
			}
		}
		
		/// <summary>
		/// Turns cell coordinates into pixels for graphic runs; text runs keep cell coordinates,
		/// because DrawTextRow scales them itself.
		/// </summary>
		private void DrawRun(Graphics g, short[] chars, int x, int y, bool special, int attribute) {
			if (!special) {
				DrawTextRow(g, chars, x, y);
			} else {
				DrawGraphicRun(g, chars, x * g.CharWidth, y * g.CharHeight, attribute, g.CharWidth, g.CharHeight, g.Ascent);
			}
		}
		
		/// <summary>
		/// Draws dark gray lines along the top and left and light gray and white lines along the
		/// right and bottom, 2 pixels outside the run. The left edge appears only at a field start
		/// and the right edge only at a field end, so neighbouring runs of one field join into a
		/// single frame. Runs whose first cell has no field frame are left alone.
		/// </summary>
		protected void DrawFieldBorder(Graphics g, int start, int end, RectangleF rect) {
			int inset = 2;
			if (!HasFieldFrame(start)) {
				return;
			}
			bool fieldStart = IsFieldStart(start);
			bool fieldEnd = IsFieldEnd(end);
			if (fieldStart) {
				g.SetTextColor(no.gallavo.glink.ext.Color.DarkGray);
				g.DrawGridLine(rect.X - inset, rect.Y + rect.Height, rect.X - inset, rect.Y + 2f);
				g.SetTextColor(no.gallavo.glink.ext.Color.Gray);
				g.DrawGridLine(rect.X + 1f - inset, rect.Y + rect.Height, rect.X + 1f - inset, rect.Y + 2f);
			}
			int rightShrink = fieldEnd ? 2 : 1;
			int leftShift = fieldStart ? 1 : 0;
			g.SetTextColor(no.gallavo.glink.ext.Color.DarkGray);
			g.DrawGridLine(rect.X - inset, rect.Y + 2f, rect.X + rect.Width - 1f + inset, rect.Y + 2f);
			g.SetTextColor(no.gallavo.glink.ext.Color.Gray);
			g.DrawGridLine(rect.X + ((float) leftShift) - inset, rect.Y + 3f, rect.X + rect.Width - ((float) rightShrink) + inset, rect.Y + 3f);
			if (fieldEnd) {
				g.SetTextColor(no.gallavo.glink.ext.Color.LightGray);
				g.DrawGridLine(rect.X + rect.Width - 2f + inset, rect.Y + 1f, rect.X + rect.Width - 2f + inset, rect.Y + rect.Height - 2f);
				g.SetTextColor(no.gallavo.glink.ext.Color.White);
				g.DrawGridLine(rect.X + rect.Width - 1f + inset, rect.Y, rect.X + rect.Width - 1f + inset, rect.Y + rect.Height - 1f);
			}
			int bottomShrink = fieldEnd ? 2 : 1;
			int bottomShift = fieldStart ? 1 : 0;
			g.SetTextColor(no.gallavo.glink.ext.Color.LightGray);
			g.DrawGridLine(rect.X + bottomShift - inset, rect.Y + rect.Height, rect.X + rect.Width - bottomShrink + inset, rect.Y + rect.Height);
		}
		
		// Check whether this type of emulator supports variable text
		// 3D. Be very conservative for now.
		private bool SupportsVariable3D() {
			// Returns false for VT, ANSI and TTY emulators, for vip mode 0, for block-mode
			// emulators in vip mode 1, and for a 3270 screen that reports itself as very
			// unformatted.
			if (glmain.emu is VtEmulator || glmain.emu is EmuANSI || glmain.emu is EmuTTY) {
				return false;
			}
			if (glmain.emu.getVipMode() == 0) {
				return false;
			}
			if (glmain.emu.getVipMode() == 1) {
				if (glmain.emu is Emu3270 || glmain.emu is Emu5250 || glmain.emu is DkuEmulator || glmain.emu is Emu7700) {
					return false;
				}
			}
			if (glmain.emu is Emu3270) {
				if (((Emu3270) glmain.emu).isVeryUnformatted()) {
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// (attribute | 128) ^ 128 clears bit 128, the bit PaintScreen draws as a line under the
		/// run; 0x9A becomes 0x1A. Mode 1 clears that bit and always uses the frame colours. Any
		/// other mode applies the frame background only with whiteBg3D set, and switches to the
		/// frame foreground only if the text colour would otherwise match the background. Mode 3
		/// also clears bit 128.
		/// </summary>
		private void Apply3DColors(int mode, int attribute, int frameForeground, int frameBackground, ref int resultAttribute, ref int foreground, ref int background) {
			if (mode == 1) {
				resultAttribute = (attribute | 128) ^ 128;
				foreground = frameForeground;
				background = frameBackground;
			} else {
				if (glmain.config.screen.whiteBg3D) {
					background = frameBackground;
					if (glmain.config.screen.colourMap[foreground].Equals(glmain.config.screen.colourMap[background])) {
						foreground = frameForeground;
					}
				}
				if (mode == 3) {
					resultAttribute = (attribute | 128) ^ 128;
				}
			}
		}
		
		private int CharAt(int position) {
			return shadowChars[position] & 65535;
		}
		
		/// <summary>
		/// Rebuilds the hotspot bytes for one row across all LOGICALXMAX columns, whatever the
		/// column arguments say. The map is allocated on first use. After a match, col jumps past
		/// the match and the cell that follows it, because the for loop adds one more.
		/// </summary>
		private void ScanHotspots(int firstColumn, int lastColumn, int row) {
			int rowStart = row * LOGICALXMAX;
			if (hotspotMap == null) {
				hotspotMap = new byte[LOGICALXMAX * LOGICALYMAX];
			}
			for (int col = 0; col < LOGICALXMAX; col++) {
				hotspotMap[rowStart + col] = 0;
				int ch = shadowChars[rowStart + col] & 65535;
				if (glmain.config.screen.hotspotFn) {
					// "P" followed by "F" or "A" and one or two digits is marked with kind 1.
					// Example: "PF12 " marks 4 cells, clears the fifth cell, and resumes after it.
					if (glmain.emu is Emu3270 || glmain.emu is VtEmulator) {
						if (ch == 80) {
							if ((shadowChars[rowStart + col + 1] & 65535) == 70 || (shadowChars[rowStart + col + 1] & 65535) == 65) {
								int length = 2;
								for (int i = 0; i < 2; i++) {
									if ((shadowChars[rowStart + col + 2 + i] & 65535) >= 48 && (shadowChars[rowStart + col + 2 + i] & 65535) <= 57) {
										length++;
									} else {
										break;
									}
								}
								if (length > 2) {
									for (int i = 0; i < length; i++) {
										hotspotMap[rowStart + col + i] = 1;
									}
								}
								hotspotMap[rowStart + col + length] = 0;
								col += length;
								continue;
							}
						}
					}
				}
				// A "." followed by a space counts when one or two digits stand right before it
				// and those digits start the row or follow a space. Only the digits are marked,
				// with the hotspotNn kind; " 12. " marks "12".
				if (glmain.config.screen.hotspotNn != 0 && ch == 46) {
					if ((shadowChars[rowStart + col + 1] & 65535) != 32) {
						continue;
					}
					int digits = 0;
					bool found = false;
					for (int back = 1; back <= 2; back++) {
						if (col - back < 0) {
							break;
						}
						ch = shadowChars[rowStart + col - back] & 65535;
						if (ch >= 48 && ch <= 57) {
							digits++;
							if (col - back == 0 || (shadowChars[rowStart + col - back - 1] & 65535) == 32) {
								found = true;
								break;
							}
						} else {
							break;
						}
					}
					if (found) {
						for (int i = digits; i > 0; i--) {
							hotspotMap[rowStart + col - i] = (byte) glmain.config.screen.hotspotNn;
						}
					}
				} else if (glmain.config.screen.hotspotNn != 0 || glmain.config.screen.hotspotAa != 0) {
					// An "=" is always handled here and then skipped. The first pass accepts up to
					// 2 digits preceded by a space, as in " 5=". If that finds nothing, the second
					// pass counts characters with code 65 or more, preceded by a code below 48.
					if (ch == 61) {
						int length = 0;
						int kind = 0;
						if (glmain.config.screen.hotspotNn != 0) {
							for (int back = 1; back <= 4; back++) {
								if (col - back < 0) {
									break;
								}
								ch = shadowChars[rowStart + col - back] & 65535;
								if (ch >= 48 && ch <= 57) {
									length++;
									if (length > 2) {
										break;
									}
								} else {
									if (ch == 32 && back >= 1) {
										kind = glmain.config.screen.hotspotNn;
										break;
									} else {
										break;
									}
								}
							}
						}
						if (kind == 0 && glmain.config.screen.hotspotAa != 0) {
							for (int back = 1; back <= 4; back++) {
								if (col - back < 0) {
									break;
								}
								ch = shadowChars[rowStart + col - back] & 65535;
								if (ch >= 65) {
									length++;
									if (length > 3) {
										break;
									}
								} else {
									if (ch < 48 && back >= 1) {
										kind = glmain.config.screen.hotspotAa;
										break;
									} else {
										break;
									}
								}
							}
						}
						if (kind != 0) {
							for (int i = length; i > 0; i--) {
								hotspotMap[rowStart + col - i] = (byte) kind;
							}
						}
						continue;
					}
				}
				// "F" with one or two digits. The character before must be below code 48 or one of
				// 60, 61, 91, 92 and 95, and the character after must be below 48 or one of 61, 62
				// and 93. Otherwise the cell is skipped.
				if (glmain.config.screen.hotspotFn && ch == 70 && (shadowChars[rowStart + col + 1] & 65535) >= 48 && (shadowChars[rowStart + col + 1] & 65535) <= 57) {
					int length = 2;
					int neighbour = rowStart + col > 0 ? shadowChars[rowStart + col - 1] & 65535 : 32;
					bool shifted = (emulatorFamily == EmulatorFamily.Vip || emulatorFamily == EmulatorFamily.Dku) && neighbour == 47;
					if ((shadowChars[rowStart + col + 2] & 65535) >= 48 && (shadowChars[rowStart + col + 2] & 65535) <= 57) {
						length++;
					}
					if (neighbour >= 48 && neighbour != 60 && neighbour != 61 && neighbour != 91 && neighbour != 92 && neighbour != 95) {
						continue;
					}
					neighbour = shadowChars[rowStart + col + length] & 65535;
					if (neighbour >= 48 && neighbour != 61 && neighbour != 62 && neighbour != 93) {
						continue;
					}
					for (int i = 0; i < length; i++) {
						hotspotMap[rowStart + col + i] = 1;
					}
					// In the Vip and Dku families a "/" before the "F" also marks the two cells
					// before it. Otherwise a trailing "s" joins the match, so "F5s" marks 3 cells.
					if (shifted) {
						hotspotMap[rowStart + col - 1] = 1;
						hotspotMap[rowStart + col - 2] = 1;
					} else if ((shadowChars[rowStart + col + length] & 65535) == 115) {
						hotspotMap[rowStart + col + length] = 1;
						length++;
					}
					hotspotMap[rowStart + col + length] = 0;
					col += length;
				} else if (glmain.config.screen.hotspotN2 != 0 && ch >= 48 && ch <= 57) {
					if (rowStart + col == 0 || (shadowChars[rowStart + col - 1] & 65535) == 32) {
						if ((shadowChars[rowStart + col + 1] & 65535) <= 57) {
							int length = 1;
							if ((shadowChars[rowStart + col + 1] & 65535) >= 48 && (shadowChars[rowStart + col + 1] & 65535) <= 57) {
								length++;
							}
							if ((shadowChars[rowStart + col + length] & 65535) != 32) {
								continue;
							}
							for (int i = 0; i < length; i++) {
								hotspotMap[rowStart + col + i] = (byte) glmain.config.screen.hotspotN2;
							}
							hotspotMap[rowStart + col + length] = 0;
							col += length;
							continue;
						}
					}
				}
				if (glmain.config.screen.hotspotUrl != 0) {
					// Starts a link at "://", or where this cell and the next are "w" or "W" and
					// the cell three positions on is ".". Any other cell is skipped.
					if (ch != 58 || CharAt(rowStart + col + 1) != 47 || CharAt(rowStart + col + 2) != 47) {
						if (ch != 119 && ch != 87) {
							continue;
						}
						if (CharAt(rowStart + col + 1) != 119 && CharAt(rowStart + col + 1) != 87) {
							continue;
						}
						if (CharAt(rowStart + col + 3) != 46) {
							continue;
						}
					}
					// Steps back over characters with code 65 or more to the start of the word.
					// From there it marks forward until a space, code 60 or 62, or column 133,
					// then clears the cell after.
					for (; col > 0 && (shadowChars[rowStart + col - 1] & 65535) >= 65; col--) {
					}
					while ((shadowChars[rowStart + col] & 65535) != 32 && ((shadowChars[rowStart + col] & 65535) != 60 && ((shadowChars[rowStart + col] & 65535) != 62 && col < 133))) {
						hotspotMap[rowStart + col++] = (byte) (glmain.config.screen.hotspotUrl + 2);
					}
					hotspotMap[rowStart + col++] = 0;
				}
			}
		}
		
		private bool IsHotspot(int position) {
			return hotspotMap[position] != 0;
		}
		
		/// <summary>
		/// Also accepts the cells just before and just after a hotspot, so a click one cell off
		/// still hits. Positions past the end of the map return false.
		/// </summary>
		private bool IsNearHotspot(int position) {
			if (position >= hotspotMap.Length) {
				return false;
			}
			return hotspotMap[position] != 0 || (position > 0 && hotspotMap[position - 1] != 0) || hotspotMap[position + 1] != 0;
		}
		/// <summary>
		/// Steps left to the first cell of the hotspot, or one cell right when the click landed
		/// just before it. Kinds above 2 are links: the text is collected, prefixed with "RECEIVED"
		/// unless it already contains it, and opened; the last cell's kind being 4 sets the second
		/// argument. All other hotspots either type their text into the emulator or run a command.
		/// </summary>
		internal bool ActivateHotspot(int x, int y) {
			if (! (hotspotsEnabled) || !(IsNearHotspot(y * LOGICALXMAX + x))) {
				return false;
			}
			int commandIndex = 44;
			int pos = y * LOGICALXMAX + x;
			while (IsHotspot(pos - 1)) {
				pos--;
			}
			if (!(IsHotspot(pos))) {
				pos++;
			}
			if (!(IsHotspot(pos))) {
				return false;
			}
			if (hotspotMap[pos] > 2) {
				string url = string.Empty;
				while (IsHotspot(pos)) {
					url += (char) (shadowChars[pos++] & 65535);
				}
				if (!url.Contains("RECEIVED")) {
					url = "RECEIVED" + url;
				}
				graphics.OpenLink(url, hotspotMap[pos - 1] == 4);
				return true;
			}
			bool isFunctionKey = (shadowChars[pos] & 65535) == 70 || (shadowChars[pos] & 65535) == 80;
			// A "/" in the second cell, in the Vip or Dku family, means the scan also marked the
			// two cells before an "F". The position skips those two cells, and the match is
			// handled as a shifted function key.
			bool shifted = (shadowChars[pos + 1] & 65535) == 47 && (emulatorFamily == EmulatorFamily.Vip || emulatorFamily == EmulatorFamily.Dku);
			if (shifted) {
				pos += 2;
				isFunctionKey = true;
			}
			if (isFunctionKey || (shadowChars[pos] & 65535) == 32) {
				pos++;
			}
			// After the "F" or "P", an "A" marks a PA key, and any cell above "9" is skipped
			// before the digits are collected. A trailing "s" is dropped and sets shifted. Numbers
			// outside 1 to 24 return false.
			if (isFunctionKey) {
				string number = string.Empty;
				bool isPaKey = (shadowChars[pos] & 65535) == 65;
				if ((shadowChars[pos] & 65535) > 57) {
					pos++;
				}
				while (IsHotspot(pos)) {
					number += (char) (shadowChars[pos++] & 65535);
				}
				if (number[number.Length - 1] == 's') {
					number = number.Substring(0, number.Length - 1);
					shifted = true;
				}
				if (!(Int32.TryParse(number, out commandIndex))) {
					return false;
				}
				if (commandIndex < 1 || commandIndex > 24) {
					return false;
				}
				// Turns the key number into a command index. Shifted adds 31 ("F5s" gives 36), PA1
				// to PA4 add 119 ("PA2" gives 121), and the rest add 19, plus 2 more above 10 on
				// Vt ("F12" gives 33 on Vt and 31 elsewhere).
				if (shifted) {
					commandIndex += 31;
				} else if (commandIndex <= 4 && isPaKey) {
					commandIndex += 119;
				} else {
					if (commandIndex > 10 && emulatorFamily == EmulatorFamily.Vt) {
						commandIndex += 2;
					}
					commandIndex += 19;
				}
			} else {
				// Number-style hotspots send each character as a key. Only kind 2 then falls
				// through to run the command at index 44, the value commandIndex started with.
				while (IsHotspot(pos)) {
					glmain.emu.simulateKeyData(shadowChars[pos++] & 65535);
				}
				if (hotspotMap[pos - 1] != 2) {
					return true;
				}
			}
			graphics.RefreshScreen();
			glmain.commands.commands[commandIndex].actionPerformed();
			return true;
		}
		/// <summary>
		/// Fills a box in colourMap[27] that keeps 2 pixels clear at top and bottom, inside the
		/// height trimmed by extraPixelsY; a negative extraPixelsY uses the full cell. With
		/// extraPixelsY 4 and cell height H, the box starts at Y + 4 and is H - 8 tall. Dark edges
		/// on the right and bottom are drawn only where the hotspot ends.
		/// </summary>
		protected void DrawHotspotHighlight(Graphics g, int start, int end, RectangleF rect) {
			if (!(IsHotspot(start))) {
				return;
			}
			float rightShrink;
			float leftShift;
			bool hotspotStart;
			bool hotspotEnd;
			float top = rect.Y + extraPixelsY / 2;
			float height = rect.Height - extraPixelsY;
			if (extraPixelsY < 0) {
				top = rect.Y;
				height = rect.Height;
			}
			g.SetTextColor(glmain.config.screen.colourMap[27]);
			g.DrawFilledRect(rect.X, top + 2f, rect.Width, height - 4f);
			g.SetTextColor(glmain.config.screen.colourMap[0]);
			bool startsHere = !(IsHotspot(start - 1));
			bool endsHere = !(IsHotspot(end));
			if (endsHere) {
				g.SetTextColor(no.gallavo.glink.ext.Color.DarkGray);
				g.DrawGridLine(rect.X + rect.Width - 1f, top + 4f, rect.X + rect.Width - 1f, top + height);
				g.SetTextColor(no.gallavo.glink.ext.Color.Black);
				g.DrawGridLine(rect.X + rect.Width, top + 4f, rect.X + rect.Width, top + height);
				g.DrawGridLine(rect.X + rect.Width, top + 4f, rect.X + rect.Width, top + height);
			}
			hotspotEnd = endsHere;
			hotspotStart = startsHere;
			leftShift = (hotspotStart ? 1 : 0);
			rightShrink = (hotspotEnd ? 1 : 0);
			g.SetTextColor(no.gallavo.glink.ext.Color.LightGray);
			g.DrawGridLine(rect.X + leftShift, top + height - 1f, rect.X + rect.Width - rightShrink, top + height - 1f);
			g.SetTextColor(no.gallavo.glink.ext.Color.Black);
			g.DrawGridLine(rect.X, top + height, rect.X + rect.Width - rightShrink, top + height);
			g.DrawGridLine(rect.X, top + height, rect.X + rect.Width, top + height);
		}
		
		/// <summary>
		/// Stops and returns false as soon as a delayed repaint is pending. The rows it has not
		/// reached keep their dirty flags, so the next frame draws them. Any exception ends the
		/// frame quietly, and fullRepaint is cleared in every case.
		/// </summary>
		internal bool PaintScreen(Graphics g) {
			try {
				int firstColumn = 0;
				int firstRow = 0;
				int lastColumn = logicalXLast;
				// The row after logicalYLast is included, but never beyond physicalYWSize. The
				// last physical row is mapped onto logical row logicalYSize.
				int lastRow = logicalYLast + 1;
				int variable3Ds = glmain.config.screen.variable3Ds;
				bool use3D = variable3Ds != 0 && SupportsVariable3D();
				if (lastRow > physicalYWSize) {
					lastRow = physicalYWSize;
				}
				int attribute = -1;
				int character;
				int foreground = 0;
				int background;
				bool drawText;
				int runAttribute = -1;
				int runForeground = -1;
				int runBackground = -1;
				bool runDrawText = false;
				bool runFramed = false;
				bool runHotspot = false;
				int runStart, runLength;
				bool runSpecial = false;
				bool special = false;
				bool runMarked = false;
				bool marked = false;
				bool blink = false;
				// The frame foreground comes from the low 4 bits of the first SGR mapping and the
				// frame background from bits 4 to 6, plus 16; 0x47 gives 7 and 20. With white 3D
				// backgrounds, fixed colour slots 24 and 25 are used instead.
				int frameForeground = glmain.config.screen.sgrMappings[0] & 15;
				int frameBackground = (glmain.config.screen.sgrMappings[0] >> 4 & 7) + 16;
				if (use3D && glmain.config.screen.whiteBg3D) {
					frameForeground = 24;
					frameBackground = 25;
				}
				nextRepaintDelay = blinkDelay;
				for (int row = firstRow; row <= lastRow; row++) {
					if (pendingRepaintDelay > 0) {
						return false;
					}
					// The dirty flag is cleared before drawing, so a blinking cell or the cursor
					// can set it again during the same frame.
					if (dirtyLines[row] == false) {
						continue;
					}
					dirtyLines[row] = false;
					int screenRow = (row == physicalYWSize ? logicalYSize : row + screenWindowY);
					bool framed = use3D && !(screenRow == logicalYSize);
					runStart = -1;
					if (hotspotsEnabled) {
						ScanHotspots(firstColumn, lastColumn, screenRow);
					}
					for (int column = firstColumn; column <= lastColumn; column++) {
						attribute = GetAttribute(column, screenRow);
						blink = (attribute & SAT_BLINK) != 0;
						character = GetCharacter(column, screenRow, attribute);
						special = isSpecialCharacter(character, attribute);
						if (hasMarker) {
							marked = marker.pointInMark(column, screenRow);
						}
						// The foreground is the low 4 bits and the background bits 4 to 6. The
						// background then moves up by 16, because background colours start at slot
						// 16 of colourMap. Equal values suppress the text, since it would be
						// invisible.
						foreground = attribute & 15;
						background = attribute >> 4 & 7;
						drawText = background != foreground;
						if (blink && blinkTick > 1) {
							drawText = false;
						}
						// A blinking cell forces the next wait to BlinkInterval and keeps this row
						// and the one above dirty, so they are redrawn on every tick.
						if (blink) {
							nextRepaintDelay = BlinkInterval;
							dirtyLines[row] = true;
							if (row > 0) {
								dirtyLines[row - 1] = true;
							}
						}
						background += 16;
						if (runStart != -1) {
							// A run ends when anything that changes its drawing differs at this
							// cell. The run is then flushed: background fill, hotspot highlight,
							// text, the line for bit 128 (skipped for double height), and the 3D
							// frame. A new run starts at this cell.
							if (runForeground != foreground || runBackground != background || runAttribute != attribute || runSpecial != special || marked != runMarked || (framed && runFramed != HasFieldFrame(screenRow * LOGICALXMAX + column) || hotspotsEnabled && runHotspot != IsHotspot(screenRow * LOGICALXMAX + column))) {
								int textColour = runForeground;
								int fillColour = runBackground;
								runLength = column - runStart;
								if (framed) {
									if (HasFieldFrame(screenRow * LOGICALXMAX + runStart)) {
										Apply3DColors(variable3Ds, attribute, frameForeground, frameBackground, ref runAttribute, ref textColour, ref fillColour);
									}
								}
								// Marked runs draw the fill and the text in inverted colours.
								if (runMarked) {
									g.SetTextColor(InvertColor(glmain.config.screen.colourMap[fillColour]));
									g.DrawFilledRect(runStart * g.CharWidth, row * g.CharHeight, runLength * g.CharWidth, g.CharHeight);
								} else {
									g.SetTextColor(glmain.config.screen.colourMap[fillColour]);
									g.DrawFilledRect(runStart * g.CharWidth, row * g.CharHeight, runLength * g.CharWidth, g.CharHeight);
								}
								g.SetTextColor((runMarked ? InvertColor(glmain.config.screen.colourMap[textColour]) : glmain.config.screen.colourMap[textColour]));
								if (runDrawText) {
									if (hotspotsEnabled) {
										DrawHotspotHighlight(g, screenRow * LOGICALXMAX + runStart, screenRow * LOGICALXMAX + runStart + runLength, new RectangleF(runStart * g.CharWidth, row * g.CharHeight, runLength * g.CharWidth, g.CharHeight));
									}
									short []buffer = new short[runLength];
									FillLineBuffer(attribute, screenRow, runStart, ref buffer, runLength);
									DrawRun(g, buffer, runStart, row, runSpecial, runAttribute);
								}
								if ((runAttribute & 128) != 0 && (runAttribute & SAT_DBLHEIGHT) == 0) {
									g.DrawGridLine(runStart * g.CharWidth, row * g.CharHeight + g.Ascent + 4f, column * g.CharWidth, row * g.CharHeight + g.Ascent + 4f);
								}
								if (framed) {
									DrawFieldBorder(g, screenRow * LOGICALXMAX + runStart, screenRow * LOGICALXMAX + runStart + runLength, new RectangleF(runStart * g.CharWidth, row * g.CharHeight, runLength * g.CharWidth, g.CharHeight));
								}
								runStart = -1;
							}
						}
						if (runStart == -1) {
							runStart = column;
							runAttribute = attribute;
							runForeground = foreground;
							runBackground = background;
							runDrawText = drawText;
							runMarked = marked;
							runSpecial = special;
							if (framed) {
								runFramed = HasFieldFrame(screenRow * LOGICALXMAX + runStart);
							}
							if (hotspotsEnabled) {
								runHotspot = IsHotspot(screenRow * LOGICALXMAX + runStart);
							}
						}
					}
					// Flushes the last run of the row, which ends at lastColumn and therefore has
					// length lastColumn - runStart + 1.
					if (runStart != -1) {
						int textColour = runForeground;
						int fillColour = runBackground;
						runLength = lastColumn - runStart + 1;
						if (framed) {
							if (HasFieldFrame(screenRow * LOGICALXMAX + runStart)) {
								Apply3DColors(variable3Ds, attribute, frameForeground, frameBackground, ref runAttribute, ref textColour, ref fillColour);
							}
						}
						if (runMarked) {
							g.SetTextColor(InvertColor(glmain.config.screen.colourMap[fillColour]));
							g.DrawFilledRect(runStart * g.CharWidth, row * g.CharHeight, runLength * g.CharWidth, g.CharHeight);
						} else {
							g.SetTextColor(glmain.config.screen.colourMap[fillColour]);
							g.DrawFilledRect(runStart * g.CharWidth, row * g.CharHeight, runLength * g.CharWidth, g.CharHeight);
						}
						g.SetTextColor((runMarked ? InvertColor(glmain.config.screen.colourMap[textColour]) : glmain.config.screen.colourMap[textColour]));
						if (runDrawText) {
							if (hotspotsEnabled) {
								DrawHotspotHighlight(g, screenRow * LOGICALXMAX + runStart, screenRow * LOGICALXMAX + runStart + runLength, new RectangleF(runStart * g.CharWidth, row * g.CharHeight, runLength * g.CharWidth, g.CharHeight));
							}
							short []buffer = new short[runLength];
							FillLineBuffer(attribute, screenRow, runStart, ref buffer, runLength);
							DrawRun(g, buffer, runStart, row, runSpecial, runAttribute);
						}
						if ((runAttribute & 128) != 0 && (runAttribute & SAT_DBLHEIGHT) == 0) {
							g.DrawGridLine(runStart * g.CharWidth, row * g.CharHeight + g.Ascent + 4f, (lastColumn + 1) * g.CharWidth, row * g.CharHeight + g.Ascent + 4f);
						}
						if (framed) {
							DrawFieldBorder(g, screenRow * LOGICALXMAX + runStart, screenRow * LOGICALXMAX + runStart + runLength, new RectangleF(runStart * g.CharWidth, row * g.CharHeight, runLength * g.CharWidth, g.CharHeight));
						}
					}
				}
				// A blinking cursor keeps its row dirty, so every tick repaints it.
				if (cursorBlink && cursorRow >= 0) {
					dirtyLines[cursorRow] = true;
				}
				// Draws the cursor on top of the finished rows. It is hidden on even ticks when
				// blinking. Double-width cells double its width and, with a fixed font, its x
				// cell.
				if (!(cursorBlink && blinkTick % 2 == 0) && cursorColumn >= 0 && cursorRow >= 0) {
					attribute = GetAttribute(cursorColumn, cursorRow);
					int cursorWidth = ((attribute & SAT_DBLWIDTH) != 0 ? 2 : 1);
					int cursorX = (variableFont ? cursorColumn : cursorWidth * cursorColumn);
					background = (attribute >> 4 & 7) + 16;
					// Type 1 is a thin vertical bar, type 2 a 2-pixel bar 4 pixels above the cell
					// bottom, and any other type an inverted block with the character drawn again
					// in the inverted foreground.
					if (glmain.config.screen.cursorType == 1) {
						g.SetTextColor(InvertColor(glmain.config.screen.colourMap[background]));
						g.DrawFilledRect(cursorX * g.CharWidth, cursorRow * g.CharHeight + 1f, barCursorWidth, g.CharHeight - 2f);
					} else if (glmain.config.screen.cursorType == 2) {
						g.SetTextColor(InvertColor(glmain.config.screen.colourMap[background]));
						g.DrawFilledRect(cursorX * g.CharWidth, (cursorRow + 1) * g.CharHeight - 4f, cursorWidth * g.CharWidth, 2f);
					} else {
						foreground = attribute & 15;
						g.SetTextColor(InvertColor(glmain.config.screen.colourMap[background]));
						g.DrawFilledRect(cursorX * g.CharWidth, cursorRow * g.CharHeight, cursorWidth * g.CharWidth, g.CharHeight);
						g.SetTextColor(InvertColor(glmain.config.screen.colourMap[foreground]));
						short []buffer = new short[cursorWidth];
						FillLineBuffer(attribute, cursorRow, cursorX, ref buffer, cursorWidth);
						DrawTextRow(g, buffer, cursorX, cursorRow);
					}
				}
				// The blink tick advances only while timed repaints are running, and wraps from 3
				// to 0.
				if (nextRepaintDelay > 0) {
					blinkTick++;
					if (blinkTick > 3) {
						blinkTick = 0;
					}
				}
			} catch (Exception) {
			}
			fullRepaint = false;
			return true;
		}
		
		/// <summary>
		/// The end column is exclusive, and every row copies endX - startX characters. Trailing
		/// spaces and NULs are trimmed when several rows are marked or the mark reaches the last
		/// column. Rows are joined with "\r".
		/// </summary>
		private string GetRectangleText(no.gallavo.glink.ext.Point start, no.gallavo.glink.ext.Point end) {
			string text = string.Empty;
			int startX = start.X;
			int startY = start.Y;
			int endX = end.X;
			int endY = end.Y;
			short []buffer = new short[endX - startX];
			for (int row = startY; row <= endY; row++) {
				moveCharsFromScreen(row, startX, buffer, endX - startX);
				text += GByteStringConv.shortArrayToString(buffer);
				if (endY != startY || endX == logicalXLast) {
					for (int i = text.Length - 1; i >= 0 && i > text.Length - (endX - startX - 1) && (text[i] == ' ' || text[i] == 0); text = text.Substring(0, i--)) {
					}
				}
				if (row < endY) {
					text += "\r";
				}
			}
			return text;
		}
		
		/// <summary>
		/// The first row starts at startX and the last row ends at endX; rows in between cover the
		/// full width. Each row is trimmed of trailing spaces and NULs, and rows are joined with
		/// "\n".
		/// </summary>
		private string GetStreamText(no.gallavo.glink.ext.Point start, no.gallavo.glink.ext.Point end) {
			string text = string.Empty;
			int startX = start.X;
			int startY = start.Y;
			int endX = end.X;
			int endY = end.Y;
			for (int row = startY; row <= endY; row++) {
				int from;
				int to;
				if (row == startY) {
					from = startX;
				} else {
					from = 0;
				}
				if (row == endY) {
					to = endX;
				} else {
					to = logicalXSize;
				}
				short []buffer = new short[to - from];
				moveCharsFromScreen(row, from, buffer, to - from);
				text += GByteStringConv.shortArrayToString(buffer);
				for (int i = text.Length - 1; i >= 0 && i > text.Length - (to - from - 1) && (text[i] == ' ' || text[i] == 0); text = text.Substring(0, i--)) {
				}
				if (row < endY) {
					text += "\n";
				}
			}
			return text;
		}
		private string GetMarkedText() {
			// Returns null when there is no marker or no active mark; doCopy then leaves the
			// clipboard as it was.
			if (!(hasMarker) || !(marker.isActive())) {
				return null;
			}
			string text;
			if (marker.isRectangle()) {
				text = GetRectangleText(marker.getMarkStart(), marker.getMarkEnd());
			} else {
				text = GetStreamText(marker.getMarkStart(), marker.getMarkEnd());
			}
			return text;
		}
		
		public override void doCopy() {
			string text = GetMarkedText();
			if (text == null || text.Length == 0) {
				return;
			}
			graphics.ClipboardText = text;
		}
		
		/// <summary>
		/// Drops every "\n". Each "\r" becomes a tab in vip mode 2, "\n" in vip mode 1, and stays
		/// "\r" otherwise, so "a\r\nb" in mode 2 sends "a\tb". The whole text goes to the emulator
		/// in one call.
		/// </summary>
		public override void doPaste() {
			string clip = graphics.ClipboardText;
			if (clip == null || clip.Length <= 0) {
				return;
			}
			string keys = string.Empty;
			for (int i = 0; i < clip.Length; i++) {
				if (clip[i] == '\r') {
					if (glmain.emu.getVipMode() == 2) {
						keys += '\t';
					} else if (glmain.emu.getVipMode() == 1) {
						keys += '\n';
					} else {
						keys += clip[i];
					}
				} else if (clip[i] != '\n') {
					keys += clip[i];
				}
			}
			glmain.emu.simulateKeyData(keys);
		}
		
		public override string keyboardLang() {
			return graphics.PlaceholderText;
		}
		/// <summary>
		/// Set by setEmuType; Default covers any emulator it does not recognise.
		/// </summary>
		private enum EmulatorFamily {
			Default, Model5250, Model3270, Vt, Vip, Dku
		}
	}
}
