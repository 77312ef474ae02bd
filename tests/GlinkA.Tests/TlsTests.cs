using System;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Android.App;
using Xunit;

namespace GlinkA.Tests
{
	// "Use SSL/TLS" on a Telnet session speaks TLS (GSocketSecure) to a loopback host with a self-signed
	// certificate: refused while "Validate server certificate" is on, accepted (and shown as the server certificate) with it off.
	public class TlsTests
	{
		static AndroidHost Connect(int port, bool validate)
		{
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			host.Item("SelectSession_ListView", 0);
			host.Menu("Settings");
			host.Item("lv_settings", 1);		// Telnet settings
			host.Item("optionsTbl", 8);			// Use SSL/TLS
			if (validate)
				host.Item("optionsTbl", 9);		// Validate server certificate
			host.Back();
			host.Back();
			App.Connect(host, port);
			return host;
		}

		static LoopbackHost TlsHost()
		{
			using RSA key = RSA.Create(2048);
			X509Certificate2 cert = new CertificateRequest("CN=glink-test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
				.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
			return new LoopbackHost(s =>
			{
				using var tls = new SslStream(s);
				tls.AuthenticateAsServer(cert);
				tls.Write(Encoding.ASCII.GetBytes("\x1b[2J\x1b[HTLS host\r\n"));
				while (tls.Read(new byte[64], 0, 64) > 0)
					;	// the session stays up until the app closes it
			});
		}

		[Fact]
		public void SelfSignedCertificateIsRefusedWhenValidated()
		{
			using LoopbackHost loop = TlsHost();
			AndroidHost host = Connect(loop.Port, true);
			Assert.True(App.WaitFor(host, () => host.Screen().Contains("SSL/TLS error: RemoteCertificate")), host.Screen());
			Assert.DoesNotContain("TLS host", host.TerminalLines());
		}

		[Fact]
		public void SelfSignedCertificateIsAcceptedUnvalidatedAndShown()
		{
			using LoopbackHost loop = TlsHost();
			AndroidHost host = Connect(loop.Port, false);
			Assert.True(App.WaitFor(host, () => host.TerminalLines().Any(l => l.StartsWith("TLS host"))), host.Screen());
			host.Menu("Server certificate");
			Assert.Contains("Issued to CN=glink-test", host.Screen());
		}
	}
}
