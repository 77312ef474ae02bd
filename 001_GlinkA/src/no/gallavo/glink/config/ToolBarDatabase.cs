using Android.Content;
using no.gallavo.glink.utils;
using static Glink.Internal.StringTable;
using no.gallavo.glink.ui;

namespace no.gallavo.glink.config
{
	/// <summary>
	/// A database of Toolbar.
	/// </summary>
	public class ToolBarDatabase : ProfileDatabase
	{

		/// <summary>
		/// Create a ToolBarDatabase.
		/// </summary>
		/// <param name="server"> The communications server. </param>
		public ToolBarDatabase(Server server, Commands commands) : base(server, commands)
		{
			// These three fields are set before LoadProfiles, so loading runs with this database's
			// own name, file and type 5.
			dbName = GetString2(58376);
			fileName = Profile.getFileName(5);
			profileType = 5;

			LoadProfiles();

			// Commands may be null; the database then loads but registers with no command.
			if (commands != null)
			{
				// Commands 103 to 106 all get this database stored under the same key.
				commands.commands[103].putValue(GetString2(40495), this);
				commands.commands[104].putValue(GetString2(40495), this);
				commands.commands[105].putValue(GetString2(40495), this);
				commands.commands[106].putValue(GetString2(40495), this);
			}

		}

		/// <returns> A ToolBar database. </returns>
		public static ToolBarDatabase getToolBarDB(Main glmain)
		{
			// Built once and kept on glmain; every later call returns that instance.
			if (glmain.toolBarDB != null)
			{
				return glmain.toolBarDB;
			}
	
			glmain.toolBarDB = new ToolBarDatabase(glmain.server, glmain.commands);
			return glmain.toolBarDB;
		}

		/// <summary>
		/// Add a PropertyChangeListener to this database.
		/// </summary>
		/// <param name="o"> The object to notify when a change occurs. </param>
		public void addPropertyChangeListener(PropertyChangeListener o)
		{
			props.addPropertyChangeListener(o);
		}
	}
}
