using System;
using Android.Content;
using Java.Lang;

namespace no.gallavo.glink.config
{
    /// <summary>
    /// subclass of Profile for keyboard macros
    /// </summary>
    public class KeyboardDatabase : ProfileDatabase
    {

        /// <summary>
        /// creates a new KeyboardDatabase with a corresponding file </summary>
        /// <seealso cref= Profile#Profile(Server, Commands, byte[], int, String) </seealso>
        /// <param name="server"> the active server </param>
        public KeyboardDatabase(Server server, Commands commands) : base(server, commands)
        {
            dbName = "Keyboard Macros";
            fileName = Profile.getFileName(Profile.KEYBOARD_PROFILE);
            profileType = Profile.KEYBOARD_PROFILE;
            LoadProfiles();

            if (commands != null)
            {
                commands.commands[91].putValue(Glink.Internal.StringTable.GetString2(40495), this);
                commands.commands[92].putValue(Glink.Internal.StringTable.GetString2(40495), this);
                commands.commands[93].putValue(Glink.Internal.StringTable.GetString2(40495), this);
                commands.commands[94].putValue(Glink.Internal.StringTable.GetString2(40495), this);
            }
        }

        public static KeyboardDatabase getKeyboardDB(Main glmain)
        {
            if (glmain.keybDB != null)
            {
                return glmain.keybDB;
            }

            glmain.keybDB = new KeyboardDatabase(glmain.server, glmain.commands);
            return glmain.keybDB;
        }

        public void addPropertyChangeListener(PropertyChangeListener o)
        {
            props.addPropertyChangeListener(o);
        }
    }
}
