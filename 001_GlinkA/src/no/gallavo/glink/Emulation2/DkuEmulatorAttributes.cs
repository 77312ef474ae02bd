/*
 * Turns numeric code lists (codeList, codeCount) into screen attributes and actions, writing them
 * through host.screen. Cursor state (cursorPosition, cursorLine, columnPosition) is shared, so
 * most routines that walk cells save cursorPosition and restore it with SetPosition when they
 * finish. The per-cell arrays cellAttrs and markFlags carry flags between calls; the 0x1000 mark
 * in markFlags bounds color propagation in PaintAttrRange. Other routines only raise deferred
 * flags (deferredDirty, needsReset, insertPending), and RunDeferredActions later acts on the
 * deferred flags in a fixed order.
 */
namespace no.gallavo.glink.Emulation2 {
	public partial class DkuEmulator : Forms {

		/// <summary>
		/// Paints color into the cell at startIndex, marks it with 0x1000, then recolors following
		/// cells until AdvanceCursor fails or another marked cell is reached. A negative color
		/// skips the first cell and only propagates from lastCursorHint.
		/// </summary>
		private void PaintAttrRange(int startIndex, int color) {
			int attr = 0;
			int savedPos = cursorPosition;

			SetPosition(startIndex);
			if (color >= 0) {
				attr = host.screen.moveAttFromScreen(cursorLine, columnPosition);
				// Mask 0xff88 keeps the high byte and bits 3 and 7, and replaces the low color
				// bits with color.
				attr = attr & 0xff88 | color;
				if ((cellAttrs[cursorPosition] & 0x20) != 0) {
					// When the cell has flag 0x20, bits 4-6 are copied into the low nibble. For
					// example 0x12 becomes 0x11.
					attr = (attr & 0x0070) >> 4 | attr & 0xfff0;
				}
				host.screen.moveAttToScreen(attr, cursorLine, columnPosition);
				markFlags[cursorPosition] |= 0x1000;
			}
			// A start past the hint moves the hint. If no hint exists yet, the position is
			// recorded and nothing is propagated. Otherwise propagation restarts at the old hint,
			// using that cell's colors masked by 0x77.
			if (cursorPosition > lastCursorHint) {
				if (lastCursorHint < 0) {
					lastCursorHint = cursorPosition;
					SetPosition(savedPos);
					return;
				}
				SetPosition(lastCursorHint);
				lastCursorHint = startIndex;
				attr = host.screen.moveAttFromScreen(cursorLine, columnPosition) & 0x0077;
			}
			host.screen.atrMapChange();
			// Each later cell keeps its own high byte and bits 3 and 7 and takes the propagated
			// colors.
			while (AdvanceCursor()) {
				if ((markFlags[cursorPosition] & 0x1000) != 0) {
					SetPosition(savedPos);
					return;
				}
				int cellAttr = host.screen.moveAttFromScreen(cursorLine, columnPosition) & 0xff88 | attr;
				if ((cellAttrs[cursorPosition] & 0x20) != 0) {
					cellAttr = (cellAttr & 0x0070) >> 4 | cellAttr & 0xfff0;
				}
				host.screen.moveAttToScreen(cellAttr, cursorLine, columnPosition);
			}
			SetPosition(savedPos);
		}

		/// <summary>
		/// Works only with dkuFixAttr set and in vip mode 2. Between two cells marked 0x8000, each
		/// cell without cellAttrs flag 0x4000 is reset to the configured screen color.
		/// </summary>
		private void ApplyFixedAttrs() {
			if (!host.config.emu.dkuFixAttr) return;
			if (getVipMode() != 2) return;
			int savedPos = cursorPosition;
			int start = -1;
			for (int pos = 1; pos < cursorLimit; pos++) {
				if ((markFlags[pos] & 0x8000) != 0) {
					if (start >= 0) {
						// Walks backward from pos down to start+1. With start 5 and pos 9, it
						// checks cells 9, 8, 7 and 6.
						for (int back = 0; pos - back > start; back++) {
							if ((cellAttrs[pos - back] & 0x4000) == 0) {
								SetPosition(pos - back);
								attrCell[0] = (short)host.config.screen.scrColor;
								WriteAttrsToScreen(attrCell, cursorLine, columnPosition, 1);
							}
						}
					}
					// A new span starts only when the cell after the mark has flag 0x4000.
					// Otherwise start becomes -1 and no span is open.
					start = (cellAttrs[pos + 1] & 0x4000) != 0 ? pos : -1;
				}
			}
			SetPosition(savedPos);
		}

