using System;
using System.Collections;
using System.IO;
using System.Threading;
using Glink.Internal;
using no.gallavo.glink.ext;
using no.gallavo.glink.script;
using no.gallavo.glink.utils;

namespace no.gallavo.glink.api
{

    /// The GLINK Enterprise Emulator API Class.
    /// <p>
    /// The object of this class is used by the application to control
    /// the emulator. The API covers the following main areas:
    /// <ul> <li>Start and stop the GLINK Emulator
    /// <li>Send commands (keyboard, commands and macros) to the host.
    /// <li>Get any information from the screen
    /// <li>Be notified about events on the emulator screen.
    /// <li>Send and receive raw data on the communication line.
    /// </ul>
    /// <p>
    /// An API object is created with createApi(bool debug) and then configured before start() is called.
    /// <p>
    /// A 'restricted mode' can be entered with setRestrictedMode. Once restricted mode is entered it cannot be exited
    /// except by calling setRestrictedMode with the same key and level 0. While in restricted mode most configuration
    /// and session control methods do nothing.
    public class GlinkApi
    {

        // ********************************** Constants ****************************//


        /// Value for the direction parameter of method findString().
        /// Start a forward search.
        public const int SEARCH_FORWARD = 0;

        /// Value for the direction parameter of method findString().
        /// Start a reverse search.
        public const int SEARCH_BACKWARD = 1;

        /// Screen type value: formatted screen.
        public const int SCREEN_FORMATTED = 2;

        /// Screen type value: unformatted screen.
        public const int SCREEN_UNFORMATTED = 1;

        /// Screen type value: unformatted characters.
        public const int SCREEN_UNFORMATTED_CHAR = 0;

        /// The possible values for the direction parameter of method translateBuffer().
        /// 
        public const int ASCII_TO_EBCDIC = 0;

        /// The possible values for the direction parameter of method translateBuffer().
        /// 
        public const int EBCDIC_TO_ASCII = 1;

        // ********************************** Variables ****************************//

        internal GlinkEventListener singleEventListener;

        internal int eventListenerCount;

        internal ArrayList glinkEventListeners = new ArrayList();

        internal readonly Object eventLock = new Object();

        internal readonly Object dataLock = new Object();

        private ArrayList glinkEvents;

        private bool notSerializeGlinkEvents = true;

        private ArrayList commandKeys;

        private Hashtable configParams;

        private Loader loader;

        private string currentSessionName;

        private TextCursor findStringMatcher;

        private int findStringCount;

        private Hashtable screenareas;

        private GlinkFields fields;

        private GlinkFields variableFields;

        private GlinkFields fieldsEx;

        private GlinkFields variableFieldsEx;

        private ArrayList glinkConfigurations;

        private ArrayList notifyStringMatcher = new ArrayList();

        private bool alwaysNotifyCommandKeys;

        private ArrayList keys;

        private bool alwaysNotifyKeys;

        private byte[] messageModeBuffer;

        internal bool messageModeOn2;

        internal int messageCount;

        private bool messageModeOverwrite;

        private Uri ggateUri;

        private bool messageModeLocked;

        private int restrictMode;

        private string resKey;

        private ArrayList interactiveParams;

        private bool notifyDataBlocksEnabled;

        private bool suppressTurnReceivedEvents = true;

        private bool splashScreenVisible = true;

        private bool suppressEmulator = true;

        private int oldTurnState = -1;

        public GlinkApi()
        {
            configParams = new Hashtable();
            loader = new Loader();
            loader.glmain.glinkApi = (this);
        }

        public GlinkApi(GlinkApi anotherApi)
        {
            configParams = new Hashtable();
            loader = new Loader();
            loader.glmain.glinkApi = this;

            IDictionaryEnumerator enumeration = anotherApi.configParams.GetEnumerator();
            suppressTurnReceivedEvents = anotherApi.suppressTurnReceivedEvents;

            while (enumeration.MoveNext())
            {
                configParams.Add(enumeration.Key, enumeration.Value);
            }

            if (anotherApi.isStarted())
            {

                string userName = anotherApi.loader.glmain.getUserName();
                if (userName != null)
                {
                    this.userName(userName);
                    string password = anotherApi.loader.glmain.getPassword();

                    if (password != null)
                    {
                        userPassword(password);

                    }
                }
            }
        }

        /// <summary>
        /// Creates an instance of the API. If debug = false you will have a normal instance, otherwise it will be an instance of the GlinkApiDebug class.
        /// </summary>
        /// <param name="debug"></param>
        /// <returns></returns>
        public static GlinkApi createApi(bool debug)
        {

            if (debug)
            {
                return new GlinkApiDebug();

            }

            return new GlinkApi();


        }

        /// <summary>
        /// Creates an instance of the API that copies the configuration parameters of the nother API object. If debug = false you will have a normal instance, otherwise it will be an instance of the GlinkApiDebug class.
        /// </summary>
        /// <param name="nother"></param>
        /// <param name="debug"></param>
        /// <returns></returns>
        public static GlinkApi createApi(GlinkApi nother, bool debug)
        {
            if (debug)
            {

                return new GlinkApiDebug(nother);

            }

            return new GlinkApi(nother);
        }

        /// <summary>
        /// Sets the restricted mode level. To enter restricted mode set level != 0 with a non-empty key, to exit restricted mode set level = 0 with the same key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="level"></param>
        /// <returns>true if the requested mode is in effect.</returns>
        public bool setRestrictedMode(String key, int level)
        {

            bool rc = false;

            if (restrictMode == level)
            {
                rc = true;

            }
            else if (restrictMode != 0 && level == 0)
            {
                if (key != null && resKey != null)
                {
                    if (key.Equals(resKey))
                    {
                        restrictMode = 0;
                        resKey = null;
                        rc = true;

                    }
                }
            }
            else if (restrictMode == 0 && level != 0)
            {
                if (key != null)
                {
                    if (key.Length > 0)
                    {
                        restrictMode = level;
                        resKey = key;
                        rc = true;

                    }
                }
            }
            return rc;

        }

        /// <summary>Suppresses or enables the turn lost GlinkEvents.</summary>
        /// <param name="doSuppress">true to suppress the turn lost events, false to process them.</param>
        public void suppressTurnLostEvents(bool doSuppress)
        {
            suppressTurnReceivedEvents = !doSuppress;

        }

        /// <summary>
        /// Adds a configuration to the configuration list. The list is initially empty.
        /// </summary>
        /// <param name="glinkConfiguration"></param>
        public void addConfiguration(GlinkConfiguration glinkConfiguration)
        {
            if (restrictMode != 0)
            {


                return;
            }
            if (glinkConfigurations == null)
            {
                glinkConfigurations = new ArrayList();

            }
            int i = glinkConfigurations.Add(glinkConfiguration);

        }

        /// <summary>
        /// Defines the Glink profile server address for downloading Glink profiles.
        /// </summary>
        /// <param name="address"></param>
        public void configServer(String address)
        {

            if (restrictMode != 0)
            {


                return;
            }
            configHelper(StringTable.GetString2(37501), address);

        }

        /// <summary>
        /// Sets the directory for retrieving dynamically installed GLINK client files, such as keyboards
        /// and glink.ini file.
        /// </summary>
        /// <param name="glinkDir"></param>
        public void setGlinkDirectory(String glinkDir)
        {
            if (restrictMode != 0)
            {


                return;
            }
            Main.setGlinkDirectory(glinkDir);
        }

        /// <summary>
        /// Defines the language key for the GLINK Emulator.
        /// </summary>
        /// <param name="lkey"></param>
        public void configLanguage(String lkey)
        {
            if (restrictMode != 0)
            {

                return;
            }
            configHelper(StringTable.GetString2(37526), lkey);


        }

        /// <summary>
        /// Connects the emulator to the host. If the session is not started nothing is done.
        /// </summary>
        public void connect()
        {
            if (restrictMode != 0)
            {

                return;
            }
            if (!isStarted())
            {
                return;
            }
            loader.glmain.emu.doSetLocalMode(false);
            loader.glmain.com.comStop();
            if (currentSessionName == null || currentSessionName.Equals(loader.glmain.config.getName()))
            {

                loader.glmain.com.comRestart();

            }
            else
            {

                loader.glmain.setupConfig(currentSessionName);

                no.gallavo.glink.com.Com.comStart(loader.glmain);

                if (loader.glmain.debug != null)
                {

                    loader.glmain.debug.setEbcdicFlag(loader.glmain.emu);
                }
            }

            if (loader.glmain.config.com.scriptInit != null && loader.glmain.config.com.scriptInit.Length > 1)
            {
                loader.glmain.statusMessage(Texts.getText(1014));
                loader.glmain.script = Script.startScript(loader.glmain, loader.glmain.config.com.scriptInit);
            }
            loader.glmain.statusMessage(Texts.getText(1015));
        }

        /// <summary>
        /// Disconnects the emulator from host. If the session is not started nothing is done.
        /// </summary>
        public void disconnect()
        {
            if (restrictMode != 0)
            {

                return;
            }
            if (!isStarted())
            {
                return;
            }

            loader.glmain.commands.commands[13].doAction(13, false);

        }


        /// <summary>
        /// Sends a host data stream to be processed by the emulator instance.
        /// </summary>
        /// <param name="hostData">The host data stream</param>
        public void emulate(String hostData)
        {
            if (!isStarted())
            {

                return;
            }
            if (hostData == null)
            {

                return;
            }
            if (hostData.Length <= 0)
            {
                return;
            }
            loader.glmain.emu.eStringHost(hostData);

        }

        /// <summary>Returns the contents of the specified field on the screen.</summary>
        /// <remarks>
        /// Returns the contents of the specified field on the screen. Must be in formatted mode.
        /// </remarks>
        /// <param name="fieldNum">The field to be read.</param>
        /// <returns>The contents of the specified field on the screen. Empty string when not in formatted mode.</returns>
        public String fieldRead(int fieldNum)
        {
            if (!isStarted())
            {

                return string.Empty;
            }
            if (!loader.glmain.emu.formsEmulation())
            {
                return string.Empty;
            }

            return loader.glmain.emu.readField(fieldNum);

        }

