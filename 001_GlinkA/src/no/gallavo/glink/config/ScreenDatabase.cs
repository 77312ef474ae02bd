using Android.Content;
using no.gallavo.glink.utils;
using static Glink.Internal.StringTable;
using no.gallavo.glink.ui;

namespace no.gallavo.glink.config
{
	/// <summary>
	/// A database of bar code Screens.
	/// </summary>
	public class ScreenDatabase : ProfileDatabase
	{
		/// <summary>
		/// Create a ScreenDatabase.
		/// </summary>
		/// <param name="server"> The Server connection. </param>
		public ScreenDatabase(Server server, Commands commands) : base(server, commands)
		{
			// These three fields are set before LoadProfiles, so loading runs with this database's
			// own name, file and type 3.
			dbName = GetString2(58292);
			fileName = Profile.getFileName(3);
			profileType = 3;

			LoadProfiles();

			// Commands may be null; the database then loads but registers with no command.
			if (commands != null)
			{
				// Commands 95 to 98 all get this database stored under the same key.
				commands.commands[95].putValue(GetString2(40495), this);
				commands.commands[96].putValue(GetString2(40495), this);
				commands.commands[97].putValue(GetString2(40495), this);
				commands.commands[98].putValue(GetString2(40495), this);
			}

		}
		
		/// <returns> A Screen database. </returns>
		public static ScreenDatabase getScreenDB(Main glmain)
		{
			// Built once and kept on glmain; every later call returns that instance.
			if (glmain.screenDB != null)
			{
				return glmain.screenDB;
			}
	
			glmain.screenDB = new ScreenDatabase(glmain.server, glmain.commands);
			return glmain.screenDB;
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