		private void RunDeferredActions() {
			if (host.config.emu.dkuExtensions) {
				// A color of -1 only flushes the pending propagation from lastCursorHint.
				PaintAttrRange(cursorLimit + 1, -1);
			}
			ApplyFixedAttrs();
			ResetPrintState();
			wrapPending = false;
			if (deferredReset) {
				deferredReset = false;
				SendPrinterHeader();
			}
			if (deferredDirty) {
				deferredDirty = false;
				// A dirty state redraws when a command or refresh is pending, because those are
				// repainted below. Otherwise it resets the terminal.
				if (commandPending || deferredRefresh) {
					RedrawScreen();
				} else {
					ResetTerminal();
				}
			}
			// Only one of clear, command repaint, region refresh or resend runs, in that priority
			// order.
			if (deferredClear) {
				deferredClear = false;
				ClearDisplay();
			} else if (commandPending) {
				commandPending = false;
				PaintRegion(true, false);
			} else if (deferredRefresh) {
				deferredRefresh = false;
				// A negative row means the bound is unset: the start defaults to row 0 at
				// leftOffset, and the end defaults to the last logical row and full width.
				if (refreshStartRow < 0) {
					refreshStartCol = leftOffset;
					refreshStartRow = 0;
				}
				if (refreshEndRow < 0) {
					refreshEndRow = host.screen.logicalYLast;
					refreshEndCol = host.screen.logicalXSize;
				}
				PaintRegion(false, false);
			} else {
				ResendPending();
			}
			if (identificationRequested) {
				SendIdentification();
			}
		}

		/// <summary>
		/// Clamps the cursor to cursorLimit before writing.
		/// </summary>
		private void WriteCharWithAttr() {
			if (cursorPosition > cursorLimit) {
				SetPosition(cursorLimit);
			}
			// With SdpAttention on and no lock, the cell keeps its top flags (0xf800) and takes
			// currentAttr in its low bits. The screen attribute keeps only bit 0x2000 plus the
			// mapped attribute.
			if (SdpAttention && !attrLocked) {
				cellAttrs[cursorPosition] = cellAttrs[cursorPosition] & 0xf800 | currentAttr;
				host.screen.moveAttsFromScreen(cursorLine, columnPosition, attrCell, 1);
				attrCell[0] = (short)(attrCell[0] & 0x2000 | MapAttribute(currentAttr));
				WriteAttrsToScreen(attrCell, cursorLine, columnPosition, 1);
			}
			host.screen.moveCharToScreen(currentChar, cursorLine, columnPosition);
			// Clears the 0x0400 flag that WriteCharPlain sets.
			cellAttrs[cursorPosition] &= ~0x0400;
			AdvanceCursor();
			host.screen.atrMapChange();
		}

		private void WriteCharPlain() {
			if (cursorPosition > cursorLimit) {
				SetPosition(cursorLimit);
			}
			host.screen.moveCharToScreen(currentChar, cursorLine, columnPosition);
			cellAttrs[cursorPosition] |= 0x0400;
			host.screen.atrMapChange();
			AdvanceCursor();
			// Landing on column 0 after the advance means the line wrapped, so a wrap is pending
			// unless transparentMode is on.
			if (!transparentMode && columnPosition == 0) {
				wrapPending = true;
			}
		}

		private void ResetAttrState(int mode) {
			expectedAttribute = 0;
			attrMode = mode;
			currentAttr = expectedAttribute;
		}

		/// <summary>
		/// Needs dkuExtensions. Clearing codeApplied keeps ParseAttrCodes from counting a color
		/// code as an attribute code. The foreground goes in the low nibble.
		/// </summary>
		private void SetForeground(int color) {
			if (!host.config.emu.dkuExtensions) return;
			codeApplied = false;
			codedAttr = codedAttr & 0xfff0 | color;
			fgChanged = true;
		}

