/*
 * Shared dialog logic bound to one GlinkMain. It checks logons against the server's config handler
 * and stores the accepted name and plain password on GlinkMain. It also caches the session profile
 * list in a static field that every instance shares. logon reads the user and password parameters
 * and swaps a placeholder name for the OS account before calling validUser.
 */
using no.gallavo.glink.config;
using no.gallavo.glink.utils;
using System;
using System.Collections;

namespace no.gallavo.glink.ui
{
    public class DlgBase
    {
        public GlinkMain glmain;
        /// <summary>
        /// Static, so one cached list serves every DlgBase until the setter replaces it.
        /// </summary>
        private static ArrayList sessionList = null;
        public DlgBase(GlinkMain glinkMain) { glmain = glinkMain; }
        public Hashtable sharingParams = new Hashtable();
        /// <summary>
        /// Returns null for a null name or password. When administrator is true, the user itself or
        /// one of its two groups must be an administrator.
        /// </summary>
        public User validUser(String userName, String tryPassword, bool administrator)
        {
            if (userName == null || tryPassword == null)
                return null;
            // The plain password is kept because GlinkMain receives it, while the config session
            // is opened with the encrypted form.
            String cypherPassword = tryPassword;
            tryPassword = Crypt.encrypt(tryPassword);
            User user = glmain.server.configHandler.openConfigSession(userName, tryPassword);
            // Runs at most once, with break used as an early exit; a user that passes no admin
            // check falls through and is cleared.
            while (user != null && administrator)
            {
                if (user.isAdministrator())
                    break;
                Group group = null;
                // A group ID of zero or less means the group is unset, so it is skipped.
                if (user.getGroup1ID() > 0)
                {
                    group = user.getGroup1();
                    if (group.isAdministrator())
                        break;
                }
                if (user.getGroup2ID() > 0)
                {
                    group = user.getGroup2();
                    if (group.isAdministrator())
                        break;
                }
                user = null;
                break;
            }
            if (user != null)
            {

                glmain.setUserName(userName);
                glmain.setPassword(cypherPassword);
            }
            return user;
        }

        public virtual User logon()
        {
            String userName = glmain.getParameter("user");
            String pass = glmain.getParameter("password");

            if (userName != null)
            {
                // Either placeholder spelling maps to Environment.UserName. If that throws, the
                // name becomes null and validUser returns null.
                if ((userName.CompareTo("-my-system-") == 0) | (userName.CompareTo(":my-system:") == 0))
                    try
                    {
                        userName = (String)(Environment.UserName);
                    }
                    catch (Exception e)
                    {
                        userName = null;
                    }
            }

            // Ordinary logon never requires administrator rights.
            return validUser(userName, pass, false);
        }

        public virtual string licensesFile
        {
            get
            {
                return LocalServer.getConfigPath("LocalServer") + "licenses.psw";
            }
        }

        private string sessionNameValue;
        public virtual String sessionName
        {
            get
            {
                // Resolved once and cached. It uses the loaded config's name, falling back to the
                // glink parameter.
                if (sessionNameValue == null)
                    sessionNameValue = (glmain.config != null) ? glmain.config.getName() : glmain.getParameter("glink");
                return sessionNameValue;
            }
            set
            {
                sessionNameValue = value;
            }
        }


        public ArrayList glinkSessions
        {
            get
            {
                if (DlgBase.sessionList == null)
                {
                    // A null result is replaced with an empty list through the setter, so later
                    // reads skip the handler.
                    DlgBase.sessionList = glmain.server.configHandler.profileList(6, true, false);
                    if (DlgBase.sessionList == null)
                        glinkSessions = new ArrayList();
                }
                return DlgBase.sessionList;
            }

            set
            {
                DlgBase.sessionList = value;
            }
        }

        public virtual int saveConfig(GlinkMain glmain)
        {
            // The base version saves nothing and returns 1.
            return 1;
        }
        public virtual void reportError(int eventCode, int value, String valueText)
        {
            // Events are dropped when no glinkApi is attached.
            if (glmain.glinkApi != null)
                glmain.glinkApi.notifyGlinkEvent(eventCode, value, valueText);
        }

    }
}
