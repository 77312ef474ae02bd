using System;
using System.Collections;
using System.IO;
using System.Text;

using Glink.Internal;
using no.gallavo.glink.utils;

namespace no.gallavo.glink.config
{
	/// <summary>
	/// this class handles all configuration database file IO and, if configured, is
	/// the interface to the server based configuration implementation
	/// </summary>
	public class ConfigHandler
	{
		/// <summary>
		/// set to true if to use configuration administration by the configuration server
		/// </summary>
		public bool useServer = true;

		public Main main;                     // needed to get the java property references
		public Server server;                 // the interface to the configuration server

		public User user;                     // user who's configuation session is open
		public bool open;                     // configuration session open flag

		/// <summary>
		/// the configuration database handler constructor
		/// </summary>
		public ConfigHandler(Main main, Server server)
		{
			this.server = server;
			this.main = main;
			useServer = !main.localServer && main is GlinkMain && main.getParameter(StringTable.GetString2(40505)) == null;
			user = null;
		}
		
		/// <summary>
		/// checks if configuration from local file
		/// </summary>
		/// <returns>true if by file and not server based</returns>
		public virtual bool configByFile()
		{
			return (!useServer);
		}

		/// <summary>
		/// reload all configuration databases from file or server
		/// </summary>
		public virtual void  reloadDatabases()
		{
			server.reloadDatabases();
		}
		
		/// <summary>
		/// opens a configuration session, makes configuration server requets to
		/// check user and user rights etc.
		/// </summary>
		public virtual User openConfigSession(String name, String password)
		{
			if ((open) && user != null)
			{
				if (user.getName().Equals(name))
					return user;
			}
			if (configByFile())
			{
				UserDatabase userdb = UserDatabase.getUserDB(main);
				user = userdb.getUserByName(name);
				if (user != null)
				{
					if (!user.checkPassword(password))
						user = null;
				}
			}
			else
			{
				user = server.openConfigSession(name, password);
			}
			open = (user != null);
			return user;
		}
		
		/// <summary>
		/// returns a ProfileDatabase instance associated with "type". Searches first
		/// in the "main" attribute for the corresponding instance. "Type" is according
		/// to the "Profile_FileNAmes" resource file index.
		/// </summary>
		/// <param name="type">profile type according to index in "Profile_Filenames"</param>
		/// <returns>the profile database</returns>
		private ProfileDatabase getProfileDatabase(int type)
		{
			ProfileDatabase pdb = null;
			switch (type)
			{
				
				case 0:
					pdb = HostDatabase.getHostDB(main);
					break;
				
				case 1: 
					pdb = EmuDatabase.getEmuDB(main);
					break;
				
				case 3: 
					pdb = ScreenDatabase.getScreenDB(main);
					break;
				
				case 4: 
					pdb = PrinterDatabase.getPrinterDB(main);
					break;
				
				case 2: 
					pdb = KeyboardDatabase.getKeyboardDB(main);
					break;
				
				case 5: 
					pdb = ToolBarDatabase.getToolBarDB(main);
					break;
				
				case 6: 
					pdb = ConfigDatabase.getConfigDB(main);
					break;
				
				default: 
					break;
				
			}
			return pdb;
		}
		
