// Stands in for the Glink Pro server (the GLJ protocol that no.gallavo.glink.Server speaks): serves a folder on 127.0.0.1; its licence logon always refuses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ProServer
{
	public sealed class GlinkProServer : IDisposable
	{
		const byte LOGON = 0, FILEREAD = 1, FILEWRITE = 2, FILECOPY = 3, FILEDELETE = 4, FILECATALOG = 5, PROXYCONNECT = 6,
			FILEDEBUGPATH = 7, LPDID = 8, LOGOFF = 9, OPENSESSION = 10, PROFILELIST = 11, PROFILE = 12, CLOSESESSION = 13,
			WRITEPROFILE = 14, WRITEPROFILES = 15, PROFILES = 16, DELETEPROFILE = 17, RELOADPROFILES = 18, CONFIGLIST = 19,
			LARGEFILE = 20, MESSAGE = 100, DATA = 101;
		// the frame scrambling the client applies (no.gallavo.glink.utils.EncryptB)
		static readonly byte[] key = { 0x17, 0x0B, 0x1D, 0x05, 0x13, 0x0E, 0x1A, 0x09 };
		// profile type index -> file (Profile.getFileName)
		static readonly string[] files = { "Sessions", "Emulation", "Keyboard", "Screen", "Print", "ToolBar", "Configuration" };
		static readonly Encoding latin1 = Encoding.Latin1;

		readonly string root;
		readonly TcpListener listener;
		int jobNo;
		/// <summary>What came in, one line a request (type and first text), for tests and tries.</summary>
		public readonly List<string> Log = new List<string>();

		/// <summary>Serves folder (config/Logons, config/Groups, config/&lt;profile files&gt;, config/users/&lt;user&gt;/…) on 127.0.0.1:port (0: a free one).</summary>
		public GlinkProServer(string folder, int port = 0)
		{
			root = Path.GetFullPath(folder);
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						TcpClient c = listener.AcceptTcpClient();
						new Thread(() => serve(c)) { IsBackground = true }.Start();
					}
				}
				catch (Exception)
				{
				}
			}) { IsBackground = true }.Start();
		}

		public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

		public void Dispose()
		{
			listener.Stop();
		}

		static void xor(byte[] b, int off, int len)
		{
			for (int i = 0; i < len; i++)
				b[off + i] ^= key[i % key.Length];
		}

		static bool readFully(Stream s, byte[] b, int off, int len)
		{
			while (len > 0)
			{
				int n = s.Read(b, off, len);
				if (n <= 0)
					return false;
				off += n;
				len -= n;
			}
			return true;
		}

		static void reply(Stream s, byte type, byte[] data)
		{
			byte[] d = (byte[])data.Clone();
			xor(d, 0, d.Length);
			byte[] h = d.Length + 1 > 0xFFFF ? new byte[] { 0, 0, LARGEFILE, (byte)(d.Length >> 24), (byte)(d.Length >> 16), (byte)(d.Length >> 8), (byte)d.Length }
				: new byte[] { (byte)((d.Length + 1) >> 8), (byte)(d.Length + 1), type };
			s.Write(h, 0, h.Length);
			s.Write(d, 0, d.Length);
		}

		static void message(Stream s, int errno, string text)
		{
			byte[] t = latin1.GetBytes(text);
			byte[] m = new byte[2 + t.Length];
			m[0] = (byte)errno;
			Array.Copy(t, 0, m, 2, t.Length);
			reply(s, MESSAGE, m);
		}

		// NUL-separated strings of a packet from offset
		static string[] strings(byte[] d, int off)
		{
			return latin1.GetString(d, off, d.Length - off).Split('\0');
		}

		// a client path (personal ones are "config/users/<user>\n<file>") inside the folder, or null
		string local(string path)
		{
			string full = Path.GetFullPath(Path.Combine(root, path.Replace('\n', '/')));
			return full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? full : null;
		}

		string profileFile(int type, string user)
		{
			string name = files[Math.Min(Math.Max(type, 0), 6)];
			return local(user == null ? "config/" + name : "config/users/" + user + "/" + name);
		}

		static string read(string f)
		{
			return f != null && File.Exists(f) ? latin1.GetString(File.ReadAllBytes(f)) : null;
		}

		// start and end of section [name] in text, or start -1
		static int section(string text, string name, out int end)
		{
			Match m = Regex.Match(text, "^\\[" + Regex.Escape(name) + "\\]\\r?$", RegexOptions.Multiline);
			end = -1;
			if (!m.Success)
				return -1;
			int e = text.IndexOf("\n[", m.Index + m.Length, StringComparison.Ordinal);
			end = e < 0 ? text.Length : e + 1;
			return m.Index;
		}

		// the logon record (no:name:password:group1:group2:...) of user, or null
		string[] account(string user)
		{
			foreach (string line in (read(local("config/Logons")) ?? "").Split('\n'))
			{
				string[] f = line.TrimEnd('\r').Split(':');
				if (f.Length >= 7 && f[1] == user)
					return f;
			}
			return null;
		}

		// User.checkPassword: the stored and the given (both Crypt form) agree after their first char; "*" takes an empty one
		static bool passwordOk(string[] acc, string pw)
		{
			if (acc[2] == "*" && pw.Length == 0)
				return true;
			return acc[2].Length > 0 && pw.Length > 0 && acc[2].Substring(1) == pw.Substring(1);
		}

		string groupLine(string id)
		{
			foreach (string line in (read(local("config/Groups")) ?? "").Split('\n'))
			{
				if (id != "0" && line.TrimEnd('\r').Split(':')[0] == id)
					return line.TrimEnd('\r');
			}
			return string.Empty;
		}

		// section names of text, without those whose user=/group= lines name another user or group
		static void names(string text, string[] acc, List<string> into)
		{
			string sect = null;
			string user = "0", group = "0";
			foreach (string raw in ((text ?? "") + "\n[").Split('\n'))
			{
				string line = raw.TrimEnd('\r');
				if (line.StartsWith("["))
				{
					if (sect != null && (acc == null || ((user == "0" || user == acc[0]) && (group == "0" || group == acc[3] || group == acc[4]))) && !into.Contains(sect))
						into.Add(sect);
					sect = line.Length > 1 ? line.Substring(1, line.Length - 2) : null;
					user = group = "0";
				}
				else if (line.StartsWith("user="))
					user = line.Substring(5).Trim();
				else if (line.StartsWith("group="))
					group = line.Substring(6).Trim();
			}
		}

		static byte[] nulList(List<string> list)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string s in list)
				sb.Append(s).Append('\0');
			return latin1.GetBytes(sb.ToString());
		}

		bool write(string f, byte[] data, int off, int len, int mode)
		{
			if (f == null || (mode == 0 && File.Exists(f)))
				return false;
			Directory.CreateDirectory(Path.GetDirectoryName(f));
			using (FileStream fs = new FileStream(f, mode == 2 ? FileMode.Append : FileMode.Create, FileAccess.Write))
				fs.Write(data, off, len);
			return true;
		}

		void serve(TcpClient client)
		{
			string[] acc = null; // the user of an open configuration session
			try
			{
				using (client)
				{
					Stream s = client.GetStream();
					byte[] h = new byte[7];
					while (readFully(s, h, 0, 7))
					{
						byte type = h[2];
						byte[] d;
						if (type == LARGEFILE)
						{
							byte[] l = new byte[4];
							if (!readFully(s, l, 0, 4))
								return;
							d = new byte[(l[0] << 24) + (l[1] << 16) + (l[2] << 8) + l[3]];
							type = FILEWRITE;
						}
						else
							d = new byte[Math.Max(0, (h[0] << 8) + h[1] - 5)];
						if (!readFully(s, d, 0, d.Length))
							return;
						xor(d, 0, d.Length);
						if (handle(s, type, d, ref acc))
							return;
					}
				}
			}
			catch (Exception)
			{
			}
		}

		// answers one request; true when the connection has been handed on or is done
		bool handle(Stream s, byte type, byte[] d, ref string[] acc)
		{
			string[] str;
			string f;
			lock (Log)
			{
				int o = type == LOGON || type == CONFIGLIST || type == FILECATALOG || type == FILEWRITE ? 1 : type >= PROFILELIST && type != CLOSESESSION && type < RELOADPROFILES ? 2 : 0;
				Log.Add(type + " " + (d.Length > o ? latin1.GetString(d, o, d.Length - o).Split('\0')[0] : string.Empty));
			}
			switch (type)
			{
				case LOGON:
					message(s, 74, "No Glink Pro licence here");
					return false;
				case FILEREAD:
					byte[] b = (f = local(latin1.GetString(d))) != null && File.Exists(f) ? File.ReadAllBytes(f) : null;
					if (b == null)
						message(s, 2, "No such file");
					else
						reply(s, DATA, b);
					return false;
				case FILEWRITE:
					int z = Array.IndexOf(d, (byte)0, 1);
					bool ok = z > 0 && write(local(latin1.GetString(d, 1, z - 1)), d, z + 1, d.Length - z - 1, d[0]);
					message(s, ok ? 0 : 3, ok ? string.Empty : "Not written");
					return false;
				case FILECOPY:
					str = strings(d, 0);
					string from = local(str[0]);
					ok = from != null && File.Exists(from) && str.Length > 1 && local(str[1]) != null;
					if (ok)
					{
						b = File.ReadAllBytes(from);
						write(local(str[1]), b, 0, b.Length, 1);
					}
					message(s, ok ? 0 : 2, ok ? string.Empty : "Not copied");
					return false;
				case FILEDELETE:
					ok = (f = local(latin1.GetString(d))) != null && File.Exists(f);
					if (ok)
						File.Delete(f);
					message(s, ok ? 0 : 2, ok ? string.Empty : "No such file");
					return false;
				case FILECATALOG:
					f = local(latin1.GetString(d, 1, d.Length - 1).TrimEnd('*'));
					List<string> list = new List<string>();
					if (f != null && Directory.Exists(f))
					{
						foreach (string e in Directory.GetFileSystemEntries(f))
						{
							if (d[0] == 0 || (d[0] == 1) == Directory.Exists(e))
								list.Add(Path.GetFileName(e));
						}
					}
					reply(s, DATA, nulList(list));
					return false;
				case PROXYCONNECT:
					TcpClient to = new TcpClient();
					try
					{
						to.Connect(latin1.GetString(d, 3, d.Length - 3), (d[1] << 8) + d[2]);
					}
					catch (Exception)
					{
						message(s, 5, "Connection refused");
						return false;
					}
					message(s, 0, string.Empty);
					Stream t = to.GetStream();
					new Thread(() => { try { t.CopyTo(s); } catch (Exception) { } s.Close(); }) { IsBackground = true }.Start();
					try
					{
						s.CopyTo(t);
					}
					catch (Exception)
					{
					}
					to.Close();
					return true;
				case FILEDEBUGPATH:
					reply(s, DATA, latin1.GetBytes("glink.debug"));
					return false;
				case LPDID:
					int n = Interlocked.Increment(ref jobNo) % 1000;
					reply(s, DATA, new byte[] { (byte)(n >> 8), (byte)n });
					return false;
				case OPENSESSION:
				case CONFIGLIST:
					str = strings(d, type == CONFIGLIST ? 1 : 0);
					string[] a = account(str[0]);
					if (a == null || str.Length < 2 || !passwordOk(a, str[1]))
					{
						if (type == CONFIGLIST)
							message(s, 1, "Invalid password");
						else
							reply(s, MESSAGE, new byte[2]);
						return false;
					}
					if (type == CONFIGLIST)
					{
						List<string> sessions = new List<string>();
						names(read(profileFile(0, null)), a, sessions);
						reply(s, DATA, nulList(sessions));
						return false;
					}
					acc = a;
					reply(s, DATA, latin1.GetBytes(string.Join(":", a) + "\0" + groupLine(a[3]) + "\0" + groupLine(a[4]) + "\0"));
					return false;
				case CLOSESESSION:
					message(s, 0, string.Empty);
					return true;
				case LOGOFF:
				case RELOADPROFILES:
					message(s, 0, string.Empty);
					return false;
			}
			// profile requests: [type][personal]... inside an open configuration session
			if (acc == null || d.Length < 2)
			{
				message(s, 1, "No configuration session");
				return false;
			}
			f = profileFile(d[0], d[1] != 0 ? acc[1] : null);
			str = strings(d, 2);
			string text = read(f);
			int start, end = 0;
			switch (type)
			{
				case PROFILELIST:
					List<string> list = new List<string>();
					names(read(profileFile(d[0], null)), acc, list);
					if (d[1] != 0)
						names(text, null, list);
					reply(s, DATA, nulList(list));
					break;
				case PROFILE:
					// the section, or (as a file read gives it) the whole file, where the client finds no section
					start = text == null ? -1 : section(text, str[0], out end);
					if (text == null)
						message(s, 2, "No such profile");
					else
						reply(s, DATA, latin1.GetBytes(start < 0 ? text : text.Substring(start, end - start)));
					break;
				case PROFILES:
					if (text == null)
						message(s, 2, "No such file");
					else
						reply(s, DATA, latin1.GetBytes(text));
					break;
				case WRITEPROFILE:
				case DELETEPROFILE:
					text = text ?? string.Empty;
					start = section(text, str[0], out end);
					string entry = type == DELETEPROFILE ? string.Empty : str[1].TrimEnd('\r', '\n') + "\n";
					if (start >= 0)
						text = text.Substring(0, start) + entry + (entry.Length > 0 && end < text.Length ? "\n" : string.Empty) + text.Substring(end);
					else if (entry.Length > 0)
						text += (text.Length > 0 ? "\n" : string.Empty) + entry;
					byte[] nb = latin1.GetBytes(text);
					message(s, write(f, nb, 0, nb.Length, 1) ? 0 : 3, string.Empty);
					break;
				case WRITEPROFILES:
					message(s, write(f, d, 2, Math.Max(0, d.Length - 3), 1) ? 0 : 3, string.Empty);
					break;
				default:
					message(s, 1, "Unknown request");
					break;
			}
			return false;
		}
	}
}