        private bool findMatch(int ch)
        {
            ch &= 255;
            if (findStringMatcher.Position < findStringMatcher.Length)
            {

                if (checkClosely(!findStringMatcher.SkipWhitespace, findStringMatcher.Text[findStringMatcher.Position], ch))
                {

                    findStringMatcher.Position = 0;

                }
                else if ((findStringMatcher.Position += 1) == findStringMatcher.Length)
                {
                    findStringMatcher.Position = 0;
                    return true;

                }

            }

            return false;

        }

        /// <summary>The method to find a string on the screen.</summary>
        /// <param name="_string">The string to search for on the screen in the specified direction from start cursor location</param>
        /// <param name="start">The start location for the search</param>
        /// <param name="length">The maximum number of positions to search for</param>
        /// <param name="direction">
        /// The id of the search direction:
        /// GlinkApi#SEARCH_BACKWARD
        /// GlinkApi#SEARCH_FORWARD
        /// </param>
        /// <param name="caseSensitive">Determines whether the search is case sensitive</param>
        /// <returns>
        /// The screen location or Point.Empty if search string not found. The cursor is not moved.
        /// </returns>
        public Point findString(String _string, Point start, int length, int direction, bool caseSensitive)
        {
            if (!isStarted())
            {

                return Point.Empty;
            }
            if (start.X < 1 || start.X > loader.glmain.screen.logicalXSize || start.Y < 1 || start.Y > loader.glmain.screen.logicalYSize)
            {

                return Point.Empty;
            }
            int i, j;
            int n;

            n = 0;

            i = start.X - 1;
            if (direction != GlinkApi.SEARCH_FORWARD)
            {

                String reverse = string.Empty;

                for (int k = _string.Length - 1; k >= 0; )
                {

                    reverse += _string[k--];
                }
                findStringMatcher = new TextCursor((reverse), caseSensitive);

                for (j = start.Y - 1; j >= 0; j--)
                {

                    while (i >= 0)
                    {

                        if (findMatch(loader.glmain.screen.shadowChars[j * Screen.LOGICALXMAX + i]))
                        {

                            return new Point(i + 1, j + 1);

                        }
                        else
                        {

                            n++;
                            if (n > length)
                            {

                                return Point.Empty;

                            }
                        }
                        i--;
                    }
                    i = loader.glmain.screen.logicalXSize - 1;

                }
            }
            else
            {

                findStringMatcher = new TextCursor((_string), caseSensitive);

                for (j = start.Y - 1; j < loader.glmain.screen.logicalYSize; j++)
                {

                    while (i < loader.glmain.screen.logicalXSize)
                    {

                        if (findMatch(loader.glmain.screen.shadowChars[j * Screen.LOGICALXMAX + i]))
                        {

                            i = i - _string.Length + 1;
                            if (i < 0)
                            {

                                i = loader.glmain.screen.logicalXSize + i;
                                j--;

                            }
                            return new Point(i + 1, j + 1);

                        }
                        else
                        {

                            n++;
                            if (n > length)
                            {

                                return Point.Empty;

                            }
                        }
                        i++;
                    }
                    i = 0;

                }
            }
            return Point.Empty;

        }

        /// <summary>Sets the base directory for retrieving dynamically installed GLINK client files.</summary>
        /// <param name="dir">The specific directory URL to use for retrieving dynamically installed GLINK client files.</param>
        public void configBase(String dir)
        {
            if (restrictMode != 0)
            {

                return;
            }
            configHelper(StringTable.GetString2(37557), dir);


        }

        /// <summary>Sets the file directory for XFER_FTP, PRINTER, SPOOL and POFFLIN operations.</summary>
        /// <param name="dir">The file directory for XFER_FTP, PRINTER, SPOOL and POFFLIN.</param>
        public void fileBase(String dir)
        {
            if (restrictMode != 0)
            {

                return;
            }
            configHelper(StringTable.GetString2(37578), dir);


        }

        /// <summary>Flushes all serialized GlinkEvents.</summary>
        /// <remarks>Flushes all serialized GlinkEvents. This method is active only if serialization of events is activated.</remarks>
        /// <seealso cref="queueGlinkEvents(bool)">queueGlinkEvents(bool)</seealso>
        public void flushGlinkEvents()
        {
            if (glinkEvents != null)
            {
                glinkEvents.Clear();
            }
        }

        /// <summary>
        /// Returns the screen attributes of the <code>len</code> positions of the screen buffer from location start.
        /// </summary>
        /// <param name="start">The Point from where the search for attributes start</param>
        /// <param name="len">The length of attributes to look for.</param>
        /// <returns>An array of screen attributes of length = len</returns>
        public int[] getAttributes(Point start, int len)
        {
            if (!isStarted())
            {

                return null;
            }
            int i, j, k, l;
            int[] atts;

            bool isEmu3270 = loader.glmain.emu is no.gallavo.glink.Emulation2.Emu3270;
            atts = new int[len];
            j = start.X - 1;
            i = 0;
            int lastrow = loader.glmain.screen.logicalYSize;
            if (start.Y - 1 == loader.glmain.screen.logicalYSize)
            {
                lastrow++;
            }
            for (k = start.Y - 1; k < lastrow; )
            {
                while (j < loader.glmain.screen.logicalXSize)
                {
                    if (i >= len)
                    {

                        return atts;

                    }
                    l = k * Screen.LOGICALXMAX + j;
                    atts[i] = loader.glmain.screen.getPaintAtts(l) + ((loader.glmain.emu.getAtrMapVa(l) << 16) & unchecked((int)(0xff000000))) + ((loader.glmain.emu.getAtrMapFa(l) << 16) & 8323072);
                    if (isEmu3270)
                    {
                        if ((loader.glmain.emu.getAtrMapVa(l) & 32) != 0)
                        {
                            atts[i] += 8388608;

                        }

                    }
                    else if ((atts[i] & 15) == ((atts[i] >> 4) & 7))
                    {
                        atts[i] += 8388608;

                    }
                    if ((loader.glmain.emu.getAtrMapVa(l) & 64) != 0)
                    {
                        atts[i] += 32768;

                    }
                    j++;
                    i++;
                }
                j = 0;
                k++;
                if (k >= loader.glmain.screen.logicalYSize)
                {

                    k = 0;

                }
            }
            return atts;

        }

        /// <summary>
        /// Returns the screen attributes of the field found between location start and end on the screen.
        /// </summary>
        /// <param name="start">The Point from where the search for attributes start</param>
        /// <param name="end">The Point where the search for attributes end</param>
        /// <returns>An array of screen attributes with length corresponding to the field that starts at location start and ends at the last position before location end.</returns>
        public int[] getAttributes(Point start, Point end)
        {
            if (!isStarted())
            {

                return null;
            }
            return getAttributes(start, loader.glmain.emu.getFieldLength(start, end));

        }

        /// <summary>
        /// Returns an ArrayList of String objects, each representing an available session.
        /// </summary>
        /// <remarks>
        /// Returns an ArrayList of String objects, each representing an available session. Returns null if no sessions are found.
        /// </remarks>
        /// <returns>Returns an ArrayList of String objects, each representing an available session</returns>
        public ArrayList getAvailableSessions()
        {
            if (restrictMode != 0)
            {

                return null;
            }
            if (!isStarted())
            {
                ArrayList list = new ArrayList();
                int rc = getSessionList(list);
                if (rc == 0)
                {

                    return list;

                }
                if (rc < 1 || rc > 10)
                {
                    rc = 4;
                }
                notifyGlinkEvent(99, 9, getText(2028 + (rc - 1)));
                return null;

            }
            ArrayList sessions = loader.glmain.server.configHandler.profileList(6, true, false);
            if (sessions == null)
            {

                return null;
            }
            if (sessions.Count < 1)
            {

                return null;
            }
            return sessions;

        }

        private int getSessionList(ArrayList sessions)
        {

            Hashtable cinp = loader.addGlinkIniParams(configParams);

            return Server.getSessionList(sessions, cinp);

        }

        /// <summary>Returns the background color (in the RGB model) for the attribute code passed.</summary>
        /// <param name="attribute">The attribute code</param>
        /// <returns>The RGB value of the attribute background color as an integer.</returns>
        public int getBackgroundColor(int attribute)
        {

            return loader.glmain.config.screen.colourMap[((attribute >> 4) & 7) + 16].ToArgb();

        }

        /// <summary>Returns the total number of columns of the current underlying Emulator.</summary>
        /// <returns>
        /// The total number of columns of the current underlying Emulator. Zero if the emulator session is not started.
        /// </returns>
        public int getColumns()
        {

            if (!isStarted())
            {

                return 0;

            }
            return loader.glmain.screen.logicalXSize;

        }

        /// <summary>
        /// Returns the communication protocol in use by the Emulator.
        /// </summary>
        /// <returns>The communication protocol identifer as a number, or -1 if the session is not connected.</returns>
        public int getCommunicationProtocol()
        {

            if (!isConnected())
            {

                return -1;

            }
            String type = loader.glmain.config.com.type;

            if (type.Equals(StringTable.GetString2(37595)))
            {

                if (loader.glmain.config.com.ggateType != null)
                {
                    if (loader.glmain.config.com.ggateType.ToUpper().Equals(StringTable.GetString2(37606)))
                    {

                        return 6;

                    }
                }
                if (loader.glmain.config.com.ggateHm != null)
                {
                    if (loader.glmain.config.com.ggateHm.ToUpper().Equals(StringTable.GetString2(37615)))
                    {

                        return 5;

                    }
                }
                return 4;


            }
            if (type.Equals(StringTable.GetString2(37622)))
            {

                return 8;

            }
            if (type.Equals(StringTable.GetString2(33316)))
            {

                return 9;

            }
            if (type.Equals(StringTable.GetString2(7342)))
            {

                return 1;

            }
            if (type.Equals(StringTable.GetString2(37637)))
            {

                return 2;

            }
            if (type.Equals(StringTable.GetString2(37650)))
            {

                return 3;

            }
            if (type.Equals(StringTable.GetString2(7301)))
            {

                return 7;

            }
            if (type.Equals(StringTable.GetString2(14952)))
            {

                return 10;

            }
            if (type.Equals(StringTable.GetString2(37663)))
            {

                return 11;

            }
            return -1;

        }