		private void SetBackground(int color) {
			if (!host.config.emu.dkuExtensions) return;
			codeApplied = false;
			// The background goes in bits 4-7. For example SetBackground(4) on 0x0007 gives
			// 0x0047.
			codedAttr = codedAttr & 0xff0f | color << 4;
			bgChanged = true;
		}

		public override void initParams() {
			base.initParams();
			ResetAttrState(initialAttrMode);
			// Also seeds the saved copy that RestoreScreenState brings back.
			SdpAttention = host.config.emu.dkuSDPAtt;
			savedSdpAttEnabled = SdpAttention;
		}

		/// <summary>
		/// attr begins at 0 on every path; the SdpAttention branch differs only in unlocking
		/// attributes.
		/// </summary>
		private void ParseAttrCodes() {
			int attr = 0;
			if (SdpAttention) {
				attrLocked = false;
				if (attrSavedFlag) {
					attr = 0;
				}
			} else {
				attr = 0;
			}
			// A single code of -1 is treated as code 0.
			if (codeCount == 1 && codeList[codeCount - 1] == -1) {
				codeList[codeCount - 1] = 0;
			}
			fgChanged = bgChanged = false;
			bool anyApplied = false;
			codedAttr = 0;

			for (int i = 0; i < codeCount; i++) {
				codeApplied = true;
				switch (codeList[i]) {
				// Without SdpAttention, code 0 clears only bit 8. With it, code 0 clears all bits.
				case 0:
					if (SdpAttention) {
						attr = 0;
					} else {
						attr &= ~8;
					}
					break;
				case 2:
					attr |= 8;
					break;
				case 4:
					attr |= 128;
					break;
				case 5:
					attr |= 16;
					break;
				case 7:
					attr |= 64;
					break;
				case 8:
					attr |= 32;
					break;
				case 14:
					attrLocked = true;
					break;
				// Codes 34-40 clear the bits that codes 2-8 set.
				case 34:
					attr &= ~8;
					break;
				case 36:
					attr &= ~128;
					break;
				case 37:
					attr &= ~16;
					break;
				case 39:
					attr &= ~64;
					break;
				case 40:
					attr &= ~32;
					break;
				case 48:
					SetForeground(0);
					break;
				case 49:
					SetForeground(4);
					break;
				case 50:
					SetForeground(2);
					break;
				case 51:
					SetForeground(6);
					break;
				case 52:
					SetForeground(1);
					break;
				case 53:
					SetForeground(5);
					break;
				case 54:
					SetForeground(3);
					break;
				case 55:
					SetForeground(7);
					break;
				// Code 57 takes the foreground from the configured screen color, and code 73 takes
				// the background.
				case 57:
					SetForeground(host.config.screen.scrColor & 7);
					break;
				case 64:
					SetBackground(0);
					break;
				case 65:
					SetBackground(4);
					break;
				case 66:
					SetBackground(2);
					break;
				case 67:
					SetBackground(6);
					break;
				case 68:
					SetBackground(1);
					break;
				case 69:
					SetBackground(5);
					break;
				case 70:
					SetBackground(3);
					break;
				case 71:
					SetBackground(7);
					break;
				case 73:
					SetBackground(host.config.screen.scrColor >> 4 & 7);
					break;
				default:
					break;
				}
				if (codeApplied) {
					anyApplied = true;
				}
			}
			// Without extensions, attrMode decides how bits 128 and 16 add 2 or 4 to colorIndex,
			// and bit 8 adds 1; the index then picks the low three bits. In mode 3, codes 5 and 2
			// give 4+1=5 and set color bit 1. Mode 4 keeps bits 16 and 128 in attr.
			if (!host.config.emu.dkuExtensions) {
				attr &= ~0x07;
				int colorIndex = 0;
				switch (attrMode) {
				case 1:
					if ((attr & 128) != 0) {
						colorIndex += 2;
					}
					attr &= ~128;
					break;

				case 2:
					if ((attr & 16) != 0) {
						colorIndex += 2;
					}
					attr &= ~16;
					break;

				case 3:
					if ((attr & 16) != 0) {
						colorIndex += 4;
					}
					attr &= ~16;
					if ((attr & 128) != 0) {
						colorIndex += 2;
					}
					attr &= ~128;
					break;

				case 4:
					if ((attr & 16) != 0) {
						colorIndex += 4;
					}
					if ((attr & 128) != 0) {
						colorIndex += 2;
					}
					break;

				default:
					break;
				}
				if (attrMode != 0) {
					if ((attr & 8) != 0) {
						colorIndex++;
					}
					attr &= ~8;
					switch (colorIndex) {
					case 0:
						attr |= 0;
						break;

					case 1:
						attr |= 3;
						break;

					case 2:
						attr |= 2;
						break;

					case 3:
						attr |= 4;
						break;

					case 4:
						attr |= 6;
						break;

					case 5:
						attr |= 1;
						break;

					case 6:
						attr |= 5;
						break;

					case 7:
						attr |= 7;
						break;

					default:
						break;
					}
				}
			} else if (fgChanged || bgChanged) {
				host.screen.moveAttsFromScreen(cursorLine, columnPosition, attrBuffer, 1);
				// Whichever nibble was not changed is taken from the cell under the cursor before
				// painting.
				if (!fgChanged) {
					codedAttr = codedAttr & 0xfff0 | attrBuffer[0] & 0x0f;
				}
				if (!bgChanged) {
					codedAttr = codedAttr & 0xff0f | attrBuffer[0] & 0xf0;
				}
				PaintAttrRange(cursorPosition, codedAttr);
				// If only color codes were given, currentAttr stays unchanged.
				if (!anyApplied) {
					return;
				}
			}

			currentAttr = attr;
			if (!SdpAttention) {
				if (insertPending) {
					WriteCharWithAttr();
				} else {
					// Blink (16) marks the cell 0x0200, and otherwise bit 32 marks it 0x0100,
					// before the line is re-rendered.
					if ((attr & 16) != 0) {
						cellAttrs[cursorPosition] |= 0x0200;
					} else if ((attr & 32) != 0) {
						cellAttrs[cursorPosition] |= 0x0100;
					}
					RenderLineFrom(currentAttr, true);
					WriteCharPlain();
				}
				wrapPending = columnPosition == 0;
			}
		}

