using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Android.App;
using no.gallavo.glink;
using no.gallavo.glink.com;
using Xunit;

namespace GlinkA.Tests
{
	/// <summary>Debian's OpenSSH server on 127.0.0.1 (a free port), with its own host key, this user's keys (one with pass phrase "pass11") and no PAM.</summary>
	public sealed class Sshd : IDisposable
	{
		public const string Binary = "/usr/sbin/sshd", Missing = "needs /usr/sbin/sshd (apt-get install -y openssh-server)";
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "glink-sshd-" + Guid.NewGuid().ToString("N"));
		public readonly int Port;
		private Process process;

		public Sshd()
		{
			if (!File.Exists(Binary))
				return;
			Directory.CreateDirectory(Dir);
			foreach (var (file, pass) in new[] { ("host", ""), ("id", ""), ("id_pw", "pass11") })
				KeyGen(file, pass);
			File.WriteAllText(Path.Combine(Dir, "keys"), File.ReadAllText(Path.Combine(Dir, "id.pub")) + File.ReadAllText(Path.Combine(Dir, "id_pw.pub")));
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			Port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			File.WriteAllText(Path.Combine(Dir, "config"), $"ListenAddress 127.0.0.1\nPort {Port}\nHostKey {Dir}/host\nPidFile {Dir}/pid\nAuthorizedKeysFile {Dir}/keys\n"
				+ "PermitRootLogin yes\nUsePAM no\nStrictModes no\nPrintMotd no\nPrintLastLog no\n");
			Directory.CreateDirectory("/run/sshd");	// its privilege separation folder
			Run();
		}

		/// <summary>The server (again) on its port, ready.</summary>
		private void Run()
		{
			process = Process.Start(Binary, new[] { "-D", "-e", "-f", Path.Combine(Dir, "config") });
			for (int i = 0; i < 100; i++)
			{
				try
				{
					new TcpClient("127.0.0.1", Port).Dispose();
					return;
				}
				catch (SocketException)
				{
					System.Threading.Thread.Sleep(50);
				}
			}
		}

		/// <summary>Another server on the same port: a new host key.</summary>
		public void NewHostKey()
		{
			process.Kill();
			process.WaitForExit();
			File.Delete(Path.Combine(Dir, "host"));
			KeyGen("host", "");
			Run();
		}

		private void KeyGen(string file, string pass) =>
			Process.Start(new ProcessStartInfo("ssh-keygen") { ArgumentList = { "-q", "-t", "ed25519", "-N", pass, "-f", Path.Combine(Dir, file) } }).WaitForExit();

