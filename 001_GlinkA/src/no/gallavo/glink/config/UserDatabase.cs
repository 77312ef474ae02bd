using System;
using System.Collections;
using Android.Content;
using Android.OS;
using System.IO;
using no.gallavo.glink.utils;
using System.Text;
using static Glink.Internal.StringTable;
using no.gallavo.glink.ui;

namespace no.gallavo.glink.config
{


	/// <summary>
	/// A database of Users and Groups.
	/// </summary>
	public class UserDatabase : PropertyChangeListener
	{
		/// <summary>
		/// The application object.
		/// </summary>
		private Main glmain;
		/// <summary>
		/// List of Users.
		/// </summary>
		private ArrayList userList;
		/// <summary>
		/// List of Groups.
		/// </summary>
		private ArrayList groupList;
		/// <summary>
		/// Notifies PropertyChangeListeners that something has changed.
		/// </summary>
		private PropertyChangeSupport propSupport;
		/// <summary>
		/// Set in the event of a change.
		/// </summary>
		private bool hasChanged;
	
		/// <summary>
		/// Create a database from a logon file.
		/// </summary>
		/// <param name="glmain"> The system object. </param>
		public UserDatabase(Main glmain)
		{
			this.glmain = glmain;
			propSupport = new PropertyChangeSupport(this);
			propSupport.addPropertyChangeListener(this);
			loadGroups();
			loadUsers();
			hasChanged = false;
		
			glmain.commands.commands[72].putValue(GetString2(58583), this);
			glmain.commands.commands[75].putValue(GetString2(58583), this);
			glmain.commands.commands[73].putValue(GetString2(58583), this);
			glmain.commands.commands[76].putValue(GetString2(58583), this);
			glmain.commands.commands[77].putValue(GetString2(58583), this);
			glmain.commands.commands[78].putValue(GetString2(58583), this);
			glmain.commands.commands[74].putValue(GetString2(58583), this);
		}
	
		/// <returns> A User and Group database. </returns>
		public static UserDatabase getUserDB(Main glmain)
		{
			if (glmain.userDB != null)
			{
				return glmain.userDB;
			}
	
			glmain.userDB = new UserDatabase(glmain);
			return glmain.userDB;
		}
	
		/// <summary>
		/// Add a PropertyChangeListener to this database.
		/// </summary>
		/// <param name="o"> The object to notify when a change occurs. </param>
		public void addPropertyChangeListener(PropertyChangeListener o)
		{
			propSupport.addPropertyChangeListener(o);
		}
	
		/// <returns> The list of Users. </returns>
		public ArrayList getUserList()
		{
			return userList;
		}

		/// <returns> The list of Groups. </returns>
		public ArrayList getGroupList()
		{
			return groupList;
		}
	
		/// <param name="i"> Index in the list. </param>
		/// <returns> The User at this Index </returns>
		public User getUser(int i)
		{
			if (i >= userList.Count)
			{
				return null;
			}
			return (User)userList[i];
		}

		/// <param name="id"> ID of the user. </param>
		/// <returns> The User with this ID. </returns>
		public User getUserByID(int id)
		{
			for (int i = 0; i < userList.Count; ++i)
			{
				User u = (User)userList[i];
				if (u.getID() == id)
				{
					return u;
				}
			}
			return null;
		}

		/// <param name="i"> Index in the list. </param>
		/// <returns> The group at index specified. </returns>
		public Group getGroup(int i)
		{
			if (i >= groupList.Count)
			{
				return null;
			}
			return (Group)groupList[i];
		}

		/// <param name="s"> User name. </param>
		/// <returns> The user with the specified name. </returns>
		public User getUserByName(string s)
		{
			for (int i = 0; i < userList.Count; ++i)
			{
				User u = (User)userList[i];
				if (u.getName().Equals(s))
				{
					return u;
				}
			}
			return null;
		}