        /// <summary>Returns the present cursor position on the screen in 1-based coordinates, zero if the session is not running.</summary>
        /// <returns>The present cursor position on the screen in 1-based coordinates, zero if the session is not running.</returns>
        public Point getCursor()
        {

            if (isStarted())
            {
                return loader.glmain.emu.getCursorPos1Based();

            }
            return new Point(0, 0);

        }

        /// <summary>Returns logical chars of the field starting at screen location start with length len.</summary>
        /// <param name="start">The start position</param>
        /// <param name="len">The length of the data to return</param>
        /// <returns>Logical chars of the field starting at screen location start with length len.</returns>
        public byte[] getDataBytes(Point start, int len)
        {
            if (loader.glmain == null)
            {

                return null;

            }
            int i, j, lastrow;
            byte[] bs = new byte[len];
            j = start.X - 1;
            i = 0;
            lastrow = loader.glmain.screen.logicalYSize;
            if (start.Y - 1 == loader.glmain.screen.logicalYSize)
            {
                lastrow++;

            }
            bool useLogical = loader.glmain.config.emu.defaultCharset;
            for (int k = start.Y - 1; k < lastrow; )
            {
                while (j < loader.glmain.screen.logicalXSize)
                {
                    if (i >= len)
                    {

                        return bs;

                    }
                    if (useLogical)
                    {

                        bs[i] = unchecked((byte)(loader.glmain.screen.shadowChars[k * Screen.LOGICALXMAX + j]));

                    }
                    else
                    {

                        bs[i] = unchecked((byte)(loader.glmain.emu.unicodeToGlink(loader.glmain.screen.shadowChars[k * Screen.LOGICALXMAX + j])[0] & 255));

                    }
                    j++;
                    i++;
                }
                j = 0;
                k++;
                if (k >= loader.glmain.screen.logicalYSize)
                {

                    k = 0;

                }
            }
            return bs;

        }

        /// <summary>Returns logical chars of the field starting at screen location start with end point as end - 1.</summary>
        /// <param name="start">The start position</param>
        /// <param name="end">The first position after the data field</param>
        /// <returns>Logical chars of the field starting at screen location start with end point as end - 1.</returns>
        public byte[] getDataBytes(Point start, Point end)
        {
            if (loader.glmain == null)
            {

                return null;

            }
            return getDataBytes(start, loader.glmain.emu.getFieldLength(start, end));

        }

        /// <summary>Returns the Unicode characters of the field starting at screen location start with length len.</summary>
        /// <param name="start">The start position</param>
        /// <param name="len">The length of the data to return</param>
        /// <returns>An array of Unicode characters of length len.</returns>
        public char[] getDataChars(Point start, int len)
        {
            if (loader.glmain == null)
            {

                return null;

            }
            return loader.glmain.screen.getShadowChars(start, len);

        }

        /// <summary>Returns the Unicode characters of the field starting at screen location start with end point as end - 1.</summary>
        /// <param name="start">The start position</param>
        /// <param name="end">The first position after the data field</param>
        /// <returns>Unicode chars of the field starting at screen location start with end point as end - 1.</returns>
        public char[] getDataChars(Point start, Point end)
        {
            if (loader.glmain == null)
            {

                return null;

            }
            return getDataChars(start, loader.glmain.emu.getFieldLength(start, end));

        }

        /// <summary>Returns the length of the field between screen location start and the screen location end - 1.</summary>
        /// <param name="start">The start of the field</param>
        /// <param name="end">The first position after the data field</param>
        /// <returns>
        /// The length of the field, zero if no session exists.
        /// </returns>
        public int getDataLength(Point start, Point end)
        {

            if (loader.glmain == null)
            {

                return 0;

            }
            return loader.glmain.emu.getFieldLength(start, end);

        }

        /// <summary>Returns the default screen color attribute of the configuration.</summary>
        /// <returns>The default screen color attribute, 0 if the session is not started.</returns>
        public int getDefaultColorAttribute()
        {
            if (!isStarted())
            {

                return 0;

            }
            return loader.glmain.config.screen.scrColor;

        }

        /// <summary>
        /// Returns the current Emulator type in use.
        /// </summary>
        /// <returns>The Emulator type as a number, or -1 if the session is not connected.</returns>
        public int getEmulationType()
        {

            if (!isConnected())
            {

                return -1;

            }
            String key = loader.glmain.emu.emuShort();

            if (key.Equals(StringTable.GetString2(5857)))
            {

                return 1;

            }
            if (key.Equals(StringTable.GetString2(7294)))
            {
                return 2;

            }
            if (key.Equals(StringTable.GetString2(7321)))
            {

                if (loader.glmain.emu.getVipMode() == 0)
                {
                    return 4;

                }
                return 3;

            }
            if (key.Equals(StringTable.GetString2(37672)))
            {

                return 5;

            }
            if (key.Equals(StringTable.GetString2(1287)))
            {

                return 6;

            }
            if (key.Equals(StringTable.GetString2(1296)))
            {

                return 7;

            }
            if (key.Equals(StringTable.GetString2(37681)))
            {

                return 8;

            }
            if (key.Equals(StringTable.GetString2(7481)))
            {

                return 9;

            }
            if (key.Equals(StringTable.GetString2(37690)))
            {

                return 11;

            }
            return 10;

        }

        /// <summary>Returns the field definitions for the current screen in 1-based coordinates.</summary>
        /// <remarks>
        /// Returns the field definitions for the current screen in 1-based coordinates.
        /// Null is returned if the session is not started.
        /// </remarks>
        /// <returns>The fields found for the current screen in 1-based coordinates.</returns>
        public GlinkFields getFields()
        {
            if (!isStarted())
            {

                return null;

            }
            if (fields == null)
            {

                fields = new GlinkFields(loader, false, false);

            }
            else
            {

                fields.refresh();

            }
            return fields;

        }

        /// <summary>The same as getFields(), but the fields also hold their end coordinates.</summary>
        /// <returns>List of fields including their end coordinates.</returns>
        public GlinkFields getFieldsEx()
        {
            if (!isStarted())
            {


                return null;
            }
            if (fieldsEx == null)
            {
                fieldsEx = new GlinkFields(loader, false, true);

            }
            else
            {
                fieldsEx.refresh();

            }
            return fieldsEx;

        }

        /// <summary>Method to get GlinkEvents from the emulator.</summary>
        /// <remarks>
        /// Returns the first GlinkEvent in the event queue with the corresponding eventCode (any event if eventCode is zero).
        /// Events with other codes that are ahead in the queue are discarded. If the queue is empty the method waits up to
        /// timeout milliseconds for an event.
        /// </remarks>
        /// <param name="eventCode">The event number</param>
        /// <param name="timeout">The timeout for retrieving the event.</param>
        /// <returns>The GlinkEvent object. null if no event with the specific event number is found.</returns>
        public GlinkEvent getGlinkEvent(int eventCode, long timeout)
        {
            if (glinkEvents == null)
            {
                glinkEvents = new ArrayList();
            }
            do
            {
                if (glinkEvents.Count <= 0)
                {

                    if (timeout > 0)
                    {
                        suspendForGlinkEvents(timeout);
                    }
                    if (glinkEvents.Count <= 0)
                    {

                        return null;

                    }
                }
                GlinkEvent event_ = (GlinkEvent)glinkEvents[0];
                glinkEvents.RemoveAt(0);
                if (eventCode == 0 || event_.getEventCode() == eventCode)
                {

                    return event_;
                }
            }
            while (true);
        }

        /// <summary>Returns the foreground color (in the RGB model) for the attribute code passed.</summary>
        /// <param name="attribute">The attribute code</param>
        /// <returns>The RGB value of the attribute foreground color as an integer.</returns>
        public int getForegroundColor(int attribute)
        {

            return loader.glmain.config.screen.colourMap[attribute & 15].ToArgb();

        }

        /// <summary>Returns the version string of the emulator.</summary>
        /// <returns>A string with the release number.</returns>
        public String getGlinkVersion()
        {
            String lv = StringTable.GetString2(37699) + no.gallavo.glink.utils.GlinkVersion.releaseNumber;
            return lv;

        }

        /// <summary>
        /// Returns the list set through setInteractiveComParams, null if it is empty or not set.
        /// </summary>
        /// <returns>The list set through setInteractiveComParams, null if it is empty or not set.</returns>
        public ArrayList getInteractiveComParams()
        {
            if (interactiveParams == null || interactiveParams.Count <= 0)
            {

                return null;
            }
            return interactiveParams;

        }

        /// <summary>Returns the profile data for a profile specified by name and type in the configuration list.</summary>
        /// <param name="type">Identifier for the profile type.</param>
        /// <param name="name">The name of the requested profile</param>
        /// <returns>The requested data, null if not found.</returns>
        public byte[] getProfile(int type, String name)
        {
            if (restrictMode != 0)
            {

                return null;
            }
            GlinkConfiguration config = getConfig(type, name);
            if (config == null)
            {
                return null;
            }
            String sp = config.getProfile(type, name);
            if (sp == null)
            {
                return null;
            }
            if (type == 5 || type == 2)
            {
                if (sp.IndexOf('=') <= 0)
                {

                    return null;

                }
            }
            return no.gallavo.glink.utils.GByteStringConv.stringToByteArray(sp);

        }

        /// <summary>Returns the names of the configurations in the configuration list.</summary>
        /// <returns>The names of the configurations in the configuration list, null if none.</returns>
        public byte[] getProfileList()
        {
            if (restrictMode != 0)
            {

                return null;
            }
            if (glinkConfigurations == null)
            {

                return null;

            }
            GlinkConfiguration glinkConfiguration;
            String configNames = string.Empty;
            int th = glinkConfigurations.Count;
            for (int i = 0; i < th; i++)
            {
                glinkConfiguration = (GlinkConfiguration)glinkConfigurations[i];
                if (glinkConfiguration == null)
                {
                    continue;
                }
                configNames += glinkConfiguration.getName() + StringTable.GetString2(37716);
            }
            if (configNames == null || configNames.Length <= 0)
            {

                return null;

            }
            return no.gallavo.glink.utils.GByteStringConv.stringToByteArray(configNames);

        }

        /// <summary>Returns the total number of rows of the current underlying Emulator.</summary>
        /// <returns>
        /// The total number of rows of the current underlying Emulator. Zero if the emulator session is not started.
        /// </returns>
        public int getRows()
        {

            if (!isStarted())
            {

                return 0;

            }
            return loader.glmain.screen.logicalYSize;

        }

