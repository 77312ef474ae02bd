/*
 * Answers VT-style report queries and carries out rectangular-area operations for the emulator.
 * Tab-stop and device replies are written to the host connection and flushed. Rectangles are
 * copied between pages kept in off-screen character and attribute buffers, or filled, blanked or
 * restyled directly on the screen. Most handlers take their arguments from csiParams, replace
 * zeros with defaults, shift them by scrollTop and OffsetX when OriginMode is set, and turn the
 * 1-based values into 0-based screen coordinates. A page copy must call PrepareBuffers first,
 * which saves the visible screen into the current page's slot; RestorePage afterwards redraws the
 * destination page only when it is the current page.
 */
using System;
using Glink.Internal;

namespace no.gallavo.glink.Emulation2
{
	public partial class VtEmulator : Emulator
	{
		/// <summary>
		/// Attribute-word bit masks: reverse mode XORs them, set mode ORs them, and the clear cases
		/// OR then XOR so the bit ends as zero whatever its previous state.
		/// </summary>
		private const int BIT_BOLD = 8;
		private const int BIT_UNDERLINED = 128;
		private const int BIT_BLINKING = 1024;

		//------------------------------------------------------------------- 

		private void SendTabStops()
		{
			SendStatusReply();
			host.com.comBSend(50);
			host.com.comBSend(36);
			host.com.comBSend(117);
			string stops = string.Empty;
			for (int column = 0; column <= host.screen.logicalXLast; column++)
			{
				if (tabStops[column])
				{
					if (stops.Length > 0)
						stops += '/';
					stops += column + 1;
				}
			}
			SendString(stops);
			SendCommandResponse();
			host.com.comBFlush();
		}

		/// <summary>
		/// Parameter 1 sends cursor information and 2 sends the tab-stop list; any other value
		/// sends nothing.
		/// </summary>
		private void HandleTabStopRequest()
		{
			switch (csiParams[0])
			{
				case 1:
				{
					SendCursorInformation();
					break;
				}
				case 2:
				{
					SendTabStops();
					break;
				}
			}
		}

		private void SendDeviceReport()
		{
			pendingMessage = StringTable.GetString2(59812);
			SendStatusReply();
			SendString(StringTable.GetString2(60716));
			string pattern = StringTable.GetString2(60723);
			// Sends 198 bytes picked from the pattern at index i*7 % 16, so the pattern needs at
			// least 16 characters. Because 7 and 16 share no factor, each run of 16 steps visits
			// every index once; i = 1, 2, 3 picks 7, 14, 5.
			for (int i = 1; i <= 198; i++)
				host.com.comBSend(pattern[i * 7 % 16]);
			SendCommandResponse();
			host.com.comBFlush();
		}

		private void SendStatusReport2()
		{
			SendStatusReply();
			SendString(StringTable.GetString2(60756));
			SendCommandResponse();
			host.com.comBFlush();
		}

		/// <summary>
		/// Parameter 1 selects the device report and 2 the second status reply; other values are
		/// ignored.
		/// </summary>
		private void HandleDeviceReport()
		{
			switch (csiParams[0])
			{
				case 1:
				{
					SendDeviceReport();
					break;
				}
				case 2:
				{
					SendStatusReport2();
					break;
				}
			}
		}

		/// <summary>
		/// On first use this allocates the page buffers, blanks CommandCode page slots and sets 24
		/// rows per page with page 1 current. On every call it copies up to PageRows visible rows
		/// into the current page, which starts at (CurrentPage - 1) * PageRows * LOGICALXMAX. It
		/// returns true in every case.
		/// </summary>
		private bool PrepareBuffers()
		{
			int rows;
			int j;

			if (CharBuffer == null)
			{
				CharBuffer = new short[BufferLength];
				if (AttrBuffer == null)
					AttrBuffer = new short[BufferLength];
				for (j = 0; j < CommandCode; j++)
					blanksToPage(j, 0, Screen.LOGICALXMAX);
				TopRow = 6;
				PageRows = 24;
				CurrentPage = 1;       /* Start page */
			}
			rows = host.screen.logicalYSize;
			if (rows > PageRows)
				rows = PageRows;
			host.screen.moveFromScreen(0, 0, CharBuffer, AttrBuffer, (CurrentPage - 1) * (PageRows * Screen.LOGICALXMAX), rows * Screen.LOGICALXMAX);	/* Save new page */
			return true;
		}

