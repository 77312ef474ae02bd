/*
 * Handles scrolling, a few control sequences, and the string commands collected in inputBuffer,
 * and sends replies to the host. ProcessCommand reads the buffered command: strings starting with
 * '$' go to HandleStatusQuery, and the rest go through ParseParameters, which fills csiParams and
 * returns the final character used to choose a handler. Several methods share csiParams,
 * inputCount and cursorRow (used as the buffered length), so ParseParameters must run before
 * HandleHashSequence and HandleEchoMode. Replies are framed by SendStatusReply and
 * SendCommandResponse, which send either one 8-bit control byte or a string, depending on
 * eightBitControls.
 */
using System;
using Glink.Internal;

namespace no.gallavo.glink.Emulation2
{
	public partial class VtEmulator : Emulator
	{
		// SCROLLING
		void ScrollRegion(int top, int bottom, int count)
		{
			// Row-by-row copying is only needed in origin mode when the margins don't span the
			// full width (OffsetX not 0 or rightMargin short of logicalXLast). Otherwise
			// scrollScreenDown moves whole rows.
			if (OriginMode) {
				// left margin case
				if (OffsetX != 0 || rightMargin != host.screen.logicalXLast) {
					// Each of the count passes shifts rows top..bottom-1 down by one inside the
					// margins, working from the bottom up so no row is overwritten before it is
					// copied. It then blanks the top row. With OffsetX=10 and rightMargin=69, each
					// copy moves 60 cells.
					for (int j=0; j<count; j++) {
						for (int i=bottom; i>top; i--) {
							host.screen.moveCharsFromScreen(i-1,OffsetX,charBuffer2,rightMargin-OffsetX+1);
							host.screen.moveAttsFromScreen(i-1,OffsetX,attrBuffer,rightMargin-OffsetX+1);
							host.screen.moveCharsToScreen(charBuffer2,0,i,OffsetX,rightMargin-OffsetX+1);
							host.screen.moveAttsToScreen(attrBuffer,0,i,OffsetX,rightMargin-OffsetX+1);
						}
						host.screen.blanksToScreenX(top,OffsetX, rightMargin-OffsetX+1);
					}
				}
				else {
					host.screen.scrollScreenDown(top, bottom, count);
				}
			}
			else {
				host.screen.scrollScreenDown(top, bottom, count);
			}
		}

		void ScrollDownLine() 
		{
			// Outside roll mode nothing scrolls and only error 15 is set.
			if (!isRollMode()) {
				host.status.setError(15,false);
				return;
			}
			ScrollRegion2(scrollTop, scrollBottom,1);
		}
		
		void ScrollUpLine()
		{
			if (!isRollMode()) {
				host.status.setError(15,false);
				return;
			}
			ScrollRegion(scrollTop, scrollBottom,1);
		}
		
		// COMMAND STRING DECODING

		void RepeatLastCharacter()
		{
			// A lastCharacter of 0 means there is nothing to repeat.
			if (lastCharacter == 0) {
				return;    
			}
			// parseState is cleared before replaying, so ProcessInputByte treats each repeat as
			// ordinary input and not as part of this sequence.
			parseState = 0;
			// A count of 0 is treated as 1.
			if (csiParams[0] == 0) {
				csiParams[0] = 1;    
			}    
			for (int i = 0; i < csiParams[0]; i++) 
			{
				ProcessInputByte(lastCharacter);    
			}
		}

		void CursorBackwardTab()
		{
			// The column is decremented before the tab-stop test, so a stop at the starting column
			// is skipped. If no stop is found on the way, the cursor stops at column 0.
			while (cursorLeftMargin > 0) {
				cursorLeftMargin--;
				if (tabStops[cursorLeftMargin]) {
					return;
				}    
			}    
		}

