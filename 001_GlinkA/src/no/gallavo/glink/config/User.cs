using System;
using no.gallavo.glink.utils;
using static Glink.Internal.StringTable;

namespace no.gallavo.glink.config
{
	/// <summary>
	/// User objects.
	/// </summary>
	public class User : LogonObject
	{
	
		/// <summary>
		/// User's full name.
		/// </summary>
		private string fullName;
	
		/// <summary>
		/// Password.
		/// </summary>
		private string password;
	
		/// <summary>
		/// Group ID, if any.
		/// </summary>
		private int group1ID;
		/// <summary>
		/// Group ID, if a second group allowed.
		/// </summary>
		private int group2ID;
	
		/// <summary>
		/// Database used to look up groups.
		/// </summary>
		private UserDatabase userDB;

		/// <summary>
		/// Highest logon ID seen by any User, shared across instances so new users get a fresh ID.
		/// </summary>
		private static int lastID = 0;
	
		/// <summary>
		/// Create a User with no name.
		/// </summary>
		public User() : base()
		{
			fullName = string.Empty;
			password = string.Empty;
			this.group1ID = this.group2ID = 0;

			// Takes the next ID after the highest seen, e.g. lastID 7 gives 8.
			this.logonId = (lastID+1);
			lastID = logonId;
		}

		/// <summary>
		/// Create a User from a string, presumably read from a user configuration file.
		/// </summary>
		/// <param name="line">string to break into fields. </param>
		public User(UserDatabase userDB, string line) : base()
		{
			this.userDB = userDB;
			fullName = string.Empty;
			password = string.Empty;
			this.group1ID = this.group2ID = 0;

			this.logonId = 0;

			int index = 0;
			// Fields are colon separated: ID, name, password, two group IDs, full name, admin
			// flag, then optional permission flags and a run-scripts flag.
			string[] fields = line.Split(new char[] {':'});

			try
			{
				this.logonId = int.Parse(fields[index++]);

				// make sure later users get a unique id (lastID is static).
				if (logonId > lastID)
				{
					lastID = logonId;
				}
			}
			catch (Exception e)
			{
				// An unparsable ID is replaced by the next free one rather than rejecting the
				// line.
				logonId = ++lastID;
			}

			userName = fields[index++];
			password = fields[index++];
			try
			{
				// A missing or unparsable group field gives 0, but the index still advances, so
				// later fields keep their positions.
				this.group1ID = int.Parse(fields[index++]);
			}
			catch (Exception e)
			{
				this.group1ID = 0;
			}
			try
			{
				this.group2ID = int.Parse(fields[index++]);
			}
			catch (Exception e)
			{
				this.group2ID = 0;
			}
			// Unlike the group IDs, the name, password, full name and admin fields are read
			// without a fallback.
			fullName = fields[index++];
			administrator = fields[index++].Equals(GetString2(23866));
			// Permission flags are optional; when the line runs out, the remaining entries keep
			// their current values.
			for (int i = 0; i < createPermissions.Length; ++i)
			{
				if (fields.Length <= index)
					break;

				string s = fields[index++];
				createPermissions[i] = (s != null) && (s.Equals(GetString2(23866)));
			}
			if (fields.Length > index)
			{
				runScripts = fields[index].Equals(GetString2(23866));
			}
		}
	
		/// <summary>
		/// Return string representing this object for a configuration file.
		/// </summary>
		public string toFileString()
		{
			if (userName == null)
				return null;

			string s = string.Empty + (logonId);
			s += GetString2(11458) + userName;
			if (password.Length == 0)
			{
				s += GetString2(58399);
			}
			else
			{
				s += GetString2(11458) + password;
			}
			s += GetString2(11458) + group1ID;
			s += GetString2(11458) + group2ID;
			if (fullName == null || fullName.Length == 0)
			{
				// An empty full name is replaced here and stays replaced on the object.
				fullName = GetString2(7339);
			}
			s += GetString2(11458) + fullName;
			s += administrator?GetString2(44437):GetString2(44442);
			for(int i = 0;i < createPermissions.Length;++i)
			{
				s += createPermissions[i]?GetString2(44437):GetString2(44442);
			}
			s += runScripts?GetString2(44437):GetString2(44442);
			return s;
		}

		/// <returns> User full name. </returns>
		public string getFullName()
		{
			return fullName;
		}

		/// <returns> Password. </returns>
		public string getPassword()
		{
			return password;
		}

		/// <returns> ID of first group of this user. </returns>
		public int getGroup1ID()
		{
			return group1ID;
		}

		/// <returns> ID of second group of this user. </returns>
		public int getGroup2ID()
		{
			return group2ID;
		}

		/// <returns> first group of this user. </returns>
		public Group getGroup1()
		{
			// Only the line-parsing constructor sets userDB.
			return userDB.getGroupByID(group1ID);
		}

		/// <returns> second group of this user. </returns>
		public Group getGroup2()
		{
			return userDB.getGroupByID(group2ID);
		}

		/// <summary>
		/// Set user full name.
		/// </summary>
		public void setFullName(string s)
		{
			fullName = s;
		}
	
		/// <summary>
		/// Encrypt and set the password.
		/// </summary>
		/// <param name="s"> string to encrypt. </param>
		public void setPassword(string s)
		{
			password = Crypt.encrypt(s);
		}

		/// <summary>
		/// Set user group ID.
		/// </summary>
		/// <param name="id"> ID. </param>
		public void setGroup1(int id)
		{
			group1ID = id;
		}
		/// <summary>
		/// Set user group ID.
		/// </summary>
		/// <param name="id"> ID. </param>
		public void setGroup2(int id)
		{
			// Listeners get the old and new IDs; the event fires before the field changes.
			changeSupport.firePropertyChange(GetString2(58404), group2ID, id);
			group2ID = id;
		}

		/// <summary>
		/// Set user group.
		/// </summary>
		/// <param name="g"> group. </param>
		public void setGroup1(Group g)
		{
			// A null group stores 0, the same value a new User starts with.
			setGroup1(g==null?0:g.getID());
		}

		/// <summary>
		/// Set user group.
		/// </summary>
		/// <param name="g"> group. </param>
		public void setGroup2(Group g)
		{
			setGroup2(g==null?0:g.getID());
		}


		/// <summary>
		/// Compare string to the stored password.
		/// </summary>
		/// <param name="tryPass"> string to test. </param>
		/// <returns> true  if the string is the password. </returns>
		public bool checkPassword(string tryPass)
		{
			if (password.Equals(GetString2(2018)))
			{
				if (tryPass.Length == 0)
				{
					return true;
				}
			}
			if (password.Length == 0 || tryPass.Length == 0)
			{
				return false;
			}
			// The first character of each string is left out of the comparison.
			return password.Substring(1).Equals(tryPass.Substring(1));
		}

	}
}