		/// <summary>
		/// Redraws only the current page. Before writing attributes, the AttrMask bits of each
		/// screen row's first shadow attribute are merged into every cell of that row, keeping the
		/// AttrKeepMask bits, so those row attributes survive the copy.
		/// </summary>
		private void RestorePage(int page)
		{
			if (page != CurrentPage)
				return;
			int rows = host.screen.logicalYSize;
			if (rows > PageRows)
				rows = PageRows;

			host.screen.moveCharsToScreen(CharBuffer, (page - 1) * (PageRows * Screen.LOGICALXMAX), 0, 0, rows * Screen.LOGICALXMAX);

			for (int curY = 0; curY < rows; curY++)
			{
				int a = host.screen.shadowAtts[curY * Screen.LOGICALXMAX] & AttrMask;
				if (a != 0)
				{
					int i = ((page - 1) * PageRows + curY) * Screen.LOGICALXMAX;
					for (int k = 0; k < Screen.LOGICALXMAX; k++)
						AttrBuffer[i + k] = (short)(AttrBuffer[i + k] & AttrKeepMask | a);
				}
			}
			
			host.screen.moveAttsToScreen(AttrBuffer, (page - 1) * (PageRows * Screen.LOGICALXMAX), 0, 0, rows * Screen.LOGICALXMAX);
		}

		/// <summary>
		/// A zero parameter takes the default, and the result is then held within min..max. With
		/// default 1 and range 1..24, 0 becomes 1 and 30 becomes 24. The default itself is also
		/// clamped.
		/// </summary>
		private void ClampParameter(int index, int defaultValue, int min, int max)
		{
			if (csiParams[index] == 0)
				csiParams[index] = defaultValue;
			if (csiParams[index] < min)
				csiParams[index] = min;
			if (csiParams[index] > max)
				csiParams[index] = max;
		}

		/// <summary>
		/// Takes 1-based inclusive corners and 1-based page numbers. Start values and pages drop to
		/// 0-based but stay at zero if already zero; the end values are decremented in every case.
		/// </summary>
		public void copyRect(int sY1, int sX1, int sY2, int sX2, int sourcePage, int dY1, int dX1, int destPage)
		{
			if (sY1 > 0)
				sY1--;
			sY2--;
			if (sX1 > 0)
				sX1--;
			sX2--;
			if (dY1 > 0)
				dY1--;
			if (dX1 > 0)
				dX1--;
			if (sourcePage > 0)
				sourcePage--;
			if (destPage > 0)
				destPage--;
			// Gives the row count, trimmed so rows past the page end are not written. For example
			// sY1=0, sY2=9 gives 10 rows; with dY1=20 and 24 rows per page only 4 are copied.
			int curY = sY2 - sY1 + 1;
			if (dY1 + curY > PageRows)
				curY = PageRows - dY1;
			// Trims the width so the destination row ends at or before LOGICALXMAX - 1.
			if (dX1 + sX2 - sX1 + 1 > Screen.LOGICALXMAX)
				sX2 = sX1 + Screen.LOGICALXMAX - dX1 - 1;
			// When the destination lies below the source on the same page, rows are copied
			// bottom-up so no source row is overwritten before it is read. Overlap within a single
			// row is handled by Array.Copy itself.
			if (sourcePage == destPage && sY1 < dY1)
			{
				for (int i = curY - 1; i >= 0; i--)
				{
					Array.Copy(CharBuffer, (PageRows * sourcePage + sY1 + i) * Screen.LOGICALXMAX + sX1, CharBuffer, (PageRows * destPage + dY1 + i) * Screen.LOGICALXMAX + dX1, sX2 - sX1 + 1);
					Array.Copy(AttrBuffer, (PageRows * sourcePage + sY1 + i) * Screen.LOGICALXMAX + sX1, AttrBuffer, (PageRows * destPage + dY1 + i) * Screen.LOGICALXMAX + dX1, sX2 - sX1 + 1);
				}
			}
			else
			{
				for (int i = 0; i < curY; i++)
				{
					Array.Copy(CharBuffer, (PageRows * sourcePage + sY1 + i) * Screen.LOGICALXMAX + sX1, CharBuffer, (PageRows * destPage + dY1 + i) * Screen.LOGICALXMAX + dX1, sX2 - sX1 + 1);
					Array.Copy(AttrBuffer, (PageRows * sourcePage + sY1 + i) * Screen.LOGICALXMAX + sX1, AttrBuffer, (PageRows * destPage + dY1 + i) * Screen.LOGICALXMAX + dX1, sX2 - sX1 + 1);
				}
			}
		}