		private void ArmPendingSwitch() {

			// A final code of 0x61 requests a reset. Any other final code marks the state dirty
			// for RunDeferredActions.
			if (codeCount <= codeList.Length && codeList[codeCount - 1] == 0x61) {
				needsReset = true;
			} else {
				deferredDirty = true;
			}
		}

		/// <summary>
		/// Ignored in vip mode 2. Builds character and line flags from the codes, in order, so a
		/// later 0 or 1 overrides an earlier one.
		/// </summary>
		private void QueueAttrCode() {
			if (getVipMode() != 2) {
				if (codeCount == 1 && codeList[codeCount - 1] == -1) {
					codeList[codeCount - 1] = 0;
				}
				int attrFlags = 0x6800;
				int lineFlags = markFlags[cursorPosition] & 0x1000;
				if (host.config.emu.dkuExtensions) {
					// Bit 0x800 is set in the initial 0x6800, so the XOR clears it.
					attrFlags ^= 0x800;
				}
				for (int i = 0; i < codeCount; i++) {
					switch (codeList[i]) {
					case 0:
						attrFlags |= 0x4000 | 0x2000;
						lineFlags = lineFlags & ~0x80 | 0x100;
						break;
					case 1:
						attrFlags &= ~0x4000 & ~0x2000;
						lineFlags = lineFlags & ~0x100 | 0x80;
						break;
					case 3:
						// Sets 0x10 and 0x200 and clears 0x20. Code 14 instead sets 0x20 and
						// clears 0x10 and 0x200.
						lineFlags = (lineFlags | 0x10 | 0x0200 | 0x0020) ^ 0x0020;
						break;
					case 5:
						lineFlags |= 0x0004;
						break;
					case 8:
						attrFlags = attrFlags & ~0x4000 | 0x2000;
						break;
					case 12:
						lineFlags |= 0x0002;
						break;
					case 195:
						attrFlags &= ~0x800;
						break;
					case 13:
						lineFlags |= 0x0001;
						break;
					case 209:
						lineFlags |= 0x0800;
						break;
					case 14:
						lineFlags = (lineFlags | 0x0020 | 0x0010 | 0x0200) ^ 0x0210;
						break;
					case 225:
						lineFlags |= 0x0400;
						break;
					}
				}
				// Flag 0x80, set by code 1, commits a pending insert. Otherwise the flags and
				// address are stored and an insert is armed.
				if ((lineFlags & 0x0080) != 0) {
					if (getVipMode() != 2 && insertPending) {
						insertPending = false;
						InsertAttrAtCursor();
					}
				} else {
					lineFlags &= ~0x0100;
					charAttr = attrFlags;
					lineAttr = lineFlags;
					markAddress = cursorPosition;
					wrapPending = false;
					insertPending = true;
				}
			}
		}

