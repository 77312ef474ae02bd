namespace Glink.Internal
{
	/// <summary>
	/// Ends a host print job when no print data has come for a while.
	/// </summary>
	public class PrintTimer
	{
		private no.gallavo.glink.print.Print printer;
		private System.Threading.Timer timer;

		public PrintTimer(no.gallavo.glink.print.Print printer)
		{
			this.printer = printer;
			timer = new System.Threading.Timer(fire);
		}

		/// <summary>
		/// (Re)starts the timer: the print job is stopped after ms milliseconds; 0 cancels it.
		/// </summary>
		public void Start(int ms)
		{
			timer.Change(ms > 0 ? ms : System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
		}

		private void fire(object state)
		{
			printer.printStop();
			lock (this)
			{
				System.Threading.Monitor.PulseAll(this);
			}
		}
	}
}