		/// <summary>
		/// Parameters are top, left, bottom and right, then source page, destination top,
		/// destination left and destination page. Page numbers are limited to CommandCode /
		/// PageRows. An inverted rectangle is ignored, and OriginMode has no effect here.
		/// </summary>
		private void HandleCopyRect()
		{
			if (!PrepareBuffers())
				return;
			ClampParameter(0, 1, 1, host.screen.logicalYSize);
			ClampParameter(1, 1, 1, host.screen.logicalXSize);
			ClampParameter(2, host.screen.logicalYSize, 1, host.screen.logicalYSize);
			ClampParameter(3, host.screen.logicalXSize, 1, host.screen.logicalXSize);
			ClampParameter(4, 1, 1, CommandCode / PageRows);
			ClampParameter(5, 1, 1, host.screen.logicalYSize);
			ClampParameter(6, 1, 1, host.screen.logicalXSize);
			ClampParameter(7, 1, 1, CommandCode / PageRows);
			if (csiParams[2] < csiParams[0])
				return;
			if (csiParams[3] < csiParams[1])
				return;
			copyRect(csiParams[0], csiParams[1], csiParams[2], csiParams[3], csiParams[4], csiParams[5], csiParams[6], csiParams[7]);
			RestorePage(csiParams[7]);
		}

		/// <summary>
		/// Parameter 0 is the fill character; codes below 32, from 127 to 159, or above 255 are
		/// rejected. Parameters 1–4 give the rectangle.
		/// </summary>
		private void FillRectangle()
		{
			if (csiParams[0] < 32)
				return;
			if (csiParams[0] > 126 && csiParams[0] < 160)
				return;
			if (csiParams[0] > 255)
				return;
			ClampParameter(1, 1, 1, host.screen.logicalYSize);
			ClampParameter(2, 1, 1, host.screen.logicalXSize);
			ClampParameter(3, host.screen.logicalYSize, 1, host.screen.logicalYSize);
			ClampParameter(4, host.screen.logicalXSize, 1, host.screen.logicalXSize);
			if (csiParams[3] < csiParams[1])
				return;
			if (csiParams[4] < csiParams[2])
				return;
			if (OriginMode)
			{
				csiParams[1] += scrollTop;
				csiParams[2] += OffsetX;
				csiParams[3] += scrollTop;
				csiParams[4] += OffsetX;
				// In origin mode the shifted bottom and right edges are capped at scrollBottom and
				// rightMargin.
				if (csiParams[3] > scrollBottom)
					csiParams[3] = scrollBottom;
				if (csiParams[4] > rightMargin)
					csiParams[4] = rightMargin;
			}
			// Builds one full row of the fill character and currentAttribute in scratch buffers,
			// then writes the needed span of it to each row.
			for (int curX = 0; curX < Screen.LOGICALXMAX; curX++)
			{
				charBuffer2[curX] = (short) csiParams[0];
				attrBuffer[curX] = (short) currentAttribute;
			}
			for (int cury = 0; cury <= csiParams[3] - csiParams[1]; cury++)
			{
				host.screen.moveCharsToScreen(charBuffer2, 0, csiParams[1] - 1 + cury, csiParams[2] - 1, csiParams[4] - csiParams[2] + 1);
				host.screen.moveAttsToScreen(attrBuffer, 0, csiParams[1] - 1 + cury, csiParams[2] - 1, csiParams[4] - csiParams[2] + 1);
			}
		}

		/// <summary>
		/// Uses the same corner handling as FillRectangle but reads parameters 0–3 and blanks each
		/// row span with blanksToScreenX.
		/// </summary>
		private void EraseRectangle()
		{
			ClampParameter(0, 1, 1, host.screen.logicalYSize);
			ClampParameter(1, 1, 1, host.screen.logicalXSize);
			ClampParameter(2, host.screen.logicalYSize, 1, host.screen.logicalYSize);
			ClampParameter(3, host.screen.logicalXSize, 1, host.screen.logicalXSize);
			if (csiParams[2] < csiParams[0])
				return;
			if (csiParams[3] < csiParams[1])
				return;
			if (OriginMode)
			{
				csiParams[0] += scrollTop;
				csiParams[1] += OffsetX;
				csiParams[2] += scrollTop;
				csiParams[3] += OffsetX;
				if (csiParams[2] > scrollBottom)
					csiParams[2] = scrollBottom;
				if (csiParams[3] > rightMargin)
					csiParams[3] = rightMargin;
			}
			for (int i = 0; i <= csiParams[2] - csiParams[0]; i++)
				host.screen.blanksToScreenX(csiParams[0] - 1 + i, csiParams[1] - 1, csiParams[3] - csiParams[1] + 1);
		}

