namespace no.gallavo.glink.print
{
	/// <summary>
	/// class Printing via the GlinkApi plugins.
	/// </summary>
	public class PrintGlinkApi : Print
	{
		private short[] printBuffer;


		/// <summary>
		/// Starts the print.
		/// Method stub only.
		/// </summary>
		public override bool realPrintStart()
		{
			return true;
		}

		private bool printNotified;

		/// <summary>
		/// Sends the print data via a GlinkAPI message.
		/// </summary>
		/// <param name = "isLast">True if this is the last part of the print data, otherwise false.</param>
		private void sendPrintData(bool isLast)
		{
			if (printBuffer == null || bufferLength <= 0 || glinkMain.glinkApi == null)
			{
				return;
			}
			string data = no.gallavo.glink.utils.GByteStringConv.shortArrayToString(printBuffer, 0, bufferLength);
			
			glinkMain.notifyGlinkApi(11, isLast ? 1 : 0, data);
			
			bufferLength = 0;
		}

		/// <summary>
		/// Stop the print.
		/// </summary>
		public override void realPrintStop()
		{
			// Remaining chars go out flagged as the last part.
			sendPrintData(true);
			printNotified = false;
		}


		/// <summary>
		/// Print a char.
		/// </summary>
		/// <param name = "c">The char to print</param>
		/// <param name = "a">Form feed/Line feed signal</param>
		public override bool realPrint(int c, int a)
		{
			if (glinkMain.glinkApi != null)
			{
				if (printBuffer == null)
				{
					printBuffer = new short[512];
				}
				// A full buffer is sent as a non-final part before the new char is stored, so each
				// message carries at most 512 chars.
				if (bufferLength >= printBuffer.Length)
				{
					sendPrintData(false);
				}
				printBuffer[bufferLength++] = (short)c;
			}
			// Message 14 goes out once per print; realPrintStop clears the flag so the next print
			// notifies again.
			if (!printNotified)
			{
				glinkMain.notifyGlinkApi(14);
			}
			printNotified = true;
			return true;
		}
	}
}
