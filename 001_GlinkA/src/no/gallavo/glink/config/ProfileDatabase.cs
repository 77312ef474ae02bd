/*
 * Holds the in-memory profiles of one profile type, loaded from the server's config handler,
 * filtered per user for listing, and written back through the same handler. Adding, deleting or a
 * member change sets a dirty flag, and save clears it only after a successful write. LoadProfiles
 * must run first, since it is the only place the list is created.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using no.gallavo.glink.ui;
using no.gallavo.glink.utils;

namespace no.gallavo.glink.config 
{
	public class ProfileDatabase : PropertyChangeListener 
	{
		private Server server;
		/// <summary>
		/// Stays null until LoadProfiles runs, and every lookup below dereferences it.
		/// </summary>
		private ArrayList profiles;
		public  PropertyChangeSupport props;
		protected String dbName = "profile database";
        public String fileName = "random/glink_profiles.txt";
		protected bool Changed;
		/// <summary>
		/// Selects which profile set the config handler returns and how the reader builds profiles,
		/// so set it before LoadProfiles.
		/// </summary>
		public int profileType;

		public ProfileDatabase(Server server,Commands commands) 
		{
			this.server = server;
			props = new PropertyChangeSupport(this);
			props.addPropertyChangeListener(this);
		}

		public void addPropertyChangeListener(PropertyChangeListener o)
		{
			props.addPropertyChangeListener(o);
		}

		public ArrayList getProfileList(User user,bool templatesOnly)
		{
			ArrayList profs = new ArrayList(profiles.Count);
            for (int i = 0; i < profiles.Count; i++)
            {
				Profile p = getProfile(i);

                // A zero user or group means unrestricted, while a nonzero one must match the
                // logon id or one of the user's two groups, otherwise the profile is skipped. A
                // null user sees every profile.
                if (user != null && 
                    ((p.getUser() != 0 && 
                      p.getUser() != user.logonId )
                     ||
                     (p.getGroup() != 0 && 
                      p.getGroup() != user.getGroup1ID() &&
                      p.getGroup() != user.getGroup2ID() )))
                    {
                    continue;
                }
                // Templates are names starting with an asterisk and are returned without it, so
                // "*Default" yields "Default".
                if (templatesOnly)
                {
                    if (p.name.StartsWith("*"))
                    {
                        profs.Add(p.name.Substring(1));
                    }
                }
                else
                {
                    profs.Add(p.name);
                }
            }
			return profs;
		}

		public Profile getProfile(int i) 
		{
			// An index past the end gives null, but a negative index still throws from the
			// ArrayList.
			if (i >= profiles.Count) 
			{
				return null;
			} 
			return (Profile)profiles[i];			
		}

		public Profile getProfileByName(string s) 
		{
			for (int i = 0;i <profiles.Count;i++) 
			{
				Profile p = (Profile)profiles[i];
				if (p.getName().Equals(s)) 
				{
					return p;
				}
			}
			return null;
		}

		public int getProfileCount() 
		{
			return profiles.Count;
		}


		public void addProfile(Profile p) 
		{
			p.addPropertyChangeListener(this);

            // A profile with the same name is replaced, so its delete event comes before the add
            // event.
            Profile existingProfile = getProfileByName(p.getName());
            if (existingProfile != null) deleteProfile(existingProfile);

			profiles.Add(p);
			props.firePropertyChange(dbName + " add",null,p);
			Changed = true;

		}

		public void deleteProfile(Profile p) 
		{
			p.removePropertyChangeListener(this);
			profiles.Remove(p);
			props.firePropertyChange(dbName + " delete",p,null);
			Changed = true;
		}

		public void modifyProfile(Profile p) 
		{	
			props.firePropertyChange(dbName + " modify",p,p);
		}

		public void propertyChange(PropertyChangeEvent e) 
		{

			Changed = true;
		}

		public bool changed() 
		{
			return Changed;
		}

		public void save() 
		{
			// Only a successful write clears the flag, so unsaved changes stay pending after a
			// failure.
			bool saved = server.configHandler.writeProfiles(this, false);
			if (saved) Changed = false;
		}

		internal void LoadProfiles() 
		{
			profiles = new ArrayList();
			byte[] file = null;
			bool found = false;
		    // Both handler sources, requested with false and then true, are appended into one
		    // list, and a source that returns null is skipped.
		    for (int i=0; i < 2; i++) {
				file = server.configHandler.getProfiles(profileType,i>0);
				if (file == null) continue;
				found = true;

                MemoryStream stream = new MemoryStream(file);
			    StreamReader tmp  = new StreamReader(stream, Encoding.GetEncoding("ISO8859-1"));
			    ProfileReader reader = new ProfileReader(tmp);

			    while(true) 
			    {
				    Profile profile = reader.readProfile(profileType);
				    if (profile == null) // eof
					    break;

				    profiles.Add(profile);
				    profile.addPropertyChangeListener(this);

			    }
			}
			// If neither source is found, an error dialog is shown and the dirty flag is left as
			// it was.
			if (!found) {
				profileError(4115, GlinkPrivileges.getLastError());
				return;
			}


			Changed = false;
		}

		public void profileError(int type,string error) 
		{
			String[] message = new String[2];
			message[0] = Texts.getText(type);
			message[1] = error;
            UI.showMessageDialog(null, message, Texts.getText(4111), 0);
		}
	}
}
