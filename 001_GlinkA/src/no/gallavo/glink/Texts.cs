/*
 * Loads a language text table from a file into a static Hashtable keyed by string ids and serves
 * lookups from it. The first lookup loads the table through setLanguageKey with null arguments.
 * setLanguageKey picks a file from the language code and falls back to the no-code default when
 * that file is missing. Numeric helpers map ids into fixed ranges, and the tool helpers split a
 * text at its first colon. toolTexts and languageKey are static and shared by every caller.
 */
using Android.Content;
using Android.Content.Res;
using Java.IO;
using Glink.Internal;
using no.gallavo.glink.utils;
using System;
using System.Collections;
using System.IO;

namespace no.gallavo.glink
{
    public class Texts
    {
        /// <summary>
        /// Null until the first load. Each reload replaces it with a new table, so a failed read
        /// leaves it empty or partly filled rather than null.
        /// </summary>
        static Hashtable toolTexts;

        public const int OK = 5030;
        public const int CANCEL = 5062;
        public const int SAVE = 4010;
        public const int NEXT = 4022;
        public const int PREVIOUS = 4023;
        public const int ERROR = 4029;
        public const int DEFAULT = 4033;
        public const int A_HELP = 5014;
        public const int PASTE = 10009;
        public const int KEYBAR_UPDATE = 5240;
        public const int KEYBAR_INSERT = 5241;
        public const int KEYBAR_MODIFY = 5242;
        public const int KEYBAR_HIDE = 5243;
        public const int KEYBAR_NEW = 5244;
        public const int KEYBAR_EXPORT = 5245;
        public const int KEYBAR_SELECT = 5246;
        public const int KEYBAR_SEL_SUB = 5247;
        public const int SECTION_U = 5248;
        public const int SEND_MSG = 5249;
        public const int KEY_LABEL = 5250;
        public const int KEY_KEY = 5251;
        public const int KEYBAR_6_TITLE = 5252;

        /* glink.ini lines with these prefixes are not parameters */
        public const string VERSION_RESOURCE_BASE = "version.";
        public const string MENU_RESOURCE_BASE = "menu.";
        public const string KEYBAR_RESOURCE_BASE = "keybar.";

        /// <summary>
        /// Set only after a whole file has been read, so after a failed read a later request for
        /// the same code loads the file again.
        /// </summary>
        public static String languageKey = String.Empty;

        public static string getText(string n)
        {
            string text;
            try
            {
                if (toolTexts == null)
                    setLanguageKey(null, null);
                text = toolTexts != null ? (string)toolTexts[n] : null;
            }
            catch (System.Exception)
            {
                text = null;
            }
            // A missing key, or any failure while loading, gives a marker string followed by the
            // key, so callers never get null.
            if (text == null)
                return StringTable.GetString2(63337) + n;
            // A single trailing slash is dropped, so "Save/" becomes "Save". A text of just "/"
            // has i == 0 and is returned unchanged.
            int i = text.LastIndexOf('/');
            if (i > 0 && i == text.Length - 1)
                return text.Substring(0, i);
            return text;
        }

        /* Parameter substitution */
        public static string getText(int n, string p)
        {
            string text = getText(n);
            if (p == null)
                return text;
            // Every occurrence of the placeholder is replaced by p.
            return text.Replace(StringTable.GetString2(63366), p);
        }

        public static string getText(int i)
        {
            // The number becomes its decimal string, so 5030 looks up key "5030".
            return getText(String.Empty + i);
        }

        public static string getCategoryName(int i)
        {
            // For example, getCategoryName(3) looks up key "9003".
            return getText(9000 + i);
        }

        public static string getCommandName(int i)
        {
            return getText(10000 + i);
        }

        /* Get tool tip without help */
        public static string getToolTip(int n)
        {
            string text = getText(n);
            // "Open:Opens a file" gives the tip "Open" and the help "Opens a file". A text with no
            // colon is returned whole by both helpers.
            int i = text.IndexOf(':');
            if (i == -1)
                return text;
            return text.Substring(0, i);
        }

        /* Get tool help only */
        public static string getToolHelp(int n)
        {
            string text = getText(n);
            int i = text.IndexOf(':');
            if (i == -1)
                return text;
            return text.Substring(i + 1);
        }

        public static void setLanguageKey(System.Uri codeBase, System.String languageCode)
        {
            string basePath = Main.fileBase + StringTable.GetString2(7688);
            bool isLocal = false;
            if (languageCode == null)
                languageCode = StringTable.GetString2(8539);
            // Skips the reload when this language's table is already loaded.
            if (toolTexts != null && languageCode.Equals(languageKey))
                return;
            string prefix;
            // This one code reads from a path supplied by LocalServer on the local file system.
            // Every other code is read from under Main.fileBase.
            if (languageCode.Equals(StringTable.GetString2(63377)))
            {
                prefix = LocalServer.getConfigPath(StringTable.GetString2(2623));
                isLocal = true;
            }
            else
                prefix = basePath;
            string name = prefix + StringTable.GetString2(63382) + languageCode + StringTable.GetString2(7713);
            if (!GlinkPrivileges.fileExists(name))
            {
                languageCode = StringTable.GetString2(8539);
                name = basePath + StringTable.GetString2(63382) + languageCode + StringTable.GetString2(7713);
                isLocal = false;
            }
            toolTexts = new Hashtable();
            try
            {
                // Local files are opened directly. All others go through GlinkPrivileges with
                // codeBase.
                StreamReader _in = isLocal ? new StreamReader(new FileStream(name, FileMode.Open, System.IO.FileAccess.Read)) : GlinkPrivileges.openInputStream(codeBase, name);
                string line;
                while ((line = _in.ReadLine()) != null)
                {
                    if (line.Length <= 0)
                        continue;
                    if (line.StartsWith(StringTable.GetString2(7722)) || line.StartsWith(StringTable.GetString2(7339)) || line.StartsWith(StringTable.GetString2(7725)))
                        continue;
                    // Tabs are turned into spaces so that the key ends at the first space or tab.
                    // For example, "5030\tOK " gives key "5030" and value "OK". A line that has no
                    // space, or that starts with one, is skipped.
                    line = line.Replace('\t', ' ');
                    int i = line.IndexOf(' ');
                    if (i <= 0)
                        continue;
                    string key = line.Substring(0, i);
                    string value = line.Substring(i + 1).Trim();
                    // Hashtable.Add throws on a duplicate key. The empty catch then ends the load,
                    // keeping the entries read so far and leaving languageKey unchanged.
                    toolTexts.Add(key, value);
                }
                _in.Close();
                languageKey = languageCode;
            }
            catch (System.Exception)
            {
            }
        }
    }
}
