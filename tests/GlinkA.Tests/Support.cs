using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android.App;
using Xunit;

// The app keeps its state in statics (the Android host, Main.fileBase, the controller's settings): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GlinkA.Tests
{
	/// <summary>A host on 127.0.0.1 (a free port) that serves one connection with the given script and stops by itself.</summary>
	public sealed class LoopbackHost : IDisposable
	{
		private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly Thread thread;
		public Exception Failure;

		public LoopbackHost(Action<NetworkStream> script, int seconds = 20)
		{
			listener.Start();
			thread = new Thread(() =>
			{
				try
				{
					using TcpClient client = listener.AcceptTcpClient();
					NetworkStream stream = client.GetStream();
					stream.ReadTimeout = seconds * 1000;
					script(stream);
				}
				catch (Exception e)
				{
					Failure = e;
				}
			}) { IsBackground = true };
			thread.Start();
			new Timer(_ => listener.Stop(), null, seconds * 1000, Timeout.Infinite);
		}

		public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

		/// <summary>Reads until the text arrives (or the stream ends); returns everything read.</summary>
		public static string ReadUntil(NetworkStream stream, string text)
		{
			var seen = new System.Text.StringBuilder();
			var buf = new byte[1];
			while (seen.ToString().IndexOf(text, StringComparison.Ordinal) < 0 && stream.Read(buf, 0, 1) == 1)
				seen.Append((char)buf[0]);
			return seen.ToString();
		}

		public static void Send(NetworkStream stream, params byte[] bytes) => stream.Write(bytes, 0, bytes.Length);

		public void Dispose()
		{
			listener.Stop();
			thread.Join(2000);
		}
	}

	/// <summary>The app as Android starts it: a fresh data folder, the application object and the launcher activity.</summary>
	public static class App
	{
		private static AndroidHost last;

		public static AndroidHost Start(string package = null, string activity = "GlinkI.GlinkIViewController")
		{
			string data = Path.Combine(Path.GetTempPath(), "glink-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(data);
			NewProcess();
			AndroidHost host = AndroidHost.Start(typeof(GlinkI.SharedObjects).Assembly, data, package);
			host.Launch(host.FindActivity(activity));
			return last = host;
		}

		/// <summary>A new process on Android: the last app's session ends, the defaults are copied into the new data folder again.</summary>
		public static void NewProcess()
		{
			try
			{
				Glink(last)?.com?.comStop();
				last.Wait(50);
			}
			catch (Exception)
			{
			}
			typeof(no.gallavo.glink.LocalServer).GetField("debugFilesCpyd", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
			typeof(GlinkI.GlinkIViewController).GetField("liteVersion", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
			typeof(no.gallavo.glink.Main).GetField("allowedEmulations", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0); // the licence state
			typeof(no.gallavo.glink.ui.DlgBase).GetField("sessionList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			new no.gallavo.glink.ui.DlgBase(null).glinkSessions = null; // the session list cache (static)
		}

		/// <summary>The session engine (GlinkMain) of the launcher activity's GlinkControl.</summary>
		public static no.gallavo.glink.GlinkMain Glink(AndroidHost host)
		{
			object vc = System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<GlinkI.GlinkIViewController>(host.Activities));
			var control = (no.gallavo.glinkui.GlinkControl)typeof(GlinkI.GlinkIViewController)
				.GetField("glinkControl", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(vc);
			return control.glmain;
		}

		/// <summary>Menu Connect on the checked session, the connection dialog pointed at the loopback port, OK; returns what
		/// the menu action said.</summary>
		public static string Connect(AndroidHost host, int port)
		{
			string said = host.Menu("Connect");
			Assert.True(WaitFor(host, () => host.OpenDialog != null), said);
			host.SetText("port", port.ToString());
			host.PressDialog("OK");
			return said;
		}

		/// <summary>Runs the UI loop until the condition holds (or the time is out).</summary>
		public static bool WaitFor(AndroidHost host, Func<bool> condition, int ms = 10000)
		{
			for (int waited = 0; !condition(); waited += 50)
			{
				if (waited >= ms)
					return false;
				host.Wait(50);
			}
			return true;
		}
	}
}
