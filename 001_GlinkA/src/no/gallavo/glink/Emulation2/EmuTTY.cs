/*
 * Emulates a plain teletype: printable bytes (32–126 and 160–255) are drawn at the cursor with the
 * fixed attribute 112, and the cursor moves right, wrapping to the next row and scrolling up once
 * the bottom row is full. Only backspace, line feed and carriage return act as controls, and every
 * other byte is dropped. Keys go out through the output translation table otpXLP to queueIntChar.
 * ResetEmulation sizes the screen and homes the cursor, and it must run before any output is
 * drawn.
 */
namespace no.gallavo.glink.Emulation2
{
	using Screen = no.gallavo.glink.Screen;
	using StringTable = global::Glink.Internal.StringTable;

	/// <summary>
	/// Teletype emulator
	/// </summary>
	public class EmuTTY : Emulator
	{

		/* FIELDS **********************************************************************************/
		
		private int echoPar18 = 0;
		private int[] charBuff = null;

		
		
		/* CONSTRUCTOR *****************************************************************************/
		//==============================================================================
		public EmuTTY() {
		}

		

		/* PROPERTIES ******************************************************************************/

		internal override bool HasStatusLine() {
			return false;
		}


		//==============================================================================
		public override bool formsEmulation() {
			return false;
		}
		
		
		//==============================================================================
		public override string emuShort() {
			return StringTable.GetString2(7490);
		}


		//==============================================================================
		public override string emuLong() {
			return StringTable.GetString2(7490);
		}



		/* METHODS *********************************************************************************/
		
		//==============================================================================
		internal override void ResetEmulation() {
			
			// The screen is rebuilt with the configured row and column counts before the cursor is
			// homed below, so the cursor starts inside the new bounds.
			host.screen.init(host.config.emu.initRows, host.config.emu.initColumns);

			setEchoPlex(false);
			setKeybLocked(false);
			
			cursorLeftMargin = cursorTopMargin = 0;
			charBuff = new int[Screen.LOGICALXMAX];
			echoPar18 = 0;
		}



		//==============================================================================
		private void newLine() {
			// Moves down one row until the last logical row, then scrolls the whole screen up by
			// one, so the cursor stays on the bottom row; the column is left for the caller to
			// set.
			if (cursorTopMargin < host.screen.logicalYLast) {
				cursorTopMargin++;
				} else {
				host.screen.scrollScreenUp(0, host.screen.logicalYLast, 1);
			}
		}

		internal override void WriteChar(int ch)//==============================================================================
		{
			// Bytes below 32 and 127–159 fall through to the control switch, where any code other
			// than 8, 10 and 13 is ignored.
			if ((ch >= 32) && (ch <= 126) || ((ch >= 160) && (ch <= 255))) {
				host.screen.moveAttToScreen(112, cursorTopMargin, cursorLeftMargin);
				host.screen.moveCharToScreen(ch, cursorTopMargin, cursorLeftMargin);
				cursorLeftMargin++;
				// Wraps after the last column: on an 80-column screen, writing at column 79 makes
				// the column 80, so it resets to 0 and moves down a line.
				if (cursorLeftMargin == host.screen.logicalXSize) {
					cursorLeftMargin = 0;
					newLine();
				}
			} else {
				switch (ch) {
					case 8: {
						// Backspace stops at column 0 and never moves back onto the previous row.
						if (cursorLeftMargin > 0) cursorLeftMargin--;
						break;
					}
					case 10: {
						newLine();
						break;
					}
					case 13: {
						cursorLeftMargin = 0;
						break;
					}
				}
			}
		}


		internal override void WriteMappedChar(int ch)//==============================================================================
		{
			// ch is used directly as an index into otpXLP, so it must lie inside that table.
			queueIntChar(host.config.emu.otpXLP[ch], false);
		}

		//==============================================================================
		internal override void SendFunctionKey(int n)
		{
			{

				// Key 189 sends 127 without translation, keys 44 and 57 send a mapped CR, key 58
				// sends a mapped tab, and any other key sends nothing.
				if (
					(n == 189)
				) {
					queueIntChar(127, false);
					}
				if (n == 44 || n == 57)
					WriteMappedChar(13);
				if (n == 58)
					WriteMappedChar(9);
			}
		}

		//==============================================================================
		internal override void ClearDisplay()
		{
			// Locking on the emulator instance keeps the clear from overlapping other code that
			// locks the same object.
			lock (this) {
				host.screen.clearScreen(host.config.screen.sbackSaveOnClear);
			}
		}
	}
}
