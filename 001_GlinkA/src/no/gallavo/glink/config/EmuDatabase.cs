/*
 * Loads the emulation profiles (type index 1) as soon as it is constructed. When commands is
 * given, it registers itself under one StringTable key in four command entries. getEmuDB keeps one
 * instance per Main and creates it on first use.
 */
namespace no.gallavo.glink.config
{
	/// <summary>
	/// handles emulation profile database
	/// </summary>
	public class EmuDatabase:ProfileDatabase
	{
		public static EmuDatabase emuDB;
		
		public EmuDatabase(Server server, Commands commands)
			: base(server, commands)
		{
			dbName = "EmuDatabase";
			fileName = Profile.getFileName(1);
			profileType = 1;
			LoadProfiles();
			if (commands != null)
			{
				commands.commands[83].putValue(Glink.Internal.StringTable.GetString2(40495), this);
				commands.commands[84].putValue(Glink.Internal.StringTable.GetString2(40495), this);
				commands.commands[85].putValue(Glink.Internal.StringTable.GetString2(40495), this);
				commands.commands[86].putValue(Glink.Internal.StringTable.GetString2(40495), this);
			}
		}
		
		public static EmuDatabase getEmuDB(Main glmain)
		{
			if (glmain.emuDB != null)
				return glmain.emuDB;
			// The instance is created only when glmain.emuDB is null, and later calls get the
			// cached one.
			glmain.emuDB = new EmuDatabase(glmain.server, glmain.commands);
			return glmain.emuDB;
		}
		
		public  void  addPropertyChangeListener(PropertyChangeListener o)
		{
			props.addPropertyChangeListener(o);
		}
	}
}
