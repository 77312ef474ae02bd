/*
 * Read-only event record handed to GlinkEventListener callbacks: an event code from the constants
 * below, the GlinkApi that raised it, an int value and optional text, all read through
 * get-prefixed methods.
 */
namespace no.gallavo.glink.api
{
	public class GlinkEvent
	{
		public const int STARTED                    = 1;
		public const int STOPPED                    = 2;
		public const int CONNECTED                  = 3;
		public const int DISCONNECTED               = 4;	
		public const int STRING_RECEIVED            = 5;
		public const int TURN_LOST                  = 6;
		/// <summary>
		/// KEYBOARD_LOCKED and TURN_LOST share 6, and KEYBOARD_UNLOCKED and TURN_RECEIVED share 7,
		/// so a code of 6 or 7 matches both names in a comparison.
		/// </summary>
		public const int KEYBOARD_LOCKED            = 6;
		public const int TURN_RECEIVED              = 7;
		public const int KEYBOARD_UNLOCKED          = 7;
		public const int KEY_TYPED                  = 8;
		public const int COMMAND_KEY_TYPED          = 9;
		public const int MESSAGE_MODE_DATA          = 10;
		public const int PRINT_DATA                 = 11;
		public const int SCREEN_AREA_MATCH          = 12;
		public const int INTERACTIVE_COM_PARAMS_REQUESTED = 13;
		public const int PRINT_STARTED              = 14;
		public const int DATA_BLOCK                 = 15;
            
		public const int ERROR_DETECTED             = 99;
		
		/// <summary>
		/// The VE_ constants reuse the numbers 1 to 10 of the event codes, so a bare int does not
		/// show which set it belongs to.
		/// </summary>
		public const int VE_LOGON_FAILED            = 1;
		public const int VE_CONFIG_ERROR            = 2;
		public const int VE_CONNECTION_ERROR        = 3;
		public const int VE_OUT_OF_MEMORY           = 4;
		public const int VE_NO_API_LICENSE          = 5;
		public const int VE_TOOMANY_INSTANCES       = 6;
		public const int VE_STARTUP_ERROR           = 7;
		public const int VE_EMULATION_ERROR         = 8;
		public const int VE_SESSIONS_ERROR          = 9;
		public const int VE_NO_CNX_LICENSE          = 10;
		
		private int _intCode;
		private GlinkApi _source;
		private int _value;
		private string _valueText;
		
		/// <summary>
		/// Leaves value at 0 and text null, so getValue returns 0 and getValueText returns an empty
		/// string.
		/// </summary>
		public GlinkEvent(int eventCode, GlinkApi source)
		{
			_intCode = eventCode;
			_source = source;
			_value = 0;
			_valueText = null;
		}
		
		public GlinkEvent(int eventCode, GlinkApi source, int value)
		{
			_intCode = eventCode;
			_source = source;
			_value = value;
			_valueText = null;
		}
		
		public GlinkEvent(int eventCode, GlinkApi source, int value, string valueText)
		{
			_intCode = eventCode;
			_source = source;
			_value = value;
			_valueText = valueText;
		}
		
		public int getEventCode()
		{
			return _intCode;
		}
		
		public GlinkApi getSource()
		{
			return _source;
		}
		
		public int getValue()
		{
			return _value;
		}
		
		public string getValueText()
		{
			// Null text, as set by the two shorter constructors, becomes "", so callers never
			// receive null.
			if (_valueText == null)
			{
				return "";
			}
			return _valueText;
		}
	}
}
