using static Glink.Internal.StringTable;

namespace no.gallavo.glink.config
{
	/// <summary>
	/// A database of printer profiles.
	/// </summary>
	public class PrinterDatabase : ProfileDatabase
	{
		/// <summary>
		/// Create a PrinterDatabase.
		/// </summary>
		/// <param name="server"> The Server connection. </param>
		public PrinterDatabase(Server server, Commands commands) : base(server, commands)
		{
			dbName = "PrinterDatabase";
			fileName = Profile.getFileName(4);
			profileType = 4;

			LoadProfiles();

			if (commands != null)
			{
				commands.commands[99].putValue(GetString2(40495), this);
				commands.commands[100].putValue(GetString2(40495), this);
				commands.commands[101].putValue(GetString2(40495), this);
				commands.commands[102].putValue(GetString2(40495), this);
			}
		}

		/// <returns> A Printer database. </returns>
		public static PrinterDatabase getPrinterDB(Main glmain)
		{
			if (glmain.printDB != null)
			{
				return glmain.printDB;
			}

			glmain.printDB = new PrinterDatabase(glmain.server, glmain.commands);
			return glmain.printDB;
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
