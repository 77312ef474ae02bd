/*
 * Wraps a network connection behind an abstract socket. The factories build a subclass name from
 * the flags and create that subclass by reflection. open, close and the stream getters go through
 * the abstract real* methods and keep an open flag, so a closed or failed socket hands out null
 * streams. Before connecting, a subclass parses host and port and calls checkLogon. A host
 * starting with "@" makes the engine thread wait on a shared Hashtable for the user to enter the
 * address. GSocketPlain connects with a TcpClient and records failures as error 895.
 */
using System;
using System.IO;
using System.Net.Sockets;

using Android.Content;
using no.gallavo.glinkui;

namespace no.gallavo.glink.com
{
	public abstract class GSocket
	{
		internal int serverPort = 23;

		internal string errorMsg;
		internal int errorCode = 0;
		bool secureSocket;
		bool isSocketOpen;
		internal TcpClient tcpClient;
		internal string serverHost;

		public abstract bool realOpen (GlinkMain glmain, string host, int port);
		public abstract void realClose ();
		public abstract Stream getRealInputStream ();
		public abstract Stream getRealOutputStream ();
		public abstract bool DataAvailable { get; }

		protected GSocket ()
		{
		}

		/// <summary>
		/// With secure=true the name is "no.gallavo.glink.com.GSocketSecure". If no such type
		/// exists, Type.GetType returns null and CreateInstance throws, which is caught, so the
		/// caller gets null.
		/// </summary>
		public static GSocket doGet (bool secure)
		{
			GSocket socket;
			try {
				string pfx = "no.gallavo.glink.com.GSocket";
				string sfx = secure ? "Secure" : "Plain";
				var type = Type.GetType (pfx + sfx);

				socket = (GSocket)Activator.CreateInstance (type);

			} catch (Exception) {	// Security, missing class
				return null;
			}

			socket.secureSocket = secure;
			return socket;
		}

		/// <summary>
		/// SSL wins over SSH when both are set. secureSocket follows SSL only, so an SSH socket
		/// reports isSecure() as false.
		/// </summary>
		public static GSocket doGet(bool SSL, bool SSH)
		{
			GSocket socket;
			try {
				string pfx = "no.gallavo.glink.com.GSocket";
				string sfx = SSL ? "Secure" : (SSH ? "SSH" : "Plain");
				var type = Type.GetType (pfx + sfx);

				socket = (GSocket)Activator.CreateInstance (type);
			} catch (Exception) 
			{	// Security, missing class
				return null;
			}
			socket.secureSocket = SSL;
			return socket;
		}

		public bool open (GlinkMain glmain, string host, int port)
		{
			// A failed realOpen leaves the flag false, which makes close a no-op and the stream
			// getters return null.
			return isSocketOpen = realOpen (glmain, host, port);
		}

		public void close ()
		{
			if (!isSocketOpen)
				return;
			realClose ();
			isSocketOpen = false;
		}

		public Stream getInputStream ()
		{
			if (!isSocketOpen)
				return null;
			return getRealInputStream ();
		}

		public Stream getOutputStream ()
		{
			if (!isSocketOpen)
				return null;
			return getRealOutputStream ();
		}

		public bool isOpen ()
		{
			return isSocketOpen;
		}

		public bool isSecure() {
			return secureSocket;
		}

		public string getErrorMsg ()
		{
			return errorMsg;
		}

		public int getErrorCode ()
		{
			return errorCode;
		}

		/// <summary>
		/// Clearing the open flag here means a stream error also stops later close and stream calls
		/// from reaching the subclass.
		/// </summary>
		internal void setError (int errcode, string errmsg)
		{
			isSocketOpen = false;
			errorMsg = errmsg;
			errorCode = errcode;
		}

		public virtual string getServerCertInfo ()
		{
			return null;
		}
			