        /// <summary>Returns the screen character set in use.</summary>
        /// <returns>The screen character set, or null if the default character set is used or no session is running.</returns>
        public String getScreenCharacterSet()
        {

            if (!isStarted())
            {

                return null;

            }
            if (loader.glmain.config.emu.defaultCharset)
            {


                return null;
            }
            return loader.glmain.config.emu.charset;

        }

        /// <summary>Returns the GLINK screen mode.</summary>
        /// <returns>The screen mode or -1 if the session is not started.</returns>
        public int getScreenMode()
        {
            if (!isStarted())
            {

                return -1;

            }
            return loader.glmain.emu.getVipMode();

        }

        /// <summary>Returns any marked area as a GlinkScreenArea.</summary>
        /// <remarks>Returns any marked area as a GlinkScreenArea. Returns null if no area is marked.</remarks>
        /// <returns>The marked area.</returns>
        public GlinkScreenArea getMarkedScreenArea()
        {
            Point start = new Point();

            Point end = new Point();

            if (!isStarted())
            {

                return null;
            }
            if (loader.glmain.screen.marker == null)
            {

                return null;

            }
            if (!loader.glmain.screen.marker.isActive())
            {

                return null;

            }
            start.X = loader.glmain.screen.marker.getMarkStart().X + 1;
            start.Y = loader.glmain.screen.marker.getMarkStart().Y + 1;
            end.X = loader.glmain.screen.marker.getMarkEnd().X;
            if (end.X > loader.glmain.screen.logicalXSize)
            {

                end.X = loader.glmain.screen.logicalXSize;

            }
            end.Y = loader.glmain.screen.marker.getMarkEnd().Y + 1;
            return getScreenArea(start, end, loader.glmain.screen.marker.isRectangle());

        }

        /// <summary>Marks a screen area.</summary>
        /// <remarks>Marks a screen area.</remarks>
        /// <param name="start">The origo of the marked area</param>
        /// <param name="end">The end of the marked area</param>
        /// <param name="rectangle">false if lines are marked, true if a rectangle is marked</param>
        public void markScreenArea(Point start, Point end, bool rectangle)
        {

            if (!isStarted())
            {

                return;
            }
            if (loader.glmain.screen.marker == null)
            {

                return;

            }
            if (rectangle != loader.glmain.config.screen.markRectangles)
            {

                loader.glmain.config.screen.markRectangles = rectangle;
                loader.glmain.commands.commands[119].setToggled(loader.glmain.config.screen.markRectangles);

            }
            if (start.X < 1 || start.X > loader.glmain.screen.logicalXSize || end.X > loader.glmain.screen.logicalXSize ||
                start.Y < 1 || start.Y > loader.glmain.screen.logicalYSize || end.Y < 1 || end.Y > loader.glmain.screen.logicalYSize)
            {
                // mark nothing if invalid coordinates are handed to us.

                loader.glmain.screen.marker.setMark(0, 0, 0, 0);
            }
            else
            {
                loader.glmain.screen.marker.setMark(start.X - 1, start.Y - 1, end.X, end.Y - 1);

            }
        }

        /// <summary>Returns a GlinkScreenArea delimited by position start and end on the screen.</summary>
        /// <remarks>
        /// Returns a GlinkScreenArea delimited by position start and end on the screen. If the rectangle flag is set to false then the
        /// selected area is from start and to the end position. If rectangle is true then the
        /// area is a rectangle starting at start and finish at end positions.
        /// </remarks>
        /// <param name="start">The start position</param>
        /// <param name="end">The end position</param>
        /// <param name="rectangle">false if screen area is ends at second coordinate, true if the screen area is a rectangle</param>
        /// <returns>The screen area.</returns>
        public GlinkScreenArea getScreenArea(Point start, Point end, bool rectangle)
        {
            String _str = string.Empty;

            if (!isStarted())
            {

                return null;
            }
            if (start.X < 1 || start.X > loader.glmain.screen.logicalXSize || end.X > loader.glmain.screen.logicalXSize ||
                start.Y < 1 || start.Y > loader.glmain.screen.logicalYSize || end.Y < 1 || end.Y > loader.glmain.screen.logicalYSize)
            {
                return null;

            }
            if (start.Y * loader.glmain.screen.logicalXSize + start.X > end.Y * loader.glmain.screen.logicalXSize + end.X)
            {

                return null;

            }
            if (rectangle)
            {
                if (end.X < start.X)
                {

                    return null;

                }
                for (int k = 0; start.Y + k <= end.Y; k++)
                {

                    _str += getString(new Point(start.X, start.Y + k), new Point(end.X, start.Y + k));

                }
            }
            else
            {
                _str = getString(start, end);

            }
            return new GlinkScreenArea(start, end, rectangle, _str);

        }

        /// <summary>Gets the current session name.</summary>
        /// <returns>The name of the current session, or the configured session name if the emulator is not started.</returns>
        public String getSessionName()
        {
            if (!isStarted())
            {

                return (String)(configParams[StringTable.GetString2(37719)]);

            }
            return loader.glmain.config.getName();

        }

        /// <summary>Returns the the complete screen image of the present screen buffer.</summary>
        /// <remarks>
        /// Returns the the complete screen image of the present screen buffer.
        /// The string will contain no carriage returns.
        /// </remarks>
        /// <returns>The complete screen image of the present screen buffer.</returns>
        public String getString()
        {
            if (loader.glmain == null)
            {

                return null;

            }
            return new String(getDataChars(new Point(1, 1), loader.glmain.screen.logicalXSize * loader.glmain.screen.logicalYSize));

        }

        /// <summary>Returns the field found on the screen from screen location position start to screen location position end -1.</summary>
        /// <param name="start">The start screen location position</param>
        /// <param name="end">The first screen location position after the field</param>
        /// <returns>The string contained in the field delimited by the coordinates start and end.</returns>
        public String getString(Point start, Point end)
        {
            if (loader.glmain == null)
            {

                return null;

            }
            return new String(getDataChars(start, loader.glmain.emu.getFieldLength(start, end)));

        }

        /// <summary>Returns the variable fields for the current screen in 1-based coordinates.</summary>
        /// <returns>The variable fields found for the current screen in 1-based coordinates.</returns>
        public GlinkFields getVariableFields()
        {
            if (!isStarted())
            {

                return null;

            }
            if (variableFields == null)
            {

                variableFields = new GlinkFields(loader, true, false);

            }
            else
            {

                variableFields.refresh();

            }
            return variableFields;

        }

        /// <summary>The same as getVariableFields(), but the fields also hold their end coordinates.</summary>
        /// <returns>List of variable fields including their end coordinates.</returns>
        public GlinkFields getVariableFieldsEx()
        {
            if (!isStarted())
            {


                return null;
            }
            if (variableFieldsEx == null)
            {
                variableFieldsEx = new GlinkFields(loader, true, true);

            }
            else
            {
                variableFieldsEx.refresh();

            }
            return variableFieldsEx;

        }

        /// <summary>Checks whether the emulator is connected.</summary>
        /// <returns>true if the session is started and the communication is going, false otherwise.</returns>
        public bool isConnected()
        {
            if (!isStarted())
            {

                return false;

            }
            return loader.glmain.com.isComGoing();

        }

        /// <summary>
        /// Returns true is the emulator session is in messageMode.
        /// </summary>
        /// <returns>true session is in message state</returns>
        public bool isMessageModeOn()
        {
            return messageModeOn2;
        }

        /// <summary>Returns true if passed screen area matches the current screen.</summary>
        /// <remarks>Returns true if passed screen area matches the current screen.</remarks>
        /// <returns>true if current screen matches input area, false otherwise.</returns>
        public bool isScreenAreaMatch(GlinkScreenArea sa)
        {
            String _str = string.Empty;

            if (sa == null)
            {

                return false;

            }
            Point p1 = sa.getStart();
            Point p2 = sa.getEnd();
            if (sa.isRectangle())
            {
                for (int j = 0; p1.Y + j <= p2.Y; j++)
                {

                    _str += getString(new Point(p1.X, p1.Y + j), new Point(p2.X, p1.Y + j));

                }
            }
            else
            {
                _str = getString(p1, p2);

            }
            return _str.Equals(sa.getString());

        }

        /// <summary>Returns true if the passed session name matches any of the available sessions.</summary>
        /// <param name="name">A session name</param>
        /// <param name="sessions">a list of available sessions. If null, a fresh list will be generated.</param>
        /// <returns>
        /// true if the passed session name matches any of the available sessions. false if not or if no sessions are found.
        /// </returns>
        public bool isSessionAvailable(String name, ArrayList sessions)
        {

            if (restrictMode != 0)
            {

                return false;
            }
            if (name == null)
            {

                return false;

            }
            if (sessions == null)
            {

                sessions = getAvailableSessions();

            }
            if (sessions == null)
            {

                return false;

            }
            for (int i = 0; i < sessions.Count; i++)
            {
                if (name.Equals((String)sessions[i]))
                {

                    return true;

                }
            }
            return false;

        }

        /// <summary>Returns if the splash screen is visible.</summary>
        /// <returns>true if the splash screen is visible.</returns>
        public bool isSplashScreenVisible()
        {
            return splashScreenVisible;
        }

        /// <summary>Returns if current Adaptor instance is running.</summary>
        /// <returns>true is API is started.</returns>
        public bool isStarted()
        {
            if (loader.glmain == null)
            {

                return false;

            }
            return loader.isStarted();

        }

        /// <summary>Returns true if the turn of the connection is known.</summary>
        /// <returns>true only if client is connected and a GLINK turn is known.</returns>
        public bool isTurnKnown()
        {
            if (!isConnected())
            {

                return false;

            }
            return loader.glmain.com.isTurnKnown();

        }

        /// <summary>Returns true if Glink is not waiting for a host response.</summary>
        /// <remarks>
        /// Returns true if Glink is not waiting for a host response, that is the keyboard is not locked.
        /// </remarks>
        /// <returns>true if Glink is not waiting for a host response.</returns>
        public bool isTurnReceived()
        {
            if (!isStarted())
            {

                return false;

            }
            return !loader.glmain.emu.isKeybLocked();

        }