		void ResetState()
		{
			cursorLeftMargin = 0;
			cursorTopMargin = 0;
			SetColumnMode(80, true);

			SetKeyLabelMode(false);

			isRollModeRequested = false;
			bracketedPaste = false; 
			isScreenLocked = false;
			isCursorVisible = false;
			boldIntensity = false;
			graphicsCharsetMode = false;
		}

		/// <summary>
		/// Parses digits and ';' from inputBuffer until a non-parameter character, which it returns
		/// with inputCount left pointing at it. Example: "12;5#" gives csiParams[0]=12,
		/// csiParams[1]=5, paramCount=2, inputCount=4, and returns '#'. Omitted parameters stay -1.
		/// Semicolons past the twelfth don't add slots, so later digits keep extending the twelfth
		/// value. If no final character appears within indices 0..cursorRow, it returns '\0'.
		/// </summary>
		char ParseParameters()
		{
			inputCount = 0;
			paramCount = 1;
			for (int i=0; i<12; i++)
				csiParams[i] = -1;
			do {    
				char bc = (char)inputBuffer[inputCount];
				if (bc >= '0' && bc <= '9') {
					if (csiParams[paramCount-1] < 0) {
						csiParams[paramCount-1] = bc & 0x0F;
					}        
					else {
						csiParams[paramCount-1] = csiParams[paramCount-1]*10 + (bc & 0x0F);        
					}
				}
				else if (bc == ';') {
					if (paramCount < 12) {
						paramCount++;      
					}
				}    
				else {
					// final char found
					return bc;
				}    
				inputCount++;
			}
			while (inputCount <= cursorRow);
			return '\0';
		}

		void ClearStatusLine()
		{
			// All 132 buffer cells are reset, but only logicalXSize of them are written to row
			// logicalYSize, the row past the last logical row.
			for (int i=0; i<132; i++) {
				savedRowChars[i] = (short)' ';
				savedRowAttrs[i] = (short)host.config.screen.stsColor;    
			}
			host.screen.moveCharsToScreen(savedRowChars, 0, host.screen.logicalYSize, 0, host.screen.logicalXSize);
			host.screen.moveAttsToScreen(savedRowAttrs, 0, host.screen.logicalYSize, 0, host.screen.logicalXSize);
		}

		void HandleHashSequence()
		{
			// Missing parameters default to 0 for the function and 1 for the start column.
			if (csiParams[0] < 0) {
				csiParams[0] = 0;
			}
			if (csiParams[1] < 0) {
				csiParams[1] = 1;
			}
			switch (csiParams[0]) {
			case 0: // reset status display
				SetStatusLineActive(true);
				ClearStatusLine();
				break;
			case 1:
				SetStatusLineActive(false);
				break;
			case 2:
			case 3:
				SetStatusLineActive(true);
				if (csiParams[0] == 3) {
					ClearStatusLine();    
				}
				// The current status row is read first, so a write only replaces the cells it
				// covers.
				host.screen.moveCharsFromScreen(host.screen.logicalYSize ,0, savedRowChars, host.screen.logicalXSize);
				for (int i=inputCount+1; i<=cursorRow; i++) {
					// Characters after the final character land from 1-based column csiParams[1]
					// onward. The first one goes to j = csiParams[1]-1, each is mapped through
					// inpXLP, and anything outside 0..logicalXSize-1 is dropped.
					int j = csiParams[1]+i-2-inputCount;
					if (j>=0 && j < host.screen.logicalXSize)
						savedRowChars[j] = (short)host.config.emu.inpXLP[inputBuffer[i]];    
				}
				host.screen.moveCharsToScreen(savedRowChars, 0, host.screen.logicalYSize, 0, host.screen.logicalXSize);
				break;
			}    
		}
		
		void SendStatusReply()
		{
			if (eightBitControls) {
				SendControlByte(CommandCode);
			}
			else {
				SendString(StringTable.GetString2(59807));
			}
		}