		/// <summary>
		/// Zero corners default to the full screen. After any origin shift the end is clamped to
		/// the screen size rather than the margins, an empty range is ignored, and FillRegion gets
		/// 0-based inclusive coordinates one row at a time.
		/// </summary>
		private void ApplyLineAttributes()
		{
			int curY, curX, stopY, stopX;

			curY = csiParams[0];
			if (curY == 0)
				curY = 1;
			curX = csiParams[1];
			if (curX == 0)
				curX = 1;
			stopY = csiParams[2];
			if (stopY == 0)
				stopY = host.screen.logicalYSize;
			stopX = csiParams[3];
			if (stopX == 0)
				stopX = host.screen.logicalXSize;
			if (OriginMode)
			{
				curY += scrollTop;
				curX += OffsetX;
				stopY += scrollTop;
				stopX += OffsetX;
			}
			if (stopY > host.screen.logicalYSize)
				stopY = host.screen.logicalYSize;
			if (stopX > host.screen.logicalXSize)
				stopX = host.screen.logicalXSize;
			if (curX > stopX)
				return;
			if (curY > stopY)
				return;
			curY--;
			curX--;
			stopY--;
			stopX--;
			for (int y = curY; y <= stopY; y++)
				FillRegion(curX, y, stopX, y);
		}

		/// <summary>
		/// Values 0 and 1 both turn wrapping off and 2 turns it on; other values leave WrapEnabled
		/// unchanged. ChangeRectAttributes uses this flag to choose how it walks the cells.
		/// </summary>
		private void SetWrapMode()
		{
			switch (csiParams[0])
			{
				case 0:
				{
					WrapEnabled = false;
					break;
				}
				case 1:
				{
					WrapEnabled = false;
					break;
				}
				case 2:
				{
					WrapEnabled = true;
					break;
				}
			}
		}

		/// <summary>
		/// Keeps one screen row of attributes in attrBuffer. When the row changes, the previous row
		/// is written back if lastRow is at least zero and the new row is loaded; a negative row
		/// only writes back. The returned row must be passed in on the next call.
		/// </summary>
		private int ChangeAttributeAt(bool reverse, int attribute, int column, int row, int leftColumn, int topRow, int rightColumn, int bottomRow, int lastRow)
		{
			if (row != lastRow)
			{
				if (lastRow >= 0)
					host.screen.moveAttsToScreen(attrBuffer, 0, lastRow, 0, host.screen.logicalXSize);
				lastRow = row;
				if (row < 0)
					return lastRow;
				host.screen.moveAttsFromScreen(row, 0, attrBuffer, host.screen.logicalXSize);
			}
			if (reverse)
			{
				switch (attribute)
				{
					case 0:
					{
						// Swaps the 3-bit fields at bits 0–2 and 4–6 and toggles bold, underline
						// and blink together. For example 0x17 becomes 0x4F9.
						attrBuffer[column] = (short) ((attrBuffer[column] & 0xFF88) ^ 0x488 | ((attrBuffer[column] & 0x70) >> 4) | ((attrBuffer[column] & 0x7) << 4));
						break;
					}
					case 1:
					{
						attrBuffer[column] = (short) (attrBuffer[column] ^ BIT_BOLD);
						break;
					}
					case 4:
					{
						attrBuffer[column] = (short) (attrBuffer[column] ^ BIT_UNDERLINED);
						break;
					}
					case 5:
					{
						attrBuffer[column] = (short) (attrBuffer[column] ^ BIT_BLINKING);
						break;
					}
					case 7:
					{
						attrBuffer[column] = (short) ((attrBuffer[column] & 0xFF88) | ((attrBuffer[column] & 0x70) >> 4) | ((attrBuffer[column] & 0x7) << 4));
						break;
					}
				}
			}
			else
			{
				switch (attribute)
				{
					case 22:
					{
						break;
					}
					case 23:
					{
						break;
					}
					case 26:
					{
						break;
					}
					case 0:
					{
						// Restores the low byte from the first attribute of a blank line and keeps
						// the high byte.
						attrBuffer[column] = (short) ((attrBuffer[column] & 0xFF00) | (host.screen.blankLineA[0] & 0xFF));
						break;
					}
					case 1:
					{
						attrBuffer[column] = (short) (attrBuffer[column] | BIT_BOLD);
						break;
					}
					case 4:
					{
						attrBuffer[column] = (short) (attrBuffer[column] | BIT_UNDERLINED);
						break;
					}
					case 5:
					{
						attrBuffer[column] = (short) (attrBuffer[column] | BIT_BLINKING);
						break;
					}
					case 7:
					{
						// Sets the two 3-bit fields to the blank attribute's fields, swapped.
						attrBuffer[column] = (short) ((attrBuffer[column] & 0xFF88) | ((host.screen.blankLineA[0] & 0x7) << 4) | ((host.screen.blankLineA[0] & 0x70) >> 4));
						break;
					}
					case 21:
					{
						attrBuffer[column] = (short) ((attrBuffer[column] | BIT_BOLD) ^ BIT_BOLD);
						break;
					}
					case 24:
					{
						attrBuffer[column] = (short) ((attrBuffer[column] | BIT_UNDERLINED) ^ BIT_UNDERLINED);
						break;
					}
					case 25:
					{
						attrBuffer[column] = (short) ((attrBuffer[column] | BIT_BLINKING) ^ BIT_BLINKING);
						break;
					}
					case 27:
					{
						// Restores the two 3-bit fields from the blank attribute without swapping
						// them.
						attrBuffer[column] = (short) ((attrBuffer[column] & 0xFF88) | (host.screen.blankLineA[0] & 0x77));
						break;
					}
				}
			}
			return lastRow;
		}

