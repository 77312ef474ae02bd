namespace no.gallavo.glink.print
{
	/// <summary>
	/// Print class that does not pass the print along to a printer, it only counts the printed chars.
	/// </summary>
	public class PrintLocal : Print
	{
		/// <summary>
		/// Print a char.
		/// </summary>
		/// <param name = "c">The char to print</param>
		/// <param name = "a">Form feed/Line feed signal</param>
		public override bool realPrint(int c, int a)
		{
			// Only the count grows here; no char is stored or sent, and this class never resets
			// bufferLength.
			bufferLength++;
			return true;
		}

		/// <summary>
		/// Start the print. Does nothing at all here.
		/// </summary>
		public override bool realPrintStart()
		{
			return true;
		}

		/// <summary>
		/// Stop the print. Does nothing at all here.
		/// </summary>
		public override void realPrintStop()
		{
		}
	}
}
