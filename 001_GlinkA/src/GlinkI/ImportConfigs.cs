/*
 * Packs a user's config files into one text file, unpacks such a file back into separate files,
 * and keeps a small key=value settings file. ExportConfigs writes each file under a header made of
 * CONFIG_CONST_START, the file name and CONFIG_CONST_END. ImportFromStream starts a new output
 * file at each such header. Both read lines through MyIoStream and collapse runs of blank lines
 * into one. GetSetting and SetSetting reread and rewrite the whole settings file on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.IO;
using no.gallavo.glink;
using System.Collections;
using no.gallavo.glink.utils;

namespace GlinkI
{
    public class ImportConfigs
    {
        private const string CONFIG_CONST_START = "-------=glink ";
        private const string CONFIG_CONST_END = ".cnf=-------";
		private const string CONFIG_CONST_MAIL = "-------=glink Mailbox";
		private const string CONFIG_CONST_APP  = "-------=glink App";
		private const string GN_SESSION_FILE_NAME = "sessions";

		// User/Group
		internal const string ConfigFolderName = "groupcfgapi";
		const string USER_CONFIG_PROP_FILE = "userConfigProperties";

        /// <summary>
        /// Splits a combined config stream into separate files
        /// </summary>
		internal static void ImportFromStream(MyIoStream stream, string tempPath)
        {
			bool overWrite = false;
            MyIoStream oStream = null;
			string oFileName = null;
			string oPath;
			byte[] lineData;
			bool withNewLine = false;
			bool firstTime = true;

            try
            {
				while ((lineData = stream.readLine()) != null) {
					if (GByteStringConv.byteArrayToString(lineData).StartsWith (CONFIG_CONST_START)) {
						firstTime = false;
						if (oStream != null)
							oStream.Close ();
						// Strips both markers: for "-------=glink abc.cnf=-------" (29 bytes),
						// Substring(14, 29 - 14 - 12) gives "abc".
						oFileName = GByteStringConv.byteArrayToString (lineData).Substring (
							CONFIG_CONST_START.Length, 
							lineData.Length - CONFIG_CONST_START.Length - CONFIG_CONST_END.Length);
						if (oFileName.StartsWith (Texts.getText (5121))) {	// User data
							oPath = Path.GetTempPath ();
						} else
							oPath = tempPath;

						string oPathFile = Path.Combine (oPath, oFileName);
						// A name whose full path falls outside the chosen folder is skipped. Its
						// lines are then dropped until the next header, because oStream stays
						// null.
						if (!IsInsideFolder (oPath, oPathFile)) {
							oStream = null;
							continue;
						}
						oStream = new MyIoStream (new FileStream (oPathFile, FileMode.Create, FileAccess.Write), true);
						// Mailbox and App entries are copied with no line ending after each line,
						// while other entries go through the blank-line handling below.
						overWrite = oFileName.StartsWith (CONFIG_CONST_MAIL) || oFileName.StartsWith (CONFIG_CONST_APP);

					} else if (oStream != null) {
						// Now write data to file
						if (overWrite)
							oStream.writeByteLine (lineData, false);
						else {
							// readLine returns one empty array for a whole run of line breaks. The
							// blank is held back and written as a single blank line only before
							// the next non-empty line, so blank lines at the end of an entry are
							// not written.
							if (lineData.Length == 0) { // empty line
								withNewLine = true;
								continue;
							}
							if (withNewLine) {
								withNewLine = false;
								oStream.writeByteLine (null);
							}
							oStream.writeByteLine (lineData);
						}
					}
				}
                if (oStream != null)
				    oStream.Close ();

				if (stream != null)
				    stream.Close();

				if (firstTime)
					throw new Exception (Texts.getText (5016));	// file is wrong

            }
			catch {
                throw;
            }
        }

		private static bool IsInsideFolder(string folder, string pathFile)
		{
			// Both paths are made absolute, and a trailing separator is added so that a sibling
			// folder such as "cfg2" does not match as inside "cfg".
			string baseFull = Path.GetFullPath (string.IsNullOrEmpty (folder) ? "." : folder);
			if (!baseFull.EndsWith (Path.DirectorySeparatorChar.ToString ()))
				baseFull += Path.DirectorySeparatorChar;
			return Path.GetFullPath (pathFile).StartsWith (baseFull, StringComparison.Ordinal);
		}


		/// <summary>
		/// Tests if cfg file exist
		/// </summary>
		internal static bool HasImportedConfig(GlinkMain glmain)
		{
			// Returns true as soon as one file in the user's config folder starts with the Mailbox
			// marker; Directory.GetFiles throws if the folder is missing.
			string cfgPath = (string)glmain.server.getConfigPath(String.Empty, glmain.user);
			foreach (string f in Directory.GetFiles(cfgPath)) {
				string fileName = Path.GetFileName(f);
				if (fileName.StartsWith(CONFIG_CONST_MAIL)) {
					return true;
				}
			}
			return false;

		}

		/// <summary>
		/// Writes all config files into one temp file
		/// </summary>
		/// <returns>Name of exported file</returns>
		internal static string ExportConfigs(GlinkMain glmain, bool loadCertificates, string saveAppCfg)
		{
			MyIoStream sourceFile = null;
			MyIoStream targetFile = null;
			string cfgPath = (string)glmain.server.getConfigPath(String.Empty, glmain.user);

			// Delete temp file
			string target = CONFIG_CONST_APP + saveAppCfg;

			// The packed file goes to the system temp folder, named by the App marker plus
			// saveAppCfg, and replaces any earlier file of that name.
			string tempPath = System.IO.Path.GetTempPath();
			string appCfgPath = System.IO.Path.Combine(tempPath, target);
			if (File.Exists(appCfgPath))
				File.Delete(appCfgPath);

			// Create temp file	
			targetFile = new MyIoStream(new FileStream(appCfgPath, FileMode.Create, FileAccess.Write));

			string fileName;
			bool addNewLine = true;
			foreach (string f in Directory.GetFiles(cfgPath)) {
				fileName = Path.GetFileName(f);
				// The settings and sessions files are never packed; when loadCertificates is
				// false, Mailbox and App files are left out too.
				if (fileName.Equals (USER_CONFIG_PROP_FILE) || fileName.Equals (GN_SESSION_FILE_NAME)) 
					continue;
				if (! loadCertificates) {
					// remove certificates
					if (fileName.StartsWith(CONFIG_CONST_MAIL)) 
						continue;
					if (fileName.StartsWith(CONFIG_CONST_APP)) 
						continue;

				}

				sourceFile = new MyIoStream(new FileStream(f, FileMode.Open, FileAccess.Read));
				// A blank line separates entries and is written before every header except the
				// first.
				if (addNewLine) {
					addNewLine = false;
				} else {
					targetFile.writeByteLine(null);
				}

				targetFile.writeStringLine(CONFIG_CONST_START + fileName + CONFIG_CONST_END);
				byte[] data;
				bool withNewLine = false;
				while (true) {
					data = sourceFile.readLine ();
					if (data == null) {
						sourceFile.Close();
						break;
					}
					// As on import, a run of blank lines becomes one blank line before the next
					// text, and trailing blank lines of a source file are dropped.
					if (data.Length == 0) {
						withNewLine = true;
					} else {
						if (withNewLine) {
							withNewLine = false;
							targetFile.writeByteLine (null);
						}
						targetFile.writeByteLine (data);
					}
				} 
			}
			targetFile.Close();
			return appCfgPath;
		}

		/// <summary>
		/// Returns null when the settings file is missing, holds no valid entries, or lacks the
		/// key.
		/// </summary>
		internal static string GetSetting(string property)
		{
			Hashtable userProp = readUserPropFile();
			if (userProp != null) {
				if (userProp.ContainsKey (property))
					return (string)userProp [property];
			}
			return null;
		}
		internal static void SetSetting (string property, string value)
		{
			// An empty value makes updateUserPropFile remove the key if it is already in the file.
			if (value == null)
				value = string.Empty;
			Hashtable h = new Hashtable ();
			h.Add (property, value);
			updateUserPropFile (h);
		}
		/// <summary>
		/// Reads the user property file.
		/// </summary>
		/// <returns>The user property file.</returns>
		private static Hashtable readUserPropFile()
		{
			// Read and return  old hashTable
			string groupCfgPath = LocalServer.getConfigPath(ConfigFolderName);
			string fullUserFile = Path.Combine(groupCfgPath, USER_CONFIG_PROP_FILE);
			if (! File.Exists(fullUserFile)) {
				return null;
			}
			// Read cnfig file and store data in hashTable
			MyIoStream os = new MyIoStream(new FileStream(fullUserFile, FileMode.Open, FileAccess.Read));
			Hashtable hashTable = new Hashtable();
			while (true) {
				byte [] lineData = os.readLine ();
				if (lineData == null) {
					os.Close ();
					break;
				}
				if (lineData.Length == 0)
					continue;
				string line = GByteStringConv.byteArrayToString (lineData);
				// Only lines with exactly one '=' are kept, so a value that contains '=' is lost.
				// When a key repeats, the last value wins: "a=1" then "a=2" gives a → 2.
				string[] values = line.Split (new Char[] { '=' });
				if (values != null && values.Length == 2) {
					if (hashTable.ContainsKey (values [0]))
						hashTable.Remove (values [0]);
					hashTable.Add (values [0], values [1]);
				}
			}

			if (hashTable.Count <= 0)
				return null;
            return hashTable;
		}

		private static void updateUserPropFile(Hashtable newHash)
		{
			// Calculate new hashTable
			string groupCfgPath = LocalServer.getConfigPath(ConfigFolderName);
			string fullUserFile = Path.Combine(groupCfgPath, USER_CONFIG_PROP_FILE);

			// Merges the old entries into newHash: old keys not being set are kept, and a key set
			// to empty is removed. Example: with a file holding a=1 and b=2, SetSetting("b", null)
			// leaves only a=1.
			Hashtable oldHash = readUserPropFile();
			if (oldHash != null) {
				foreach (object key in oldHash.Keys) {
					object value = oldHash [key];
					string str = (string)value;
					if (!newHash.ContainsKey (key)) {
						if (str != null)
							newHash.Add (key, value);
					} else {
						str = (string)newHash [key];
						if (str == null || str.Length <= 0)
							newHash.Remove (key);
					}
				}
			}

			// If emty hash, delete old file (if exist)
			if (newHash.Count <= 0) {
				if (File.Exists(fullUserFile))
					File.Delete(fullUserFile);
				return;
			}

			// Write new hash in new file
			MyIoStream oStream = new MyIoStream(new FileStream(fullUserFile, FileMode.Create, FileAccess.Write), true);
			// The file is rewritten as one key=value line per entry, in Hashtable order, which is
			// not sorted.
			foreach (object okey in newHash.Keys) {
				string lineData = okey + "=" + newHash [okey];
				oStream.writeStringLine (lineData);
			}
			oStream.Close ();
			return;

		}

    }
}