        /// <summary>Provides free form information.</summary>
        /// <remarks>
        /// Valid keys are:
        /// <p>
        /// -1: The loader object.
        /// 0: returns Boolean, true if the enterprise version is running.
        /// 2: returns Boolean, true if a status line message is shown.
        /// </remarks>
        /// <param name="key"></param>
        /// <returns>The requested object information.</returns>
        public object xInfo(int key)
        {
            switch (key)
            {
                case -1:
                    return loader;

                case 0:
                    return loader.glmain.isEnterpriseVersion();

                case 2:
                    return loader.glmain.emu.isStatusLineMessage();
            }
            return null;

        }

        /// <summary>Returns true if the emulator is visible, false if not.</summary>
        /// <remarks>
        /// Returns true if the emulator is visible, false if not. If the session is not started the configured visibility is returned.
        /// </remarks>
        /// <returns> true if the emulator is visible false otherwise.</returns>
        public bool isVisible()
        {
            if (isStarted())
            {


                return loader.glmain.isVisible();
            }
            String vis = (String)configParams[StringTable.GetString2(37742)];
            if (vis == null)
            {

                return false;

            }
            return vis.ToUpper().Equals(StringTable.GetString2(37775));

        }

        /// <summary>Enables message buffer overwrite.</summary>
        /// <param name="overwrite">true if enabled, false not.</param>
        public void messageModeBufferOverwrite(bool overwrite)
        {
            messageModeOverwrite = overwrite;

        }

        /// <summary>Disables messagemode.</summary>
        public void messageModeOff()
        {
            if (restrictMode != 0)
            {

                return;
            }
            messageModeOn2 = false;
            suppressEmulator = true;
            UnlockLine();

        }

        /// <summary>Enables messagemode which buffers host data, see method messageModeReceive.</summary>
        /// <remarks>
        /// Host data is stored in a buffer of size 2048 bytes.
        /// </remarks>
        public void messageModeOn()
        {
            if (restrictMode != 0)
            {

                return;
            }
            messageModeOn(2048, false);

        }

        /// <summary>The extended version of messageModeOn().</summary>
        /// <remarks>
        /// Host data is stored in a buffer of size bufsize, at least 200 bytes.
        /// </remarks>
        /// <param name="bufsize">The buffer size</param>
        /// <param name="processHostData">The value returned by processHostChar while in messagemode</param>
        public void messageModeOn(int bufsize, bool processHostData)
        {
            if (restrictMode != 0)
            {

                return;
            }
            if (bufsize < 200)
            {
                bufsize = 200;
            }
            if (messageModeBuffer == null)
            {

                messageModeBuffer = new byte[bufsize];

            }
            else if (messageModeBuffer.Length < bufsize)
            {

                messageModeBuffer = new byte[bufsize];

            }
            messageModeOn2 = true;
            messageCount = 0;
            messageModeOverwrite = false;
            UnlockLine();
            suppressEmulator = processHostData;

        }

        /// <summary>Returns the complete contents of the message receive buffer maintained in messagemode.</summary>
        /// <remarks>
        /// Non blocking call. Character translation to ASCII is performed in case of an EBCDIC session.
        /// </remarks>
        /// <returns>The contents of the message buffer.</returns>
        public String messageModeReceive()
        {
            if (messageCount <= 0)
            {

                return null;

            }
            lock (messageModeBuffer)
            {
                String bs = no.gallavo.glink.utils.GByteStringConv.byteArrayToString(messageModeBuffer, 0, messageCount);
                messageCount = 0;

                UnlockLine();

                if (loader.glmain.emu.isEbcdicSession())
                {

                    bs = translateBuffer(bs, GlinkApi.EBCDIC_TO_ASCII);

                }
                return bs;
            }
        }

        /// <summary>
        /// Returns the contents of the message receive buffer maintained in messagemode, blocking until the turn is received, the buffer is full, or connection is lost.
        /// </summary>
        /// <returns>The contents of the message buffer.</returns>
        public String messageModeReceiveSync()
        {
            if (messageModeBuffer == null)
            {

                return null;

            }
            return messageModeReceiveSync(messageModeBuffer.Length);

        }

        /// <summary>
        /// Returns the contents of the message receive buffer maintained in messagemode, blocking until the turn is received, maxlen bytes are available, or connection is lost.
        /// </summary>
        /// <param name="maxlen">The maximum length of the returned string.</param>
        /// <returns>The contents of the message buffer.</returns>
        public String messageModeReceiveSync(int maxlen)
        {
            if (!isStarted())
            {

                return null;
            }
            do
            {
                if (maxlen <= messageCount || !isConnected())
                {

                    return getMessageTextMax(maxlen);

                }
                if (isTurnKnown())
                {
                    if (isTurnReceived())
                    {

                        return getMessageTextMax(maxlen);

                    }
                }
                if (messageCount == messageModeBuffer.Length && maxlen > messageModeBuffer.Length)
                {
                    growMessageBuffer(maxlen + 20);
                }
                suspendForMessageModeSync();
            }
            while (true);
        }

        /// <summary>Same as messageModeSend(s, true).</summary>
        /// <param name="s">The buffer to send.</param>
        public void messageModeSend(String s)
        {
            messageModeSend(s, true);
        }

        /// <summary>Sends a string to the host.</summary>
        /// <remarks>
        /// Sends a string to the host, translated to EBCDIC in case of an EBCDIC session.
        /// </remarks>
        /// <param name="s">The buffer to send.</param>
        /// <param name="passTurn">true to signal the end of the send operation.</param>
        public void messageModeSend(String s, bool passTurn)
        {
            if (!isStarted())
            {

                return;
            }
            waitForTurn();
            if (loader.glmain.emu.isEbcdicSession())
            {

                s = translateBuffer(s, ASCII_TO_EBCDIC);

            }
            loader.glmain.com.comSendStr(s);
            messageModeEndSend(passTurn);

        }

        /// <summary>Returns the complete contents of the message receive buffer maintained in messagemode.</summary>
        /// <returns>The contents of the message buffer.</returns>
        public byte[] messageModeReceiveBytes()
        {
            if (messageCount <= 0)
            {

                return null;

            }
            lock (messageModeBuffer)
            {
                byte[] bytes = new byte[messageCount];
                System.Array.Copy(messageModeBuffer, 0, bytes, 0, messageCount);
                messageCount = 0;

                UnlockLine();

                return bytes;
            }
        }

        /// <summary>
        /// Returns the contents of the message receive buffer maintained in messagemode, blocking until the turn is received, the buffer is full, or connection is lost.
        /// </summary>
        /// <returns>The contents of the message buffer.</returns>
        public byte[] messageModeReceiveBytesSync()
        {
            if (messageModeBuffer == null)
            {

                return null;

            }
            return messageModeReceiveBytesSync(messageModeBuffer.Length);

        }

        /// <summary>
        /// Returns the contents of the message receive buffer maintained in messagemode, blocking until the turn is received, maxlen bytes are available, or connection is lost.
        /// </summary>
        /// <param name="maxlen">The maximum length of the returned data.</param>
        /// <returns>The contents of the message buffer.</returns>
        public byte[] messageModeReceiveBytesSync(int maxlen)
        {
            if (!isStarted())
            {

                return null;
            }
            do
            {
                if (maxlen <= messageCount || !isConnected())
                {

                    return getMessageBytesMax(maxlen);

                }
                if (isTurnKnown())
                {

                    if (isTurnReceived())
                    {

                        return getMessageBytesMax(maxlen);

                    }
                }
                if (messageCount == messageModeBuffer.Length && maxlen > messageModeBuffer.Length)
                {
                    growMessageBuffer(maxlen + 20);
                }
                suspendForMessageModeSync();
            }
            while (true);
        }

        /// <summary>Same as messageModeSendBytes(byte [], offset, len, true).</summary>
        /// <param name="s">The bytes</param>
        /// <param name="offset">The data offset in s</param>
        /// <param name="len">The number of data from s to send.</param>
        public void messageModeSendBytes(byte[] s, int offset, int len)
        {
            messageModeSendBytes(s, offset, len, true);

        }

        /// <summary>Sends bytes to the host.</summary>
        /// <param name="s">The bytes</param>
        /// <param name="offset">The data offset in s</param>
        /// <param name="len">The number of data from s to send.</param>
        /// <param name="passTurn">true to signal the end of the send operation.</param>
        public void messageModeSendBytes(byte[] s, int offset, int len, bool passTurn)
        {
            if (!isStarted() || s == null)
            {

                return;
            }
            waitForTurn();
            for (int i = 0; i < len; i++)
            {
                loader.glmain.com.comBSend(s[i + offset] & 255);

            }
            messageModeEndSend(passTurn);

        }

        /// <summary>Grows the message buffer to a number of bytes equal to bufLen.</summary>
        /// <remarks>Nothing is done if overwrite is enabled or bufLen is not greater than the current messagemode buffer length.</remarks>
        /// <param name="bufLen">The new length of the buffer.</param>
        private void growMessageBuffer(int bufLen)
        {
            if (messageModeOverwrite)
            {

                return;

            }
            if (messageModeBuffer == null)
            {
                messageModeBuffer = new byte[bufLen];

                return;
            }
            if (bufLen <= messageModeBuffer.Length)
            {

                return;

            }
            lock (messageModeBuffer)
            {
                byte[] bytes = new byte[bufLen];
                if (messageCount > 0)
                {
                    System.Array.Copy(messageModeBuffer, 0, bytes, 0, messageCount);
                }
                messageModeBuffer = bytes;
            }
            UnlockLine();

        }

        /// <summary>Returns max bufLen bytes from the message buffer if available.</summary>
        /// <remarks>
        /// Returns max bufLen bytes from the message buffer if available. Returns null if no data available.
        /// Character translation is performed in case of EBCDIC session.
        /// </remarks>
        /// <param name="bufLen">The maximum length of the returned data.</param>
        /// <returns>The data.</returns>
        private String getMessageTextMax(int bufLen)
        {
            if (messageCount <= 0)
            {

                return null;

            }
            lock (messageModeBuffer)
            {
                if (bufLen > messageCount)
                {

                    bufLen = messageCount;

                }
                String @string = no.gallavo.glink.utils.GByteStringConv.byteArrayToString(messageModeBuffer, 0, bufLen);
                if (loader.glmain.emu.isEbcdicSession())
                {
                    @string = translateBuffer(@string, EBCDIC_TO_ASCII);
                }
                messageCount -= bufLen;
                if (messageCount > 0)
                {

                    System.Array.Copy(messageModeBuffer, bufLen, messageModeBuffer, 0, messageCount);

                }
                UnlockLine();

                return @string;

            }
        }

