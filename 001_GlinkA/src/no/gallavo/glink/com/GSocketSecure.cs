/*
 * Opens a TLS client connection for a terminal session: realOpen sets the endpoint, checks the
 * logon, connects over TCP and runs the TLS handshake, during which checkServerCert decides
 * whether the server certificate is accepted. The one SslStream then serves as both the input and
 * the output stream, and realClose closes it before the TCP client. getServerCertInfo reads the
 * certificate of the open stream, so it needs a successful realOpen first.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Glink.Internal;
using no.gallavo.glinkui;

namespace no.gallavo.glink.com
{
	//
	//Handles SSL/TLS connection: TLS over TCP
	//
	public class GSocketSecure : GSocket
	{
		private SslStream sslStream;
		private bool validate;
		private SslPolicyErrors certErrors;

		public GSocketSecure() : base()
		{
		}

		public override bool realOpen(GlinkMain glmain, string host, int port)
		{
			setServerAndPort(host, port);
			if (!checkLogon(glmain))
				return false;
			// the session's "Validate server certificate"
			validate = glmain != null && glmain.config.com.valServerCert;
			try
			{
				tcpClient = new TcpClient(serverHost, serverPort);
				// The callback runs inside AuthenticateAsClient below, so validate must already be
				// set here; passing false means closing the SslStream also closes the network
				// stream.
				sslStream = new SslStream(tcpClient.GetStream(), false, checkServerCert);
				// serverHost is the name the certificate is matched against; a certificate the
				// callback rejects makes this call throw into the catch below.
				sslStream.AuthenticateAsClient(serverHost);
			}
			catch (Exception ex)
			{
				tcpClient?.Close();
				// When the callback recorded policy errors, their names are shown in place of the
				// exception text.
				setError(895, StringTable.GetString2(62825) + (certErrors != SslPolicyErrors.None ? certErrors.ToString() : ex.Message));
				return false;
			}
			return true;
		}

		private bool checkServerCert(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
		{
			// With validation off every certificate is accepted and certErrors keeps its earlier
			// value.
			if (!validate)
				return true;
			certErrors = errors;
			return errors == SslPolicyErrors.None;
		}

		public override void realClose()
		{
			try
			{
				sslStream.Close();
				tcpClient.Close();
			}
			catch (Exception) { }
		}

		public override Stream getRealInputStream()
		{
			return sslStream;
		}

		public override Stream getRealOutputStream()
		{
			return sslStream;
		}

		public override bool DataAvailable
		{
			get
			{
				return tcpClient.GetStream().DataAvailable;
			}
		}

		// Issued to, issued by, then further lines (SslCert.createErrCerificatePage)
		public override string getServerCertInfo()
		{
			// Gives five tab-separated fields: subject, issuer, validity as yyyy-MM-dd -
			// yyyy-MM-dd, the certificate hash in hex and the negotiated protocol.
			X509Certificate2 cert = new X509Certificate2(sslStream.RemoteCertificate);
			return cert.Subject + '\t' + cert.Issuer + '\t' + cert.NotBefore.ToString("yyyy-MM-dd") + " - " + cert.NotAfter.ToString("yyyy-MM-dd")
				+ '\t' + cert.GetCertHashString() + '\t' + sslStream.SslProtocol;
		}
	}
}
