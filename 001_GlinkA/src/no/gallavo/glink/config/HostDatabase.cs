/*
 * Holds the host-profile database, created lazily and cached on the Main object. The constructor
 * sets the name, file and profile type, then loads the profiles. If a command set is given, it
 * stores itself on four command entries under one string-table key.
 */
namespace no.gallavo.glink.config
{
	public class HostDatabase : ProfileDatabase
	{

		public HostDatabase(Server server, Commands commands) : base(server, commands)
		{
			// Sets fileName and profileType first, so both are in place when LoadProfiles runs.
			initialize();
			LoadProfiles();
			// With null commands the profiles still load, but no command gets a reference to this
			// database.
			if (commands != null)
			{
				commands.commands[79].putValue(Glink.Internal.StringTable.GetString2(40495), this);
				commands.commands[80].putValue(Glink.Internal.StringTable.GetString2(40495), this);
				commands.commands[81].putValue(Glink.Internal.StringTable.GetString2(40495), this);
				commands.commands[82].putValue(Glink.Internal.StringTable.GetString2(40495), this);
			}
		}

		public static HostDatabase getHostDB(Main glmain)
		{
			// The first call builds the database from glmain's server and commands; later calls
			// return the same cached instance.
			if (glmain.hostDB == null)
			{
				glmain.hostDB = new HostDatabase(glmain.server, glmain.commands);
			}
			return glmain.hostDB;
		}

		public void addPropertyChangeListener(PropertyChangeListener o)
		{
			// Forwards to the inherited props object.
			props.addPropertyChangeListener(o);
		}

		private void initialize() 
		{
			this.dbName = Glink.Internal.StringTable.GetString2(48879);
			this.fileName = Profile.getFileName(Profile.HOST_PROFILE);
			this.profileType = Profile.HOST_PROFILE;
		}
	}

}