        /// <summary>Returns max bufLen bytes from the message buffer if available.</summary>
        /// <remarks>
        /// Returns max bufLen bytes from the message buffer if available. Returns null if no data available.
        /// </remarks>
        /// <param name="bufLen">The maximum length of the returned data.</param>
        /// <returns>The data.</returns>
        private byte[] getMessageBytesMax(int bufLen)
        {
            if (messageCount <= 0)
            {

                return null;

            }
            byte[] buf;
            lock (messageModeBuffer)
            {
                if (bufLen > messageCount)
                {

                    bufLen = messageCount;

                }
                buf = new byte[bufLen];
                System.Array.Copy(messageModeBuffer, 0, buf, 0, bufLen);
                messageCount -= bufLen;
                if (messageCount > 0)
                {

                    System.Array.Copy(messageModeBuffer, bufLen, messageModeBuffer, 0, messageCount);

                }
                UnlockLine();

                return buf;

            }
        }

        /// <summary>Signals the end of a send operation and locks the keyboard, if the turn is known.</summary>
        /// <remarks>Used in connection with the messageModeSend*-methods.</remarks>
        /// <param name="passTurn"></param>
        private void messageModeEndSend(bool passTurn)
        {
            if (passTurn)
            {
                if (isTurnKnown())
                {
                    loader.glmain.com.comEndSignal();
                    loader.glmain.emu.setKeybLocked(true);

                }
            }
        }

        /// <summary>Disables screen rendering and the toolbar.</summary>
        public void noScreen()
        {
            configHelper(StringTable.GetString2(37742), StringTable.GetString2(37784));
            configHelper(StringTable.GetString2(37795), StringTable.GetString2(37775));
            configHelper(StringTable.GetString2(37828), StringTable.GetString2(37775));

        }

        /// <summary>Configures which command keys are notified of, default is to not notify for any.</summary>
        /// <remarks>
        /// The information is retrieved by a call to the getGlinkEvent method. Configure
        /// as many commands keys as you want by repeatedly calling the method. Pass -1 to notify of all command keys.
        /// </remarks>
        /// <param name="commandKey">The command key identifier to notify about.</param>
        public void notifyCommandKey(int commandKey)
        {
            if (commandKey == -1)
            {
                alwaysNotifyCommandKeys = true;
                return;

            }
            if (commandKeys == null)
            {
                commandKeys = new ArrayList(1);
            }
            else
            {
                removeNotifyCommandKey(commandKey);
            }
            int i = commandKeys.Add(commandKey);

        }

        /// <summary>Controls whether or not data block information will be returned as Glinkevents.</summary>
        /// <remarks>
        /// The default is no notification.
        /// </remarks>
        /// <param name="enable">true if data blocks shall be included in the GlinkEvents</param>
        public void notifyDataBlocks(bool enable)
        {
            notifyDataBlocksEnabled = enable;

        }

        /// <summary>Method for notification of GlinkEvents.</summary>
        /// <param name="eventCode">The event to notify of</param>
        public void notifyGlinkEvent(int eventCode)
        {

            if (eventCode == 15 && !notifyDataBlocksEnabled)
            {

                return;
            }
            if (eventCode == 3)
            {
                oldTurnState = -1;



            }
            else if (eventCode == 6 || eventCode == 7)
            {

                if (!isConnected() || eventCode == oldTurnState)
                {

                    return;

                }
                oldTurnState = eventCode;
                if (eventCode == 7 && screenareas != null)
                {
                    computeScreenAreaMatches();

                }
            }
            else if (eventCode == 2)
            {

                loader.glmain = null;


            }
            if (suppressTurnReceivedEvents || (eventCode != 6))
            {
                fireGlinkEvent(eventCode, 0, (string)null);

                if (eventListenerCount > 0 && glinkEvents == null)
                {
                    EventDispatcher eventDispatcher = new EventDispatcher(this);
                    eventDispatcher.Dispatch(eventCode, 0, null);
                }
            }


        }

        /// <summary>Method for notification on GlinkEvents.</summary>
        /// <param name="eventCode">The event to notify of</param>
        /// <param name="value">The value of the event.</param>
        /// <param name="valueText">The string value of the event.</param>
        public void notifyGlinkEvent(int eventCode, int value, String valueText)
        {
            if (suppressTurnReceivedEvents || (eventCode != 6))
            {
                fireGlinkEvent(eventCode, value, valueText);

                if (eventListenerCount > 0 && glinkEvents == null)
                {
                    EventDispatcher eventDispatcher = new EventDispatcher(this);
                    eventDispatcher.Dispatch(eventCode, value, valueText);
                }
            }
        }

        /// <summary>
        /// Notifies of a message event when messagemode is on.
        /// </summary>
        public void notifyMessage()
        {
            if (!messageModeOn2)
            {
                return;
            }
            notifyGlinkEvent(10, 0, (string)null);

        }

        /// <summary>Configures which keys are notified of.</summary>
        /// <remarks>
        /// Pass -1 to notify of all keys.
        /// </remarks>
        /// <param name="key">The key</param>
        public void notifyKey(int key)
        {
            if (key == -1)
            {
                alwaysNotifyKeys = true;
                return;

            }
            if (keys == null)
            {
                keys = new ArrayList(1);
            }
            else
            {
                removeNotifyKey(key);
            }
            int i = keys.Add(key);

        }

        /// <summary>Configures notification when a certain screen area occurs.</summary>
        /// <remarks>
        /// The information is retrieved by a call to the getGlinkEvent method.
        /// </remarks>
        /// <param name="screenArea">The screen area definition.</param>
        /// <param name="identity">The identity of the screen area (chosen by the user)</param>
        /// <param name="removeAfterwards">When the screen area is matched the notification can be canceled or remain.</param>
        public void notifyScreenArea(GlinkScreenArea screenArea, int identity, bool removeAfterwards)
        {
            String _str;
            if (removeAfterwards)
            {
                _str = StringTable.GetString2(37859);

            }
            else
            {
                _str = StringTable.GetString2(37862);

            }
            _str += identity;

            if (screenareas == null)
            {
                screenareas = new Hashtable();
            }
            else
            {

                removeNotifyScreenArea(identity);
            }
            screenareas.Add(_str, screenArea);

        }

        /// <summary>Configures notification when a certain string is received from the host.</summary>
        /// <param name="_string">The string to search for</param>
        /// <param name="caseSensitive">true if the search is case sensitive, false otherwise.</param>
        /// <param name="identity">The identity of the notification</param>
        /// <param name="removeAfterwards">true if the notification is removed after a match.</param>
        public void notifyString(String _string, bool caseSensitive, int identity, bool removeAfterwards)
        {
            removeNotifyString(identity);

            int i = notifyStringMatcher.Add(new TextCursor(_string, caseSensitive, identity, removeAfterwards));
            findStringCount = notifyStringMatcher.Count;

        }

        /// <summary>Disables the toolbar.</summary>
        public void noToolbar()
        {
            configHelper(StringTable.GetString2(37795), StringTable.GetString2(37775));

        }

        /// <summary>Configures serialized GlinkEvent notification.</summary>
        /// <remarks>
        /// If the enable flag is set to true GlinkEvents are queued and returned via the getGlinkEvent method.
        /// If false, the queue is flushed and removed.
        /// </remarks>
        /// <param name="enable">True is serialized ordering is to be activated</param>
        public void queueGlinkEvents(bool enable)
        {
            if (enable)
            {
                notSerializeGlinkEvents = false;
                if (glinkEvents == null)
                {
                    glinkEvents = new ArrayList();
                }

            }
            else
            {
                // Flush any events not retrieved.
                notSerializeGlinkEvents = true;
                flushGlinkEvents();
                glinkEvents = null;

            }
        }

        /// <summary>Removes notification for a command key.</summary>
        /// <remarks>Use -1 to cancel notification of all command keys.</remarks>
        /// <param name="commandKey">The key to cancel</param>
        public void removeNotifyCommandKey(int commandKey)
        {
            if (commandKey == -1)
            {
                commandKeys = null;
                alwaysNotifyCommandKeys = false;
            }
            else if (commandKeys != null)
            {

                commandKeys.Remove(commandKey);
                if (commandKeys.Count <= 0)
                {
                    commandKeys = null;

                }
            }
        }

        /// <summary>Removes notification for key.</summary>
        /// <remarks>Use -1 to cancel notification of all keys.</remarks>
        /// <param name="key">The key to cancel</param>
        public void removeNotifyKey(int key)
        {
            if (key == -1)
            {
                keys = null;
                alwaysNotifyKeys = false;
            }
            else if (keys != null)
            {
                keys.Remove(key);
                if (keys.Count <= 0)
                {
                    keys = null;

                }
            }
        }

        /// <summary>Removes a configuration from the configuration list.</summary>
        /// <param name="glinkConfiguration">The configuration to remove.</param>
        public void removeConfiguration(GlinkConfiguration glinkConfiguration)
        {
            if (restrictMode != 0)
            {


                return;
            }
            if (glinkConfigurations != null)
            {
                glinkConfigurations.Remove(glinkConfiguration);
            }
        }

        /// <summary>Registers a listener that will receive GlinkEvents while events are not queued.</summary>
        /// <param name="listener">The listener to add to the list</param>
        public void addGlinkEventListener(GlinkEventListener listener)
        {

            glinkEventListeners.Add(listener);
            eventListenerCount = glinkEventListeners.Count;
            if (eventListenerCount == 1)
            {

                singleEventListener = (GlinkEventListener)glinkEventListeners[0];

            }
        }

        /// <summary>Removes a registered listener so that it will no longer receive GlinkEvents.</summary>
        /// <param name="listener">The listener to remove from list</param>
        public void removeGlinkEventListener(GlinkEventListener listener)
        {

            glinkEventListeners.Remove(listener);
            eventListenerCount = glinkEventListeners.Count;
            if (eventListenerCount == 1)
            {

                singleEventListener = (GlinkEventListener)glinkEventListeners[0];

            }
        }

