using System;
using System.Threading;

namespace ProServerHost
{
	// Starts the Glink Pro server stand-in (stubs/ProServer) on 127.0.0.1:PORT, serving FOLDER, until it is stopped.
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 2 || !int.TryParse(args[1], out int port))
			{
				Console.Error.WriteLine("usage: ProServer FOLDER PORT");
				return 2;
			}
			using (ProServer.GlinkProServer pro = new ProServer.GlinkProServer(args[0], port))
			{
				Console.WriteLine("Glink Pro server stand-in on 127.0.0.1:" + pro.Port + ", serving " + args[0]);
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}
	}
}