		/// <param name="s"> group name. </param>
		/// <returns> The group with the specified name. </returns>
		public Group getGroupByName(string s)
		{
			for (int i = 0; i < groupList.Count; ++i)
			{
				Group g = (Group)groupList[i];
				if (g.getName().Equals(s))
				{
					return g;
				}
			}
			return null;
		}

		/// <param name="id"> group ID. </param>
		/// <returns> The group with the specified ID. </returns>
		public Group getGroupByID(int id)
		{
			for (int i = 0; i < groupList.Count; ++i)
			{
				Group g = (Group)groupList[i];
				if (g.getID() == id)
				{
					return g;
				}
			}
			return null;
		}
	
		/// <returns> The number of users. </returns>
		public int getUserCount()
		{
			return userList.Count;
		}

		/// <returns> The number of groups. </returns>
		public int getGroupCount()
		{
			return groupList.Count;
		}
	
		/// <summary>
		/// Add a user to the database.
		/// </summary>
		/// <param name="u"> User object to add. </param>
		public void addUser(User u)
		{
			User oldUser = getUserByName(u.getName());
			if (oldUser != null)
			{
				deleteUser(oldUser);
			}
			u.addPropertyChangeListener(this);
			userList.Add(u);
			propSupport.firePropertyChange(GetString2(58417), null, u);
		}
	
		/// <summary>
		/// Remove this user from the database.
		/// </summary>
		/// <param name="u"> User object to delete. </param>
		public void deleteUser(User u)
		{
			u.removePropertyChangeListener(this);
			userList.Remove(u);
			propSupport.firePropertyChange(GetString2(58432), u, null);
		}

		/// <summary>
		/// Indicate to listeners that the specified user has changed somehow.
		/// </summary>
		/// <param name="u"> The user for whom things have changed. </param>
		public void modifyUser(User u)
		{
			propSupport.firePropertyChange(GetString2(58453), u, u);
		}
	
		/// <summary>
		/// Add a group to the database.
		/// </summary>
		/// <param name="g"> Group object to add. </param>
		public void addGroup(Group g)
		{
			Group oldGroup = getGroupByName(g.getName());
			if (oldGroup != null)
			{
				deleteGroup(oldGroup);
			}
			g.addPropertyChangeListener(this);
			groupList.Add(g);
			propSupport.firePropertyChange(GetString2(58474), null, g);
		}
	
		/// <summary>
		/// Remove this group from the Database.
		/// </summary>
		/// <param name="g"> Group object to delete. </param>
		public void deleteGroup(Group g)
		{
			g.removePropertyChangeListener(this);
			for (int i = 0; i < getUserCount(); i++)
			{
				User u = (User)userList[i];
				if (u.getGroup1() == g)
				{
					u.setGroup1(0);
				}
				if (u.getGroup2() == g)
				{
					u.setGroup2(0);
				}
			}
			groupList.Remove(g);
			propSupport.firePropertyChange(GetString2(58491), g, null);
		}

		/// <summary>
		/// Indicate to listeners that the specified group has changed somehow.
		/// </summary>
		/// <param name="g"> The group for whom things have changed. </param>
		public void modifyGroup(Group g)
		{
			propSupport.firePropertyChange(GetString2(58514), g, g);
		}
	
		/// <summary>
		/// Listen for property changes.
		/// </summary>
		/// <param name="e"> Info about the change. </param>
		public void propertyChange(PropertyChangeEvent e)
		{
			hasChanged = true;
		}
	
		/// <returns> true  if things changed since the database was loaded or saved. </returns>
		public bool changed()
		{
			return hasChanged;
		}

		/// <summary>
		/// Save the database to an external file.
		/// </summary>
		public void save()
		{
			saveUsers();
			saveGroups();
			glmain.server.reloadDatabases();
			hasChanged = false;
		}
	