        /// <summary>Removes notification about a certain screen area.</summary>
        /// <remarks>
        /// The identity must be the same as given with method notifyScreenArea.
        /// If identity == -1 all notifications on screen areas are removed.
        /// </remarks>
        /// <param name="identity">The identity of the notification</param>
        public bool removeNotifyScreenArea(int identity)
        {
            if (screenareas == null)
            {

                return false;

            }
            if (screenareas.Count == 0)
            {

                return false;

            }
            if (identity == -1)
            {
                screenareas.Clear();

                return true;

            }
            if (screenareas.ContainsKey(StringTable.GetString2(37862) + identity))
            {
                screenareas.Remove(StringTable.GetString2(37862) + identity);
                return true;

            }
            else if (screenareas.ContainsKey(StringTable.GetString2(37859) + identity))
            {
                screenareas.Remove(StringTable.GetString2(37859) + identity);
                return true;

            }
            return false;

        }

        /// <summary>Removes a string notification.</summary>
        /// <remarks>
        /// The identity must be the same as given with method notifyString. If identity == -1 the first notification is removed.
        /// </remarks>
        /// <param name="identity">The identity of the notification</param>
        public bool removeNotifyString(int identity)
        {
            for (int i = 0; i < findStringCount; i++)
            {
                if (((TextCursor)notifyStringMatcher[i]).Offset != identity && identity != -1)
                    continue;

                notifyStringMatcher.RemoveAt(i);
                findStringCount = notifyStringMatcher.Count;
                return true;
            }
            return false;

        }

        /// <summary>Requests focus on the emulator screen.</summary>
        public void requestFocus()
        {
            if (!isStarted())
            {

                return;
            }
            loader.glmain.screen.requestFocus();

        }

        /// <summary>Restores the screen content from a file.</summary>
        /// <param name="fileName"></param>
        /// <returns>true if successful</returns>
        public bool restoreScreenContent(String fileName)
        {

            return loader.glmain.emu.restoreScreenContent(fileName);

        }

        /// <summary>Saves the current screen content into a file.</summary>
        /// <param name="fileName"></param>
        /// <returns>true if successful</returns>
        public bool saveScreenContent(String fileName)
        {

            return loader.glmain.emu.saveScreenContent(fileName);

        }

        /// <summary>Sends a command key.</summary>
        /// <remarks>
        /// If the session is not running nothing is done. Values 129-188 are macros, values 1000-1031 are sent as control characters,
        /// values 2000-2197 invoke commands, other values below 1000 are action keys.
        /// </remarks>
        /// <param name="key">The key code of the command or key to send.</param>
        public void sendCommandKey(int key)
        {
            if (!isStarted())
            {

                return;
            }
            if (loader.glmain.emu.isKeybLocked())
            {

                switch (key)
                {

                    case 15:
                    case 109:
                    case 400:
                    case 124:
                    case 125:

                        break;

                    default:
                        waitForTurn();

                        break;
                }
            }
            if (key == -1)
            {

                return;

            }
            if (key < 1000)
            {

                // commands and macros

                if (key >= 129 && key <= 188)
                {

                    loader.glmain.emu.processMacro(key - 129);

                }
                else if (key == 13 || key == 15)
                {

                    loader.glmain.commands.commands[key].doAction(key, false);

                }
                else
                {

                    loader.glmain.emu.actionKey(key, false);

                }
            }
            else if (key >= 1000 && key < 1032)
            {

                loader.glmain.emu.simulateKeyData(string.Empty + (char)(key - 1000));

            }
            else if (key >= 2000 && key < 2198)
            {

                loader.glmain.commands.commands[key - 2000].doAction(key - 2000, false);

            }
        }

        /// <summary>Sends keyboard strokes to the host.</summary>
        /// <remarks>If the session is not running nothing is done.</remarks>
        /// <param name="text">The text to send</param>
        public void sendKeys(String text)
        {
            if (!isStarted())
            {

                return;
            }
            if (text == null)
            {

                return;

            }
            if (text.Length <= 0)
            {

                return;

            }
            waitForTurn();

            loader.glmain.emu.simulateKeyData(text);

        }

        /// <summary>Sends keyboard strokes to the host at the specified location.</summary>
        /// <remarks>If the session is not running nothing is done.</remarks>
        /// <param name="text">The text to send</param>
        /// <param name="location">
        /// The position to send the keyboard strokes. If the position is empty, position is ignored.
        /// </param>
        public void sendKeys(String text, Point location)
        {
            if (!location.IsEmpty)
            {


                setCursor(location);

            }
            sendKeys(text);

        }

        /// <summary>Sends a macro.</summary>
        /// <remarks>If the session is not running nothing is done.</remarks>
        /// <param name="macro">The name of the macro to send</param>
        public void sendMacro(String macro)
        {
            if (!isStarted())
            {

                return;
            }
            if (loader.glmain.emu.isKeybLocked())
            {
                waitForTurn();
            }
            loader.glmain.emu.processMacro(macro);

        }

        /// <summary>Defines the Glink profile server port number.</summary>
        /// <param name="port">The port number of the profile server</param>
        public void serverPort(String port)
        {

            if (restrictMode != 0)
            {
                return;
            }
            configHelper(StringTable.GetString2(37865), port);


        }

        /// <summary>Sets the session name.</summary>
        /// <remarks>
        /// If the session is already started, the return value will be false if
        /// the name supplied is not available. Otherwise the name is stored in the configuration.
        /// </remarks>
        /// <param name="name">The session name</param>
        /// <returns>True is this session name is available, false if the system could not assert the name was available.</returns>
        public bool sessionName(String name)
        {

            if (restrictMode != 0)
            {


                return false;
            }
            bool rc = true;
            if (isStarted())
            {

                if (!isSessionAvailable(name, null))
                {
                    rc = false;

                }
            }
            else
            {

                configHelper(StringTable.GetString2(37719), name);

            }
            currentSessionName = name;

            return rc;

        }

        /// <summary>Sets the cursor at a given screen position.</summary>
        /// <remarks>Sets the cursor at a given screen position. If the session is not running nothing is done.</remarks>
        /// <param name="location">The position where to set the cursor.</param>
        public void setCursor(Point location)
        {

            setCursor(location.X, location.Y);

        }

        /// <summary>Sets the cursor at a given screen position.</summary>
        /// <remarks>Sets the cursor at a given screen position. If the session is not running nothing is done.</remarks>
        /// <param name="x">The column value where to set the cursor.</param>
        /// <param name="y">The row value where to set the cursor.</param>
        public void setCursor(int x, int y)
        {
            if (!isStarted())
            {

                return;
            }
            loader.glmain.emu.moveCursor(x - 1, y - 1);

        }

        /// <summary>Sets the interactive communication parameters.</summary>
        /// <remarks>
        /// If the last element of the list is null it is removed, an interactive event is notified and the call
        /// waits until the parameters are set again. Otherwise waiting callers are released.
        /// </remarks>
        /// <param name="_params">The parameter list.</param>
        public void setInteractiveComParams(ArrayList _params)
        {
            bool addNull = false;
            interactiveParams = _params;
            if (_params == null)
            {

                return;
            }
            if (_params.Count > 0)
            {
                if (_params[_params.Count - 1] == null)
                {
                    addNull = true;
                    _params.RemoveAt(_params.Count - 1);
                }
            }
            if (addNull)
            {

                interactiveParams = (ArrayList)_params;
                notifyGlinkEvent(13);
                lock (interactiveParams)
                {
                    try
                    {
                        System.Threading.Monitor.Wait(interactiveParams);
                    }
                    catch (ThreadInterruptedException)
                    {

                    }
                }
            }
            else
            {
                interactiveParams = (ArrayList)_params;
                lock (interactiveParams)
                {
                    System.Threading.Monitor.PulseAll(interactiveParams);
                }
            }
        }

        /// <summary>Sets the screen size in the configuration.</summary>
        public void setScreenSize(int columns, int rows)
        {

            String cfgstr = string.Empty + columns + StringTable.GetString2(11458) + rows;

            configHelper(StringTable.GetString2(37888), cfgstr);

        }

        /// <summary>Sets the string at the specified screen location.</summary>
        /// <remarks>If the session is not running nothing is done.</remarks>
        /// <param name="text">The text to set.</param>
        /// <param name="location">The position where to set the text (1-based).</param>
        public void setString(String text, Point location)
        {
            if (!isStarted())
            {

                return;
            }
            loader.glmain.emu.setString(text, location.X - 1, location.Y - 1, text.Length, false);

        }

        /// <summary>Has no effect.</summary>
        /// <param name="visible">A boolean determining if the splash screen is visible</param>
        public void setSplashScreenVisible(bool visible)
        {

        }

        /// <summary>Specify that the window is to be visible/invisible.</summary>
        /// <param name="visible">If true, the emulator window will be visible. If false it will not.</param>
        public void setVisible(bool visible)
        {
            if (loader.glmain == null)
            {

                configHelper(StringTable.GetString2(37742), visible ? StringTable.GetString2(37775) : StringTable.GetString2(37784));

            }
            else
            {
                loader.glmain.setVisible(visible);

            }
        }

        /// <summary>Sets a configuration parameter given as key=value.</summary>
        /// <remarks>
        /// Parameters without '=', with an empty key or with an empty value are ignored.
        /// </remarks>
        /// <param name="param">The parameter as key=value.</param>
        public void setParameter(String param)
        {
            if (restrictMode != 0)
            {
                return;
            }
            if (param == null || param.Length == 0)
            {
                return;
            }

            int index = param.IndexOf('=');
            if (index <= 0 || index == param.Length - 1)
            {
                return;

            }
            configHelper(param.Substring(0, index), param.Substring(index + 1));

        }

        /// <summary>Starts an emulator session.</summary>
        /// <remarks>
        /// Starts an emulator session with the configured parameters. Any queued events are cleared.
        /// </remarks>
        public void start()
        {
            if (restrictMode != 0)
            {
                return;
            }
            if (glinkEvents != null)
            {

                glinkEvents.Clear();

            }
            configHelper(StringTable.GetString2(37923), StringTable.GetString2(37775));

            loader.startGlink(configParams, ggateUri);

        }

        /// <summary>Terminates the emulator session.</summary>
        /// <remarks>
        /// If the session is not running nothing is done.
        /// </remarks>
        public void stop()
        {
            if (restrictMode != 0)
            {
                return;
            }
            if (!isStarted())
            {
                return;
            }

            loader.glmain.commands.commands[191].doAction(191, false);

        }

