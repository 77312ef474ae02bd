/*
 * Gathers the six profile databases into one configuration database, stored once on the Main
 * object. The getConfigDB methods create it on first use and return the stored instance after
 * that, so the first caller decides which sub-databases it holds. The constructor sets the name,
 * file and type of the database, loads profiles and registers the instance with four commands.
 */
using no.gallavo.glink.com;

namespace no.gallavo.glink.config
{
    public class ConfigDatabase : ProfileDatabase
    {
        /// <summary>
        /// Fixed slots: 0 host, 1 emulation, 2 keyboard, 3 screen, 4 printer, 5 toolbar; an index
        /// outside 0 to 5 throws IndexOutOfRangeException.
        /// </summary>
        public ProfileDatabase[] databases;

        public User user;

        public ConfigDatabase(Server server, Commands commands, HostDatabase hostDB, EmuDatabase emuDB, KeyboardDatabase keyDB, ScreenDatabase screenDB, PrinterDatabase printDB, ToolBarDatabase toolbarDB) : base(server, commands)
        {
            databases = new ProfileDatabase[6];
            databases[0] = hostDB;
            databases[1] = emuDB;
            databases[2] = keyDB;
            databases[3] = screenDB;
            databases[4] = printDB;
            databases[5] = toolbarDB;
            // Name, file name and type are set before LoadProfiles runs.
            InitDatabaseInfo();
            LoadProfiles();
            if (commands != null)
            {
                // Commands 87 to 90 each get this instance under the same looked-up key.
                commands.commands[87].putValue(Strings.LookupStrings.GetString(40495), this);
                commands.commands[88].putValue(Strings.LookupStrings.GetString(40495), this);
                commands.commands[89].putValue(Strings.LookupStrings.GetString(40495), this);
                commands.commands[90].putValue(Strings.LookupStrings.GetString(40495), this);
            }
        }
        public static ConfigDatabase getConfigDB(Main glmain)
        {
            if (glmain.configDB != null)
            {
                return glmain.configDB;
            }
            // All slots stay null here until setDB fills them.
            glmain.configDB = new ConfigDatabase(glmain.server, glmain.commands, null, null, null, null, null, null);
            return glmain.configDB;
        }
        public static ConfigDatabase getConfigDB(Main glmain, HostDatabase hostDB, EmuDatabase emuDB, KeyboardDatabase keyDB, ScreenDatabase screenDB, PrinterDatabase printDB, ToolBarDatabase toolbarDB)
        {
            if (glmain.configDB != null)
            {
                return glmain.configDB;
            }
            // Arguments are ignored if an instance already exists.
            glmain.configDB = new ConfigDatabase(glmain.server, glmain.commands, hostDB, emuDB, keyDB, screenDB, printDB, toolbarDB);
            return glmain.configDB;
        }
        public void setDB(ProfileDatabase db, int type)
        {
            databases[type] = db;
        }
        public ProfileDatabase getDB(int i)
        {
            return databases[i];
        }
        public void addPropertyChangeListener(PropertyChangeListener o)
        {
            props.addPropertyChangeListener(o);
        }

        private void InitDatabaseInfo()
        {
            dbName = Strings.LookupStrings.GetString(40482);
            fileName = Profile.getFileName(6);
            profileType = 6;
        }
    }

}
