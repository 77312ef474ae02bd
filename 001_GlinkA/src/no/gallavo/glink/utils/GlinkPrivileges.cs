/*
 * Routes file reads, writes, deletes, copies and directory listings either to a Server object or
 * to local storage, choosing by the path's prefix. Paths starting with the
 * StringTable.GetString2(1935) prefix are rewritten by mk_full_path and passed to the server's
 * file methods. Paths starting with the StringTable.GetString2(1954) prefix are virtual and are
 * read through the static Android context's asset manager; other paths go to System.IO. Failures
 * return null or false, and the details go into the shared static fields lastError, lastErrorCode
 * and lastPath, which callers read back through the getters.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Android.Content;
using Glink.Internal;

namespace no.gallavo.glink.utils
{
	public class GlinkPrivileges
	{
		/* virtual dir for server: */
		public const string DIR_SERVER = "server://";

		/* virtual directory structure for local files: */
		public const string DIR_BASE = "glinkj/";
		public const string DIR_SCRIPTS = "scripts/";
		public const string DIR_FORMS = "forms/";
		public const string DIR_USERS = "users/";
		public const string DIR_ASSET = "asset://";

		/// <summary>
		/// Must be assigned before any virtual path is read or listed, because register and
		/// dirFiles dereference it.
		/// </summary>
		public static Context context = null;
		/// <summary>
		/// These three fields are shared by all callers and threads, and each later operation
		/// overwrites them, so read them right after the call of interest.
		/// </summary>
		private static String lastError;
		private static int lastErrorCode;
		/// <summary>
		/// Set only on success, either to the local path or to the server prefix plus the rewritten
		/// server path.
		/// </summary>
		private static String lastPath;

		public static bool isNetscape()
		{
			return false;
		}

		public static bool enablePrivilege(String privName)
		{
			return false;
		}

		public static String getLastError()
		{
			return lastError;
		}

		/// <summary>
		/// Picks the error source by prefix: server-prefixed paths ask the server for its current
		/// error, and any other path returns the code stored by the last local operation.
		/// </summary>
		public static int getLastErrorCode(Server server, String path)
		{
			if (path.StartsWith(StringTable.GetString2(1935)))
				return server.getLastError();
			return lastErrorCode;
		}

		public static String getLastPath()
		{
			return lastPath;
		}

		/// <summary>
		/// Starts path as a process with empty arguments and returns 0 on success. Any exception
		/// returns 73 and leaves lastPath and lastError unchanged.
		/// </summary>
		public static int execute(String path)
		{
			try
			{
				System.Diagnostics.Process.GetCurrentProcess();
				System.Diagnostics.Process.Start(path, String.Empty);
			}
			catch (Exception)
			{
				lastErrorCode = 73;
				return lastErrorCode;
			}

			lastPath = path;
			return 0;
		}

		/// <summary>
		/// codeBase is not used. name is opened as an asset through register, so it must carry the
		/// virtual prefix. Any exception, including one from an unset context, gives null.
		/// </summary>
		public static StreamReader openInputStream(Uri codeBase, String name)
		{
			StreamReader st;
			try
			{
				st = new StreamReader(register(name));
			}
			catch (Exception)
			{
				return null;
			}

			return st;
		}

		/// <summary>
		/// With a base URI, name is resolved against it, downloaded whole and returned, and
		/// failures return null without setting the error fields. A null base falls back to the
		/// path-only overload.
		/// </summary>
		public static Byte[] readFile(Uri codeBase, String name)
		{
			if (codeBase == null)
				return readFile(name);

			try
			{
				Uri url = new Uri(codeBase, name);
				Stream input = WebRequest.Create(url).GetResponse().GetResponseStream();
				Byte[] b = streamToByteArray(input);
				input.Close();
				return b;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static Byte[] readFile(String path)
		{
			try
			{
				Stream input;
				// Virtual paths are read from assets, and every other path is opened read-only as
				// a local file.
				if (path.StartsWith(StringTable.GetString2(1954))) {
				input = register(path);
} else {
				input = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
}

                Byte[] b = streamToByteArray(input);
				// lastPath is set only after the whole stream has been read without an exception.
				lastPath = path;
				input.Close();
				return b;
			}
			catch (Exception ex)
			{
				// Any failure, whether from a missing local file or a missing asset, is reported
				// as code 2 with the exception text.
				lastError = ex.ToString();
				lastErrorCode = 2;
				return null;
			}
		}

        public static String readFileString(String path)
        {
            Byte[] buffer = readFile(path);
            return GByteStringConv.byteArrayToString(buffer);

        }

        /// <summary>
        /// Creates or truncates the file. Unlike the four-argument overload, it does not create
        /// missing parent directories and does not retry.
        /// </summary>
        public static bool writeFile(String path, Byte[] b)
		{
			try
			{
				FileStream outputStream = new FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
				outputStream.Write(b,0, b.Length);
				lastPath = path;
				outputStream.Close();
			}
			catch (Exception ex)
			{
				lastError = ex.ToString();
				lastErrorCode = 2;
				return false;
			}
			return true;
		}

		public static bool writeFile(String path, String s)
		{
			return writeFile(path, GByteStringConv.stringToByteArray(s));
		}

		/// <summary>
		/// Strips the server prefix and, if a subdir is given, makes the rest begin with P+subdir,
		/// where P is the GetString2(1976) string. For example, rest "x" becomes P+subdir+"x", and
		/// rest P+"x" also becomes P+subdir+"x" because a lone leading P is dropped first so it is
		/// not doubled. A rest that already starts with P+subdir is returned unchanged, and one
		/// starting with subdir only gets P prepended.
		/// </summary>
		private static String mk_full_path(String path, String subdir)
		{
			path = path.Substring(StringTable.GetString2(1935).Length);
			if (subdir == null)
				return path;

			// Keeps only the text that begins one character after the start of the last occurrence
			// of the GetString2(1971) string, so all earlier path parts are discarded.
			if (path.IndexOf(StringTable.GetString2(1971)) != -1)
				path = path.Substring(path.LastIndexOf(StringTable.GetString2(1971)) + 1);

			if (path.StartsWith((StringTable.GetString2(1976) + subdir)))
				return path;

			if (path.StartsWith(subdir))
				return StringTable.GetString2(1976) + path;

			if (path.StartsWith(StringTable.GetString2(1976)))
				path = path.Substring(StringTable.GetString2(1976).Length);

			return StringTable.GetString2(1976) + subdir + path;
		}

		/// <summary>
		/// On failure, the server's message and code are copied into the static error fields. On
		/// success, lastPath records the prefix plus the rewritten path, not the caller's original
		/// path.
		/// </summary>
		public static Byte[] readFile(Server server, String path, String subdir)
		{
			if (path.StartsWith(StringTable.GetString2(1935)))
			{
				path = mk_full_path(path, subdir);
				Byte[] data = server.fileRead(path);
				if (data == null)
				{
					lastError = server.getLastMessage();
					lastErrorCode = server.getLastError();
				}
				else
					lastPath = StringTable.GetString2(1935) + path;
				return data;
			}
			return readFile(path);
		}

		public static Byte[] readFile(Server server, String path)
		{
			return readFile(server, path, null);
		}

		/// <summary>
		/// The status message is shown before the type check, so a non-string reference still gets
		/// a message but returns null without setting the error fields.
		/// </summary>
		public static Byte[] readFile(Server server, Object _ref)
		{
			server.glmain.statusMessage(StringTable.GetString2(1991) + _ref + StringTable.GetString2(2010));
			if(_ref is String) {
			    return readFile(server, (String) _ref);
}
			return null;
		}

		/// <summary>
		/// Creates each ancestor directory by cutting path at every slash or backslash from index 2
		/// on. For example, "a/b/c.txt" creates "a" and then "a/b". Errors are swallowed, and the
		/// caller's retry of its open reveals any lasting problem.
		/// </summary>
		private static void dircheck(String path)
		{
			for (int i = 2; i < path.Length; i++)
			{
				if ((path[i] == '\\') || (path[i] == '/'))
				{
					FileInfo f = new FileInfo(path.Substring(0, i));
					try
					{
						Directory.CreateDirectory(f.FullName);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// type 2 appends to the file, type 0 fails with code 3 if the file already exists, and any
		/// other value creates or truncates it. Only the first len bytes of data are written.
		/// </summary>
		public static bool writeFile(String path, Byte[] data, int len, int type)
		{
			if (type == 2)
			{
				FileStream raf;
				bool error = false;
				// Tries the open at most twice: after the first failure dircheck creates the
				// parent directories, and a second failure is reported as code 2.
				while (true)
				{
					try
					{
						raf = new FileStream(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
						break;
					}
					catch (Exception e)
					{
						if (error)
						{
							lastError = e.ToString();
							lastErrorCode = 2;
							return false;
						}
						dircheck(path);
						error = true;
					}
				}

				try
				{
					// OpenOrCreate keeps the existing content, and seeking to its length makes
					// this write an append.
					raf.Seek(raf.Length, SeekOrigin.Begin);
					raf.Write(data, 0, len);
					raf.Close();
				}
				catch (Exception e)
				{
					lastError = e.ToString();
					lastErrorCode = 2;
					return false;
				}
			}
			else
			{
				// fileExists reports every virtual path as existing, so type 0 on a virtual path
				// always fails with code 3.
				if (type == 0)
				{
					/** file must not exist */
					if (fileExists(path))
					{
						lastErrorCode = 3;
						return false;
					}
				}

				FileStream outputStream;
				bool error = false;
				while (true)
				{
					try
					{
						outputStream = new FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
						break;
					}
					catch (Exception e)
					{
						if (error)
						{
							lastError = e.ToString();
							lastErrorCode = 2;
							return false;
						}
						dircheck(path);
						error = true;
					}
				}

				try
				{
					outputStream.Write(data, 0, len);
					outputStream.Close();
				}
				catch (Exception e)
				{
					lastError = e.ToString();
					lastErrorCode = 2;
					return false;
				}
			}
			lastPath = path;
			return true;
		}

		/// <summary>
		/// type is passed unchanged to the server for server paths. Local paths use the overload
		/// above with its type meanings.
		/// </summary>
		public static bool writeFile(Server server, String path, Byte[] data, int len, int type, String subdir)
		{
			if (path.StartsWith(StringTable.GetString2(1935)))
			{
				path = mk_full_path(path, subdir);
				if (!server.fileWrite(path, data, len, type))
				{
					lastError = server.getLastMessage();
					lastErrorCode = server.getLastError();
					return false;
				}
				lastPath = StringTable.GetString2(1935) + path;
				return true;
			}
			return writeFile(path, data, len, type);
		}

		public static bool writeFile(Server server, String path, Byte[] data, int len, int type)
		{
			return writeFile(server, path, data, len, type, null);
		}

		/// <summary>
		/// As with the read variant, the status message is always shown, and a non-string reference
		/// returns false.
		/// </summary>
		public static bool writeFile(Server server, Object _ref, Byte[] data, int len, int type)
		{
			server.glmain.statusMessage(Texts.getText(2011) + StringTable.GetString2(2013) + _ref + StringTable.GetString2(2010));
			if(_ref is String) {
			    return writeFile(server, (String) _ref, data, len, type);
}
			return false;
		}

		/// <summary>
		/// Virtual paths and directories that don't exist count as deleted and return true. An
		/// existing directory is removed recursively with all its contents, and any exception
		/// returns false.
		/// </summary>
		public static bool deleteDirectory(String path)
		{
			if (isVirtual(path))
				return true;

			DirectoryInfo file = new DirectoryInfo(path);
			try
			{
				if (System.IO.Directory.Exists(file.FullName) == false)
					return true;

				Directory.Delete(file.FullName, true);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		public static bool deleteFile(Server server, String path)
		{
			return deleteFile(server, path, null);
		}

		/// <summary>
		/// Locally, this returns true only when a real file was deleted. Virtual paths return true
		/// without any action, and a directory or a missing path returns false. Server paths return
		/// the server's result without touching the error fields.
		/// </summary>
		public static bool deleteFile(Server server, String path, String subdir)
		{
			if (path.StartsWith(StringTable.GetString2(1935)))
			{
				path = mk_full_path(path, subdir);
				return server.fileDelete(path);
			}

			FileInfo file = new FileInfo(path);
			bool rc = false;
			if (isVirtual(path))
				return true;

			try
			{
				if (System.IO.File.Exists(file.FullName))
				{
					System.IO.File.Delete(file.FullName);
					rc = true;
				}
				else
					if (Directory.Exists(file.FullName))
					rc = false;
			}
			catch (Exception)
			{
				return false;
			}
			return rc;
		}

		public static bool deleteFile(Server server, Object _ref)
		{
			server.glmain.statusMessage(Texts.getText(2014) + StringTable.GetString2(2013) + _ref + StringTable.GetString2(2010));
			if(_ref is String) {
			    return deleteFile(server, (String) _ref);
}
			return false;
		}

		/// <summary>
		/// Reads the whole source into memory, which may come from an asset, then writes it with
		/// type 1. That type creates or truncates the target and makes any missing parent
		/// directories.
		/// </summary>
		public static bool copyFile(String fromPath, String toPath)
		{
			Byte[] b = readFile(fromPath);
			if (b == null)
				return false;
			return writeFile(toPath, b, b.Length, 1);
		}

		public static bool copyFile(Server server, String fromPath, String toPath)
		{
			return copyFile(server, fromPath, toPath, null);
		}

		/// <summary>
		/// Only a server-prefixed source goes to the server, and the target is rewritten only if it
		/// also carries the prefix. A local source always takes the local copy, whatever the
		/// target's prefix.
		/// </summary>
		public static bool copyFile(Server server, String fromPath, String toPath, String subdir)
		{
			if (fromPath.StartsWith(StringTable.GetString2(1935)))
			{
				fromPath = mk_full_path(fromPath, subdir);
				if (toPath.StartsWith(StringTable.GetString2(1935)))
					toPath = mk_full_path(toPath, subdir);
				return server.fileCopy(fromPath, toPath);
			}
			return copyFile(fromPath, toPath);
		}

		/** returns null on error */
		public static Byte[] catalogFile(String path, int type)
		{
			// Returns entry names, each followed by a zero byte, using two passes over one
			// listing. The first pass, while alist is null, only sums each name's length plus one.
			// The buffer is then allocated, and the second pass copies the names in. For example,
			// entries "a" and "bc" give 2+3=5 bytes: 'a',0,'b','c',0.
			lock(typeof(GlinkPrivileges)) {
			String pfx;
			Byte[] alist = null;

			// A trailing GetString2(2018) suffix is cut at the last '*'. A directory that doesn't
			// exist returns an empty array, and an exception while checking returns null.
			if (path.EndsWith(StringTable.GetString2(2018)))
				path = path.Substring(0, path.LastIndexOf('*'));

			int last_len;
			FileInfo file = new FileInfo(path);
			try
			{
				if (System.IO.Directory.Exists(file.FullName) == false)
					return new Byte[0];
			}
			catch (Exception)
			{
				return null;
			}

			String[] list = System.IO.Directory.GetFileSystemEntries(file.FullName);
			while (true)
			{
				last_len = 0;
				for (int i = 0; i < list.Length; i++)
				{
					bool allow = false;
					// type 0 accepts every entry, type 1 accepts only directories, and any other
					// value accepts only non-directories.
					if (type == 0) {
					allow = true;
} else
					{
						// Entries from GetFileSystemEntries are absolute because the listing used
						// FullName, so Path.Combine returns the entry itself.
						pfx = Path.Combine(path, list[i]);
						FileInfo prefix_file = new FileInfo(pfx);
						try
						{
							if (type == 1)
							{
								if (System.IO.Directory.Exists(prefix_file.FullName))
									allow = true;
							}
							else
								if (System.IO.Directory.Exists(prefix_file.FullName) == false)
								allow = true;
						}
						catch (Exception)
						{
							return null;
						}
					}
					if (allow)
					{
						String filename = Path.GetFileName(list[i]);
						if (filename == null)continue;
						if (alist == null)
						{
							last_len += (filename.Length + 1);
						}
						else
						{
							System.Array.Copy(GByteStringConv.stringToByteArray(filename), 0, alist, last_len, filename.Length);
							last_len += filename.Length;
							alist[last_len++] = 0;
						}
					}
				}
				if (alist == null)
					alist = new Byte[last_len];
				else
					break;
			}
			return alist;
			}
		}

		/// <summary>
		/// The type lock is reentrant, so the nested overload calls that take it again do not
		/// block.
		/// </summary>
		public static Byte[] catalogFile(Server server, String path, int type)
		{
			lock(typeof(GlinkPrivileges)) {
			return catalogFile(server, path, type, null);
			}
		}

		public static Byte[] catalogFile(Server server, String path, int type, String subdir)
		{
			lock(typeof(GlinkPrivileges)) {
			if (path.StartsWith(StringTable.GetString2(1935)))
			{
				path = mk_full_path(path, subdir);
				return server.fileCatalog(path, type);
			}

			return catalogFile(path, type);
			}
		}

		/// <summary>
		/// Copies the stream in 1024-byte chunks until Read returns 0 or less. An IOException
		/// during reading closes the input and returns the bytes collected before it.
		/// </summary>
		private static Byte[] streamToByteArray(Stream input)
		{
			int count;
			Byte[] st = new Byte[1024];

			MemoryStream tmpout = new MemoryStream(128);
			try
			{
				while (true)
				{
					count = input.Read(st,0, 1024);
					if (count <= 0)
						break;
					tmpout.Write(st,0, count);
				}
			}
			catch (System.IO.IOException)
			{
				try { input.Close(); } catch (System.IO.IOException) { }
			}
			try
			{
				tmpout.Flush();
			}
			catch (System.IO.IOException) { }

			st = tmpout.ToArray();
			try { tmpout.Close(); } catch (System.IO.IOException) { }
			return st;
		}
		public static Image getImage(Uri url)
		{
			Image im = null ;
			return im;
		}
		public static String getFile(Form frame)
		{
			return StringTable.GetString2(1440);
		}

		/// <summary>
		/// Strips the virtual prefix and opens the remainder as an asset name through the static
		/// context.
		/// </summary>
		private static Stream register(String name)
		{
			return context.Assets.Open(name.Substring(StringTable.GetString2(1954).Length));
		}

		private static bool isVirtual(String path)
		{
			return path.StartsWith(StringTable.GetString2(1954));
		}

		/// <summary>
		/// Virtual paths are reported as existing without checking the assets.
		/// </summary>
		public static bool fileExists(String path)
		{
			if (isVirtual(path))
				return true;

			return File.Exists(path);
		}

		public static bool dirExists(String path)
		{
			/* exists returns false if the directory is virtual */
			if (isVirtual(path))
				return true;

			return Directory.Exists(path);
		}

		/// <summary>
		/// For virtual paths, lists asset names, which may include folders, and prefixes each with
		/// the original path and Main.dirSep. Local paths return only files, not subdirectories.
		/// </summary>
		public static String[] dirFiles(String path)
		{
			if (isVirtual(path))
			{
				String[] list = context.Assets.List(path.Substring(StringTable.GetString2(1954).Length));
				for (int i = 0; i < list.Length; i++)
				{
					list[i] = path + Main.dirSep + list[i];
				}
				return list;
			}

			return Directory.GetFiles(path);
		}
	}
}