        /// <summary>Translates a buffer of data between ASCII and EBCDIC.</summary>
        /// <param name="buffer">The data to be translated.</param>
        /// <param name="direction">
        /// ASCII_TO_EBCDIC if the translation is from ASCII to EBCDIC, EBCDIC_TO_ASCII if translating from EBCDIC to
        /// ASCII.
        /// </param>
        /// <returns>A string containing the translated data.</returns>
        public String translateBuffer(String buffer, int direction)
        {
            if (buffer == null)
            {


                return null;

            }
            if (buffer.Length == 0)
            {

                return string.Empty;

            }
            String tmp = string.Empty;

            if (direction == ASCII_TO_EBCDIC)
            {

                for (int j = 0; j < buffer.Length; j++)
                {

                    tmp += loader.glmain.config.emu.unicodeToHost(buffer[j]);

                }
                return tmp;

            }
            int i = 0;
            while (i < buffer.Length)
            {

                tmp += loader.glmain.config.emu.hostToUnicode[((int)buffer[i])];
                i++;

            }
            return tmp;

        }

        /// <summary>Handles message mode buffering and string notification for a host character.</summary>
        /// <remarks>
        /// For internal use only.
        /// </remarks>
        /// <param name="key">The host character</param>
        /// <returns>
        /// The message mode emulator flag.
        /// </returns>
        public bool processHostChar(int key)
        {

            int j;
            if (messageModeOn2)
            {
                lock (messageModeBuffer)
                {

                    if (messageCount >= messageModeBuffer.Length)
                    {

                        messageCount = 0;
                        messageCount = 0;

                        for (; messageCount < 3; messageCount++)
                        {

                            messageModeBuffer[messageCount] = unchecked((byte)('.'));
                        }
                    }
                    if (key != 3 && key != 23 || !loader.glmain.com.isThisARealETX())
                    {

                        messageModeBuffer[messageCount++] = (byte)key;

                    }
                    if (messageCount == messageModeBuffer.Length && !messageModeOverwrite)
                    {

                        LockLine();

                        lock (dataLock)
                        {
                            System.Threading.Monitor.PulseAll(dataLock);
                        }
                    }
                }
            }
            if (findStringCount <= 0)
            {

                return suppressEmulator;

            }
            if (loader.glmain.emu.isEbcdicSession())
            {

                key = loader.glmain.config.emu.hostToUnicode[key];

            }
            TextCursor fsm;
            for (j = 0; j < findStringCount; j++)
            {
                fsm = (TextCursor)notifyStringMatcher[j];
                if (fsm.Position < fsm.Length)
                {
                    if (checkClosely(!fsm.SkipWhitespace, fsm.Text[fsm.Position], key))
                    {

                        fsm.Position = 0;

                    }
                    else if ((fsm.Position += 1) == fsm.Length)
                    {

                        fsm.Position = 0;

                        notifyGlinkEvent(5, fsm.Offset, fsm.Text);

                        if (fsm.Quoted)
                        {
                            removeNotifyString(fsm.Offset);

                        }
                    }
                }
            }
            return suppressEmulator;

        }

        /// <summary>Checks if the commandKey received should invoke notify action.</summary>
        /// <param name="commandKey">The command key.</param>
        /// <returns>true if notification occurred, false otherwise.</returns>
        public bool upCheckCommandKey(int commandKey)
        {

            if (!alwaysNotifyCommandKeys)
            {
                if (commandKeys == null)
                {

                    return false;

                }
                if (!commandKeys.Contains(commandKey))
                {

                    return false;

                }
            }
            notifyGlinkEvent(9, commandKey, (string)null);

            return true;

        }

        /// <summary>Checks if the key received should invoke notify action.</summary>
        /// <param name="key">The key.</param>
        /// <returns>true if notification occurred, false otherwise.</returns>
        public bool upCheckKey(int key)
        {

            if (!alwaysNotifyKeys)
            {
                if (keys == null)
                {

                    return false;

                }
                if (!keys.Contains(key))
                {

                    return false;

                }
            }
            notifyGlinkEvent(8, key, string.Empty + (char)key);

            return true;

        }

        /// <summary>Sets the user name for the GLINK profile server transactions.</summary>
        /// <param name="name">The user name on the profile server</param>
        public void userName(String name)
        {

            if (restrictMode != 0)
            {
                return;
            }
            configHelper(StringTable.GetString2(37948), name);


        }

        /// <summary>Sets the user password for the GLINK profile server transactions.</summary>
        /// <param name="password">The user password on the profile server.</param>
        public void userPassword(String password)
        {

            if (restrictMode != 0)
            {
                return;
            }
            configHelper(StringTable.GetString2(37967), password);


        }

        /// <summary>
        /// Starts debugging into the passed stream.
        /// </summary>
        /// <param name="debugStream"></param>
        public void debugStart(StreamWriter debugStream)
        {
            if (restrictMode != 0)
            {
                return;
            }
            if (!isStarted())
            {
                loader.debugStream = debugStream;
            }
            else
            {
                loader.glmain.startDebug(debugStream);
            }

        }

        /// <summary>
        /// Stops debugging.
        /// </summary>
        public void debugStop()
        {
            if (restrictMode != 0)
            {
                return;
            }
            if (loader.glmain != null)
            {
                loader.glmain.stopDebug();
            }
            loader.debugStream = null;

        }

        private void configHelper(String key, String value)
        {
            if (key != null)
            {
                if (key.Length > 0)
                {
                    configParams.Remove(key);
                    if (value != null)
                    {
                        if (value.Length > 0)
                        {
                            configParams.Add(key, value);
                        }
                    }
                }
            }

        }


        /// <summary>Unlocks the communication line if it was locked.</summary>
        internal void UnlockLine()
        {
            if (messageModeLocked)
            {

                loader.glmain.com.comUnlockLine();
                messageModeLocked = false;
            }

        }

        private void LockLine()
        {
            if (!messageModeLocked)
            {

                messageModeLocked = true;
                loader.glmain.com.comLockLine();

            }
        }

        private void firePretendEvent(int eventId)
        {
            if (eventId != 6)
            {

                lock (eventLock)
                {
                    System.Threading.Monitor.PulseAll(eventLock);
                }
            }
            if (messageModeOn2)
            {
                if (eventId == 10 || eventId == 4)
                {
                    lock (dataLock)
                    {
                        System.Threading.Monitor.PulseAll(dataLock);
                    }
                }
                else if (eventId == 3)
                {
                    UnlockLine();
                    messageCount = 0;

                }
            }
        }

        private String getText(int key)
        {

            return Texts.getText(key);

        }

        /// <summary>Gets the configuration for the specified profile type and name from the configuration list.</summary>
        private GlinkConfiguration getConfig(int type, String name)
        {
            if (glinkConfigurations != null)
            {
                if (name != null)
                {
                    {
                        GlinkConfiguration gc;
                        int th = glinkConfigurations.Count;
                        for (int i = 0; i < th; i++)
                        {
                            gc = (GlinkConfiguration)glinkConfigurations[i];
                            if (gc == null)
                            {
                                continue;
                            }
                            if (gc.getName().Equals(StringTable.GetString2(37994)))
                            {
                                return gc;

                            }

                            if (name.CompareTo(gc.getProfileName(type)) == 0)
                            {

                                return gc;
                            }
                        }
                    }
                }
            }
            return null;


        }

        /// <summary>Checks if a screen area is matched and notifies of it</summary>
        private void computeScreenAreaMatches()
        {

            if (screenareas.Count == 0)
            {

                screenareas = null;

                return;

            }

            ArrayList toRemove = new ArrayList();
            IDictionaryEnumerator enumeration = screenareas.GetEnumerator();

            while (enumeration.MoveNext())
            {
                if (isScreenAreaMatch((GlinkScreenArea)enumeration.Value))
                {
                    String fm = (String)enumeration.Key;

                    int parseInt = int.Parse(fm.Substring(1));
                    notifyGlinkEvent(12, parseInt, (string)null);

                    if (fm[0] == 'R')
                    {
                        toRemove.Add(fm);

                    }
                }
            }
            foreach (object key in toRemove)
            {
                screenareas.Remove(key);
            }
        }

        /// <summary>Queues the GlinkEvent.</summary>
        private void fireGlinkEvent(int eventid, int value, String valueText)
        {
            if (glinkEvents == null)
            {

                return;

            }
            if (eventid == 6)
            {


                return;
            }
            glinkEvents.Add(new GlinkEvent(eventid, this, value, valueText));
            firePretendEvent(eventid);


        }

        /// <summary>Returns true if the characters differ.</summary>
        private bool checkClosely(bool ignoreCase, int expected, int actual)
        {
            return !(!ignoreCase || actual <= 32) ?
                char.ToUpper((char)expected) != char.ToUpper((char)actual) :
                expected != actual;

        }

        /// <summary>Suspend the thread for a GlinkEvent.</summary>
        private void suspendForGlinkEvents(long timeout)
        {
            lock (eventLock)
            {
                try
                {
                    bool i = System.Threading.Monitor.Wait(eventLock, TimeSpan.FromMilliseconds(timeout));
                }
                catch (ThreadInterruptedException)
                {
                }
            }
        }

        /// <summary>Waits for the keyboard to be unlocked when events are not serialized.</summary>
        private void waitForTurn()
        {
            if (!notSerializeGlinkEvents)
            {
                return;

            }
            if (loader.glmain.emu.isKeybLocked())
            {
                lock (eventLock)
                {
                    try
                    {
                        bool i = System.Threading.Monitor.Wait(eventLock, TimeSpan.FromMilliseconds(120000));
                    }
                    catch (ThreadInterruptedException)
                    {

                        // Ignore
                    }
                }
            }
        }

        /// <summary>Suspend thread for SyncRead.</summary>
        private void suspendForMessageModeSync()
        {
            if (loader.glmain.emu.isKeybLocked())
            {
                lock (dataLock)
                {

                    try
                    {
                        bool i = System.Threading.Monitor.Wait(dataLock, TimeSpan.FromMilliseconds(240000));
                    }
                    catch (ThreadInterruptedException)
                    {
                        // Ignore
                    }
                }
            }
        }
    }
}