		/// <summary>
		/// returns a list of names from profiles of type defined by "type". The profile
		/// names are extracted from the database files created from the GlinkD Server.
		/// </summary>
		public ArrayList profileList(int type, bool personal, bool templatesOnly)
		{
			byte[] list = null;
			ArrayList result = null;

			if (!open && user != null)
				openConfigSession(user.getName(), user.getPassword());
			if (!open)
				return null;

			if (configByFile() || (personal && server.isLocalPath()))
			{
				ProfileDatabase db = getProfileDatabase(type);
				if (db != null)
				{
					result = db.getProfileList(personal ? user : null, templatesOnly);
				}
			}
			else
			{
				// request profile list from configuration server
				list = server.profileList(type, personal);
				if (list != null)
				{
					result = new ArrayList();
					int start = 0;
					for (int i = 0; i < list.Length; i++)
					{
						if (list[i] == 0)
						{
							result.Add(GByteStringConv.byteArrayToString(list, start, i - start));
							start = i + 1;
						}
					}
				}
			}
			
			// add templates by the GLINK API
			if(main is GlinkMain && ((GlinkMain)main).glinkApi != null)
			{
				list = ((GlinkMain)main).glinkApi.getProfileList();
				
				if(list != null)
				{
					if(result == null)
						result = new ArrayList();
					
					int start = 0;
					for(int i=0; i< list.Length; i++)
					{
						if(list[i] == 0)
						{	
							String name = GByteStringConv.byteArrayToString(list, start, i - start);
							if(!name.Equals("undefined"))
								result.Insert(0, name);
							start = i + 1;
						}
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// returns a list of the users configuration profiles
		/// </summary>
		/// <returns>the list of the users configuration profiles</returns>
		public ArrayList userProfileList()
		{
			byte[] data = null;
			ArrayList result = new ArrayList();
			for (int type = 0; type <= 6; type++)
			{
				data = GlinkPrivileges.readFile(server, server.getConfigPath(Profile.getFileName(type), user));
				
				if ((data != null) && (data.Length > 1))
				{
					StringBuilder name = new StringBuilder(Texts.getText(4260 + type));
					result.Add(name);
				}
			}
			return result;
		}
		
		/// <summary>
		/// removes the listed user configuration profiles
		/// </summary>
		/// <param name="list">the names of the profiles to delete</param>
		public virtual void  removeUserProfiles(ArrayList list)
		{
			if (list.Count == 0)
				return ;

			String name;
			int type;
			bool reload = false;
			for (int i = 0; i < list.Count; i++)
			{
				name = (String) list[i];
				if (name == null)
					continue;
				type = - 1;

				for (int t = 0; t <= 6; t++)
				{
					if (name.Equals(Texts.getText(4260 + t)))
					{
						type = t;
						break;
					}
				}
				if (type >= 0)
				{
					main.config.resetChangedFlag(type);
					GlinkPrivileges.deleteFile(server, server.getConfigPath(Profile.getFileName(type), user));
					reload = configByFile() || !server.isLocalPath();
				}
			}
			if (reload)
			{
				reloadDatabases();
			}
		}
		
		/// <summary>
		/// returns a configuration profile from server database
		/// </summary>
		/// <param name="name">profile name</param>
		/// <param name="type">profiel type index (acc. to Profile_Filenames)</param>
		/// <returns>the raw contents of the requested profile</returns>
		public byte[] getProfile(int type, String name, bool personal)
		{
			if (!open && user != null)
				openConfigSession(user.getName(), user.getPassword());
			if (!open)
				return null;
			byte[] result;
			if (configByFile() || (personal && server.isLocalPath()))
			{
				result = GlinkPrivileges.readFile(server, server.getConfigPath(Profile.getFileName(type), personal ? user : null));
			}
			else
			{
				result = server.profile(type, name, personal);
			}
			return result;
		}
		
		/// <summary>
		/// returns all profiles from server file
		/// </summary>
		/// <param name="type">profile type index acc. to Profile_Filenames</param>
		/// <returns>the raw contents of the requested profile file</returns>
		public byte[] getProfiles(int type, bool personal)
		{
			if (!open && user != null)
				openConfigSession(user.getName(), user.getPassword());
			if (!open)
				return null;
			byte[] result;
			if (configByFile() || (personal && server.isLocalPath()))
			{
				result = GlinkPrivileges.readFile(server, server.getConfigPath(Profile.getFileName(type), personal ? user : null));
			}
			else
			{
				result = server.profiles(type, personal);
			}
			return result;
		}
		
		/// <summary>
		/// write a whole profile file
		/// </summary>
		/// <param name="db">profile database to write</param>
		/// <param name="personal">true to write the user's personal profiles</param>
		public bool writeProfiles(ProfileDatabase db, bool personal)
		{
			bool result = true;
			
			if (!open && user != null)
				openConfigSession(user.getName(), user.getPassword());
			if (!open)
				return false;
			try
			{
				MemoryStream mem = new MemoryStream();
				StreamWriter sw = new StreamWriter(mem);
				for (int i = 0; i < db.getProfileCount(); i++)
				{
					Profile p = db.getProfile(i);
					if (p == null)
						break;
					sw.WriteLine(p.toFileString());
				}
				sw.Flush();
				mem.Flush();
				
				if (configByFile() || (personal && server.isLocalPath()))
				{
					// write to configuration file via configuration server
					Object filep = server.getConfigPath(db.fileName, personal ? user : null);
					if (!GlinkPrivileges.writeFile(server, filep, mem.ToArray(), (int) mem.Length, 
						                               1))
					{
						db.profileError(4114, GlinkPrivileges.getLastError());
						result = false;
					}
					else if (configByFile() || !server.isLocalPath())
						reloadDatabases();
				}
				else
				{
					// write but don't insert
					server.writeProfiles(db.profileType, mem.ToArray(), false);
				}
				mem.Close();
				return result;
			}
			catch (System.IO.IOException)
			{
			}
			return result;
		}
		
		/// <summary>
		/// writes a single entry to a configuration file
		/// </summary>
		/// <param name="p">profile of the entry</param>
		/// <param name="data">entry data to write</param>
		/// <param name="personal">true to write to the user's personal profiles</param>
		public void  writeProfile(Profile p, String data, bool personal)
		{
			if (!open && user != null)
				openConfigSession(user.getName(), user.getPassword());
			if (!open)
				return ;
			if (configByFile() || (personal && server.isLocalPath()))
			{
				// write to configuration file via configuration server
				Object filep = server.getConfigPath(Profile.getFileName(p.getType()), personal ? user : null);
				if (filep == null)
					return ;
				writeEntry(main, filep, data, p.getName());
				if (configByFile() || !server.isLocalPath())
					reloadDatabases();
			}
			else
			{
				server.writeProfile(p.getType(), p.getName(), data, personal);
			}
		}
		
		/// <summary>
		/// delete profile entry
		/// </summary>
		/// <param name="p">profile to delete</param>
		/// <param name="personal">true to delete from the user's personal profiles</param>
		public void  deleteProfile(Profile p, bool personal)
		{
			if (!open && user != null)
				openConfigSession(user.getName(), user.getPassword());
			if (!open)
				return ;
			if (configByFile() || (personal && server.isLocalPath()))
			{
				Object filep = server.getConfigPath(Profile.getFileName(p.getType()), personal ? user : null);
				if (filep == null)
					return ;
				deleteEntry(main, filep, p.getName());
				if (configByFile() || !server.isLocalPath())
					reloadDatabases();
			}
			else
			{
				server.deleteProfile(p.getType(), p.getName(), personal);
			}
		}
		
		/// <summary>
		/// delete profile entry
		/// </summary>
		/// <param name="name">profile name</param>
		/// <param name="type">profile type index</param>
		/// <param name="personal">true to delete from the user's personal profiles</param>
		public void  deleteProfile(int type, String name, bool personal)
		{
			if (!open && user != null)
				openConfigSession(user.getName(), user.getPassword());
			if (!open)
				return ;
			if (configByFile() || (personal && server.isLocalPath()))
			{
				Object filep = server.getConfigPath(Profile.getFileName(type), personal ? user : null);
				if (filep == null)
					return ;
				deleteEntry(main, filep, name);
				if (configByFile() || !server.isLocalPath())
					reloadDatabases();
			}
			else
			{
				server.deleteProfile(type, name, personal);
			}
		}
		
		/// <summary>
		/// close a configuration session
		/// </summary>
		public virtual void  closeConfigSession()
		{
			if (user != null)
			{
				if (!configByFile())
					server.closeConfigSession();
			}
			open = false;
		}
		
		/// <summary>
		/// writes "data" into filed entry "name" of profiel file. If the file entry
		/// already exists, the existent entry is updated otherwise it is added to the end
		/// of the profile file.
		/// </summary>
		private void  writeEntry(Main glmain, Object filep, String data, String name)
		{
			byte[] db = GlinkPrivileges.readFile(server, filep);
			string content;
			if (db != null)
			{
				content = GByteStringConv.byteArrayToString(db);
				db = null;
				string cname = StringTable.GetString2(38265) + name + StringTable.GetString2(1535);
				int c = content.IndexOf(cname);
				if (c >= 0)
				{
					// update existing entry
					int e = content.Substring(c + cname.Length).IndexOf(StringTable.GetString2(40500));
					if (e >= 0)
						content = content.Substring(0, c) + data + content.Substring(e + c + cname.Length);
					else
						content = content.Substring(0, c) + data;
					db = GByteStringConv.stringToByteArray(content);

					if (!GlinkPrivileges.writeFile(server, filep, db, db.Length, 1))
						Profile.ShowProfileError(name, 4108, GlinkPrivileges.getLastError());
					return ;
				}
				else
					content += StringTable.GetString2(1429); // add entry to end of profile file
			}
			else
				content = string.Empty;
			content += data;
			db = GByteStringConv.stringToByteArray(content);
			if (!GlinkPrivileges.writeFile(server, filep, db, db.Length, 1))
				Profile.ShowProfileError(name, 4108, GlinkPrivileges.getLastError());
		}
		
		/// <summary>
		/// deletes a named data entry from a profile database file
		/// </summary>
		private void  deleteEntry(Main glmain, Object filep, String name)
		{
			byte[] db = GlinkPrivileges.readFile(server, filep);
			if (db != null)
			{
				string content = GByteStringConv.byteArrayToString(db);
				db = null;
				String cname = StringTable.GetString2(38265) + name + StringTable.GetString2(1535);
				int c = content.IndexOf(cname);
				if (c >= 0)
				{
					// delete existing entry
					int e = content.Substring(c + 1).IndexOf(StringTable.GetString2(40500));
					if (e >= 0)
						content = content.Substring(0, c) + content.Substring(e + c + 2);
					else
						content = content.Substring(0, c);
					bool result = true;

					if (!content.StartsWith(StringTable.GetString2(38265)) && content.IndexOf(StringTable.GetString2(40500)) < 0) // the file contains no more entries
					{
						result = GlinkPrivileges.deleteFile(server, filep);
					}
					else
					{
						db = GByteStringConv.stringToByteArray(content);

						result = GlinkPrivileges.writeFile(server, filep, db, db.Length, 1);
					}
					if (!result)
						Profile.ShowProfileError(name, 4110, GlinkPrivileges.getLastError());
				}
			}
		}
	}
}