		/// <summary>
		/// Parameters 0–3 are the corners, and each parameter from index 4 onward is applied as a
		/// separate full pass over the area.
		/// </summary>
		private void ChangeRectAttributes(bool reverse)
		{
			int attribute, param, column, row;
			int startY = csiParams[0];
			int startX = csiParams[1];
			int stopY = csiParams[2];
			int stopX = csiParams[3];
			if (startY == 0)
				startY = 1;
			if (startX == 0)
				startX = 1;
			if (stopY == 0)
				stopY = host.screen.logicalYSize;
			if (stopX == 0)
				stopX = host.screen.logicalXSize;
			if (OriginMode)
			{
				startY += scrollTop;
				startX += OffsetX;
				stopY += scrollTop;
				stopX += OffsetX;
			}
			if (stopY > host.screen.logicalYSize)
				stopY = host.screen.logicalYSize;
			if (stopX > host.screen.logicalXSize)
				stopX = host.screen.logicalXSize;
			// An area is rejected only if the stop row comes before the start row, or if both are
			// on one row and stopX is less than startX.
			if (stopY < startY)
				return;
			if (stopY == startY && stopX < startX)
				return;
			startY--;
			startX--;
			stopY--;
			stopX--;
			int lastRow = -1;
			int lastParam;
			if (paramCount > 0)
				lastParam = csiParams[paramCount - 1];
			else
				lastParam = 0;
			attribute = lastParam;
			column = startX;
			for (param = 4; param < paramCount; param++)
			{
				row = startY;
				column = startX;
				attribute = csiParams[param];
				do
				{
					lastRow = ChangeAttributeAt(reverse, attribute, column, row, startX, startY, stopX, stopY, lastRow);
					column++;
					// With wrapping on, each row runs from startX to stopX, giving a rectangle.
					// With wrapping off, the walk goes to the screen's last column and resumes at
					// column 0, ending after stopX on the last row, giving a stream.
					if (WrapEnabled)
					{
						if (column > stopX)
						{
							row++;
							column = startX;
						}
					}
					else if (column > host.screen.logicalXLast)
					{
						row++;
						column = 0;
					}
					else if (row == stopY && column > stopX)
						row++;
				} while (row <= stopY);
			}
			// The closing call with row -1 writes back whichever row is still cached.
			row = -1;
			ChangeAttributeAt(reverse, attribute, column, row, startX, startY, stopX, stopY, lastRow);
		}
	}
}