		public void Dispose()
		{
			process?.Kill();
			process?.WaitForExit();
			if (Directory.Exists(Dir))
				Directory.Delete(Dir, true);
		}
	}

	public sealed class SshdFactAttribute : FactAttribute
	{
		public SshdFactAttribute() => Skip = File.Exists(Sshd.Binary) ? null : Sshd.Missing;
	}

	public sealed class SshdTheoryAttribute : TheoryAttribute
	{
		public SshdTheoryAttribute() => Skip = File.Exists(Sshd.Binary) ? null : Sshd.Missing;
	}

	// GSocketSSH (SSH.NET) as the terminal of an SSH session and as the tunnel of a Telnet session,
	// the SshLoginDialog, the connection-info screen (SslCert) and ComRaw.
	public class SshTests : IClassFixture<Sshd>
	{
		private readonly Sshd sshd;
		private readonly string user = Environment.UserName;

		public SshTests(Sshd sshd) => this.sshd = sshd;

		/// <summary>The lite edition's session made of the given settings (its key file beside the profiles), connected.</summary>
		private AndroidHost Connect(string settings, string key = null)
		{
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			string dir = Path.Combine(host.DataDir, "personal", "glink");
			File.WriteAllText(Path.Combine(dir, "Sessions"), "[Telnet]\n" + settings + "com.sshuser=" + user + "\n" + (key == null ? "" : "com.sshkeyfile=" + key + "\n"));
			if (key != null)
				File.Copy(Path.Combine(sshd.Dir, key), Path.Combine(dir, key));
			host.Item("SelectSession_ListView", 0);
			host.Menu("Connect");
			return host;
		}

		private static void Logon(AndroidHost host, string password)
		{
			Assert.True(App.WaitFor(host, () => host.OpenDialog != null));
			Assert.Contains("cuser EditText \"" + Environment.UserName + "\"", host.Screen());
			host.SetText("cpassword", password);
			host.PressDialog("OK");
		}

		private static void Shows(AndroidHost host, string line) =>
			Assert.True(App.WaitFor(host, () => host.TerminalLines().Any(l => l.TrimEnd() == line)), string.Join("\n", host.TerminalLines()));

		[SshdFact]
		public void SshSessionLogsOnWithKeyPassPhraseFromDialogRunsCommandAndShowsServerInfo()
		{
			AndroidHost host = Connect("com.type=SSH\ncom.usessh=true\ncom.servername=127.0.0.1:" + sshd.Port + "\n", "id_pw");
			Logon(host, "pass11");
			GlinkMain gm = App.Glink(host);
			Assert.True(App.WaitFor(host, () => gm.com.isComGoing()), host.Screen());
			host.Tap("graphics");
			host.TypeText("echo ssh-$((6*7)) $TERM");
			host.Key("Enter");
			Shows(host, "ssh-42 vt220");	// the VT type the emulator answers to

			host.Menu("Server certificate");
			Assert.IsType<GlinkI.SslCert>(host.Top);
			string info = host.Screen();
			Assert.Matches("Host name +127.0.0.1", info);
			Assert.Matches("Server version +SSH-2.0-OpenSSH", info);
		}

		// The Telnet session goes through the SSH tunnel (sshhost; stored password "*" = none, asks nothing) to a loopback host.
		[SshdFact]
		public void TelnetSessionReachesItsHostThroughTheSshTunnel()
		{
			using var telnetHost = new LoopbackHost(s =>
			{
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("Tunnel host\r\n"));
				LoopbackHost.ReadUntil(s, "hi\r");
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("\r\nreply to hi\r\n"));
				s.Read(new byte[1], 0, 1);
			});
			AndroidHost host = Connect("com.type=Telnet\ncom.usessh=true\ncom.servername=127.0.0.1:" + telnetHost.Port + "\ncom.sshhost=127.0.0.1:" + sshd.Port
				+ "\ncom.sshpassword=" + no.gallavo.glink.utils.EncryptB.XorString("*") + "\n", "id");
			Shows(host, "Tunnel host");
			host.Tap("graphics");
			host.TypeText("hi");
			host.Key("Enter");
			Shows(host, "reply to hi");
			Assert.Null(host.OpenDialog);
			Assert.Null(telnetHost.Failure);
		}

		// The host key first seen for the host and port is kept; another key there is refused (no logon, no data).
		[SshdFact]
		public void AnotherHostKeyOnTheSameHostAndPortIsRefused()
		{
			AndroidHost host = Connect("com.type=SSH\ncom.usessh=true\ncom.servername=127.0.0.1:" + sshd.Port
				+ "\ncom.sshpassword=" + no.gallavo.glink.utils.EncryptB.XorString("*") + "\n", "id");
			GlinkMain gm = App.Glink(host);
			Assert.True(App.WaitFor(host, () => gm.com.isComGoing()), host.Screen());
			host.Menu("Disconnect");
			Assert.True(App.WaitFor(host, () => !gm.com.isComGoing()));
			sshd.NewHostKey();
			host.Menu("Connect");
			string expected = "statusline TextView \"" + Texts.getText(895);
			Assert.True(App.WaitFor(host, () => host.Screen().Contains(expected)), host.Screen());
			Assert.False(gm.com.isComGoing());
		}

		// A refused logon and an undecodable key file: the app's "cannot connect" error (text 895) with the reason.
		[SshdTheory]
		[InlineData(null, "Permission denied")]
		[InlineData("id_pw", "Invalid private key file or wrong pass phrase for this key file")]
		public void WrongPasswordShowsTheAppsError(string key, string reason)
		{
			AndroidHost host = Connect("com.type=SSH\ncom.usessh=true\ncom.servername=127.0.0.1:" + sshd.Port + "\n", key);
			Logon(host, "wrong");
			string expected = "statusline TextView \"" + Texts.getText(895) + reason;
			Assert.True(App.WaitFor(host, () => host.Screen().Contains(expected)), host.Screen());
			Assert.False(App.Glink(host).com.isComGoing());
		}

		// ComRaw: a RAW session without SSH passes bytes both ways as they are (no telnet negotiation).
		[Fact]
		public void RawSessionSendsAndShowsBytesUntouched()
		{
			string got = null;
			using var rawHost = new LoopbackHost(s =>
			{
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("raw host\r\n"));
				got = LoopbackHost.ReadUntil(s, "\r");
				s.Read(new byte[1], 0, 1);
			});
			AndroidHost host = Connect("com.type=RAW\ncom.servername=127.0.0.1:" + rawHost.Port + "\n");
			Shows(host, "raw host");
			host.Tap("graphics");
			host.TypeText("ab");
			host.Key("Enter");
			Assert.True(App.WaitFor(host, () => got != null));
			Assert.Equal("ab\r", got);
		}

		// doGet: SSH sessions get the SSH socket, the others a plain one (SSL ones the TLS socket: TlsTests).
		[Theory]
		[InlineData(false, false, typeof(GSocketPlain))]
		[InlineData(false, true, typeof(GSocketSSH))]
		public void DoGetChoosesTheSocketClass(bool ssl, bool ssh, Type expected)
		{
			Assert.IsType(expected, GSocket.doGet(ssl, ssh));
		}
	}
}
