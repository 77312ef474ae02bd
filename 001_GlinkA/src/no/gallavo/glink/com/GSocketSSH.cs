using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Glink.Internal;
using no.gallavo.glink.config;
using no.gallavo.glink.utils;
using no.gallavo.glinkui;

namespace no.gallavo.glink.com
{
	//
	//Handles SSH terminal connection
	//
	public class GSocketSSH : GSocket
	{
		private Renci.SshNet.SshClient client;
		private Renci.SshNet.ForwardedPortLocal port;
		private Renci.SshNet.ShellStream xtermStream;
		private String host;
		private String user;
		private String password;
		private bool isKey;
		private String keyFileName;
		private String keyPath;
		private int sshPort = 22;
		private bool useLocalPort = true;
		private String localhost = StringTable.GetString2(33546);
		private int listenerPort = 5555;
		private String term = StringTable.GetString2(33565);
		private int row = 24;
		private int col = 80;

		public GSocketSSH() : base()
		{
		}

		public override bool realOpen(GlinkMain glmain, String host, int port)
		{
			setServerAndPort(host, port);

			// fetch user data
			if (!getUserData(glmain))
			{
				return false;
			}

			if (useLocalPort)
			{
				if (!checkLogon(glmain))
				{
					return false;
				}
			}

			try
			{
				if (isKey)
				{
					client = new Renci.SshNet.SshClient(this.host, sshPort, user, sshKeyFile);
				}
				else
				{
					client = new Renci.SshNet.SshClient(this.host, sshPort, user, password);
				}

				// the host's key is checked against the one first seen for this host and port
				client.HostKeyReceived += (sender, e) => e.CanTrust = isKnownHostKey(e.FingerPrintSHA256);

				// connect host
				client.Connect();

				if (useLocalPort)
				{
					// use the SSH client as tunnel to the real host port
					this.port = new Renci.SshNet.ForwardedPortLocal(localhost, (uint)listenerPort, serverHost, (uint)serverPort);

					//setup the tunnel
					client.AddForwardedPort(this.port);

					// Start listening on the tunnel
					this.port.Start();

					//use the local tunnel as source
					tcpClient = new System.Net.Sockets.TcpClient(localhost, listenerPort);
				}
				else
				{
					// create XTerm stream
					xtermStream = client.CreateShellStream(term, (uint)col, (uint)row, 800, 600, 1024);
				}
			}
			catch(Exception ex)
			{
				setError(895, ex.Message);
				return false;
			}
			return true;
		}

		//close connection
		public override void realClose()
		{
			try
			{
				if (useLocalPort)
				{
					port?.Stop();
					client.Disconnect();
					tcpClient.Close();
				}
				else
				{
					xtermStream?.Close();
					client.Disconnect();
				}
			}
			catch (Exception ex)
			{
			}
		}

		//supply inputstream depending on SSH options method
		public override Stream getRealInputStream()
		{
			try
			{
				if (useLocalPort)
				{
					return tcpClient.GetStream();
				}
				else
				{
					return xtermStream;
				}
			}
			catch (IOException ex)
			{
				setError(895, ex.Message);
				return null;
			}
		}

		//supply outputstream depending on SSH options method
		public override Stream getRealOutputStream()
		{
			try
			{
				if (useLocalPort)
				{
					return tcpClient.GetStream();
				}
				else
				{
					return xtermStream;
				}
			}
			catch (IOException ex)
			{
				setError(895, ex.Message);
				return null;
			}
		}

		//return true if data are available to be received
		public override bool DataAvailable
		{
			get
			{
				return useLocalPort ? tcpClient.GetStream().DataAvailable : xtermStream.DataAvailable;
			}
		}

		public override String getServerCertInfo()
		{
			String serverInformation = StringTable.GetString2(33262) + client.ConnectionInfo.Host + '\t'
				+ StringTable.GetString2(33285)
				+ client.ConnectionInfo.ServerVersion;

			return serverInformation;
		}

		// true when the key is the one stored for host and port in the app's KnownHosts file; a host's first key is stored there
		private bool isKnownHostKey(String fingerPrint)
		{
			String file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "KnownHosts");
			String entry = host + ":" + sshPort + " ";
			String known = File.Exists(file) ? File.ReadLines(file).FirstOrDefault(l => l.StartsWith(entry)) : null;
			if (known == null)
			{
				File.AppendAllText(file, entry + fingerPrint + "\n");
				return true;
			}
			return known.Equals(entry + fingerPrint);
		}

