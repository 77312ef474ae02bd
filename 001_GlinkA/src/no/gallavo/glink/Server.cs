/*
 * Client side of a framed request/reply protocol. Each public operation builds a request array
 * whose first five bytes are left blank and hands it to transaction. transaction adds a two-byte
 * length, fills in type, session id and check bytes, transforms the payload, sends it and reads
 * exactly one reply into the shared packetType and packetData fields. Callers then read those
 * fields, often through processMessagePacket, which turns a message reply into errno and errmsg.
 * logon must come first: it sets SessionId and the license fields, then starts a thread that
 * repeats the logon before the session expires. Config requests reuse one socket opened by
 * openConfigSession until closeConfigSession or a failure.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Glink.Internal;
using no.gallavo.glink.com;
using no.gallavo.glink.config;
using no.gallavo.glink.utils;

namespace no.gallavo.glink
{
	public class Server
	{
		/// <summary>
		/// Values sent as the type byte of a fileCatalog request.
		/// </summary>
		public const int FILECATALOG_ALL = 0;
		public const int FILECATALOG_DIR = 1;
		public const int FILECATALOG_FILE = 2;

		/// <summary>
		/// Values sent as the write-mode byte of a fileWrite request.
		/// </summary>
		public const int FILEWRITE_EXCL = 0;
		public const int FILEWRITE_NORMAL = 1;
		public const int FILEWRITE_APPEND = 2;

		/// <summary>
		/// Base values for errno. errno can also hold 2001, a socket error code, or the first byte
		/// of any message reply.
		/// </summary>
		public const int ERRNO_NONE = 0;
		public const int ERRNO_MISC = 1;
		public const int ERRNO_NOENT = 2;
		public const int ERRNO_EXIST = 3;
		public const int ERRNO_HOSTUNKNOWN = 4;
		public const int ERRNO_CONNREFUSED = 5;
		public const int ERRNO_RELNUM = 6;

		// The following ERRNOs are only available in v1.2
		public const int ERRNO_NETSCAPE_SECURITY = 73;
		public const int ERRNO_SECURITY = 74;

		/// <summary>
		/// GLJ_CLIENT_VERSION is sent in every logon and session-list request. private_logon
		/// rejects a server whose reported version is below GLJ_MIN_SERVER_VERSION.
		/// </summary>
		protected internal const byte GLJ_CLIENT_VERSION = 6;
		protected internal const byte GLJ_MIN_SERVER_VERSION = 5;

		/// <summary>
		/// Size of the blank area every request array reserves. After transaction shifts the array
		/// by two, bytes 0..6 hold the length (2), type (1), session id (2) and check bytes (2), so
		/// the caller's payload starts at byte 7.
		/// </summary>
		protected internal const int OUT_HEADER_SIZE = 5;

		// Protocol types
		protected internal const byte GLJ_PT_LOGON = 0;
		protected internal const byte GLJ_PT_FILEREAD = 1;
		protected internal const byte GLJ_PT_FILEWRITE = 2;
		protected internal const byte GLJ_PT_FILECOPY = 3;
		protected internal const byte GLJ_PT_FILEDELETE = 4;
		protected internal const byte GLJ_PT_FILECATALOG = 5;
		protected internal const byte GLJ_PT_PROXYCONNECT = 6;
		protected internal const byte GLJ_PT_FILEDEBUGPATH = 7;
		protected internal const byte GLJ_PT_LPDID = 8;
		protected internal const byte GLJ_PT_LOGOFF = 9;
		protected internal const byte GLJ_PT_OPENSESSION = 10;
		protected internal const byte GLJ_PT_PROFILELIST = 11;
		protected internal const byte GLJ_PT_PROFILE = 12;
		protected internal const byte GLJ_PT_CLOSESESSION = 13;
		protected internal const byte GLJ_PT_WRITEPROFILE = 14;
		protected internal const byte GLJ_PT_WRITEPROFILES = 15;
		protected internal const byte GLJ_PT_PROFILES = 16;
		protected internal const byte GLJ_PT_DELETEPROFILE = 17;
		protected internal const byte GLJ_PT_RELOADPROFILES = 18;
		protected internal const byte GLJ_PT_CONFIGLIST = 19;
		/// <summary>
		/// On requests the length field is fixed at 9 and a 4-byte total follows. On replies, a
		/// 4-byte big-endian length follows the 3-byte header.
		/// </summary>
		protected internal const byte GLJ_PT_LARGEFILE = 20;
		/// <summary>
		/// Reply layout: byte 0 is the error code, byte 1 is skipped, and the text starts at byte
		/// 2.
		/// </summary>
		protected internal const byte GLJ_PT_MESSAGE = 100;
		protected internal const byte GLJ_PT_DATA = 101;
		/// <summary>
		/// The payload of this reply is not passed back through XorBuffer. It holds a host,
		/// optionally followed by ':' or ' ' and a port.
		/// </summary>
		protected internal const byte GLJ_PT_REDIRECT = 102;

		// The base URL of the application
		public static System.Uri configBaseURL;

		// The base path of the config section for configurations
		public static string configBasePath;

		// The base path of the personal config section
		public static string configPersonalPath;

		/// <summary>
		/// 0 is the default, 1 means "v1" and 2 means "local". Any value above 0 selects the
		/// default port 30852 instead of 30842 and is passed as true to GSocket.doGet.
		/// </summary>
		internal int TransportMode;
		/// <summary>
		/// -1 means there is no session. Only the low 16 bits are sent, in bytes 3-4 of every
		/// request, so -1 goes out as 0xFF 0xFF. verifyConnection keeps running while this is not
		/// -1.
		/// </summary>
		internal int SessionId;
		internal int Port;
		/// <summary>
		/// Environment.TickCount value, in milliseconds, at which the session ends. It is computed
		/// from the minute count in the logon reply.
		/// </summary>
		internal int SessionExpiry;
		internal System.Threading.Thread keepAliveThread; // Thread that verifies session

		/// <summary>
		/// Last error code and text, returned by getLastError and getLastMessage.
		/// </summary>
		protected int errno;
		protected string errmsg = string.Empty;
		protected int version;

		/// <summary>
		/// The most recent reply. Each transaction overwrites it, so callers read it before issuing
		/// another request.
		/// </summary>
		protected byte packetType;
		protected byte[] packetData;

		// Socket connection
		protected GSocket sock;
		/// <summary>
		/// These point either at the socket of the current request or at the config socket,
		/// depending on the config_session flag passed to transaction.
		/// </summary>
		protected System.IO.Stream sockIn;
		protected System.IO.Stream sockOut;

		// Password may be needed later
		protected string password = string.Empty;

		public string userName = string.Empty;
		/// <summary>
		/// True only after an OPENSESSION reply whose first byte is nonzero. Failed config requests
		/// clear it so the next call reopens the session.
		/// </summary>
		protected bool config_active;
		protected User user;
		/// <summary>
		/// Connection kept open between config requests. transaction copies it into sock, sockIn
		/// and sockOut, so close then closes this connection too.
		/// </summary>
		protected GSocket configSock;
		protected System.IO.Stream configSockIn;
		protected System.IO.Stream configSockOut;
		public Group group1;
		public Group group2;

		// License info, only available after a logon() has been made
		protected string licAgent = string.Empty;
		protected string licSite = string.Empty;
		protected string licPlatform = string.Empty;
		protected string licProduct = string.Empty;
		protected string licExpiry = string.Empty;
		protected string licRelease = string.Empty;
		/// <summary>
		/// -1 means the field was absent from the logon reply or was not an integer (see
		/// parsePacketInt).
		/// </summary>
		protected int licLimit = -1;
		protected int licVersion = -1;
		protected int licSiteLimit = -1;
		protected int licCustomer = -1;
		protected int licRefnum = -1;

		private bool localPath;
		/// <summary>
		/// Set from the "localmode" parameter. It adds ",LM=1" to logon strings and gives logoff a
		/// four-byte payload.
		/// </summary>
		private bool localMode;
		public Main glmain;
		public ConfigHandler configHandler;

		// Info check, signals that this is a NEW client
		private static byte[] infoCheck = new byte[] { 202, 254 };

		public Server()
		{
			// No code
		}

		/// <summary>
		/// Reads the configuration parameters. "configmode" sets TransportMode, and the default
		/// port follows the mode. A numeric "port" overrides that default; a non-numeric one falls
		/// back to it. For example, configmode=v1 with port "abc" gives Port 30852. "localmode" is
		/// compared case-insensitively with TRUE.
		/// </summary>
		public Server(Main glmain)
		{
			this.glmain = glmain;
			configHandler = new ConfigHandler(glmain, this);

			TransportMode = 0;
			if(glmain.getParameter("configmode") != null)
			{
				string mode = glmain.getParameter("configmode");
				if(mode.Equals("v1"))
				{
					TransportMode = 1;
				}
				else if(mode.Equals("local"))
				{
					TransportMode = 2;
				}
			}

			Port = ((TransportMode <= 0) ? 30842 : 30852);
			string @out = glmain.getParameter("port");
			if (@out != null && @out.Length > 0)
			{
				try
				{
					Port = int.Parse(@out);
				}
				catch (FormatException)
				{
					Port = ((TransportMode <= 0) ? 30842 : 30852);
				}
			}

			string l = glmain.getParameter("localmode");
			if (l != null)
			{
				if (l.ToUpper().Equals("TRUE"))
				{
					localMode = true;
				}
			}
		}

		/// <summary>
		/// Later requests connect to this port. A redirect seen during logon may change it again.
		/// </summary>
		virtual public void setPort(int pNo)
		{
			Port = pNo;
		}

		/// <summary>
		/// Closes whichever socket is current. After a config request that is configSock.
		/// IOException is ignored so that error paths can always call this.
		/// </summary>
		protected void close()
		{
			try
			{
				sockOut?.Close();
				sockIn?.Close();
				sock?.close();
			}
			catch (System.IO.IOException)
			{
				// No code
			}
		}

		/// <summary>
		/// getLicenseInfoString chooses its wording by this value.
		/// </summary>
		virtual public bool isLocalMode()
		{
			return false;
		}

		virtual public string getAgent()
		{
			return licAgent;
		}

		virtual public string getSite()
		{
			return licSite;
		}

		virtual public string getPlatform()
		{
			return licPlatform;
		}

		virtual public string getProduct()
		{
			return licProduct;
		}

		virtual public string getExpiry()
		{
			return licExpiry;
		}

		virtual public string getRelease()
		{
			return licRelease;
		}

		virtual public int getLimit()
		{
			return licLimit;
		}

		virtual public int getVersion()
		{
			return licVersion;
		}

		virtual public int getSiteLimit()
		{
			return licSiteLimit;
		}

		virtual public int getCustomer()
		{
			return licCustomer;
		}

		virtual public int getRefNum()
		{
			return licRefnum;
		}

		/// <summary>
		/// Appends a label and value for agent, site and platform when they are non-empty, and for
		/// the limit when it is not -1. A suffix is added only when something was appended. For
		/// example, only a site set gives site label + site + suffix; nothing set gives an empty
		/// string.
		/// </summary>
		virtual public string getLicenseInfoString()
		{
			string @out = string.Empty;

			string str = getAgent();
			if (str != null && str.Length > 0)
			{
				@out = @out + StringTable.GetString2(62341) + str;
			}
			str = getSite();
			if (str != null && str.Length > 0)
			{
				@out = @out + StringTable.GetString2(62368) + str;
			}
			str = getPlatform();
			if (str != null)
			{
				if (str.Length > 0)
				{
					@out = @out + StringTable.GetString2(62385) + str;
				}
			}
			int limit = getLimit();
			if (limit != -1)
			{
				@out = @out + (isLocalMode() ? StringTable.GetString2(62410) : StringTable.GetString2(62429)) + limit;
			}
			if (@out.Length > 0)
			{
				@out = @out + (isLocalMode() ? StringTable.GetString2(62454) : StringTable.GetString2(62491));
			}

			return @out;
		}

		/// <summary>
		/// Closes the socket and records ERRNO_MISC with the text for err. It returns false so
		/// callers can return its result directly.
		/// </summary>
		protected bool ioErr(int err)
		{
			close();
			errno = ERRNO_MISC;
			errmsg = Texts.getText(err);
			return false;
		}

		protected bool transaction(byte type, byte[] packet)
		{
			return transaction(type, packet, false);
		}

		/// <summary>
		/// Sends one request and reads one reply into packetType and packetData, making up to three
		/// attempts. When config_session is true it uses the stored config socket; otherwise it
		/// opens a new socket to glmain.fromHost on Port. It returns false with errno and errmsg
		/// set from the last failure.
		/// </summary>
		protected bool transaction(byte type, byte[] packet, bool config_session)
		{
			int a;
			int len, check;
			bool success = false;
			bool encrypted = false;

			// Shift packet 2 bytes to the right; leave room for length
			byte[] buf = new byte[packet.Length + 2];
			// The caller's bytes 0..4 land at 2..6, and bytes 5 and 6 are then overwritten. Every
			// request array must therefore be at least OUT_HEADER_SIZE bytes long, with its
			// payload starting at index 5.
			Array.Copy(packet, 0, buf, 2, packet.Length);
			packet = buf;

			// Store info check, signals that this is a NEW client
			packet[5] = infoCheck[0];
			packet[6] = infoCheck[1];

			a = 0;
			while (a < 3 && !success) // We make three tries
			{
				++a;
				if (config_session)
				{
					sock = configSock;
					sockIn = configSockIn;
					sockOut = configSockOut;
				}
				else
				{
					// Connect server
					sock = GSocket.doGet(TransportMode > 0);
					// Failing to get a socket or to open it returns at once without retrying.
					if (sock == null)
					{
						errno = 2001;
						errmsg = (TransportMode > 0) ? StringTable.GetString2(62825) : string.Empty;
						errmsg = errmsg + StringTable.GetString2(62856);
						return false;
					}
					sock.open(null, glmain.fromHost, Port);
					sockIn = sock.getInputStream();
					sockOut = sock.getOutputStream();

					if (!sock.isOpen())
					{
						errno = sock.getErrorCode();
						errmsg = Texts.getText(errno) + ": " + sock.getErrorMsg();
						return false;
					}
				}

				try
				{
					if (type == GLJ_PT_LARGEFILE)
					{
						// The length field covers the type, session, check bytes and the 4-byte
						// total that fileWrite placed at caller bytes 5..8, now 7..10. That is 9
						// bytes. The transform then starts after the total, at 11.
						len = 9;
						check = 11;
					}
					else
					{
						// The length counts everything after the length field. For example,
						// fileDelete("a") passes 6 bytes, the shifted array is 8, and len is 6.
						len = packet.Length - 2;
						check = 7;
					}
					// Big-endian, 16 bits only. This is why fileWrite switches to GLJ_PT_LARGEFILE
					// near 65534 bytes.
					packet[0] = (byte)(len >> 8);
					packet[1] = (byte)(len & 0xFF);

					// Packet type
					packet[2] = type;
		
					// Packet check
					packet[3] = (byte)(SessionId >> 8);
					packet[4] = (byte)(SessionId & 0xFF);
		
					// Encrypt data
					if (!encrypted)
					{
						// The same array is reused on every attempt. The flag keeps a retry from
						// transforming bytes that were already transformed.
						EncryptB.XorBuffer(packet, check, packet.Length - check);
						encrypted = true;
					}
		
					// Write to socket
					sockOut.Write(packet, 0, packet.Length);
		
					// Read incoming data first
					byte[] h = new byte[3];
					// Reads exactly three header bytes across partial reads. A read of 0 means the
					// stream ended; ioErr records error 615, and the check below moves on to the
					// next attempt.
					int rl = 0;
					int rl2 = 0;
					while (rl2 < 3)
					{
						rl = sockIn.Read(h, rl2, (3 - rl2));
						if (rl <= 0)
						{
							ioErr(615);
							break;
						}
						rl2 += rl;
					}
					if (rl <= 0)
					{
						continue;
					}
		
					// Get Protocol ID
					packetType = h[2];
		
					// Get packet length
					int l;
					// Large replies carry their payload length in four further bytes, taken as is.
					if (packetType == GLJ_PT_LARGEFILE)
					{
						byte[] h2 = new byte[4];
						rl = 0;
						rl2 = 0;
						while (rl2 < 4)
						{
							rl = sockIn.Read(h2, rl2, (4 - rl2));
							if (rl <= 0)
							{
								ioErr(615);
								break;
							}
							rl2 += rl;
						}
						if (rl <= 0)
						{
							continue;
						}

						l = ((int)(h2[0] & 0xFF) << 24) + ((int)(h2[1] & 0xFF) << 16) + ((int)(h2[2] & 0xFF) << 8) + (h2[3] & 0xFF);
					}
					else
					{
						// The 16-bit length includes the type byte, hence the -1. For example,
						// header 00 05 65 means four payload bytes of type GLJ_PT_DATA.
						l = ((int)(h[0] & 0xFF) << 8) + (h[1] & 0xFF) - 1;
					}
					// This happens for a zero 16-bit length or a large length with the top bit
					// set. It ends the call with error 2003 and no retry.
					if (l < 0)
					{
						return ioErr(2003);
					}
		
					// Allocate packet
					packetData = new byte[l];

					// Read packet data
					int idx = 0;
					while (idx < l)
					{
						rl = sockIn.Read(packetData, idx, l - idx);
						if (rl <= 0)
						{
							ioErr(615);
							break;
						}
						idx = idx + rl;
					}
					if (rl <= 0)
					{
						continue;
					}
		
					// Decrypt incoming packet
					if (packetType != GLJ_PT_REDIRECT)
					{
						// Redirect payloads stay as received because private_logon and
						// getSessionList read them as text.
						EncryptB.XorBuffer(packetData, 0, l);
					}
				}
				catch (Exception)
				{
					// Any exception, including one from the write, records error 967 and moves to
					// the next attempt.
					ioErr(967);
					continue;
				}
		
				success = true;
			}
			return success;
		}

		/// <summary>
		/// Accepts only a message reply of at least two bytes. errno comes from byte 0 and errmsg
		/// from byte 2 onward. It returns true even when errno is nonzero, so callers compare errno
		/// with ERRNO_NONE. For example, a reply starting 03 gives errno 3 (ERRNO_EXIST).
		/// </summary>
		protected bool processMessagePacket()
		{
			if (packetType != GLJ_PT_MESSAGE || packetData.Length < 2)
			{
				errno = ERRNO_MISC;
				errmsg = Texts.getText(2003);
				return false;
			}
			errno = packetData[0] & 0xFF;
			errmsg = GByteStringConv.byteArrayToString(packetData, 2, packetData.Length - 2);
			return true;
		}

		public void setLastError(int code, string msg)
		{
			errno = code;
			errmsg = msg;
		}

		virtual public int getLastError()
		{
			return errno;
		}

		virtual public string getLastMessage()
		{
			return errmsg;
		}

		virtual public bool isLocalPath()
		{
			return localPath;
		}

		/// <summary>
		/// Finds the first occurrence of ident and returns the text after it, up to the next comma
		/// or the end; an absent ident gives an empty string. For example, "AG=x,SI=y" with "SI="
		/// gives "y".
		/// </summary>
		private string parsePacketString(string src, string ident)
		{
			int l;
			string val, val2;
			int idx = src.IndexOf(ident);
			string @out = string.Empty;
			if (idx != -1)
			{
				l = src.IndexOf(',', idx);
				if (l != -1)
				{
					val = src.Substring(idx + ident.Length, l - (idx + ident.Length));
					@out = val;
				}
				else
				{
					val2 = src.Substring(idx + ident.Length);
					@out = val2;
				}
			}
			return @out;
		}

		/// <summary>
		/// Same lookup as parsePacketString, parsed as an integer. An absent ident or a non-integer
		/// value gives -1. For example, "US=12,VE=3" with "US=" gives 12.
		/// </summary>
		private int parsePacketInt(string src, string ident)
		{
			int l;
			string val, val2;
			int idx = src.IndexOf(ident);
			int @out = -1;
			if (idx != -1)
			{
				l = src.IndexOf(',', idx);
				if (l != -1)
				{
					val = src.Substring(idx + ident.Length, l - (idx + ident.Length));
					val2 = val;
				}
				else
				{
					val2 = src.Substring(idx + ident.Length);
				}
				val = val2;
				try
				{
					@out = int.Parse(val);
				}
				catch (FormatException)
				{
					@out = -1;
				}
			}
			return @out;
		}

		// Synchronized, as each method here that runs a transaction and reads its reply: the keep-alive thread logs on
		// again through here, on the same socket, stream and packet fields
		[MethodImpl(MethodImplOptions.Synchronized)]
		private bool private_logon(string str, bool allow_relocate)
		{
			// Sends one logon, follows at most one redirect, and parses the comma-separated reply
			// into the session id, expiry, emulation mask, read-only flag and, on the first
			// success only, the license fields.
			int idx, l;
			string val;
			byte[] packet;

			// Layout: five blank header bytes, the client version at byte 5, then str.Length bytes
			// of str.
			packet = new byte[6 + str.Length];
			packet[5] = GLJ_CLIENT_VERSION;
			Array.Copy(GByteStringConv.stringToByteArray(str), 0, packet, 6, str.Length);

			if (!transaction(GLJ_PT_LOGON, packet))
			{
				return false;
			}
			// Each logon uses its own connection, which is closed as soon as the reply is in.
			close();

			// The recursive call passes false, so a second redirect reaches processMessagePacket
			// and fails there. "host:4000" sets fromHost to "host" and Port to 4000. A bare "host"
			// leaves Port unchanged, and a bad port falls back to the mode default.
			if (packetType == GLJ_PT_REDIRECT && allow_relocate)
			{
				// Relocate
				string tmp2 = GByteStringConv.byteArrayToString(packetData, 0, packetData.Length);
				val = tmp2;
				idx = val.IndexOf(':');
				if (idx == -1)
				{
					idx = val.IndexOf(' ');
				}
				if (idx == -1)
				{
					// Default port
					glmain.fromHost = val;
				}
				else
				{
					glmain.fromHost = val.Substring(0, idx);
					try
					{
						Port = int.Parse(val.Substring(idx + 1));
					}
					catch (FormatException)
					{
						Port = ((TransportMode <= 0) ? 30842 : 30852);
					}
				}
				return private_logon(str, false);
			}

			if (!processMessagePacket())
			{
				return false;
			}
			// A nonzero first byte is a refusal. errno and errmsg already hold the server's code
			// and text.
			if (packetData[0] != 0x00)
			{
				return false;
			}
			version = packetData[1];
			if (version < GLJ_MIN_SERVER_VERSION)
			{
				errno = ERRNO_MISC;
				errmsg = Texts.getText(2009);

				return false;
			}

			// The whole payload, including its two leading bytes, is searched as comma-separated
			// KEY=value text.
			string str2 = GByteStringConv.byteArrayToString(packetData, 0, packetData.Length);

			// The value is taken from four characters past the match to the next comma. A
			// non-numeric value leaves SessionId at -1, so logon starts no keep-alive thread.
			idx = str2.IndexOf(StringTable.GetString2(62927));
			l = str2.IndexOf(',', idx);
			if (l != -1)
			{
				val = str2.Substring(idx + 4, l - (idx + 4));
			}
			else
			{
				val = str2.Substring(idx + 4);
			}
			try
			{
				SessionId = int.Parse(val);
			}
			catch (Exception)
			{
				SessionId = -1;
			}

			// Expiry in minutes. For example, 30 gives TickCount + 1,800,000 ms.
			idx = str2.IndexOf(StringTable.GetString2(62936));
			l = str2.IndexOf(',', idx);
			string val2;
			if (l != -1)
			{
				val2 = str2.Substring(idx + 4, l - (idx + 4));
			}
			else
			{
				val2 = str2.Substring(idx + 4);
			}
			val = val2;
			l = int.Parse(val);
			SessionExpiry = Environment.TickCount + l * 60 * 1000;

			// Optional hexadecimal emulation mask. If bit 0x100000 is set, the low bits 0x100FF
			// are added, so 0x100000 becomes 0x1100FF.
			idx = str2.IndexOf(StringTable.GetString2(6194));
			if (idx != -1)
			{
				l = str2.IndexOf(',', idx);
				if (l != -1)
				{
					val = str2.Substring(idx + 4, l - (idx + 4));
				}
				else
				{
					val = str2.Substring(idx + 4);
				}
				l = Convert.ToInt32(val, 16);
				if (l == int.MaxValue)
				{
					errno = ERRNO_MISC;
					errmsg = Texts.getText(2009);

					return false;
				}
				if ((l & 0x100000) != 0)
				{
					// Support for 32 bit bitmask
					l = l | 0x100FF;
				}
				glmain.setAllowedEmulations(l);
			}

			// For an admin client, read-only is set exactly when "RO=1" appears in the reply.
			if (glmain.adminMain)
			{
				bool ro = str2.IndexOf("RO=1") != -1;
				glmain.adminReadOnly = ro;
			}

			// Tests bit 30 of l. l holds the mask when one was sent and otherwise the expiry
			// minutes.
			if ((l & 0x40000000) != 0)
			{
				glmain.adminReadOnly = true;
			}

			// After the first success (for example, keep-alive logons), the release check and
			// license parsing are skipped.
			if (licAgent.Length > 0)
			{
				// We have already logged on once :)
				return true;
			}

			licRelease = parsePacketString(str2, "RL=");
			if (licRelease == null || licRelease.Length == 0)
			{
				errno = ERRNO_MISC;
				errmsg = Texts.getText(2009);

				return false;
			}

			int g1v, g1l, g1r;
			int g2v, g2l, g2r;
			bool g1a, g2a;

			// Digits are read at positions 0, 2 and 4. A lowercase letter at position 5, with the
			// third digit 0, marks an alpha. For example, "3.1.0b" gives 3, 1, 0 and alpha.
			string cur = GlinkVersion.releaseNumber;
			g1v = (int)(cur[0] - '0');
			g1l = (int)(cur[2] - '0');
			g1r = (int)(cur[4] - '0');
			g1a = ((cur.Length >= 6) && (g1r == 0) && (cur[5] >= 'a') && (cur[5] <= 'z'));

			g2v = (int)(licRelease[0] - '0');
			g2l = (int)(licRelease[2] - '0');
			// A licensed release shorter than five characters gets a third digit of 0.
			g2r = (licRelease.Length >= 5) ? (int)(licRelease[4] - '0') : 0;
			g2a = ((licRelease.Length >= 6) && (g2r == 0) && (licRelease[5] >= 'a') && (licRelease[5] <= 'z'));

			bool relOk = true;
			// When both releases are alphas, all three digits must match exactly.
			if (g1a && g2a)
			{
				if ((g1v != g2v) || (g1l != g2l) || (g1r != g2r))
				{
					relOk = false;
				}
			}
			else if (!g1a && g2a)
			{
				// For a released client against an alpha license, the client must be strictly
				// lower. With license 3.2.0a (30200), client 3.1.5 (30105) passes and client 3.2.0
				// (30200) fails.
				int q1 = g2v * 10000 + g2l * 100 + g2r;
				int q2 = g1v * 10000 + g1l * 100 + g1r;
				if (q2 >= q1) // Requires q2 > q1 if alpha
				{
					relOk = false;
				}
			}
			else
			{
				// In every other case only major and minor are compared. Client 3.2 against
				// license 3.1 (302 > 301) fails; equal values pass.
				int q1 = g2v * 100 + g2l;
				int q2 = g1v * 100 + g1l;
				if (q2 > q1)
				{
					relOk = false;
				}
			}

			if (!relOk)
			{
				errno = ERRNO_RELNUM;
				// The message shows the client release first, then the licensed one.
				errmsg = Texts.getText(2060) + "\n\n" + cur + " < " + licRelease;
				return false;
			}

			// AG= is tried first, then CO=. If neither is present, logon succeeds with the other
			// license fields left at their defaults.
			licAgent = parsePacketString(str2, "AG=");
			if (licAgent.Length == 0)
			{
				// Try for old name too
				licAgent = parsePacketString(str2, "CO=");
				if (licAgent.Length == 0)
				{
					// OK, so we must have an old server
					return true;
				}
			}
			licSite = parsePacketString(str2, "SI=");
			licPlatform = parsePacketString(str2, "PL=");
			licProduct = parsePacketString(str2, "PR=");
			licExpiry = parsePacketString(str2, "EX=");
			licLimit = parsePacketInt(str2, "US=");
			licVersion = parsePacketInt(str2, "VE=");
			licSiteLimit = parsePacketInt(str2, "SU=");
			licCustomer = parsePacketInt(str2, "CU=");
			licRefnum = parsePacketInt(str2, "RE=");

			return true;
		}

		/// <summary>
		/// Builds the logon string from a table value plus UM= (the local user name, when it can be
		/// read), AD=1 for admin and LM=1 for local mode. Resetting SessionId first makes the
		/// request carry 0xFFFF. The keep-alive thread starts only when the reply gave a numeric
		/// session id.
		/// </summary>
		virtual public bool logon(string myId)
		{
			SessionId = -1;

			string str = StringTable.GetString2(63095);
			try
			{
				// Get local user name
				string un = Environment.UserName;
				str = str + ",UM=" + un;
			}
			catch (Exception)
			{
			}
			if (glmain.adminMain)
			{
				str += ",AD=1";
			}
			if (localMode)
			{
				str += ",LM=1";
			}

			if (!private_logon(str, true))
			{
				return false;
			}
			if (SessionId != -1)
			{
				ThreadStart job = new ThreadStart(verifyConnection);
				keepAliveThread = new Thread(job);
				keepAliveThread.Start();
			}
			return true;
		}

		/// <summary>
		/// Stops the keep-alive thread, closes any config session through configHandler, then sends
		/// a logoff whose outcome is ignored. Setting SessionId to -1 also ends a verifyConnection
		/// loop.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public void logoff()
		{
			byte[] byteBuffer;

			if (keepAliveThread != null)
			{
				keepAliveThread.Abort();
				keepAliveThread = null;
			}

			if (localMode)
			{
				byteBuffer = new byte[9];
				Array.Copy(GByteStringConv.stringToByteArray("test"), 0, byteBuffer, 5, 4);
			}
			else
			{
				byteBuffer = new byte[5];
			}

			configHandler.closeConfigSession();
			transaction(GLJ_PT_LOGOFF, byteBuffer);

			SessionId = -1;

			close();
		}

		/// <summary>
		/// Returns the raw reply payload. It returns null on transport failure or a message reply,
		/// with the error then available through getLastError and getLastMessage.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public byte[] fileRead(string path)
		{
			glmain.statusMessage(Texts.getText(2010) + StringTable.GetString2(2013) + path + StringTable.GetString2(39359) + Texts.getText(2012));
			byte[] b1 = new byte[OUT_HEADER_SIZE + path.Length];
			byte[] b2 = GByteStringConv.stringToByteArray(path);
			Array.Copy(b2, 0, b1, OUT_HEADER_SIZE, path.Length);
			if (!transaction(GLJ_PT_FILEREAD, b1))
			{
				return null;
			}
			close();
			if (packetType == GLJ_PT_MESSAGE)
			{
				processMessagePacket();
				return null;
			}

			return packetData;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public bool fileWrite(string path, byte[] buffer, int len, int type)
		{
			// For example, a 10-character path and len 65511 gives 65534, which selects the large
			// form.
			bool useLargeSize = len + path.Length + 13 >= 65534;

			glmain.statusMessage(Texts.getText(2011) + StringTable.GetString2(2013) + path + StringTable.GetString2(39359) + Texts.getText(2013));
			// Five header bytes, the mode byte, the path, a zero terminator and the data. The
			// large form adds four bytes for the total.
			int bufLen = 6 + path.Length + 1 + len;
			if (useLargeSize)
			{
				bufLen += 4;
			}
			byte[] bp = new byte[bufLen];

			int idx = 5;
			if (useLargeSize)
			{
				idx = idx + 4;
			}

			// file write type
			bp[idx] = (byte)type;

			byte[] b2 = GByteStringConv.stringToByteArray(path);
			Array.Copy(b2, 0, bp, idx + 1, path.Length);
			bp[idx + 1 + path.Length] = (byte)0x00;

			// Copy from buffer
			Array.Copy(buffer, 0, bp, idx + 2 + path.Length, len);

			if (useLargeSize)
			{
				// The total counts the mode byte, path, terminator and data.
				int total = 2 + path.Length + len;

				bp[5] = (byte)(total >> 24);
				bp[6] = (byte)((total & 0xFF0000) >> 16);
				bp[7] = (byte)((total & 0x00FF00) >> 8);
				bp[8] = (byte)(total & 0x0000FF);
			}

			byte transType = useLargeSize ? GLJ_PT_LARGEFILE : GLJ_PT_FILEWRITE;
			if (!transaction(transType, bp))
			{
				return false;
			}
			close();

			if (!processMessagePacket())
			{
				return false;
			}
			return errno == ERRNO_NONE;
		}

		/// <summary>
		/// Sends both paths in one payload, separated by a zero byte.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public bool fileCopy(string fromPath, string toPath)
		{
			string str = fromPath + "\u0000" + toPath;
			byte[] b1 = new byte[OUT_HEADER_SIZE + str.Length];
			Array.Copy(GByteStringConv.stringToByteArray(str), 0, b1, OUT_HEADER_SIZE, str.Length);
			if (!transaction(GLJ_PT_FILECOPY, b1))
			{
				return false;
			}
			close();
			if (!processMessagePacket())
			{
				return false;
			}
			return errno == ERRNO_NONE;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public bool fileDelete(string path)
		{
			byte[] b1 = new byte[OUT_HEADER_SIZE + path.Length];
			byte[] b2 = GByteStringConv.stringToByteArray(path);
			Array.Copy(b2, 0, b1, OUT_HEADER_SIZE, path.Length);
			if (!transaction(GLJ_PT_FILEDELETE, b1))
			{
				return false;
			}
			close();
			if (!processMessagePacket())
			{
				return false;
			}
			return errno == ERRNO_NONE;
		}

		/// <summary>
		/// Sends the FILECATALOG_ type byte, then the path. It returns the raw listing, or null on
		/// failure or a message reply.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public byte[] fileCatalog(string path, int type)
		{
			byte[] b1 = new byte[6 + path.Length];
			b1[5] = (byte)type;
			byte[] b2 = GByteStringConv.stringToByteArray(path);
			Array.Copy(b2, 0, b1, 6, path.Length);
			if (!transaction(GLJ_PT_FILECATALOG, b1))
			{
				return null;
			}
			close();
			if (packetType == GLJ_PT_MESSAGE)
			{
				processMessagePacket();
				return null;
			}
			return packetData;
		}

		/// <summary>
		/// Payload: the privileged-port flag, the port as 16 bits big-endian, then the host. On
		/// success the socket is not closed and is handed to the caller. On refusal it is closed.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public GSocket proxyConnect(string host, int port, bool localPrivPort)
		{
			byte[] b1 = new byte[8 + host.Length];

			b1[5] = (byte)(localPrivPort ? 0x01 : 0x00);
			b1[6] = (byte)(port >> 8);
			b1[7] = (byte)(port & 0xFF);
			byte[] b2 = GByteStringConv.stringToByteArray(host);
			Array.Copy(b2, 0, b1, 8, host.Length);

			if (!transaction(GLJ_PT_PROXYCONNECT, b1))
			{
				return null;
			}
			if (!processMessagePacket() || (packetData[0] != 0x00))
			{
				close();
				return null;
			}
			return sock;
		}

		/// <summary>
		/// Returns the reply payload as text, or null on failure or a message reply.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public string fileDebugPath()
		{
			byte[] b = new byte[5];
			if (!transaction(GLJ_PT_FILEDEBUGPATH, b))
			{
				return null;
			}

			if (packetType == GLJ_PT_MESSAGE)
			{
				processMessagePacket();
				return null;
			}
			return GByteStringConv.byteArrayToString(packetData, 0, packetData.Length);
		}

		/// <summary>
		/// The reply holds a 16-bit big-endian number; for example, 01 02 gives 258. It returns -1
		/// on failure or a message reply.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public int jobnoLPD()
		{
			byte[] b = new byte[5];
			if (!transaction(GLJ_PT_LPDID, b))
			{
				return -1;
			}

			if (packetType == GLJ_PT_MESSAGE)
			{
				processMessagePacket();
				return -1;
			}

			return ((int)(packetData[0] & 0xFF) << 8) + (packetData[1] & 0xFF);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public User openConfigSession(string userName, string password)
		{
			string[] strs = new string[3];

			byte[] b1 = new byte[5 + userName.Length + password.Length + 2];

			// Reuse the current config session for the same credentials
			if (config_active)
			{
				if (userName.Equals(this.userName))
				{
					if (password.Equals(this.password))
					{
						return user;
					}
				}
			}
			this.userName = userName;
			this.password = password;

			// Cleared before the request so that any failure leaves the session inactive.
			config_active = false;

			b1[5 + userName.Length] = (byte)0x00;
			b1[5 + userName.Length + password.Length + 1] = (byte)0x00;
			Array.Copy(GByteStringConv.stringToByteArray(userName), 0, b1, OUT_HEADER_SIZE, userName.Length);
			Array.Copy(GByteStringConv.stringToByteArray(password), 0, b1, OUT_HEADER_SIZE + userName.Length + 1, password.Length);

			if (!transaction(GLJ_PT_OPENSESSION, b1))
			{
				return null;
			}
			// A zero first byte is a refusal. The user becomes null and the connection is closed.
			if (packetData[0] == 0)
			{
				user = null;
				close();
			}
			else
			{
				int start, strno;
				start = 0;
				strno = 0;
				config_active = true;
				// Splits the payload at zero bytes into user name, group1 and group2. For example,
				// "bob\0g1\0\0" gives "bob", "g1" and "", so group2 stays null. Any tail without a
				// terminator is dropped.
				for (int i = 0; i < packetData.Length; i++)
				{
					if (packetData[i] == 0)
					{
						strs[strno++] = GByteStringConv.byteArrayToString(packetData, start, i - start);
						start = i + 1;
					}
				}
				user = null;
				group1 = group2 = null;

				user = new User((UserDatabase)null, strs[0]);
				if (strs[1] != null)
				{
					if (strs[1].Length > 0)
					{
						group1 = new Group(strs[1]);
					}
				}
				if (strs[2] != null)
				{
					if (strs[2].Length > 0)
					{
						group2 = new Group(strs[2]);
					}
				}

				configSock = sock;
				configSockIn = sockIn;
				configSockOut = sockOut;
			}
			return user;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public byte[] profileList(int type, bool personal)
		{
			byte[] b1 = new byte[7];

			if (!config_active)
			{
				user = openConfigSession(userName, password);
			}
			if (!config_active)
			{
				return null;
			}

			// Insert type
			b1[5] = (byte)type;

			b1[6] = personal ? (byte)1 : (byte)0;

			if (!transaction(GLJ_PT_PROFILELIST, b1, true))
			{
				close();
				config_active = false;
				return null;
			}
			if (packetType == GLJ_PT_MESSAGE)
			{
				processMessagePacket();
				return null;
			}
			return packetData;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public byte[] profile(int type, string name, bool personalize)
		{
			if (type == -1 || name == null)
			{
				return null;
			}

			byte[] b1 = new byte[5 + name.Length + 3];

			if (!config_active)
			{
				user = openConfigSession(userName, password);
			}
			if (!config_active)
			{
				return null;
			}

			// Insert type
			int idx = 5;
			b1[idx++] = (byte)type;

			// Insert personalize flag
			b1[idx++] = personalize ? (byte)1 : (byte)0;

			// Insert name
			byte[] b2 = GByteStringConv.stringToByteArray(name);
			Array.Copy(b2, 0, b1, idx, name.Length);
			idx = idx + name.Length;
			b1[idx] = 0;
			idx++;

			if (!transaction(GLJ_PT_PROFILE, b1, true))
			{
				close();
				config_active = false;
				return null;
			}
			if (packetType == GLJ_PT_MESSAGE)
			{
				processMessagePacket();
				return null;
			}
			return packetData;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public byte[] profiles(int type, bool personalize)
		{
			if (type == -1)
			{
				return null;
			}

			byte[] b1 = new byte[7];

			if (!config_active)
			{
				user = openConfigSession(userName, password);
			}
			if (!config_active)
			{
				return null;
			}

			// Insert type
			int idx = 5;
			b1[idx++] = (byte)type;

			// Insert personalize flag
			b1[idx++] = personalize ? (byte)1 : (byte)0;

			if (!transaction(GLJ_PT_PROFILES, b1, true))
			{
				close();
				config_active = false;
				return null;
			}
			if (packetType == GLJ_PT_MESSAGE)
			{
				processMessagePacket();
				return null;
			}
			return packetData;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public void writeProfile(int type, string name, string data, bool personalize)
		{
			if (type == -1 || name == null)
			{
				return;
			}

			byte[] b1 = new byte[5 + name.Length + data.Length + 4];

			if (!config_active)
			{
				user = openConfigSession(userName, password);
			}
			if (!config_active)
			{
				return;
			}

			// Insert type
			int idx = 5;
			b1[idx++] = (byte)type;

			// Insert personalize flag
			b1[idx++] = personalize ? (byte)1 : (byte)0;

			// Insert name
			Array.Copy(GByteStringConv.stringToByteArray(name), 0, b1, idx, name.Length);
			idx = idx + name.Length;
			b1[idx++] = 0;

			// Copy data
			Array.Copy(GByteStringConv.stringToByteArray(data), 0, b1, idx, data.Length);
			idx = idx + data.Length;
			b1[idx++] = 0;

			if (!transaction(GLJ_PT_WRITEPROFILE, b1, true))
			{
				close();
				config_active = false;
				return;
			}
			if (packetType == GLJ_PT_MESSAGE)
			{
				processMessagePacket();
				return;
			}
			return;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public void deleteProfile(int type, string name, bool personalize)
		{
			if (type == -1 || name == null)
			{
				return;
			}

			byte[] b1 = new byte[5 + name.Length + 3];

			if (!config_active)
			{
				user = openConfigSession(userName, password);
			}
			if (!config_active)
			{
				return;
			}

			// Insert type
			int idx = 5;
			b1[idx++] = (byte)type;

			// Insert personalize flag
			b1[idx++] = personalize ? (byte)1 : (byte)0;

			// Insert name
			byte[] b2 = GByteStringConv.stringToByteArray(name);
			Array.Copy(b2, 0, b1, idx, name.Length);
			idx = idx + name.Length;
			b1[idx++] = 0;

			if (!transaction(GLJ_PT_DELETEPROFILE, b1, true))
			{
				close();
				config_active = false;
				return;
			}
			if (packetType == GLJ_PT_MESSAGE)
			{
				processMessagePacket();
				return;
			}
			return;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public void writeProfiles(int type, byte[] data, bool personalize)
		{
			if (type == -1)
			{
				return;
			}

			byte[] b1 = new byte[5 + data.Length + 3];

			if (!config_active)
			{
				user = openConfigSession(userName, password);
			}
			if (!config_active)
			{
				return;
			}

			// Insert type
			int idx = 5;
			b1[idx++] = (byte)type;

			// Insert personalize flag
			b1[idx++] = personalize ? (byte)1 : (byte)0;

			// Copy data
			Array.Copy(data, 0, b1, idx, data.Length);
			idx = idx + data.Length;
			b1[idx++] = 0;

			if (!transaction(GLJ_PT_WRITEPROFILES, b1, true))
			{
				close();
				config_active = false;
				return;
			}
			if (packetType == GLJ_PT_MESSAGE)
			{
				processMessagePacket();
				return;
			}
			return;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public void closeConfigSession()
		{
			byte[] b1 = new byte[5];

			if (!config_active)
			{
				return;
			}

			transaction(GLJ_PT_CLOSESESSION, b1, true);
			if (packetType == GLJ_PT_MESSAGE)
			{
				processMessagePacket();
			}
			config_active = false;
			close();

			return;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		virtual public void reloadDatabases()
		{
			byte[] b1 = new byte[5];

			transaction(GLJ_PT_RELOADPROFILES, b1, false);
			if (packetType == GLJ_PT_MESSAGE)
			{
				processMessagePacket();
			}
			return;
		}

		/// <summary>
		/// A personal path is prefix + user name + newline + path. Otherwise it is a different
		/// prefix + path.
		/// </summary>
		virtual public object getConfigPath(string path, User personal)
		{
			if (personal != null)
			{
				return StringTable.GetString2(63192) + personal.getName() + "\n" + path;
			}
			else
			{
				return StringTable.GetString2(63237) + path;
			}
		}

		/// <summary>
		/// Static, so it can run before any Server exists. Return codes: 0 for success, 1 for
		/// missing credentials or a matching refusal text, 2 for a bad length, 3 when no socket
		/// could be opened, 4 for another message, 5 when all attempts failed, 9 for null
		/// arguments, and 10 when a redirected host cannot be opened.
		/// </summary>
		public static int getSessionList(ArrayList rv, Hashtable _params)
		{
			return getSessionList(rv, _params, null, -1);
		}

		/// <summary>
		/// fakeHost and fakePort are set only when following a redirect. They replace the host and
		/// port parameters.
		/// </summary>
		private static int getSessionList(ArrayList rv, Hashtable _params, string fakeHost, int fakePort)
		{
			if (rv == null || _params == null)
			{
				return 9;
			}

			string tmp;
			tmp = fakeHost ?? (string)_params[StringTable.GetString2(37501)];
			string host = tmp;
			if (host == null || host.Length == 0)
			{
				host = StringTable.GetString2(33546);
			}

			string user = (string)_params[StringTable.GetString2(37948)];
			string pass = (string)_params[StringTable.GetString2(37967)];

			if (user == null || user.Length == 0 || pass == null || pass.Length == 0)
			{
				// Wrongly/missing initialized parameters
				return 1;
			}

			// Local mode?
			if (host.ToLower().Equals(StringTable.GetString2(13004)))
			{
				// A host equal to a fixed table value is answered by LocalServer without any
				// connection.
				return LocalServer.getSessionList(rv, user, pass);
			}

			// Same mapping as the constructor's TransportMode, used here for the port default and
			// GSocket.doGet.
			string tmp2 = (string)_params["configmode"];
			int config = 0;
			if (tmp2 != null)
			{
				if (tmp2.Equals("v1"))
				{
					config = 1;
				}
				else if (tmp2.Equals("local"))
				{
					config = 2;
				}
			}

			// Socket connection
			GSocket sock = null;
			Stream sockIn = null;
			Stream sockOut = null;

			int port;
			if (fakePort != -1)
			{
				port = fakePort;
			}
			else
			{
				tmp2 = (string)_params["port"];
				if (tmp2 == null)
				{
					port = (config <= 0) ? 30842 : 30852;
				}
				else
				{
					try
					{
						port = int.Parse(tmp2);
					}
					catch (FormatException)
					{
						port = (config <= 0) ? 30842 : 30852;
					}
				}
			}
			int type = GLJ_PT_LOGON;
			byte[] p = null;

			string enc_pass = Crypt.encrypt(pass);

			// The packet is built by hand, not through transaction: length (2), type, zero session
			// (2), check bytes (2), version, user, a zero byte, the processed password, a zero
			// byte. For example, a 3-character user and an 8-character password string give 21
			// bytes with a length field of 19.
			int tmpcount = 10 + user.Length + enc_pass.Length;
			byte[] packet = new byte[tmpcount];
			packet[0] = (byte)(((tmpcount - 2) >> 8) & 0xFF);
			packet[1] = (byte)((tmpcount - 2) & 0xFF);
			packet[2] = GLJ_PT_CONFIGLIST;

			packet[3] = (byte)0;
			packet[4] = (byte)0;
			packet[5] = infoCheck[0];
			packet[6] = infoCheck[1];
			packet[7] = GLJ_CLIENT_VERSION;
			Array.Copy(GByteStringConv.stringToByteArray(user), 0, packet, 8, user.Length);
			packet[8 + user.Length] = (byte)0;

			Array.Copy(GByteStringConv.stringToByteArray(enc_pass), 0, packet, 9 + user.Length, enc_pass.Length);
			packet[tmpcount - 1] = (byte)0;

			// The transform starts after the check bytes, as in transaction.
			EncryptB.XorBuffer(packet, 7, tmpcount - 7);

			int a = 0;
			bool success = false;
			// Up to three attempts, each on a new socket. Read failures and exceptions move to the
			// next attempt.
			while (a < 3 && !success)
			{
				a++;

				sock = GSocket.doGet(config > 0);

				if (sock == null)
				{
					return 3;
				}
				sock.open(null, host, port);
				sockIn = sock.getInputStream();
				sockOut = sock.getOutputStream();

				if (!sock.isOpen())
				{
					// Code 10 marks a failure to open the host named in a redirect.
					return (fakePort == -1) ? 3 : 10;
				}

				try
				{
					// Write to socket
					sockOut.Write(packet, 0, packet.Length);

					// Fetch incoming data
					byte[] h = new byte[3];
					int rl = 0;
					int rl2 = 0;
					while (rl2 < 3)
					{
						rl = sockIn.Read(h, rl2, (3 - rl2));
						if (rl <= 0)
						{
							break;
						}
						rl2 += rl;
					}
					if (rl <= 0)
					{
						continue;
					}

					// Get packet length
					int len = (int)(h[0] & 0xFF) << 8;
					len += h[1] & 0xFF;
					// The length includes the type byte.
					len--;
					if (len < 0)
					{
						return 2;
					}

					// Get packet type
					type = h[2];

					// Allocate packet
					p = new byte[len];

					// Read packet (blockwise)
					int idx2 = 0;
					while (idx2 < len)
					{
						rl = sockIn.Read(p, idx2, len - idx2);
						if (rl <= 0)
						{
							break;
						}
						idx2 = idx2 + rl;
					}
					if (rl <= 0)
					{
						continue;
					}

					// Redirect?
					if (type == GLJ_PT_REDIRECT)
					{
						// Close current connection
						try
						{
							// A redirect closes this connection and restarts the whole exchange on
							// the new host. Text without ':' or ' ' is taken entirely as the host,
							// and the port stays unchanged.
							sockIn.Close();
							sockOut.Close();
							sock.close();
						}
						catch (IOException)
						{
							// No code
						}

						string str2 = GByteStringConv.byteArrayToString(p, 0, p.Length);
						int idx = str2.IndexOf(':');
						if (idx == -1)
						{
							idx = str2.IndexOf(' ');
						}
						if (idx != -1)
						{
							string val = str2.Substring(idx + 1);
							// Retrieve new port from Message
							try
							{
								port = int.Parse(val);
							}
							catch (FormatException)
							{
								port = ((config <= 0) ? 30842 : 30852);
							}
							// Refetch host
							str2 = str2.Substring(0, idx);
						}
						return getSessionList(rv, _params, str2, port);
					}

					// Decrypt incoming packet
					EncryptB.XorBuffer(p, 0, len);
				}
				catch (Exception)
				{
					continue;
				}
				success = true;
			}
			if (success)
			{
				int start = 0;
				// A data reply is split into zero-terminated strings appended to rv. A tail
				// without a terminator is dropped. Other reply types fall through and count as
				// success.
				switch (type)
				{
					case GLJ_PT_DATA:
						// Data retrieved, fetch sessions
						for (int i = 0; i < p.Length; i++)
						{
							if (p[i] == 0)
							{
								rv.Add(GByteStringConv.byteArrayToString(p, start, i - start));
								start = i + 1;
							}
						}
						break;
					case GLJ_PT_MESSAGE:
						string message = GByteStringConv.byteArrayToString(p);
						if (message.IndexOf(StringTable.GetString2(63297)) > -1)
						{
							return 1;
						}
						return 4;
				}
			}

			// Close socket
			try
			{
				if (sockIn != null)
				{
					sockIn.Close();
				}
				if (sockOut != null)
				{
					sockOut.Close();
				}
				if (sock != null)
				{
					sock.close();
				}
			}
			catch (IOException)
			{
				// No code
			}
			// Reaching this point without success means all three attempts failed.
			return success ? 0 : 5;
		}

		/// <summary>
		/// The keep-alive logon adds ",LM=1" when this returns true.
		/// </summary>
		private bool check_allowLargePort()
		{
			return localMode;
		}

		/// <summary>
		/// Runs on keepAliveThread. It sleeps until one minute before the session expires, then
		/// logs on again without following redirects; each success sets a new SessionExpiry. Failed
		/// attempts repeat every 10 seconds until the expiry passes, after which glmain.terminate
		/// is called with the last error text.
		/// </summary>
		private void verifyConnection()
		{
			int time_left;
			bool success;
			string str = glmain.adminMain ? "AD=1" : string.Empty;
			if (check_allowLargePort())
			{
				str += ",LM=1";
			}

			while (SessionId != -1)
			{
				// Delta time between systems can differ with maximum one minute when terminal server is connected
				time_left = SessionExpiry - Environment.TickCount - 60 * 1000;
				// For example, with 30 minutes remaining the thread sleeps about 29 minutes. If
				// less than a minute remains, it logs on at once.
				if (time_left > 0)
				{
					try
					{
						Thread.Sleep(time_left);
					}
					catch (ThreadInterruptedException)
					{
					}
				}

				while (!(success = private_logon(str, false)))
				{
					// Check if the connection has expired
					if (Environment.TickCount >= SessionExpiry)
					{
						break;
					}

					// Next try after 10 seconds
					try
					{
						Thread.Sleep(10000);
					}
					catch (ThreadInterruptedException)
					{
					}
				}

				// No access anymore?
				if (!success)
				{
					glmain.terminate(getLastMessage(), true);
				}
			}
		}
	}
}
