using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.App;
using no.gallavo.glink;
using Xunit;

namespace GlinkA.Tests
{
	public class PrintTests
	{
		/// <summary>The lite edition's VT session, its printer profile set up, connected to a host that sends the given bytes.</summary>
		private static GlinkMain Session(LoopbackHost vt, Action<no.gallavo.glink.config.Print> printer)
		{
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			host.Item("SelectSession_ListView", 0);
			host.Menu("Connect");
			GlinkMain gm = App.Glink(host);
			printer(gm.config.print);
			host.SetText("host", "127.0.0.1");
			host.SetText("port", vt.Port.ToString());
			host.PressDialog("OK");
			Assert.True(App.WaitFor(host, () => gm.com != null && gm.com.isComGoing()));
			return gm;
		}

		private static LoopbackHost Host(string bytes) => new LoopbackHost(s =>
		{
			LoopbackHost.Send(s, Encoding.ASCII.GetBytes(bytes));
			LoopbackHost.ReadUntil(s, "never");
		});

		/// <summary>An LPD receiver on 127.0.0.1:515 (the port PrintLPD uses): records the lines and files of one job, acking each as RFC 1179 does.</summary>
		private static Thread Lpd(List<string> job)
		{
			var listener = new TcpListener(IPAddress.Loopback, 515);
			listener.Start();
			new Timer(_ => listener.Stop(), null, 15000, Timeout.Infinite);
			var t = new Thread(() =>
			{
				using TcpClient c = listener.AcceptTcpClient();
				listener.Stop();
				var s = c.GetStream();
				s.ReadTimeout = 10000;
				for (string line; (line = LoopbackHost.ReadUntil(s, "\n")).EndsWith("\n"); )
				{
					lock (job) job.Add(line);
					s.WriteByte(0);
					if (job.Count == 1)
						continue;
					var file = new byte[int.Parse(line.Substring(1).Split(' ')[0]) + 1];
					for (int n = 0; n < file.Length; )
						n += s.Read(file, n, file.Length - n);
					lock (job) job.Add(Encoding.Latin1.GetString(file));
					s.WriteByte(0);
				}
			}) { IsBackground = true };
			t.Start();
			return t;
		}

		[Fact]
		public void HostPrintGoesToTheProfilesFile()
		{
			string file = Path.Combine(Path.GetTempPath(), "glink-print-" + Guid.NewGuid().ToString("N") + ".txt");
			using var vt = Host("Hi\r\n\u001b[5iInvoice 42\r\nTotal 7.50\r\n\r\t42\r\n\u001b[4iBye\r\n");
			GlinkMain gm = Session(vt, p => { p.type = "File"; p.fileName = file; });
			Assert.True(App.WaitFor(AndroidHost.Current, () => gm.emu.printer != null && gm.emu.printer.printStopped));
			Assert.IsType<no.gallavo.glink.print.PrintFile>(gm.emu.printer);
			Assert.Equal("Invoice 42\r\nTotal 7.50\r\n        42\r\n", gm.emu.printer.printData()); // a tab after CR: to column 8
			File.Delete(file);
		}

		[Fact]
		public void HostPrintIsSentToTheLpdQueue()
		{
			var job = new List<string>();
			Thread lpd = Lpd(job);
			using var vt = Host("\u001b[5iInvoice 42\r\n\u001b[4i");
			Session(vt, p => { p.type = "LPD"; p.lpdServerName = "127.0.0.1"; p.lpdQueueName = "lp"; });
			Assert.True(lpd.Join(10000));
			Assert.Equal("\u0002lp\n", job[0]);                                   // receive a printer job
			Assert.Matches("^\u0002\\d+ C0000\\d{3}", job[1]);                   // receive control file
			Assert.Matches("^H\nPA\nVtextdfA\\d{3}.*\nNdfA\\d{3}.*\n\0$", job[2]);
			Assert.Matches("^\u000312 dfA\\d{3}", job[3]);                       // receive data file
			Assert.Equal("Invoice 42\r\n\0", job[4]);
		}

		[Fact]
		public void AJobWithoutItsEndIsClosedAfterTheProfilesTimeout()
		{
			var job = new List<string>();
			Thread lpd = Lpd(job);
			using var vt = Host("\u001b[5iNo end");
			GlinkMain gm = Session(vt, p => { p.type = "LPD"; p.lpdServerName = "127.0.0.1"; p.lpdQueueName = "lp"; p.timeout = 2; });
			Assert.True(App.WaitFor(AndroidHost.Current, () => gm.emu.printer != null));
			Thread.Sleep(1000);
			lock (job) Assert.Single(job);                                     // still open: only the queue line so far
			Assert.True(lpd.Join(5000));
			Assert.Equal("No end\0", job[4]);
			Assert.True(App.WaitFor(AndroidHost.Current, () => gm.emu.printer.printStopped)); // set once the job is sent
		}
	}
}