		// fetch SSH host, user, password and key settings from the configuration
		private bool getUserData(GlinkMain glmain)
		{
			// no main context - use the server host and port
			if (glmain == null)
			{
				this.host = serverHost;
				this.sshPort = serverPort;
				return true;
			}
			useLocalPort = !(glmain.config.com.type.Equals(StringTable.GetString2(33316)) || glmain.config.com.type.Equals(StringTable.GetString2(7355)));
			//ssh through socket tunnel or use shell stream terminal
			String sshHostName = useLocalPort ? glmain.config.com.sshHost : glmain.config.com.serverName;
			// if ssh host is not given, use server from config file
			if (sshHostName == null || sshHostName.Length <= 0)
			{
				sshHostName = glmain.config.com.serverName;
			}
			sshHostSplit(sshHostName);
			user = glmain.config.com.sshUser;
			if (user == null || user.Length <= 0)
			{
				user = StringTable.GetString2(1404);
			}
			password = (EncryptB.XorString(glmain.config.com.sshPassword));
			if (password == null)
			{
				password = string.Empty;
			}
			isKey = glmain.config.com.sshKeyFile != null && glmain.config.com.sshKeyFile.Length > 0;
			if (isKey)
			{
				setupKeyFile(glmain);
			}
			term = glmain.config.com.sshTerminal;
			row = glmain.config.com.sshRows;
			col = glmain.config.com.sshCols;
			// invalid port
			if (this.sshPort == -1)
			{
				glmain.status.setComError(633, true);
				return false;
			}
			// no correct hostname and port number is available,
			// ask user from input dialog
			if (!sshHostSplitAlt(glmain))
			{
				glmain.status.setError(StringTable.GetString2(33323), true);
				return false;
			}
			return true;
		}

		private void sshHostSplit(String raw)
		{
			host = extractHost(raw);
			sshPort = parsePort(raw, sshPort);
		}

		// ask for host, port, user and password if required
		private bool sshHostSplitAlt(GlinkMain glmain)
		{
			// remove leading marker - use free host
			bool isFreeHost = host.StartsWith(StringTable.GetString2(1404));
			if (isFreeHost)
			{
				host = host.Substring(1);
			}
			// free user name?
			bool isFreeUser = user.StartsWith(StringTable.GetString2(1404));
			if (isFreeUser)
			{
				user = user.Substring(1);
			}
			if (!isFreeHost && !isFreeUser && password != null && password.Length > 0)
			{
				if (password.Equals(StringTable.GetString2(2018)))
				{
					password = string.Empty;
				}
				return true;
			}
			//
			// Ask
			//
			if (glmain.dlgBase.sharingParams == null)
			{
				glmain.dlgBase.sharingParams = new System.Collections.Hashtable();
			}
			glmain.dlgBase.sharingParams.Clear();

			glmain.dlgBase.sharingParams.Add(GlinkControl.ComLogonParam.SSH, (bool?)true);
			glmain.dlgBase.sharingParams.Add(GlinkControl.ComLogonParam.Server, (String)(host ?? string.Empty));
			glmain.dlgBase.sharingParams.Add(GlinkControl.ComLogonParam.Port, (String)(string.Empty + sshPort));
			glmain.dlgBase.sharingParams.Add(GlinkControl.ComLogonParam.User, (String)(user ?? string.Empty));
			if (password != null) {
				if (password.Equals(StringTable.GetString2(2018)))
				{
					password = string.Empty;
				}
			}
			glmain.dlgBase.sharingParams.Add(GlinkControl.ComLogonParam.Password, (String)(password ?? string.Empty));
			waitForLogonDialog(glmain);

			var ok = (bool)glmain.dlgBase.sharingParams[GlinkControl.ComLogonParam.Ok];
			if (!ok)
			{
				// User cancel, gaveup - skip
				return false;
			}
			host = (String)glmain.dlgBase.sharingParams[GlinkControl.ComLogonParam.Server] + StringTable.GetString2(11458) + (String)glmain.dlgBase.sharingParams[GlinkControl.ComLogonParam.Port];
			if (useLocalPort)
			{
				Host nc = glmain.config.com;
				nc.sshHost = (isFreeHost ? StringTable.GetString2(1404) : string.Empty) + host;
			}
			else
			{
				Host ncx = glmain.config.com;
				ncx.serverName = (isFreeHost ? StringTable.GetString2(1404) : string.Empty) + host;
			}
			sshHostSplit(host);
			// Use free user & password
			user = (String)glmain.dlgBase.sharingParams[GlinkControl.ComLogonParam.User];
			Host nco = glmain.config.com; 
			nco.sshUser = (isFreeUser ? StringTable.GetString2(1404) : string.Empty) + user;

			password = ((String)glmain.dlgBase.sharingParams[GlinkControl.ComLogonParam.Password]);

			return true;
		}

		// check SSH key-file, if given
		private void setupKeyFile(GlinkMain glmain)
		{
			keyFileName = glmain.config.com.sshKeyFile;
			keyPath = glmain.server.getConfigPath(string.Empty, glmain.user) + keyFileName;
		}

		// get PrivateKeyFile for current user
		private Renci.SshNet.PrivateKeyFile sshKeyFile
		{
			get
			{
				try
				{
					return string.IsNullOrEmpty(password)
						? new Renci.SshNet.PrivateKeyFile(keyPath)
						: new Renci.SshNet.PrivateKeyFile(keyPath, password);
				}
				catch (System.IO.FileNotFoundException e)
				{
					throw new Exception(StringTable.GetString2(33362) + keyFileName);
				}
				catch (Exception e)
				{
					throw new Exception(StringTable.GetString2(33419));
				}
			}
		}
	}
}
