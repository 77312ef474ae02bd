/*
 * Holds the identity and rights of an account that logs onto the server: a name, a numeric id, an
 * administrator flag, a script permission and six creation permissions. Each setter first reports
 * the change, with its old and new value, to the listeners registered on one shared
 * PropertyChangeSupport, and only then stores the new value. setup turns the stored rights into
 * command availability on the main object's command table. It enables the three commands tied to
 * each granted creation slot, the command gated on holding any creation right, and the three
 * script commands.
 */
using Android.OS;

namespace no.gallavo.glink.config
{
	/// <summary>
	/// <code>LogonObject</code> is the base class for any adventurer that can log onto the current server
	/// <para>The <code>LogonObject</code> can be a player, a persona or a dummy</para>
	/// </summary>
    public abstract class LogonObject
    {
        internal string userName;
        internal int logonId;
        internal bool administrator;
        internal bool runScripts;
        /// <summary>
        /// One flag per creation slot, indexed 0 to 5; setup maps each index to its own group of
        /// three commands, and canCreate and setCanCreate throw IndexOutOfRangeException for any
        /// index outside that range.
        /// </summary>
        internal bool[] createPermissions;
        /// <summary>
        /// Shared by every setter and by the listener add and remove methods, so a listener
        /// registered here hears every property change of this object.
        /// </summary>
        internal PropertyChangeSupport changeSupport;

        /// <summary>
        /// A new object starts with no name, id 0 and every right off, so calling setup on it
        /// enables nothing and only sets the creation-gated command to disallowed.
        /// </summary>
        public LogonObject()
        {
            userName = null;
            logonId = 0;
            administrator = false;
            runScripts = false;
            createPermissions = new bool[6];
            for (int i = 0; i < createPermissions.Length; i++)
            {
                createPermissions[i] = false;
            }
            changeSupport = new PropertyChangeSupport(this);
        }

        /// <returns> the name of the <code>LogonObject</code> </returns>
        public string toString()
        {
            // Returns userName as it is, so the result is null until setName has been called.
            return getName();
        }

        /// <returns> the name of the <code>LogonObject</code> </returns>
        public string getName()
        {
            return userName;
        }

        /// <returns> whether the <code>LogonObject</code> is an administrator or not </returns>
        public bool isAdministrator()
        {
            return administrator;
        }

        /// <returns> whether the <code>LogonObject</code> is a creator or not </returns>
        public bool canCreate(int i)
        {
            return createPermissions[i];
        }

        public bool canRunScripts()
        {
            return runScripts;
        }

        public int getID()
        {
            return logonId;
        }

        /// <param name="s"> the new name for the <code>LogonObject</code> </param>
        public void setName(string s)
        {
            // The event is fired before the field is assigned, so a listener that calls getName
            // while handling it still reads the old name; listeners must match on the event name
            // "name".
            changeSupport.firePropertyChange("name", userName, s);
            userName = s;
        }

        /// <param name="newA"> the new administrator level for the <code>LogonObject</code> </param>
        public void setAdministrator(bool newA)
        {
            changeSupport.firePropertyChange("administrator", administrator, newA);
            administrator = newA;
        }

        public void setCanRunScripts(bool newS)
        {
            changeSupport.firePropertyChange("scripts", runScripts, newS);
            runScripts = newS;
        }

        public void setCanCreate(int i, bool b)
        {
            // The event name carries the slot index, so setting slot 3 fires "canCreate3" and
            // listeners can tell the six slots apart.
            changeSupport.firePropertyChange("canCreate" + i, createPermissions[i], b);
            createPermissions[i] = b;
        }

        /// <seealso cref= java.beans.PropertyChangeSupport#addPropertyChangeListener(PropertyChangeListener) </seealso>
        public void addPropertyChangeListener(PropertyChangeListener o)
        {
            changeSupport.addPropertyChangeListener(o);
        }

        /// <seealso cref= java.beans.PropertyChangeSupport#removePropertyChangeListener(PropertyChangeListener) </seealso>
        public void removePropertyChangeListener(PropertyChangeListener o)
        {
            changeSupport.removePropertyChangeListener(o);
        }

        /// <summary>
        /// Allows commands to be executed, depending on the rights of the <code>currentLogonObject</code>
        /// </summary>
        public void setup(GlinkMain main)
        {
            // check if currentLogonObject can create anything
            bool creator = false;
            // Only granted slots reach the switch, so setAllowed is always passed true there, and
            // a slot that is false leaves its commands as they were instead of disallowing them.
            // For example, permissions with only slot 1 set enable CMD_GA, CMD_GACL and CMD_GAL
            // and make creator true.
            for (int i = 0; i < createPermissions.Length; i++)
            {
                if (createPermissions[i])
                {
                    creator = true;
                    switch (i)
                    {
                        case 0 :
                            main.commands.commands[Commands.CMD_DM].setAllowed(createPermissions[i]);
                            main.commands.commands[Commands.CMD_DMCL].setAllowed(createPermissions[i]);
                            main.commands.commands[Commands.CMD_DML].setAllowed(createPermissions[i]);
                            break;
                        case 1 :
                            main.commands.commands[Commands.CMD_GA].setAllowed(createPermissions[i]);
                            main.commands.commands[Commands.CMD_GACL].setAllowed(createPermissions[i]);
                            main.commands.commands[Commands.CMD_GAL].setAllowed(createPermissions[i]);
                            break;
                        case 2 :
                            main.commands.commands[Commands.CMD_IA].setAllowed(createPermissions[i]);
                            main.commands.commands[Commands.CMD_IACL].setAllowed(createPermissions[i]);
                            main.commands.commands[Commands.CMD_IAL].setAllowed(createPermissions[i]);
                            break;
                        case 3 :
                            main.commands.commands[Commands.CMD_TA].setAllowed(createPermissions[i]);
                            main.commands.commands[Commands.CMD_TACL].setAllowed(createPermissions[i]);
                            main.commands.commands[Commands.CMD_TAL].setAllowed(createPermissions[i]);
                            break;
                        case 4 :
                            main.commands.commands[Commands.CMD_RA].setAllowed(createPermissions[i]);
                            main.commands.commands[Commands.CMD_RACL].setAllowed(createPermissions[i]);
                            main.commands.commands[Commands.CMD_RAL].setAllowed(createPermissions[i]);
                            break;
                        case 5 :
                            main.commands.commands[Commands.CMD_VA].setAllowed(createPermissions[i]);
                            main.commands.commands[Commands.CMD_VACL].setAllowed(createPermissions[i]);
                            main.commands.commands[Commands.CMD_VAL].setAllowed(createPermissions[i]);
                            break;
                    }
                }
            }
            // Allowed when at least one slot is granted and disallowed otherwise; unlike the
            // per-slot commands, this one is set in both directions.
            main.commands.commands[Commands.CMD_LDDBG].setAllowed(creator);
            // Script commands are only ever enabled here; when scripts are not permitted, their
            // current state is left unchanged.
            if (canRunScripts())
            {
                main.commands.commands[Commands.CMD_GS].setAllowed(true);
                main.commands.commands[Commands.CMD_GP].setAllowed(true);
                main.commands.commands[Commands.CMD_GPAUSE].setAllowed(true);
            }
        }
    }
}
