using no.gallavo.glink;
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace no.gallavo.glink.com
{
	/// <summary>
	/// TCP protocol.
	/// This is the abstract base class. The actual protocol is implemented in subclasses.
	/// </summary>
	public abstract class TCP : Com
	{
		private GSocket socket;
		private Stream cinp;
		private Stream cout;

		private Thread readThread;
		private bool socketClosing;

		internal abstract int defaultPort();
		internal abstract void onWorkerStart();

		protected TCP ()
		{
		}

		public override void initMain()
		{
			int blockSize;
			if (glinkMain.config.com.tcpBlockSize >= 16 && glinkMain.config.com.tcpBlockSize <= 4096)
				blockSize = glinkMain.config.com.tcpBlockSize;
			else
				blockSize = 1024;
			sendBuffer = new byte[blockSize];
			receiveBuffer = new byte[1024];

			glinkMain.status.setComError(388, false);

			ThreadStart rhmi19 = new ThreadStart(workerLoop);
			readThread = new Thread(rhmi19);
			readThread.Name = "communicatorditerator";
			readThread.Start();
		}

		public override void comStop()
		{
			socketClosing = true;
			stopCommunication();
			base.comStop();
		}

		/// <summary>
		/// TCP protocol action
		/// </summary>
		/// <param name="host"></param>
		/// <param name="port"></param>
		bool openSocket(string host, int port)
		{
			if (!AddressAllowed.addressAllowed(host)) {
				glinkMain.status.setError("Wrong server", true);
				return false;
			}

			socket = GSocket.doGet (glinkMain.config.com.useSSL, glinkMain.config.com.useSSH);
			if (socket == null)
				return false;
			socket.open (glinkMain, host, port);

			cinp = socket.getInputStream ();
			cout = socket.getOutputStream ();

			if (!socket.isOpen ()) {
				if (glinkMain != null && glinkMain.status != null)
					glinkMain.status.setComError (socket.getErrorCode (), socket.getErrorMsg (), true);
				return false;
			}

			glinkMain.status.serverCertInfo = socket.getServerCertInfo ();
			return true;
		} // openSocket

		internal void closeStreams() // Save the struggle with IOException
		{
			try {
				cout.Close ();
				cinp.Close ();
				if (socket != null)
					socket.close ();
			} catch (System.IO.IOException) {
			}
		} // closeStreams

		internal void Connect (bool startCommunication)
		{
			string serverName;
			int portNumber;
			int NUM_SERVERS = 1;	// If no alternate
			int serverToTry = 0;	// Primary
			bool done = false;

			socketClosing = false;

			// There is no server name - mark for asking the user
			if (glinkMain.config.com.serverName == null && glinkMain.config.com.altServerName == null)
				glinkMain.config.com.serverName = "@";

			// Want alternate connection to use?
			if (glinkMain.config.com.serverName != null && glinkMain.config.com.altServerName != null)
				if (glinkMain.config.com.altServerName.Length > 0) {
					NUM_SERVERS = 2;
					if (glinkMain.config.com.tcpConnectRandom)
						serverToTry = new Random ().Next (2);
				}

			for (int triedServers = 0; triedServers < NUM_SERVERS; triedServers++) {
				serverName = (serverToTry == 0) ? glinkMain.config.com.serverName : glinkMain.config.com.altServerName;
				serverToTry = (serverToTry == 0) ? 1 : 0;

				int ix = serverName.LastIndexOf(':');
				if (ix > 0 && ix != serverName.IndexOf(':')) { // IPv6 [n.n.n:a....n]:port
					done = serverName[0] == '[';
					if (serverName[0] != '[')
						ix = -1;
					else {
						int jx = serverName.LastIndexOf(']');
						if (jx > ix) {
							serverName = serverName.Substring(1, jx-1);
							ix = -1;
						}
					}
				}

				if (ix == -1) {
					ix = serverName.IndexOf(' ');	// Port may follow after a space
				}

				if (ix == -1)
					portNumber = defaultPort() ; //default;
				else {
					if (ix == 0) { // Faulty port
						glinkMain.status.setComError(633, true);
						return;
					} else
						try {
							portNumber = int.Parse(serverName.Substring(ix+1));
						} catch (System.FormatException) { // Faulty port again
							glinkMain.status.setComError(633, true);
							return;
						}
					if (portNumber < 1 || portNumber > 65535) {
						glinkMain.status.setComError (633, true); // Faulty port yet again
						return;
					}
					if (done) {    // Need to remove '[' and ']' in IPv6 address
						serverName = serverName.Substring(1); // Remove '['
						ix = serverName.LastIndexOf(']');
						if (ix == -1)
							ix = serverName.Length; // IPv6 address given without port
					}
					serverName = serverName.Substring(0, ix);
				}
				if (serverName.Length == 0)
					serverName = "@";

				bool ok;
				if (glinkMain.config.com.serverRedirect)
					ok = connectProxy(serverName, portNumber);
				else
					ok = openSocket(serverName, portNumber);
				if (!ok) {
					if (triedServers < NUM_SERVERS - 1)
						continue;	// Try next server
					if (socket == null) { // Error and no socket created
						string txt;
						if (glinkMain.config.com.serverRedirect)
							txt = " !=! ";
						else if (glinkMain.config.com.useSSL)
							txt = " https";
						else if (glinkMain.config.com.useSSH)
							txt = " shh";
						else
							txt = string.Empty;
						glinkMain.status.setComError(0, "Failed to connect to " + txt, true);
					} 
					return;
				}
				break; // Reached this point - server open
			}

			if (socketClosing) {
				closeStreams();
				return;
			}

			if (startCommunication)
				SetComGoing(true);
		} // Connect

		internal void Connect()
		{
			Connect(true);
		}

		bool connectProxy(string host, int port)
		{
			socket = glinkMain.server.proxyConnect(host, port, false);
			if (socket == null)
				return false;

			cinp = socket.getInputStream ();
			cout = socket.getOutputStream ();

			if (!socket.isOpen ()) {
				glinkMain.status.setComError (socket.getErrorCode (), socket.getErrorMsg (), true);
				return false;
			}
			return true;
		} // connectProxy

		/// <summary>
		/// Closes IO devices to server and marks communication as stopped
		/// </summary>
		void stopCommunication()
		{
			if(isComGoing())
			{
				closeStreams();
				SetComGoing(false);
			}
		} // stopCommunication
		#region Networks routines

		internal virtual int checkDataAvailable()
		{
			try {
				return socket.DataAvailable ? 1 : 0;
			} catch (System.ObjectDisposedException) {
			} catch (System.Net.Sockets.SocketException) {
			} catch (System.IO.IOException) {
			}
			return 0;
		} // checkDataAvailable

		/// <summary>
		/// Read a maximum of blockLength octets from the input stream, into the given buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="blockLength"></param>
		internal int readBytes(byte[] buffer, int blockLength)
		{
			OnAfterComOp();
			if (blockLength < 1 || blockLength > buffer.Length)
				blockLength = buffer.Length;

			int bytesRead;
			try {
				bytesRead = cinp.Read(buffer, 0, blockLength);
			} catch (System.Exception) {
				stopCommunication();
				return -1;
			}

			if (bytesRead == 0)
				bytesRead = -1;
			if (bytesRead == -1) { // Sesssion closed without our permission
				stopCommunication();
				if (!socketClosing)
					glinkMain.status.setComError(615, true);	
				return -1;
			}

			if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
				glinkMain.debug.trace(buffer, bytesRead, true);

			OnBeforeComOp();

			return bytesRead;
		} // readBytes

		/// <summary>
		/// Read a maximum of blockLength octets from the input stream, into the receive buffer
		/// No direct check of space available in buffer.
		/// </summary>
		internal void readToBuffer(int blockLength)
		{
			OnAfterComOp();
			int bytesRead;
			receiveReadIndex = receiveWriteIndex = 0;
			if (blockLength < 1 || blockLength > receiveBuffer.Length)
				blockLength = receiveBuffer.Length;

			try {
				bytesRead = cinp.Read(receiveBuffer, 0, blockLength);
			} catch (System.Exception) {
				stopCommunication();
				return;
			}

			if (bytesRead == 0)
				bytesRead = -1;
			if (bytesRead == -1) { // Sesssion closed without our permission
				stopCommunication();
				if (!socketClosing)
					glinkMain.status.setComError(615, true);	
				return;
			}

			if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
				glinkMain.debug.trace(receiveBuffer, bytesRead, true);

			OnBeforeComOp();
			receiveWriteIndex = bytesRead;
		} // readToBuffer

		/// <summary>
		///	Write blockLength octets to output line to server, octets copied from dataBuffer
		/// </summary>
		internal void writeBytes (byte[] dataBuffer, int blockLength)
		{
			if (isComGoing()) {
				if (glinkMain.isDebugging() && glinkMain.config.com.debugAdvanced)
					glinkMain.debug.trace (dataBuffer, blockLength, false);

				try {
					cout.Write(dataBuffer, 0, blockLength);
					cout.Flush();	// the SSH shell stream sends on Flush
				} catch (System.Exception) {
					stopCommunication();
					glinkMain.status.setComError(967, true); // "WRITE FAILURE");	
					return;
				}
				if (glinkMain.config.com.tcpBlockDelay > 0)
					try {
						Thread.Sleep(glinkMain.config.com.tcpBlockDelay);
					} catch (System.Threading.ThreadInterruptedException) {
					}
			}
		} // writeBytes

		/// <summary>
		/// Receive loop, runs on the read thread
		/// </summary>
		void workerLoop()
		{
			onWorkerStart ();
			if (!isComGoing())
				base.SetComGoing(false);	// The line never came up: tell the UI (Com's own, which every connection type reaches)

			while (isComGoing()) {
				OnBeforeComOp();
				fillComBuffer(true);
				OnAfterComOp();
				while (receiveWriteIndex > receiveReadIndex)
					EnsureEmuReady ();
			}
			// The read loop broke out; communication stopped - due to closed connection from server or closing session by main

			if (glinkMain.config != null && glinkMain.config.com != null && glinkMain.config.com.terminateOnDisconnect)
				glinkMain.terminate(null, false);
		} // workerLoop

		#endregion
	}
}