		void SendCommandResponse()
		{
			if (eightBitControls) {
				SendControlByte(156);
			}
			else {
				SendString(StringTable.GetString2(59395));
			}
		}

		void SetRemoteMessage()
		{
			if (csiParams[0] != 1) {
				return;
			}
			pendingMessage = StringTable.GetString2(59812);
		}

		void HandleStatusQuery()
		{
			// A command shorter than three bytes is ignored without a reply.
			if (cursorRow < 3) {
				return;
			}
			// The second byte chooses the branch: 112 sets the remote message, 113 runs a status
			// query, and anything else is ignored.
			if (inputBuffer[1] == 112) {
				SetRemoteMessage();
				return;
			}    
			if (inputBuffer[1] != 113) {
				return;
			}
			string b = string.Empty;    
			// b holds the request text after the two leading bytes. It is matched below and echoed
			// back in the reply.
			for (int i=2; i<cursorRow; i++) {
				b = b + (char)inputBuffer[i];    
			}
			string stringOut = string.Empty;
			SendStatusReply();    // DCS
			if (b.Equals(StringTable.GetString2(59861)) == true) {
				stringOut = string.Empty + (scrollTop+1) + StringTable.GetString2(10453) + (scrollBottom+1);    
			}
			
			else if (b.Equals(StringTable.GetString2(59864)) == true || b.Equals(StringTable.GetString2(59867)) == true) {
				stringOut = string.Empty + host.screen.logicalYSize;    
			}
			
			else if (b.Equals(StringTable.GetString2(59872)) == true) {
				// cursorPosition is split into its tens and units digits, so 23 is reported as
				// "2;3".
				stringOut = string.Empty + (cursorPosition/10) + ';' + (cursorPosition%10);    
			}
			
			else if (b.Equals(StringTable.GetString2(59877)) == true) {
				stringOut = string.Empty + ((applicationCursorKeys == true) ? StringTable.GetString2(23866) : StringTable.GetString2(23863));    
			}
			
			else if (b.Equals(StringTable.GetString2(59882)) == true) {
				stringOut = string.Empty + host.screen.logicalXSize;    
			}
			
			else if (b.Equals(StringTable.GetString2(59887)) == true) {
				stringOut = string.Empty + ((IsModeFlagSet() == true) ? StringTable.GetString2(23866) : StringTable.GetString2(23863));
			}
			else if (b.Equals(StringTable.GetString2(59892)) == true) {
				if (host.config.emu.noStatusLine) {
					stringOut = StringTable.GetString2(23863);
				} else {
					stringOut = (IsStatusLineShown() == true) ? StringTable.GetString2(57322) : StringTable.GetString2(23866);
				}
			}
			
			else if (b.Equals(StringTable.GetString2(2169)) == true) {
				stringOut = StringTable.GetString2(23863);
				if (isBold == true) {
					stringOut += StringTable.GetString2(59897);
				}
				if (boldOn == true) {
					stringOut += StringTable.GetString2(59902);
				}
				if (isReverse == true) {
					stringOut += StringTable.GetString2(59907);
				}
				if (inverseOn == true) {
					stringOut += StringTable.GetString2(59912);
				} 
				if (foregroundColor >= 0) {
					// The 3-bit colour index has bits 0 and 2 swapped before 30 or 40 is added.
					// Index 1 becomes 4, giving 34, and index 4 becomes 1, giving 31.
					stringOut += StringTable.GetString2(10453) + (30 + ((foregroundColor & 2) | ((foregroundColor & 1) << 2) | ((foregroundColor & 4) >> 2)));    
				}
				if (backgroundColor >= 0) {
					stringOut += StringTable.GetString2(10453) + (40 + ((backgroundColor & 2) | ((backgroundColor & 1) << 2) | ((backgroundColor & 4) >> 2)));    
				}
			}
			
			else if (b.Equals(StringTable.GetString2(59917)) == true) {
				stringOut = StringTable.GetString2(59922);    
			}
			
			else if (b.Equals(StringTable.GetString2(59929)) == true) {
				stringOut = (WrapEnabled == true) ? StringTable.GetString2(23866) : StringTable.GetString2(23863);
			}
			
			else if (b.Equals(StringTable.GetString2(39981)) == true) {
				stringOut = string.Empty + (OffsetX+1) + StringTable.GetString2(10453) + (rightMargin+1);    
			}
			
			else if (b.Equals(StringTable.GetString2(59934)) == true) {
				if (host.config.screen.cursorType == 0) {
					stringOut = (host.config.screen.cursorBlink) ? StringTable.GetString2(23863) : StringTable.GetString2(57322);
				}
				else {
					stringOut = (host.config.screen.cursorBlink) ? StringTable.GetString2(43581) : StringTable.GetString2(59939);    
				}
			}
			
			else if (b.Equals(StringTable.GetString2(59942)) == true) {
				stringOut = string.Empty + inputRow;   
			}
			
			else if (b.Equals(StringTable.GetString2(59947)) == true) {
				stringOut = string.Empty + inputColumn;    
			}
			
			else if (b.Equals(StringTable.GetString2(59952)) == true) {
				stringOut = string.Empty + inputLength;    
			}
			
			else if (b.Equals(StringTable.GetString2(59957)) == true) {
				stringOut = string.Empty + outputColumn;
			}
			
			else if (b.Equals(StringTable.GetString2(59962)) == true) {
				stringOut = string.Empty + outputRow;    
			}
			
			else if (b.Equals(StringTable.GetString2(59967)) == true) {
				stringOut = StringTable.GetString2(23863);
			}
			// An empty stringOut means no request matched. The reply then carries '0' in place of
			// '1', but is still sent in full.
			if (stringOut.Length > 0) {
				// VALID
				host.com.comBSend(0x31);  // 1
			}
			else {
				// INVALID
				host.com.comBSend(0x30);  // 0
			}
			host.com.comBSend(0x24);   // $
			host.com.comBSend(0x72);   // r
			SendString(stringOut);

			SendString(b);    // <string>

			SendCommandResponse();    // ST
			// Bytes are buffered by comBSend and only go out when comBFlush runs, after the
			// terminator.
			host.com.comBFlush();

		}