		internal bool checkLogon(GlinkMain glink)
		{
			if (glink == null)
				return true;
			if (!addressLookupAllowed(glink))
			{
				glink.status.setError ("Address lookup failed", true);
				return false;
			}
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="serverName">format <server>[:<port>]</param>
		internal void setServerAndPort(string serverName, int port) {
			serverHost = extractHost(serverName);
			serverPort = parsePort(serverName, port);
		}

		/// <summary>
		/// Only a single colon counts as a port separator. "host:23" gives "host", while "fe80::1"
		/// has two colons and is returned whole.
		/// </summary>
		internal string extractHost(string serverName)
		{
			if (serverName == null)
				return null;
			int ix = serverName.IndexOf(':');
			if (ix != serverName.LastIndexOf(':'))
				ix = -1;
			return (ix == -1) ? serverName : serverName.Substring(0, ix);
		} // extractHost

		/// <summary>
		/// "host:8080" gives 8080. ":23", "host:abc" and "host:70000" give -1. Without a colon the
		/// caller's portNumber is returned unchecked.
		/// </summary>
		internal int parsePort(string serverName, int portNumber)
		{
			if (serverName == null)
				return portNumber;
			int ix = serverName.IndexOf(':');
			if (ix != serverName.LastIndexOf(':'))
				ix = -1;
			if (ix != -1) {
				if (ix == 0)
					portNumber = -1;
				else {
					try {
						portNumber = int.Parse(serverName.Substring(ix+1));
					} catch (Exception) {
						portNumber = -1;
					}
				}
				if (portNumber < 1 || portNumber > 65535)
					return -1;
			}
			return portNumber;
		} // parsePort
			
		/// <summary>
		/// Ask main activity for address lookup permission
		/// </summary>
		/// <returns><c>true</c>, if user let us, <c>false</c> otherwise.</returns>
		/// <param name="glink"></param>
		bool addressLookupAllowed(GlinkMain glink)
		{
			bool internet = serverHost.StartsWith ("@");	// Mark for address to be asked from the user
			if (!internet)
				return true;
			// The "@" is stripped before the host is offered in the dialog as its default.
			serverHost = serverHost.Substring (1);
			if (glink.dlgBase.sharingParams == null)
				glink.dlgBase.sharingParams = new System.Collections.Hashtable ();
			glink.dlgBase.sharingParams.Clear ();
			glink.dlgBase.sharingParams.Add (GlinkControl.ComLogonParam.Server, serverHost);
			glink.dlgBase.sharingParams.Add (GlinkControl.ComLogonParam.Port, ""+serverPort);
			waitForLogonDialog (glink);
			bool ok = (bool)glink.dlgBase.sharingParams [GlinkControl.ComLogonParam.Ok];
			if (!ok)
				return false;
			// The dialog's answer is joined back as "server:port" and reparsed, so the entered
			// port replaces serverPort. Config keeps the "@" prefix, so later connects ask again.
			serverHost = (string)glink.dlgBase.sharingParams [GlinkControl.ComLogonParam.Server] + ":" + (string)glink.dlgBase.sharingParams [GlinkControl.ComLogonParam.Port];
			glink.config.com.serverName = "@" + serverHost;
			setServerAndPort(serverHost ,serverPort);
			return true;
		} // addressLookupAllowed

		/// <summary>
		/// Called by socket, waits for UI logon dialog result. Called from engine thread !
		/// </summary>
		/// <param name="glink"></param>
		internal void waitForLogonDialog(GlinkMain glink)
		{
			glink.glinkControl.internalCommand (111, null);

			System.Collections.Hashtable sharingParams = glink.dlgBase.sharingParams;
			lock (sharingParams) 
			{
				try {
					// Wait releases the lock and blocks until another thread pulses this same
					// table. An interrupt only ends the wait, and the caller then reads whatever
					// the table holds.
					System.Threading.Monitor.Wait (sharingParams);
				} catch (System.Threading.ThreadInterruptedException) {
				}
			}
		} // waitForLogonDialog
	}
			
	public class GSocketPlain : GSocket
	{
		public GSocketPlain () : base()
		{
		}

		public override bool realOpen(GlinkMain glmain, string host, int port)
		{
			// checkLogon returns true when glmain is null, so the address dialog is skipped in
			// that case.
			setServerAndPort (host, port);
			if (!checkLogon(glmain))
				return false;
			try {
					// The constructor resolves and connects synchronously. A -1 port from
					// parsePort makes it throw, and that is reported as error 895.
					tcpClient = new TcpClient (serverHost, serverPort);
			} catch (Exception err) {
				setError (895, err.Message);
				return false;
			}
			return true;
		}

		public override void realClose()
		{
			try {
					tcpClient.Close ();
			} catch (Exception) { }
		}

		public override Stream getRealInputStream()
		{
			try {
					// Input and output share the same NetworkStream.
					return tcpClient.GetStream ();
			} catch (System.IO.IOException err) {
				setError (895, err.Message);
			}
			return null;
		}

		public override Stream getRealOutputStream()
		{
			try {
					return tcpClient.GetStream ();
			} catch (System.IO.IOException err) {
				setError (895, err.Message);
			}
			return null;
		}

		public override bool DataAvailable {
			get {
				// This is not guarded, so it throws if tcpClient was never created or has been
				// closed.
				return tcpClient.GetStream ().DataAvailable;
			}
		}
	}
}
