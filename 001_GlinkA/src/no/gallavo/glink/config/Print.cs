using System;
using System.Collections;

namespace no.gallavo.glink.config
{
	/// <summary>
	/// printer profile: where host print and print screen go and how they are handled
	/// </summary>
	public class Print : Profile
	{
		public static String[][] printOptionNames = new String[][]
		{
			new String[] { "print.type", "string", null, null, "Local" },
			new String[] { "print.timeout", "integer", null, null, "10" },
			new String[] { "print.fileName", "string", null, null },
			new String[] { "print.fileEnc", "integer", null, null },
			new String[] { "print.lpdServerName", "string", null, null },
			new String[] { "print.lpdQueueName", "string", null, null },
			new String[] { "print.transparent", "boolean", null, null },
			new String[] { "print.accumulate", "integer", null, null },
			new String[] { "print.pCtlHostData", "boolean", null, null },
			new String[] { "print.pccBefore", "integer", null, null },
			new String[] { "print.pccAfter", "integer", null, null },
			new String[] { "print.removeDel", "boolean", null, null },
			new String[] { "print.spBlankPages", "boolean", null, null },
			new String[] { "print.ss2X19", "boolean", null, null },
			new String[] { "print.ss2EscE", "boolean", null, null },
			new String[] { "print.ss2EscEsc", "boolean", null, null },
			new String[] { "print.nXlit", "boolean", null, null },
			new String[] { "print.fontSize", "integer", null, null },
			new String[] { "print.orient", "integer", null, null },
			new String[] { "name", "string", null, null },
			new String[] { "description", "string", null, null }
		};

		public static Hashtable printOptions = null;

		public string type = "Local";	// printer class: no.gallavo.glink.print.Print + LPD, File, Local, GlinkApi or None
		public int timeout = 10;		// seconds without host print data before the print job ends
		public string fileName;			// File: the print file, null for the default file
		public int fileEnc;				// File: 0 default, 1 UTF-8, 2 UTF-16 big endian, 3 UTF-16 little endian
		public string lpdServerName;	// LPD: server[:port]
		public string lpdQueueName;		// LPD: queue name
		public bool transparent;		// LPD: send the data as it came from the host
		public int accumulate;			// number of host print jobs gathered into one
		public bool pCtlHostData;		// send the printer control codes also on host print
		public int pccBefore;			// printer control code before a job
		public int pccAfter;			// printer control code after a job
		public bool removeDel;			// drop NUL, ETX, ETB and DEL
		public bool spBlankPages;		// suppress blank pages
		public bool ss2X19;
		public bool ss2EscE;
		public bool ss2EscEsc;
		public bool nXlit;				// print chars without the emulation's translation
		public int fontSize;
		public int orient;

		// constructor
		public Print(String name)
			: base(name)
		{
			if (printOptions == null)
			{
				printOptions = new Hashtable(printOptionNames.Length);
				for (int i = 0; i < printOptionNames.Length; i++)
				{
					printOptions.Add(printOptionNames[i][0].ToLower(), printOptionNames[i]);
				}
			}
			this.options = printOptions;
		}

		public String getHelpName()
		{
			return "print";
		}

		override public void setup(GlinkMain glmain)
		{
			setup(glmain, 114);
		}
	}
}
