/*
 * Builds the startup parameter table and creates, starts and releases the GlinkMain instance.
 * startGlink collects parameters, then init and start run makeNewGlmain once; makeNewGlmain
 * initializes GlinkMain with this loader as its parameter source. Parameters come from glink.ini
 * when there is no code base, with caller-supplied entries replacing ini entries of the same key.
 * getParameter serves lookups from that table, and setStarted forwards STARTED or STOPPED to the
 * API when one is attached. stopGlmain drops the instance so that makeNewGlmain can create
 * another.
 */
using System;
using System.Collections;
using System.IO;
using no.gallavo.glink.api;
using no.gallavo.glink.config;
using no.gallavo.glink.utils;



namespace no.gallavo.glink
{
    public class Loader 
    {
        public GlinkMain glmain;
        bool isFirst;
        bool started;
        /// <summary>
        /// When set, createGlinkWindow starts debugging with this stream instead of following the
        /// profile's switch.
        /// </summary>
        public StreamWriter debugStream = null;
        Hashtable iniParams;
        Uri codeBase;

        public Loader()
        {
            // A GlinkMain exists from construction, so setStarted and start can read glmain before
            // makeNewGlmain runs.
            glmain = new GlinkMain();
        }

        public void init()
        {
            isFirst = true;
        }

        public void start()
        {
            // isFirst is set by init(), so one init allows one start.
            if (!isFirst)
                return;
            isFirst = false;
            try
            {
                makeNewGlmain();

            }
            catch (Exception e)
            {
                // Failures are reported with value 4 and the exception text only when an API is
                // attached; otherwise they are swallowed.
                if (glmain.glinkApi != null)
                    glmain.glinkApi.notifyGlinkEvent(GlinkEvent.ERROR_DETECTED, 4, string.Empty + e);
            }
        }

        public void stopGlmain()
        {
            // setStarted reads glmain.glinkApi, so it must run before the reference is cleared.
            setStarted(false);
            glmain = null;
        }

        public void makeNewGlmain()
        {
            // Rebuilds the instance after stopGlmain has cleared it.
            if (glmain == null)
                glmain = new GlinkMain();
            // The loader is registered with GlinkMain before init(Loader), which reads parameters
            // through it.
            glmain.setStub(this);
            glmain.init(this);
            glmain.start();
        }

        /// <summary>
        /// Returns null for null or empty lines, resource-base lines, and lines with no = or a
        /// leading =. Example: "host = abc" gives key "host " untrimmed and value "abc".
        /// </summary>
        private string[] parseParameter(string s)
        {
            if (s == null) return null;
            string[] res = new string[2];
            if (s.Length <= 0) return null;
            if (s.StartsWith(Texts.VERSION_RESOURCE_BASE) ||
                s.StartsWith(Texts.MENU_RESOURCE_BASE) ||
                s.StartsWith(Texts.KEYBAR_RESOURCE_BASE))
                return null;
            int indx = s.IndexOf('=');
            if (indx <= 0) return null;
            res[0] = s.Substring(0, indx);
            res[1] = s.Substring(indx + 1).Trim();
            return res;
        }
        /// <summary>
        /// Reads glink.ini under iniBase line by line; a key already in the table keeps its earlier
        /// value. A read failure keeps whatever was added before it.
        /// </summary>
        private void loadIniFile(ref Hashtable iniParams, string iniBase)
        {
            string iniFileName = Main.fileProtocol + iniBase + "/glink.ini";
            try
            {
                string[] pars;
                StringReader sr = new StringReader(GlinkPrivileges.readFileString(iniFileName));
                while (true)
                {
                    string s = sr.ReadLine();
                    if (s == null)
                        break;
                    pars = parseParameter(s);
                    if (pars == null)
                        continue;
                    try
                    {
                        iniParams.Add(pars[0], pars[1]);
                    }
                    catch (System.ArgumentException)
                    {
                        //do nothing
                    }
                }
                sr.Close();
            }
            catch (System.Exception)
            {
                // do noting
            }

        }

        public Uri getCodeBase()
        {
            return (Uri)null;
        }

        public Uri getDocumentBase()
        {
            return getCodeBase();
        }

        public string getParameter(string p)
        {
            // Needs the table built by init(args, ...); a missing key gives null.
            return (string)iniParams[p];
        }
        void startGlink0(string[] xargs, Hashtable iniParams, Uri codeBase)
        {
            init(xargs, iniParams, codeBase);
            // Sets the file base from whether a code base exists and from the glinkdir parameter.
            Main.setFileBase((codeBase != (Uri)null), getParameter("glinkdir"));
        }
        public void startGlink(Hashtable iniParams, Uri codeBase)
        {
            // The applet flag depends only on whether a code base was passed.
            Main.inApplet = codeBase != (Uri)null;
            startGlink0(null, iniParams, codeBase);
            init();
            start();
        }
        public void setStarted(bool started)
        {
            this.started = started;
            if (glmain.glinkApi != null)
            {
                glmain.glinkApi.notifyGlinkEvent(started ? GlinkEvent.STARTED : GlinkEvent.STOPPED);
            }
        }

        public bool isStarted()
        {
            return started;
        }

        /// <summary>
        /// Copies the API-supplied entries, then adds ini entries for keys not already present, so
        /// supplied values win, and sets the file base from the merged glinkdir.
        /// </summary>
        public Hashtable addGlinkIniParams(Hashtable apiSuppliedParams)
        {
            Hashtable iniParamList = new Hashtable();
            System.Collections.IDictionaryEnumerator e = apiSuppliedParams.GetEnumerator();
            while (e.MoveNext())
                iniParamList.Add((string)e.Key, (string)e.Value);
            loadIniFile(ref iniParamList, Main.getGlinkDir());
            Main.setFileBase(false, (string)iniParamList["glinkdir"]);
            return iniParamList;
        }
        private void init(string[] args, Hashtable iniParams, Uri codeBase)
        {
            string[] parsedArgs = new string[2];
            string iniBase = null;
            this.codeBase = codeBase;
            this.iniParams = new Hashtable();
            // Argument entries go in first, so they win over ini entries of the same key.
            if (args != null)
            {
                if (args.Length > 0)
                    for (int i = 0; i < args.Length; i++)
                    {
                        parsedArgs = parseParameter(args[i]);
                        if (parsedArgs == null)
                            continue;
                        try
                        {
                            this.iniParams.Add(parsedArgs[0], parsedArgs[1]);
                        }
                        catch (System.ArgumentException)
                        {
                            //do nothing
                        }
                    }
            }
            // glink.ini is read only when there is no code base.
            if (this.codeBase == (Uri)null)
            {
                iniBase = Main.getGlinkDir();
                loadIniFile(ref this.iniParams, iniBase);
            }
            if (iniParams != null)
            {
                System.Collections.IDictionaryEnumerator e = iniParams.GetEnumerator();
                while (e.MoveNext())
                {
                    try
                    {
                        // Supplied entries replace any argument or ini entry with the same key.
                        if (this.iniParams.ContainsKey(e.Key))
                            this.iniParams.Remove(e.Key);
                        this.iniParams.Add((string)e.Key, (string)e.Value);
                    }
                    catch (System.ArgumentException)
                    {
                        //do nothing;
                    }
                }
            }
        }
    }
}
