/*
 * Runs one session from startup parameters to teardown. init(Loader) reads host and directory
 * parameters through the loader. start() runs logon, plus a licence check when an API object is
 * attached, and start(configName) then looks up a configuration profile. createGlinkWindow builds
 * the screen, status, emulation, communication and optional debug tracing in that order. terminate
 * runs once: it frees a pooled host entry, calls destroy to stop printing, communication, clock,
 * server session and debugging, and asks the loader to drop this instance. Events reach glinkApi
 * only when it is set, and the default screen size lives in static fields shared by every
 * instance.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using GlinkEvent = no.gallavo.glink.api.GlinkEvent;
using GlinkEventQueue = no.gallavo.glink.api.GlinkEventQueue;
using Thread = System.Threading.Thread;
using System.IO;


namespace no.gallavo.glink
{
    public class GlinkMain : Main
    {
        /// <summary>
        /// Set to this instance by init(Loader), so code holding a GlinkMain reference reaches the
        /// same object.
        /// </summary>
        public GlinkMain glmain; // used by some components to call on glmain
        public no.gallavo.glink.ui.Status status;
        public no.gallavo.glink.Emulation2.Emu emu;
        public Screen screen;
        public no.gallavo.glink.ui.UIScrollback scrollback;
        public no.gallavo.glink.com.Com com;
        public no.gallavo.glink.debug.Debug debug;
        public no.gallavo.glink.script.Script script;
        public no.gallavo.glink.ui.KeyBar keyBar;
        public no.gallavo.glink.ui.ToolBar toolBar;
        public no.gallavo.glink.utils.XferParams xfParams;
        public no.gallavo.glink.config.User user;
        private bool isFirst;
        public string debugPath;
        public Loader loader;

        public int decimalKeyCodeTyped;

        private bool windowVisible;
        /// <summary>
        /// Shared by all instances; terminate decrements it when an API object is attached,
        /// stopping at zero.
        /// </summary>
        private static int GlinkNoOfApiConnections;

        public no.gallavo.glink.api.GlinkApi glinkApi; // needed for GlinkAPI
        /// <summary>
        /// When set, it builds the screen in createGlinkWindow and receives the host name as the
        /// screen title in setCurrentHost.
        /// </summary>
        public IGlinkControl glinkControl; // needed for GlinkAPI is null for applets
        public no.gallavo.glink.ui.DlgBase dlgBase;
        public no.gallavo.glink.api.GlinkConfiguration newConfig; // needed by GlinkAPI

        /// <summary>
        /// Makes terminate act only on its first call; later calls return at once.
        /// </summary>
        private bool terminated;

        public GlinkMain()
        {

        }

        #region login process
        // ---------- login process ------------------------
        static int defCol = 0, def_rows;

        public void init()
        {
            base.init();
        }

        /*
        * Extract widthXheight from the applet parameters and set defCol (default column )
        * and def_rows (default row) accordingly.
        */
        private void parseDefScreenSize()
        {
            // defCol and def_rows are static, so the first instance to get here fixes the size and
            // later instances keep it.
            if (defCol > 0)
                return;
            string win = getParameter("window_size");
            // These defaults remain when window_size is absent; if only the row part fails to
            // parse, the parsed column count is kept with 33 rows.
            defCol = 132;
            def_rows = 33;
            if (win != null)
            {
                string c = String.Empty;
                string r = String.Empty;
                int i = 0;
                for (; i < win.Length; i++)
                {
                    // Collects the leading digits as the column count; the first non-digit ends
                    // it.
                    if (win[i] >= '0')
                        if (win[i] <= '9')
                        {
                            c += win[i]; continue;
                        }
                    break;
                }
                // Skips exactly one separator character, whatever it is, before the row digits.
                i++;
                for (; i < win.Length; i++)
                {
                    if (win[i] >= '0' && win[i] <= '9')
                    {
                        r += win[i];
                    }
                    else
                        break;
                }
                // Example: "80x24" gives c "80" and r "24", so defCol 80 and def_rows 25; "80"
                // alone leaves r empty, Int32.Parse throws, and def_rows stays 33.
                try
                {
                    defCol = Int32.Parse(c);
                    def_rows = Int32.Parse(r) + 1;
                }
                catch (FormatException)
                {
                    // do nothing
                }
            }
        }

        /// <summary>
        /// Must run before start(), which relies on the loader, isFirst and glmain set here; every
        /// parameter is looked up in the loader's table.
        /// </summary>
        public void init(Loader loader)
        {
            this.loader = loader;
            statusMessage("Init started...");
            parseDefScreenSize();
            codeBase = getCodeBase();
            // Falls back from host to remote_host, then to LOCALHOST when both are missing or
            // empty.
            fromHost = getParameter("host");
            if (fromHost == null)
                fromHost = getParameter("remote_host");
            if (fromHost == null || fromHost.Length == 0)
                fromHost = "LOCALHOST";
            // A case-insensitive match, including the fallback, makes start() use LocalServer
            // instead of Server.
            localServer = fromHost.ToLower().Equals("localhost");
            String usePersDirParam = getParameter("use_personal_dir");
            // Only the text false, in any case, turns the personal directory off; any other value
            // turns it on, and an absent parameter leaves the field unchanged.
            if (usePersDirParam != null)
                usePersonalDir = !(usePersDirParam.ToLower().Equals("false"));
            threadGroup = null;
            isFirst = true;
            this.config = null;
            glmain = this;
        }

        public override void start()
        {
            // isFirst is set by init(Loader), so the logon sequence runs once per init.
            if (!isFirst)
                return;
            statusMessage("0Start started...");
            isFirst = false;
            if (dlgBase == null)
                dlgBase = new no.gallavo.glink.ui.DlgBase(this);
            statusMessage("Create window");
            statusMessage("Create Commands");
            // The language is set before Commands and the status texts are created, because both
            // read translated texts.
            Texts.setLanguageKey(codeBase, getParameter("language"));
            commands = new Commands(this);
            statusMessage("" + Texts.getText(2006) + " ...");
            this.server = localServer ? new LocalServer(this) : new Server(this as Main);
            // A user already assigned skips the logon dialog.
            if (user == null)
                user = dlgBase.logon();
            // A cancelled logon sends ERROR_DETECTED with value 1 to the API and ends the session.
            if (user == null)
            {
                // Login process interrupted, terminate
                if (glmain.glinkApi != null)
                {
                    glmain.notifyGlinkApi(GlinkEvent.ERROR_DETECTED, 1);
                }
                terminate((string)null, true);
                return;
            }
            // The API runs where the app's licence check passes; the Google Play check needs an Activity, so it refuses the rest
            Android.Content.Context context = no.gallavo.glink.utils.GlinkPrivileges.context;
            if (glinkApi != null && GlinkI.Sessions.checkLocalLicense(this, context, no.gallavo.glinkui.GlinkControl.resolveEdition(context.PackageName)) != true)
            {
                notifyGlinkApi(GlinkEvent.ERROR_DETECTED, GlinkEvent.VE_NO_API_LICENSE);
                terminate((string)null, true);
                return;
            }
            // Each server group is optional and is set up only when present, before the user.
            if (server.group1 != null)
                server.group1.setup(this);
            if (server.group2 != null)
                server.group2.setup(this);
            user.setup(this);

            statusMessage(Texts.getText(1017));
            // The session name chosen in the logon dialog selects the configuration profile.
            start(dlgBase.sessionName);

        }

        public void start(String configName)
        {
            // A null name returns without terminating, leaving the session idle.
            if (configName == null)
                return;
            no.gallavo.glink.config.Configuration cfg = null;
            cfg = (no.gallavo.glink.config.Configuration)no.gallavo.glink.config.Profile.findProfile(this, configName, no.gallavo.glink.config.Profile.PROFILE_CONFIG, usePersonalDir);
            if (cfg != null)
                createGlinkWindow(cfg);
            else
            {
                // Whether or not the API object is visible, a missing profile ends in terminate.
                if (glmain.glinkApi != null)
                {
                    if (!glmain.glinkApi.isVisible())
                    {
                        terminate((string)null, true);
                        return;
                    }
                }
                terminate((string)null, true);
            }

        }

        public void setWindowTitle(string s)
        {
        }

        public void setCurrentHost(string s)
        {
            // Without glinkControl the host name is not shown anywhere.
            if (glinkControl != null)
                glinkControl.internalCommand(GlinkEventQueue.KEY_TITLE_SCREEN, s);
        }

        /// <summary>
        /// A null cfg keeps the current configuration, so config must already be set in that case.
        /// </summary>
        public void setupConfig(no.gallavo.glink.config.Configuration cfg)
        {
            if (cfg != null)
                config = cfg;
            config.setup(this);
            // Closes the server's configuration session once the profile has been applied.
            server.configHandler.closeConfigSession();
            setCurrentHost(config.getName());
        }

        public void setupConfig(string sessionName)
        {
            no.gallavo.glink.config.Configuration cfg = (no.gallavo.glink.config.Configuration)no.gallavo.glink.config.Profile.findProfile(this, sessionName, no.gallavo.glink.config.Profile.PROFILE_CONFIG, usePersonalDir);
            this.setupConfig(cfg);
        }

        /// <summary>
        /// Returns a profile supplied through the API as bytes, or null when there is no API
        /// configuration or no such profile.
        /// </summary>
        public byte[] getNewProfile(int type, string name)
        {
            if (newConfig == null)
                return null;
            string str = newConfig.getProfile(type, name);

            if (str == null)
                return null;

            if (type == no.gallavo.glink.config.Profile.PROFILE_DEVICE || type == no.gallavo.glink.config.Profile.PROFILE_CHARACTER)
            {
                // Device and character profiles need an = after the first character: "a=b" has
                // index 1 and passes, "=b" has index 0 and returns null.
                if (str.IndexOf('=') <= 0)
                    return null;
            }
            return utils.GByteStringConv.stringToByteArray(str);
        }

        public void createGlinkWindow(no.gallavo.glink.config.Configuration config)
        {
            statusMessage(Texts.getText(1018));
            this.config = config;
            this.toolBar = null;
            // Uses the static default size, so every window created here starts at the same
            // dimensions.
            screen = glinkControl != null ? glinkControl.createScreen(glmain, defCol, def_rows) : new Screen(glmain, defCol, def_rows);
            status = new no.gallavo.glink.ui.Status(this);

            setupConfig(config);
            script = null;

            emu = no.gallavo.glink.Emulation2.Emu.emuStart(this);

            // A debug stream given to the loader takes priority over the profile's switch, and
            // debugDisable blocks only the profile-driven start.
            if (loader.debugStream != null)
                startDebug(loader.debugStream);
            else if (config.HostProfile.debugSwitch)
            {
                if (!config.HostProfile.debugDisable)
                    debugOn();
            }
            no.gallavo.glink.com.Com.comStart(this);
            // After communication starts, the debug trace takes its EBCDIC flag from the running
            // emulation.
            if (debug != null)
                debug.setEbcdicFlag(emu);
            statusMessage(Texts.getText(1015));
            // Marks the loader started, which reports STARTED to the API when one is attached.
            loader.setStarted(true);
        }

        public void setVisible(bool visible)
        {
            // Only stored here and read back by isVisible; nothing on screen changes.
            windowVisible = visible;
        }

        public bool isVisible()
        {
            return windowVisible;
        }

        public void destroy()
        {
            // Each part is null-checked because terminate can run before createGlinkWindow has
            // built them.
            if (emu != null) emu.printStop();
            if (com != null) com.comStop();
            if (status != null) status.clockStop();
            if (server != null) server.logoff();
            if (debug != null) debugOff();
        }

        /// <summary>
        /// Neither argument is used here, and any exception ends the teardown silently at the
        /// failing step.
        /// </summary>
        public override void terminate(String text1, bool really)
        {
            try
            {
                if (terminated)
                    return;
                terminated = true;
                if (glinkApi != null)
                {
                    if (GlinkNoOfApiConnections > 0)
                        GlinkNoOfApiConnections--;
                }
                if (config != null && config.HostProfile != null)
                {
                    // A pooled host entry is released before teardown, so a later session can take
                    // it.
                    if (config.HostProfile.usePooling)
                        no.gallavo.glink.config.Host.poolList.freeEntry(config.name, config.HostProfile);
                }
                destroy();
                // The loader reports STOPPED and drops its reference, so its next makeNewGlmain
                // builds a fresh instance.
                loader.stopGlmain();
                stop();
                GC.Collect();
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        // -------- end login process ------------------------
        #endregion

        #region Debug

        public void debugOn()
        {
            // Creates the Debug object once and stores its full path in debugPath, so a later
            // debugOn after debugOff reuses that path.
            if (config.HostProfile.debugDisable)
                return;
            if (debug == null)
            {
                debug = no.gallavo.glink.debug.Debug.debugStart(this, debugPath);
                debugPath = debug.fullPath;
            }
            debug.setEbcdicFlag(emu);
            // Keeps the DEBUG command toggle and the status indicator in step with the trace
            // state.
            commands.commands[commands.DEBUG].setToggled(true);
            status.setComDebugging(true);
        }

        public void debugOff()
        {
            if (config.HostProfile.debugDisable)
                return;
            if (debug != null)
                debug.stop();
            status.setComDebugging(false);
            commands.commands[commands.DEBUG].setToggled(false);
            // Clearing the field makes the next debugOn create a new Debug object.
            debug = null;
        }

        public void startDebug(System.IO.StreamWriter p)
        {
            // Clears debugDisable so that isDebugging, debugOn and debugOff take effect for this
            // stream; needs config to be set.
            config.HostProfile.debugDisable = false;
            if (debug == null)
                debug = no.gallavo.glink.debug.Debug.debugStart(this, p);
            else
                debug.startDebug(p);
        }

        public void stopDebug()
        {
            if (debug != null)
            {
                debug.stopDebug();
            }
        }

        public bool isDebugging()
        {
            // debugDisable overrides any running trace and makes this report false.
            if (config.HostProfile.debugDisable)
                return false;
            return (debug != null && debug.isDebugging());
        }
        #endregion
        //--------- notification fro events ---------
        public void notifyGlinkApi(int eventCode)
        {
            if (glinkApi != null)
                glinkApi.notifyGlinkEvent(eventCode);
        }

        public void notifyGlinkApi(int eventCode, int value)
        {
            // Passes a null text, as the three-argument form allows.
            if (glinkApi != null)
                glinkApi.notifyGlinkEvent(eventCode, value, null);
        }

        public void notifyGlinkApi(int eventCode, int value, string valueText)
        {
            if (glinkApi != null)
                glinkApi.notifyGlinkEvent(eventCode, value, valueText);
        }

        public void enableMenuItem(int cmd, bool enable)
        {
        }

        public void recalcPanel()
        {
        }
    }
}