		void HandleEchoMode()
		{
			string a = string.Empty;
			for (int i=0; i<cursorRow; i++) {
				// Each inputBuffer element is appended to the string as it stands, with no cast to
				// char.
				a = a + inputBuffer[i];
			}
		
			if (a.Equals(StringTable.GetString2(59970)) == true) { 
				echoEnabled = true;
			}
			else if (a.Equals(StringTable.GetString2(59981)) == true) { 
				echoEnabled = false;
			}
		}

		void ProcessCommand()
		{
			// parseState is reset first, so even an empty or unrecognised command ends the string
			// state.
			parseState = 0;
			if (cursorRow == 0) {
				/* EMPTY COMMAND STRING */
				return;
			}
			if (inputBuffer[0] == '$') {
				// STATUS DATA REQUEST
				HandleStatusQuery();
			}
			else {
				// Only '#' and '!' finals have handlers. Any other final, including '\0' for an
				// unterminated string, is ignored.
				switch (ParseParameters()) {
					case '#':   // STATUS DISPLAY CONTROL
						HandleHashSequence();
						break;
					case '!':   // COMMUNICATION
						HandleEchoMode();
						break;
					default:
						break;
				}         
			}  
		}

		void SendEscapeSequence()
		{
			// In 8-bit mode CSI goes out as the single byte 0x9B. Otherwise the two-byte form ESC
			// [ is sent.
			if (eightBitControls) {
				// send CSI
				SendControlByte(0x9B);    
			}
			else {
				host.com.comBSend(0x1b);	// send ESC[
				host.com.comBSend(0x5b);
			}
		}
	}
}