		/// <summary>
		/// Save the User data.
		/// </summary>
		private void saveUsers()
		{
			try
			{
				MemoryStream outData = new MemoryStream();
				StreamWriter writer = new StreamWriter(outData, Encoding.Default);
				for (int i = 0; i < getUserCount(); i++)
				{
					User u = getUser(i);
					if (u == null)
						break;
					writer.WriteLine(u.toFileString());
				}
				writer.Flush();
				outData.Flush();
				var name = glmain.server.getConfigPath(GetString2(58537), null);
				if (!GlinkPrivileges.writeFile(glmain.server, name, outData.ToArray(), (int)outData.Length, 1))
				{
					showUserError(Texts.getText(1003), GlinkPrivileges.getLastError());
				}
				else
				{
					hasChanged = false;
				}
				outData.Close();
			}
			catch (System.IO.IOException e)
			{
			}
		}

		/// <summary>
		/// Save the Group data.
		/// </summary>
		private void saveGroups()
		{
			try
			{
				MemoryStream outData = new MemoryStream();
				StreamWriter writer = new StreamWriter(outData, Encoding.Default);
				for (int i = 0; i < getGroupCount(); i++)
				{
					Group g = getGroup(i);
					if (g == null)
						break;
					writer.WriteLine(g.toFileString());
				}
				writer.Flush();
				outData.Flush();
				var name = glmain.server.getConfigPath(GetString2(58550), null);
				if (!GlinkPrivileges.writeFile(glmain.server, name, outData.ToArray(), (int)outData.Length, 1))
				{
					showUserError(Texts.getText(1003), GlinkPrivileges.getLastError());
				}
				else
				{
					hasChanged = false;
				}
				outData.Close();
			}
			catch (System.IO.IOException e)
			{
			}
		}
		
	
		/// <summary>
		/// Load the User data.
		/// </summary>
		private void loadUsers()
		{
			userList = readLoginData(GetString2(58537), GetString2(58563));
			for (int i = 0; i < userList.Count; i++)
			{
				getUser(i).addPropertyChangeListener(this);
			}
		}
	
		/// <summary>
		/// Load the Group data.
		/// </summary>
		private void loadGroups()
		{
			groupList = readLoginData(GetString2(58550), GetString2(58572));
			for (int i = 0; i < groupList.Count; i++)
			{
				getGroup(i).addPropertyChangeListener(this);
			}
		}
		
		/// <param name="configname"> Configuration name of the file to parse. </param>
		/// <param name="defaultname"> Selects the type of object to create. </param>
		/// <returns> A list of objects read from a file. </returns>
		private ArrayList readLoginData(string configname, string defaultname)
		{
			ArrayList list = new ArrayList(10);
			
			byte[] all = GlinkPrivileges.readFile(glmain.server, glmain.server.getConfigPath(configname, null));
			if (all == null)
			{
				showUserError(Texts.getText(2005).ToLower(), GlinkPrivileges.getLastError());
				return list;
			}
			MemoryStream inData = new MemoryStream(all);
			StreamReader reader = new StreamReader(inData, Encoding.Default);

			try
			{
				for (;;)
				{
					string s = reader.ReadLine();
					if (s == null || s.Length == 0)
						break;
				
					if (defaultname.Equals(GetString2(58563)))
					{
						list.Add(new User(this, s));
					}
					else
					{
						list.Add(new Group(s));
					}
				}
			}
			catch (Exception e)
			{
			}

			return list;
		}
	
		/// <summary>
		/// Get rid of this object.
		/// </summary>
		public void dispose()
		{
			glmain.userDB = null;
			glmain = null;
			if (userList != null)
			{
				userList.Clear();
			}
			if (groupList != null)
			{
				groupList.Clear();
			}
			propSupport = null;
		}

		/// <summary>
		/// Show load file errors.
		/// </summary>
		/// <param name="msg"> Error message. </param>
		/// <param name="fileName"> Name of the file that caused the error. </param>
		private void showUserError(string msg, string fileName)
		{
			string[] text = { Texts.getText(1004) + GetString2(7339) + msg + GetString2(7339) + Texts.getText(1005) + GetString2(11458), fileName };
			UI.showMessageDialog(null, text, Texts.getText(1006), 0);
		}

	}
}
