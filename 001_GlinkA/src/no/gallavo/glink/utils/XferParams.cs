/*
 * Holds the options for one file transfer as public fields. The constructor and resetOptions set
 * them to defaults: binary translation, the TSO host system, carriage return for both line
 * characters, all flags off, and strings null.
 */
namespace no.gallavo.glink.utils
{
	public class XferParams
	{
		// File Transfer related
		public bool xferDialogOK;
		public bool xferNameDialogOK;
		public int protocolAndDirection; 
		/// <summary>
		/// Values for xlatMode.
		/// </summary>
		public const int XLT_BINARY = 0;
		public const int XLT_ANSI = 1;
		public const int XLT_OEM = 2;
		public const int XLT_IND_ASCII = 3;
		public const int XLT_IND_ASCII_CRLF = 4;
		public int xlatMode;
		public string fileName;
		public string hisFileName;
		public bool okToClobber;
		public bool talkToServer;
		public int genericCommand;
		public string scriptParam;
		public bool longHoney;
		public bool vip3xlit;
		public bool vip3mode;
		public int ourInChar, ourOutChar;
		/// <summary>
		/// Values for indHostSystem.
		/// </summary>
		public const int IBM_MVS_TSO = 0;
		public const int IBM_CICS_VS = 1;
		public const int IBM_VM_CMS = 2;
		public int indHostSystem;
		public string indOptionString;

		public XferParams ()
		{
			resetOptions ();
		}

		/// <summary>
		/// Clears every option, including the dialog results, so the object can be reused for
		/// another transfer.
		/// </summary>
		public void resetOptions ()
		{
			xferDialogOK = xferNameDialogOK = false;

			xlatMode = XLT_BINARY;
			// The string options are reset to null, not to empty strings.
			indOptionString = scriptParam = fileName = hisFileName = null;
			okToClobber = longHoney = vip3xlit = vip3mode = talkToServer = false;
			genericCommand = protocolAndDirection = 0;
			// Default for VM is newline, MVS is carriage-return
			ourInChar = ourOutChar = '\r';
			indHostSystem = IBM_MVS_TSO;
		}
	}
}