		private void UpdateCursorSuppress() {
			// The cursor is suppressed only when the last code is 1.
			host.screen.setCursorSuppress(codeCount <= codeList.Length && codeList[codeCount - 1] == 1);
		}

		private void SaveScreenState() {
			// A second save is ignored, so the first saved state is kept.
			if (stateSaved) {
				return;
			}

			stateSaved = true;
			savedSdpAttEnabled = SdpAttention;

			savedAttr = currentAttr;
			savedBufferPos = cursorPosition;
			savedRowMark = -1;
			savedColMark = -1;
			// Moves to row logicalYSize, the status row, and blanks it. Buffer positions use the
			// fixed stride Screen.LOGICALXMAX.
			cursorLine = host.screen.logicalYSize;
			columnPosition = 0;
			cursorPosition = cursorLine * Screen.LOGICALXMAX;
			UpdateErrorStatus();
			host.screen.blanksToScreen(cursorLine, columnPosition, host.screen.logicalXSize);
			ShowStatusLine(true);
		}

		private void RestoreScreenState() {
			if (!stateSaved) {
				return;
			}

			stateSaved = false;

			// Restores attribute, SdpAttention and position captured by SaveScreenState.
			currentAttr = savedAttr;
			SdpAttention = savedSdpAttEnabled;
			SetPosition(savedBufferPos);
			UpdateErrorStatus();
		}

		private void ToggleScreenState() {
			// A final code of 0 saves the state, and any other final code restores it.
			if (codeCount <= codeList.Length && codeList[codeCount - 1] == 0) {
				SaveScreenState();
			} else {
				RestoreScreenState();
			}
		}

		/// <summary>
		/// Runs each code in order, only in vip mode 2.
		/// </summary>
		private void RunVipModeTwoCodes() {
			if (getVipMode() == 2) {
				if (codeCount == 1 && codeList[codeCount - 1] == -1) {
					codeList[codeCount - 1] = 0;
				}
				for (int i = 0; i < codeCount; i++) {
					switch (codeList[i]) {
					case 0:
						ProcessPrintableChar();
						break;
					case 1:
						EraseCurrentChar();
						break;
					case 2:
						CursorBack();
						break;
					}
				}
			}
		}

		private void RunCodesMode() {
			if (codeCount == 1 && codeList[codeCount - 1] == -1) {
				codeList[codeCount - 1] = 0;
			}
			// Code 0 flushes characters, code 1 feeds a line, and code 2 returns to the left edge.
			for (int i = 0; i < codeCount; i++) {
				switch (codeList[i]) {
				case 0:
					FlushCharacters(false);
					break;
				case 1:
					LineFeed();
					break;
				case 2:
					MoveToLeftEdge();
					break;
				}
			}
		}

		private void RunCodesNonVip() {
			if (getVipMode() != 2) {
				if (codeCount == 1 && codeList[codeCount - 1] == -1) {
					codeList[codeCount - 1] = 0;
				}
				for (int i = 0; i < codeCount; i++) {
					switch (codeList[i]) {
					case 0:
						ProcessPrintableChar();
						break;
					case 1:
						EraseCurrentChar();
						break;
					case 2:
						CursorBack();
						break;
					}
				}
			} else if (transparentMode) {
				ProcessPrintableChar();
			}
		}
	}

}
