/*
 * Keeps two status messages and the last error code, and pushes each change to the UI control and,
 * when it matters, to the API. The host/communication status text is sent to the control with
 * command 101 and to the API with 99, 3. The separate error text is sent with command 102 and to
 * the API with 99, 8. The set methods turn a numeric code into text through Texts.getText and skip
 * messages that are not marked important when the screen configuration asks for no error messages.
 * The clear methods act only when their text is currently set. Command 100 reports the connection
 * state and 109 reports print-screen activity.
 */
using System;

namespace no.gallavo.glink.ui
{
    public class Status
    {
        // Common 3270 device errors or 5250 device errors
        public const int COMERROR_OVERFLOWERROR = 14;

        // 3270 device error
        public const int COMERROR_PARITYERROR = 13;
        public const int COMERROR_FRAMINGERROR = 563;

        // TCP/IP errors
        public const int COMERROR_NOSERVER = 114;
        public const int COMERROR_SERVERTIMEOUT = 115;
        public const int COMERROR_SERVERERROR = 116;
        public const int COMERROR_NETFAILURE = 117;

        // 5250 device error
        public const int COMERROR_NOSTATION = 290;
        public const int COMERROR_CONNECTINPROGRESS = 388;
        public const int COMERROR_HOSTABSENT = 578;
        public const int COMERROR_NOSESSION = 579;
        public const int COMERROR_NETDISCONNECT = 615;
        public const int COMERROR_ANYLINERROR = 616;
        public const int COMERROR_BADNETNAME = 633;
        public const int COMERROR_NOTRANSPORT = 713;
        public const int COMERROR_NOBUFFERS = 732;
        public const int COMERROR_HOSTUNKNOWN = 747;
        public const int COMERROR_NAMEMISSING = 750;
        public const int COMERROR_DATAOVERRUN = 792;

        // 5250 and socket errors
        public const int COMERROR_CLASSNOFOUND = 892;
        public const int COMERROR_CN = 893;
        public const int COMERROR_SREFUSED = 894;
        public const int COMERROR_REFUSED = 895;
        public const int COMERROR_HNOTFOUND = 896;
        public const int COMERROR_HREFUSED = 897;
        public const int COMERROR_HTIMEOUT = 898;
        public const int COMERROR_HDOWN = 899;
        public const int COMERROR_HUNREACHABLE = 900;
        public const int COMERROR_NOTCONNECTED = 909;
        public const int COMERROR_NOCHANNEL = 949;
        public const int COMERROR_CONNRESET = 967;

        private GlinkMain glinkMain;
        private string hostStatusText;
        /// <summary>
        /// Shared by both message kinds: setComError and setError each overwrite it, and
        /// clearHostStatus and resetError each reset it to 0.
        /// </summary>
        private int errorCode;
        private string errorText;
        private string serverCertText;

        public Status(GlinkMain glm)
        {
            glinkMain = glm;
        }

        // Host status text methods
        public void clearHostStatus()
        {
            // Clears only when a status is shown, so repeated calls send the empty 101 update to
            // the control just once.
            if (hostStatusText != null)
            {
                hostStatusText = null;
                errorCode = 0;
                if (glinkMain.glinkControl != null)
                {
                    glinkMain.glinkControl.internalCommand(101, "");
                }
            }
        }

        public void resetComError()
        {
            clearHostStatus();
        }

        public void setComError(int n, String s, bool imp)
        {
            // With no screen configuration nothing is stored or shown, even for important
            // messages.
            if (glinkMain.config.screen == null) return;
            if (glinkMain.config.screen.statusNoErrMsg && !imp) return;

            errorCode = n;
            // Code 0 leaves the base text empty. In that case the shown text is any current error
            // text followed by s, which is how setHostStatus shows plain strings.
            hostStatusText = (n > 0) ? Texts.getText(n) : "";
            if (errorText != null) hostStatusText += errorText;
            if (s != null) hostStatusText += s;

            if (imp)
            {
                // Only important messages reach the API. All messages that get this far are shown
                // on the control.
                glinkMain.notifyGlinkApi(99, 3, hostStatusText);
            }
            if (glinkMain.glinkControl != null)
            {
                glinkMain.glinkControl.internalCommand(101, hostStatusText);
            }
        }

        public void setComError(int n, bool imp)
        {
            // The cast selects the three-argument overload, which otherwise could be ambiguous
            // with a null argument.
            setComError(n, (String)null, imp);
        }

        public void setComGoing(bool b)
        {
            if (glinkMain.glinkControl != null)
                glinkMain.glinkControl.internalCommand(100, b);
        }

        public void resetError()
        {
            if (errorText != null)
            {
                errorCode = 0;
                errorText = null;
                if (glinkMain.glinkControl != null)
                {
                    glinkMain.glinkControl.internalCommand(102, "");
                }
            }
        }

        public void setHostStatus(String s, bool imp, bool prm)
        {
            // Uses code 0, so the status line shows the current error text (if any) followed by s.
            setComError(0, s, imp);
        }

        public void setHostStatus(String s, bool imp, bool prm, GlinkMain glmain)
        {
            // The API is notified here only when it exists, imp is set and s is not blank. The
            // call then continues through the three-argument overload.
            if (glmain.glinkApi != null)
            {
                if (imp && (s.Trim().Length > 0))
                {
                    glmain.notifyGlinkApi(99, 3, s);
                }
            }
            setHostStatus(s, imp, prm);
        }


        public int getError()
        {
            return errorCode;
        }

        public string getHostStatusTxt()
        {
            return hostStatusText;
        }

        public void clearStatus()
        {
            // Each part is cleared only if it is set, so a control that has nothing shown gets no
            // update.
            if (hostStatusText != null) clearHostStatus();
            if (errorText != null) resetError();
        }

        public void setPrintScreen(bool b)
        {
            if (glinkMain.glinkControl != null)
                glinkMain.glinkControl.internalCommand(109, b);
        }

        public void setPrintLogging(bool b)
        {
        }

        public void clearTOD()
        {
        }

        private void setError(int n, String s, bool imp)
        {
            if (glinkMain.config.screen == null) return;
            if (glinkMain.config.screen.statusNoErrMsg && !imp) return;

            errorCode = n;
            // A positive code uses the text looked up for that code and ignores s. Code 0 uses s
            // unchanged.
            errorText = (n > 0) ? Texts.getText(n) : s;
            if (glinkMain.glinkControl != null)
            {
                glinkMain.glinkControl.internalCommand(102, errorText);
            }
            if (imp) glinkMain.notifyGlinkApi(99, 8, errorText);
        }

        public void setError(int n, bool imp)
        {
            setError(n, null, imp);
        }

        public void setError(String s, bool imp)
        {
            setError(0, s, imp);
        }

        public void setInvalidCommand()
        {
            // Reports error code 16 as a non-important message, so it is suppressed when
            // statusNoErrMsg is set.
            setError(16, false);
        }

        public void configUpdate()
        {
        }

        public void clockStop()
        {
        }

        public void setComDebugging(bool b)
        {
        }

        /// <summary>
        /// Only stores the text. Setting it does not update the control or the API.
        /// </summary>
        public virtual String serverCertInfo
        {
            get { return serverCertText; }
            set { serverCertText = value; }
        }

        public void setComSSL(bool b)
        {
        }
    }
}
