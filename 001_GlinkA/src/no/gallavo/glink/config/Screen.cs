using System;
using System.Collections;
using Glink.Internal;
namespace no.gallavo.glink.config
{
	/*
	Class that holds the configuration of the screen emulation
	*/
	public class Screen:Profile
	{
		/*
		For each option: name, type, length, text used in setting dialog
		for subclasses: string value, default value:(first character tells type)
		*/
		public static string[][] screenOptionNames;
		
		/// <summary> Table with options
		/// </summary>
		public static Hashtable screenOptions;
		
		/// <summary> Table with default colour values
		/// </summary>
		public static no.gallavo.glink.ext.Color[] colorDefaults;
		
		/// <summary> Built-in SGR mappings for monochrome, amber, blue and 7 colours
		/// </summary>
		private static string sgrMapMono;
		
		private static string sgrMapAmber;
		
		private static string sgrMapBlue;
		
		private static string sgrMap7;
		
		/*
		Bits formerly in sgrColor and Map settings
		*/
		public const int SGR_COLOR_M = 0; // Monochrome (M)
		/// <summary>
		/// The same 0 and 1 values are stored in sgrMode, where produceMap takes 1 as the avatar
		/// mapping and any other value as dget7270.
		/// </summary>
		public const int SGR_COLOR_A = 1; // Amber (A)
		public const int SGR_COLOR_B = 2; // Blue (B)
		public const int SGR_COLOR_7 = 3; // Dget7 colors
		/// <summary>
		/// initMap has no case for 4. This value, and any other outside 0 to 3, reaches the default
		/// branch and uses sgrUserMap.
		/// </summary>
		public const int SDR_COLOR_C = 4; // User defined colors (C)
		
		/// <summary> Selected SGR colour mapping
		/// </summary>
		public int sgrColor;
		
		// Values for sgrMode and terminal attributes
		
		/// <summary> Color mapping options.  <p>
		/// 1 = avatar, or 0 = dget7270
		/// </summary>
		public int sgrMode;
		
		/// <summary> User defined SGR mapping
		/// </summary>
		public string sgrUserMap;
		
		/// <summary> And: retain current screen attributes according to this table
		/// </summary>
		public string andAttsS;
		
		/// <summary> Or: Or this table into screen attributes (after previous and)
		/// </summary>
		public string orAttsS;
		
		/// <summary> Font size to use in pixels
		/// </summary>
		public int fontSize;
		
		/// <summary> Font style (monospaced, sans, serif, emulator resourcetable) that 
		/// can't be set separately
		/// </summary>
		public int fontStyle;
		
		/// <summary> ..but can be set to specific font.
		/// </summary>
		public string fontName;
		
		/// <summary> Default foreground color
		/// </summary>
		public int scrColor;
		
		/// <summary> Color of the status line at bottom
		/// </summary>
		public int stsColor;
		
		/// <summary> Is it only white on black
		/// </summary>
		public bool bwOnly;
		
		/// <summary> Do we understand high intensity properly, or just something
		/// else?
		/// </summary>
		public bool noHigh;
		
		/// <summary> Mix a little gray with background for 3D look
		/// </summary>
		public int variable3Ds;
		
		/// <summary> Is white background 3D look
		/// </summary>
		public bool whiteBg3D;
		
		/// <summary> Whether we use direct or inverse video for drawing
		/// </summary>
		/// <deprecated> Inverse video should not be used with configurations
		/// </deprecated>
		public bool inverse;
		
		/*
		Status bar settings
		*/
		
		/// <summary> Don't show emulator status messages at the bottom
		/// </summary>
		public bool statusNoErrMsg;
		
		/// <summary> Don't show com line status messages at the bottom
		/// </summary>
		public bool statusNoLineMsg;
		
		/// <summary> Show call time at the bottom
		/// </summary>
		public bool statusCallTime;
		
		/// <summary> Don't clock at the bottom
		/// </summary>
		public bool statusNoClock;
		
		/// <summary> System ID and time at statusbar
		/// </summary>
		public string statusSysID;
		
		/// <summary> How to appear: 0 standard, 1 small display
		/// </summary>
		public int appearance;
		
		/// <summary> Attributes for high intensity
		/// </summary>
		public bool sgrHigh;
		
		/// <summary> Attributes for blinking
		/// </summary>
		public bool sgrUseBlink;
		
		/// <summary> Attributes for underline
		/// </summary>
		public bool sgrUseUnderline;
		
		/// <summary> Extra pixels wide or high when drawing textsbaloons
		/// </summary>
		public int extraPixelsX;
		
		public int extraPixelsY;
		
		/// <summary> Cursor types
		/// </summary>
		public const int SCREEN_CURSOR_BLOCK = 0;
		
		public const int SCREEN_CURSOR_BAR = 1;
		
		public const int SCREEN_CURSOR_LINE = 2;
		
		/*
		Other settings
		*/
		/// <summary> Whether cursor is blinking or steady
		/// </summary>
		public bool cursorBlink;
		
		/// <summary> Types of rulers
		/// </summary>
		public const int RULER_NONE = 0;
		
		public const int RULER_HORIZONTAL = 1;
		
		public const int RULER_VERTICAL = 2;
		
		public const int RULER_CROSSHAIR = 3;
		
		/// <summary> Type of ruler we use
		/// </summary>
		public int rulerType;
		
		/// <summary> The preferred wallpaper bitmap
		/// </summary>
		public string wallPaper;
		
		/// <summary> Mark the rectangles of the block
		/// </summary>
		public bool markRectangles;
		
		/// <summary> Should menubar be visible
		/// </summary>
		public bool menubar;
		
		/// <summary> Should toolbar be visible
		/// </summary>
		public bool toolbar;
		
		/// <summary> Should keyboard buttons be visible
		/// </summary>
		public bool keybar;
		
		/// <summary> Should status bar be visible
		/// </summary>
		public bool statusbar;
		
		/// <summary> Show multi line toolbar
		/// </summary>
		public int multiLineTB;
		
		/// <summary> What is the limit where colours/wallpaper change
		/// </summary>
		/// <deprecated> Best done with hotspot.
		/// </deprecated>
		public string limitXY;
		
		/// <summary> x value of limit in pixels
		/// </summary>
		public int limitX;
		
		/// <summary> y value of limit in pixels
		/// </summary>
		public int limitY;
		
		/// <summary> Should we double tap to enter
		/// </summary>
		public int dblTapEnt;
		
		/// <summary> Should we use a proportional font
		/// </summary>
		public bool variableFont;
		
		/// <summary> Deprecated hot spot settings
		/// </summary>
		public bool hotspotFn;
		
		public int hotspotNn;
		
		public int hotspotN2;
		
		public int hotspotAa;
		
		public int hotspotUrl;
		
		/// <summary> Default settings we use for clearing screen
		/// </summary>
		public static int[] andAttsIni;
		
		/// <summary> Default settings we use for clearing screen
		/// </summary>
		public static int[] orAttsIni;
		
		/// <summary> Current setting for attributes retention
		/// </summary>
		public int[] andAtts;
		
		/// <summary> Current setting for attributes setting
		/// </summary>
		public int[] orAtts;
		
		/// <summary> How many lines, characters, cps etc. we hold before next screen
		/// </summary>
		public int updateThreshold = 240;
		
		/// <summary> Number of lines minimum to scroll with optimized routines
		/// </summary>
		public int dScrollLines = 120;
		
		/// <summary> Should we have a separate window for previewing screen complete
		/// with all features (equivalent to dget7270).
		/// </summary>
		public bool separateWindow = true;
		
		/// <summary> colour substitution array for sgr attributes
		/// </summary>
		public no.gallavo.glink.ext.Color[] colourMap = new no.gallavo.glink.ext.Color[28];
		
		public bool sbackSaveOnClear = true;
		
		/// <summary> Attribute mapping in dget7270
		/// m_3270sgrmappingsused= values used in configuration (1 also user map 3270colours)
		/// </summary>
		public byte[] sgrMappingsUsed = new byte[24];
		
		/// <summary> SGR to attribute mapping in 3270
		/// </summary>
		public int[] sgrMappings = new int[24];
		
		/// <summary>
		/// Starts as SCREEN_CURSOR_BAR.
		/// </summary>
		public int cursorType = 1;
		
		/// <summary> Colours we use in drawing by attribute on hw cursor ...
		/// </summary>
		public int[] colorChart = new int[256];
		
		/// <summary> Sole constructor for setting up internal structures
		/// </summary>
		/// <param name="name">Name of this profile
		/// </param>
		public Screen(string name):base(name)
		{
			// Must run before any setup call. changeAttsSet writes parsed values into andAtts and
			// orAtts, and with null arrays every parsed entry would be dropped.
			initVipAtts();
			
			// Uses variable3Ds as it stands at this point. setup never rebuilds the base map, so a
			// later 3D change does not alter these entries.
			setColourMap();
			
			// Built once for all instances from the static table, keyed by the lower-cased option
			// name. Hashtable.Add throws ArgumentException if two rows share a name ignoring case.
			if (screenOptions == null)
			{
				screenOptions = new Hashtable(screenOptionNames.Length);
				for (int i = 0; i < screenOptionNames.Length; i++)
				{
					screenOptions.Add(screenOptionNames[i][0].ToLower(), screenOptionNames[i]);
				}
			}
			// Every Screen shares this one table by reference; it is not copied.
			options = screenOptions;
			// Three banks of eight. 0-7 are normal; 8-15 copy them with white dimmed to 224; 16-23
			// are bright, with black raised to 96 gray. Red is (192,0,0) at 4 and 12 and (255,0,0)
			// at 20.
			if (colorDefaults == null)
			{
				colorDefaults = new no.gallavo.glink.ext.Color[24];
				for (int i = 0; i < 8; i++)
				{
					/* Blacks */
					/* Blues  */
					/* Greens */
					/* Cyans  */
					/* Reds   */
					/* Magentas */
					/* Yellows */
					/* Whites */
					switch (i)
					{
						
						case 0:  colorDefaults[i] = no.gallavo.glink.ext.Color.FromArgb(0, 0, 0); colorDefaults[i + 8] = colorDefaults[i]; colorDefaults[i + 16] = no.gallavo.glink.ext.Color.FromArgb(96, 96, 96); break;
						
						case 1:  colorDefaults[i] = no.gallavo.glink.ext.Color.FromArgb(0, 0, 192); colorDefaults[i + 8] = colorDefaults[i]; colorDefaults[i + 16] = no.gallavo.glink.ext.Color.FromArgb(0, 0, 255); break;
						
						case 2:  colorDefaults[i] = no.gallavo.glink.ext.Color.FromArgb(0, 128, 0); colorDefaults[i + 8] = colorDefaults[i]; colorDefaults[i + 16] = no.gallavo.glink.ext.Color.FromArgb(0, 255, 0); break;
						
						case 3:  colorDefaults[i] = no.gallavo.glink.ext.Color.FromArgb(0, 192, 192); colorDefaults[i + 8] = colorDefaults[i]; colorDefaults[i + 16] = no.gallavo.glink.ext.Color.FromArgb(0, 255, 255); break;
						
						case 4:  colorDefaults[i] = no.gallavo.glink.ext.Color.FromArgb(192, 0, 0); colorDefaults[i + 8] = colorDefaults[i]; colorDefaults[i + 16] = no.gallavo.glink.ext.Color.FromArgb(255, 0, 0); break;
						
						case 5:  colorDefaults[i] = no.gallavo.glink.ext.Color.FromArgb(192, 0, 192); colorDefaults[i + 8] = colorDefaults[i]; colorDefaults[i + 16] = no.gallavo.glink.ext.Color.FromArgb(255, 0, 255); break;
						
						case 6:  colorDefaults[i] = no.gallavo.glink.ext.Color.FromArgb(192, 192, 0); colorDefaults[i + 8] = colorDefaults[i]; colorDefaults[i + 16] = no.gallavo.glink.ext.Color.FromArgb(255, 255, 0); break;
						
						case 7:  colorDefaults[i] = no.gallavo.glink.ext.Color.FromArgb(255, 255, 255); colorDefaults[i + 8] = no.gallavo.glink.ext.Color.FromArgb(224, 224, 224); colorDefaults[i + 16] = colorDefaults[i]; break;
					}
				}
			}
		}
		
		static Screen()
		{
			screenOptionNames = new string[][] {
				new string[] { StringTable.GetString2(54252), StringTable.GetString2(8113), StringTable.GetString2(8096), null, StringTable.GetString2(8148), StringTable.GetString2(8376), StringTable.GetString2(8376) },
				new string[] { StringTable.GetString2(54283), StringTable.GetString2(8113), null, null },
				new string[] { StringTable.GetString2(54328), StringTable.GetString2(8113), null, null },
				new string[] { StringTable.GetString2(54367), StringTable.GetString2(8113), null, null, StringTable.GetString2(54398) },
				new string[] { StringTable.GetString2(8882), StringTable.GetString2(8113), null, null, StringTable.GetString2(54405) },
				new string[] { StringTable.GetString2(54412), StringTable.GetString2(8081), null, null },
				new string[] { StringTable.GetString2(54439), StringTable.GetString2(8113), StringTable.GetString2(8096), null, null, StringTable.GetString2(54476), null },
				new string[] { StringTable.GetString2(54495), StringTable.GetString2(8081), null, null },
				new string[] { StringTable.GetString2(54538), StringTable.GetString2(8081), null, null },
				new string[] { StringTable.GetString2(54585), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(54630), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(54673), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(54718), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(54761), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(54802), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(54851), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(54898), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(54943), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(54994), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(55041), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(55090), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(55137), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(55182), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(55235), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(55286), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(55335), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(55386), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(55433), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(55482), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(55529), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(55574), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(55627), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(55678), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(55727), StringTable.GetString2(8081), null, null },
				new string[] { StringTable.GetString2(55760), StringTable.GetString2(8081), null, null, StringTable.GetString2(37775) },
				new string[] { StringTable.GetString2(55805), StringTable.GetString2(8081), null, null, StringTable.GetString2(37775) },
				new string[] { StringTable.GetString2(55842), StringTable.GetString2(8081), null, null },
				new string[] { StringTable.GetString2(10181), StringTable.GetString2(8113), StringTable.GetString2(55871), null, StringTable.GetString2(23863) },
				new string[] { StringTable.GetString2(55902), StringTable.GetString2(8113), null, null, StringTable.GetString2(23866) },
				new string[] { StringTable.GetString2(55931), StringTable.GetString2(8128), null, null },
				new string[] { StringTable.GetString2(55966), StringTable.GetString2(8128), null, null },
				new string[] { StringTable.GetString2(55997), StringTable.GetString2(8128), null, null },
				new string[] { StringTable.GetString2(56026), StringTable.GetString2(8081), null, null },
				new string[] { StringTable.GetString2(56069), StringTable.GetString2(8081), null, null },
				new string[] { StringTable.GetString2(56114), StringTable.GetString2(8081), null, null },
				new string[] { StringTable.GetString2(56157), StringTable.GetString2(8081), null, null, StringTable.GetString2(37775) },
				new string[] { StringTable.GetString2(56198), StringTable.GetString2(8128), null, string.Empty },
				new string[] { StringTable.GetString2(56235), StringTable.GetString2(8113), StringTable.GetString2(8096), null, null, StringTable.GetString2(56270), null },
				new string[] { StringTable.GetString2(56289), StringTable.GetString2(8128), null, null },
				new string[] { StringTable.GetString2(56322), StringTable.GetString2(8081), null, null, StringTable.GetString2(37775) },
				new string[] { StringTable.GetString2(56365), StringTable.GetString2(8113), StringTable.GetString2(8096), null, null, StringTable.GetString2(56404), StringTable.GetString2(56404) },
				new string[] { StringTable.GetString2(56467), StringTable.GetString2(8113), StringTable.GetString2(8096), null, null, StringTable.GetString2(56506), StringTable.GetString2(56506) },
				new string[] { StringTable.GetString2(56565), StringTable.GetString2(8113), StringTable.GetString2(8096), null, StringTable.GetString2(23866), StringTable.GetString2(56600), null },
				new string[] { StringTable.GetString2(56619), StringTable.GetString2(8081), null, null },
				new string[] { StringTable.GetString2(56656), StringTable.GetString2(8113), StringTable.GetString2(8096), null, null, StringTable.GetString2(56689), null },
				new string[] { StringTable.GetString2(56708), StringTable.GetString2(8128), StringTable.GetString2(8096), null, StringTable.GetString2(56739), StringTable.GetString2(56766), StringTable.GetString2(56851) },
				new string[] { StringTable.GetString2(56962), StringTable.GetString2(8113), StringTable.GetString2(8096), null, StringTable.GetString2(23866), StringTable.GetString2(56995), null },
				new string[] { StringTable.GetString2(57014), StringTable.GetString2(8081), null, null, StringTable.GetString2(37775) },
				new string[] { StringTable.GetString2(57043), StringTable.GetString2(8081), null, null, StringTable.GetString2(37775) },
				new string[] { StringTable.GetString2(57072), StringTable.GetString2(8081), null, null, StringTable.GetString2(37775) },
				new string[] { StringTable.GetString2(57099), StringTable.GetString2(8081), null, null, StringTable.GetString2(37775) },
				new string[] { StringTable.GetString2(57132), StringTable.GetString2(8113), StringTable.GetString2(8096), null, StringTable.GetString2(23863), StringTable.GetString2(57169), null },
				new string[] { StringTable.GetString2(57188), StringTable.GetString2(8128), null, null },
				new string[] { StringTable.GetString2(57217), StringTable.GetString2(8081), null, null },
				new string[] { StringTable.GetString2(57256), StringTable.GetString2(8081), null, null, StringTable.GetString2(37775) },
				new string[] { StringTable.GetString2(57289), StringTable.GetString2(8113), StringTable.GetString2(8096), null, StringTable.GetString2(57322), StringTable.GetString2(57325), null },
				new string[] { StringTable.GetString2(57344), StringTable.GetString2(8113), StringTable.GetString2(8096), null, StringTable.GetString2(23863), StringTable.GetString2(57325), null },
				new string[] { StringTable.GetString2(57377), StringTable.GetString2(8113), StringTable.GetString2(8096), null, StringTable.GetString2(23863), StringTable.GetString2(57325), null },
				new string[] { StringTable.GetString2(57410), StringTable.GetString2(8113), StringTable.GetString2(8096), null, StringTable.GetString2(57322), StringTable.GetString2(57445), null },
				new string[] { StringTable.GetString2(57464), StringTable.GetString2(8081), null, null, StringTable.GetString2(37784) },
				new string[] { StringTable.GetString2(57499), StringTable.GetString2(8113), StringTable.GetString2(8096), null, StringTable.GetString2(23863), StringTable.GetString2(57532), StringTable.GetString2(53449) },
				new string[] { StringTable.GetString2(57551), StringTable.GetString2(8113), StringTable.GetString2(8096), null, StringTable.GetString2(23863), StringTable.GetString2(57592), StringTable.GetString2(53449) },
				new string[] { StringTable.GetString2(57611), StringTable.GetString2(8113), StringTable.GetString2(8096), null, StringTable.GetString2(23863), StringTable.GetString2(57650), StringTable.GetString2(53449) },
				new string[] { StringTable.GetString2(57669), StringTable.GetString2(8113), StringTable.GetString2(8096), null, StringTable.GetString2(23863), StringTable.GetString2(57708), null },
				new string[] { StringTable.GetString2(57727), StringTable.GetString2(8081), null, null, StringTable.GetString2(37784) },
				new string[] { StringTable.GetString2(57764), StringTable.GetString2(8128), null, null },
				new string[] { StringTable.GetString2(57805), StringTable.GetString2(8128), null, null },
				new string[] { StringTable.GetString2(57842), StringTable.GetString2(8081), null, null, StringTable.GetString2(37784) },
				new string[] { StringTable.GetString2(8153), StringTable.GetString2(8128), StringTable.GetString2(8096), null, null, StringTable.GetString2(57881), StringTable.GetString2(57881) },
				new string[] { StringTable.GetString2(44405), StringTable.GetString2(8128), null, null },
				new string[] { StringTable.GetString2(44414), StringTable.GetString2(8128), null, null } };
			// Cleared here so the first instance constructor builds them; the static constructor
			// always runs before it.
			screenOptions = null;
			colorDefaults = null;
			sgrMapMono = StringTable.GetString2(57904);
			sgrMapAmber = StringTable.GetString2(58001);
			sgrMapBlue = StringTable.GetString2(58098);
			sgrMap7 = StringTable.GetString2(58195);
			// Shared defaults of 31 entries each. initVipAtts copies them into every instance, so
			// per-profile edits never reach these arrays.
			andAttsIni = new int[]{255, 255, 248, 255, 255, 255, 248, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 0, 248, 255, 255, 248, 248, 248, 248, 255, 255, 255, 255, 255, 255};
			orAttsIni = new int[]{0, 16, 3, 0, 0, 0, 2, 32, 64, 0, 0, 8, 0, 0, 0, 0, 0, 0, 4, 0, 0, 5, 7, 1, 6, 0, 0, 0, 0, 0, 128};
		}
		
		/// <summary> Provide the wiki name for help for this profile
		/// </summary>
		/// <returns> The string in wiki form
		/// </returns>
		public string getHelpName()
		{
			return StringTable.GetString2(54221);
		}
		
		/*
		* All screen settings change/conforming methods
		*/
		
		/// <summary> Parse andAtts and orAtts into numbers
		/// </summary>
		private void  changeAttsSet(string attstr, int[] attsa)
		{
			// A null string leaves the array as it is. Entries not named in the string also keep
			// their earlier values rather than returning to the defaults.
			if (attstr == null)
				return ;
			// Upper-casing first lets lower-case letters select the same entry. Pairs are
			// letter#hex separated by ';', so "C#F8;h#20" sets attsa[2] = 0xF8 and attsa[7] =
			// 0x20.
			attstr = attstr.ToUpper();
			System.String[] elst = attstr.Split(new char[]{';'});
			for (int i = 0; i < elst.Length; i++)
			{
				System.String[] parts = elst[i].Split(new char[]{'#'});
				// Pieces without a '#' are skipped, and anything after a second '#' is ignored.
				if (parts.Length >= 2)
				{
					int aindex = parts[0][0] - 'A';
					try
					{
						// AllowHexSpecifier takes bare hex digits only. A "0x" prefix or other bad
						// text throws, and the catch below drops that entry.
						int bitmask = System.Int32.Parse(parts[1], System.Globalization.NumberStyles.AllowHexSpecifier);
						// Letters that index past the array end are ignored without error.
						if (aindex >= 0 && aindex < attsa.Length)
						{
							attsa[aindex] = bitmask;
						}
					}
					catch (System.Exception)
					{
					}
				}
			}
		}
		
		/// <summary> Initialize the structure for the Screen attribute mixing
		/// </summary>
		public void  initVipAtts()
		{
			// Copies only while the array is still null, so repeated calls keep values already
			// changed by changeAttsSet.
			if (andAtts == null)
			{
				andAtts = new int[andAttsIni.Length];
				for (int i = 0; i < andAttsIni.Length; i++)
				{
					andAtts[i] = andAttsIni[i];
				}
			}

            if (orAtts == null)
            {
                orAtts = new int[orAttsIni.Length];
                for (int i = 0; i < orAttsIni.Length; i++)
                {
                    orAtts[i] = orAttsIni[i];
                }
            }
        }
		
		/// <summary> Presents a bitmap as colour with opaque foremost byte
		/// </summary>
		private no.gallavo.glink.ext.Color uc2opaqueColor(int rgb)
		{
			// Puts alpha 0xFF above a 24-bit RGB value; unchecked is needed because 0xFF000000
			// exceeds int.MaxValue. rgb must stay within 0 to 0xFFFFFF or it carries into the
			// alpha byte. For example, 0xC0 gives 0xFF0000C0.
			return no.gallavo.glink.ext.Color.FromArgb(unchecked((int) 0xFF000000) + rgb);
		}

        /// <summary> Make up a colour map suitable for Screen
        /// dependent upon 3D settings
        /// </summary>
        private void setColourMap()
        {
            // Entries 0-7 are normal, 8-15 bright, 16-23 a further set, and 24-27 fixed black,
            // white, black and light gray. With 3D on, 0 and 7 become 0x808080, 8 and 15 black, 16
            // white and 23 0xC0C0C0.
            bool use3D = variable3Ds != 0;
            colourMap[0] = uc2opaqueColor(use3D ? 0x808080 : 0);
            colourMap[1] = uc2opaqueColor(0xc0);
            colourMap[2] = uc2opaqueColor(0xc000);
            colourMap[3] = uc2opaqueColor(0xc0c0);
            colourMap[4] = uc2opaqueColor(0xc00000);
            colourMap[5] = uc2opaqueColor(0xc000c0);
            colourMap[6] = uc2opaqueColor(0xc0c000);
            colourMap[7] = uc2opaqueColor(use3D ? 0x808080 : 0xe0e0e0);
            colourMap[8] = uc2opaqueColor(use3D ? 0 : 0x808080);
            colourMap[9] = uc2opaqueColor(0xff);
            colourMap[10] = uc2opaqueColor(0xff00);
            colourMap[11] = uc2opaqueColor(0xffff);
            colourMap[12] = uc2opaqueColor(0xff0000);
            colourMap[13] = uc2opaqueColor(0xff00ff);
            colourMap[14] = uc2opaqueColor(0xffff00);
            colourMap[15] = uc2opaqueColor(use3D ? 0 : 0xffffff);
            colourMap[16] = uc2opaqueColor(use3D ? 0xffffff : 0);
            colourMap[17] = uc2opaqueColor(0xe0);
            colourMap[18] = uc2opaqueColor(0xe000);
            colourMap[19] = uc2opaqueColor(0xe0e0);
            colourMap[20] = uc2opaqueColor(0xe00000);
            colourMap[21] = uc2opaqueColor(0xe000e0);
            colourMap[22] = uc2opaqueColor(0xe0e000);
            colourMap[23] = uc2opaqueColor(use3D ? 0xc0c0c0 : 0xffffff);
            colourMap[24] = uc2opaqueColor(0);
            colourMap[25] = uc2opaqueColor(0xffffff);
            colourMap[26] = uc2opaqueColor(0);
            colourMap[27] = uc2opaqueColor(0xc0c0c0);
        }

        /// <summary> Initialize the color chart for standard, inverted, 3d or no highlight
        /// </summary>
        private void  initColorChart()
		{
			// One entry per attribute byte. The result holds the foreground in bits 0-2, intensity
			// in bit 3, the background in bits 4-6, bit 7 copied from the attribute, and 0x400 for
			// underline.
			for (int i = 0; i < 256; i++)
			{
				int high = 0;
				int foreground = 0;
				int background = 0;
				
				// Intensity is applied when bit 3 is clear, not when it is set; noHigh suppresses
				// it altogether.
				if ((i & 8) == 0)
				{ // high
					if (!noHigh)
						high = 8;
				}
				foreground = (i) & 7;
				// The background always comes from the configured screen colour, never from the
				// attribute byte.
				background = scrColor >> 4;
				if (foreground == 0)
				{
					//  black
					foreground = scrColor & 7;
				}
				// Equal foreground and background would hide the text, so contrast is forced:
				// black on a white background, white otherwise. With scrColor 0x17 and attribute
				// 0x01, blue on blue becomes 7 on 1, giving 0x1F.
				if (foreground == background)
				{
					// not overlay
					if (background == 7)
					{
						//  white bg wants black
						foreground = 0;
					}
					else
					{
						foreground = 7;
					}
				}
				// This swap happens before the bit 5 test, so reverse video below reads the
				// swapped background.
				if ((i & 64) != 0)
				{ // reverse mono high
					int temp = foreground & 7;
					foreground = background & 7;
					background = temp;
				}
				if ((i & 32) != 0)
				{ // reverse video
					// Setting the foreground to the background makes the text invisible, and
					// intensity is dropped as well.
					foreground = background;
					high = 0;
				}
				if ((i & 0x80) != 0)
				{
					high |= 0x80;
				}
				// Applied last, after every per-attribute swap, so inverse flips the final pair.
				if (inverse)
				{ // handling color settings for inverse video
					int temp = foreground;
					
					foreground = background;
					background = temp;
				}
				
				colorChart[i] = high | foreground | (background << 4);
				
				// 0x400 lies above the colour bits and bit 7, so it never collides with them.
				if ((i & 16) != 0)
				{ // underlined
					colorChart[i] |= 0x400;
				}
			}
		}
		
		/// <summary> Initialize the screen with default screen colors given
		/// </summary>
		private void  initScreenColors(GlinkMain EmulatorHost)
		{
			// Read before the loop overwrites it; fixScreenColors receives both the old blank
			// attribute and the new one.
			int ka = EmulatorHost.screen.blankLineA[0];
			int s;
			
			if (inverse)
			{
				// Swaps the nibbles and keeps three bits of each, dropping intensity: 0x17 becomes
				// 0x71.
				s = ((scrColor << 4) & 0x70) | ((scrColor >> 4) & 0x7);
			}
			else
			{
				if (noHigh)
				{
					// 0xF7 clears only the intensity bit 3.
					s = scrColor & 0xf7;
				}
				else
				{
					s = scrColor;
				}
			}
			
			for (int i = 0; i < no.gallavo.glink.Screen.LOGICALXMAX; i++)
			{
				EmulatorHost.screen.blankLineC[i] = 0x20;
				EmulatorHost.screen.blankLineA[i] = (short) s;
			}

            if (EmulatorHost.emu != null)
            {
                EmulatorHost.emu.fixScreenColors(ka, s);
            }
        }
		
		/// <summary> Setting up the limitXY (for breaking the screen) from the textual
		/// representation
		/// </summary>
		private void  setupScreenZoneLimits()
		{
			// Reset first, so a null string, a missing second value or unparsable text leaves 0;
			// TryParse also writes 0 on failure. "640,480" gives 640 and 480.
			limitX = 0;
			limitY = 0;
			if (limitXY == null)
				return;
			System.String[] lims = limitXY.Split(new char[]{','});
			if (lims != null)
			{
				bool success = Int32.TryParse(lims[0], out limitX);
				if (lims.Length > 1)
				{
					success = Int32.TryParse(lims[1], out limitY);
				}
			}
		}
		
		/// <summary> All the work made here after new settings of the profile
		/// </summary>
		/// <param name="main">The object of Glink
		/// </param>
		public override void  setup(GlinkMain main)
		{
			setup(main, 113);
			
			changeAttsSet(andAttsS, andAtts);
			changeAttsSet(orAttsS, orAtts);
			
			/*
			Still RGB what's missing in the color settings?
			*/
			System.String str;
			// Option rows 17-32 feed colourMap 0-15, with the entry eight places higher passed to
			// getRGB. Rows 9-16 feed colourMap 16-23. Each of entries 8-15 is read before it is
			// overwritten. The second loop must follow the first, because it passes colourMap 0-7,
			// which the first loop may just have replaced.
			for (int i = 8; i < 24; i++)
			{
				if ((str = getStringValue(screenOptionNames[i + 9][0])) != null)
				{
					colourMap[i - 8] = Profile.getRGB(str, colourMap[i]);
				}
			}
			for (int i = 0; i < 8; i++)
			{
				if ((str = getStringValue(screenOptionNames[i + 9][0])) != null)
				{
					colourMap[i + 16] = Profile.getRGB(str, colourMap[i]);
				}
			}
			
			// colorChart and the zone limits need no screen, so they are set even when the early
			// return below is taken.
			initColorChart();
			setupScreenZoneLimits();
			// Without a screen, stop here, because the steps below write the screen's blank line
			// and fonts.
			if (glmain.screen == null)
				return ;
			initScreenColors(main);
			// initMap clears and refills sgrMappings and their used flags. produceMap then fills
			// only the nibbles the map left unset, so the two must run in this order.
			initMap(sgrColor, main.config.emu.type);
			main.screen.recalculateFonts();
			main.commands.commands[119].setToggled(markRectangles);
			produceMap();
			if (main.emu != null)
			{
				main.emu.setupAttributeTables();
				main.emu.initParams();
			}
		}
		
		/// <summary> Initialize things prepared for every new connection
		/// </summary>
		public void  initSgrMap(GlinkMain main)
		{
			initColorChart();
			// Requires main.screen to be set, because initScreenColors reads and writes its blank
			// line.
			initScreenColors(main);
			initMap(sgrColor, main.config.emu.type);
			produceMap();
		}
		
		/// <summary> Makes up avatar colour mapping according to the settings
		/// </summary>
		private void  produceMapAvatar(int scrFg, int scrBg)
		{
			int fl, bl;
			
			// A black foreground gives gray (8) as the plain value and black as the high one; any
			// other colour gets intensity bit 8 for high.
			if (scrFg == 0)
			{
				bl = 8; // Black
				fl = 0;
			}
			else
			{
				bl = scrFg & 7;
				fl = scrFg | 8;
			}
			int fh, bh;
			
			// scrBg still holds the colour in bits 4-6, hence the shift. A black background again
			// maps to 8 for the plain value and 0 for the high one.
			if (scrBg == 0)
			{
				fh = 8; // Black
				bh = 0;
			}
			else
			{
				fh = scrBg >> 4;
				bh = (scrBg >> 4) | 8;
			}
			int h;
			int l;
			
			for (int n = 0; n < 24; n++)
			{
				// Only the first eight entries get high variants, and only when noHigh is off.
				if (!noHigh && (n / 8) == 0)
				{
					h = fl;
					l = bh;
				}
				else
				{
					h = bl;
					l = fh;
				}
				// Bit 1 of sgrMappingsUsed marks a low nibble taken from the map, and bit 2 a high
				// nibble; only unmarked nibbles are filled here. Entries with bit 1 of n set get
				// the screen colours swapped. With scrColor 0x17 and no map, entry 0 becomes 0x1F
				// and entry 2 becomes 0x79.
				if ((sgrMappingsUsed[n] & 1) == 0)
				{
					if ((n & 2) != 0)
					{
						sgrMappings[n] = ((sgrMappings[n] & 0x70) | l);
					}
					else
					{
						sgrMappings[n] = ((sgrMappings[n] & 0x70) | h);
					}
				}
				if ((sgrMappingsUsed[n] & 2) == 0)
				{
					if ((n & 2) != 0)
					{
						sgrMappings[n] = ((sgrMappings[n] & 0x0f) | (scrFg << 4));
					}
					else
					{
						sgrMappings[n] = ((sgrMappings[n] & 0x0f) | scrBg);
					}
				}
			}
		}
		
		/// <summary> Produces attribute mapping when using dget7270 type
		/// </summary>
		private void  produceMapDget7270(int scrFg, int scrBg)
		{
			int l;
			
			for (int n = 0; n < 24; n++)
			{
				l = 0;
				// Intensity bit 8 applies to every group except the second (entries 8-15) when
				// sgrHigh is set, otherwise only to the third (16-23), and never with noHigh. With
				// scrColor 0x17 and sgrHigh, entry 0 is 0x1F and entry 8 is 0x17.
				if (!noHigh)
				{
					if (sgrHigh)
					{
						if ((n / 8) != 1)
						{
							l = 8;
						}
					}
					else if ((n / 8) == 2)
					{
						l = 8;
					}
				}
				if ((sgrMappingsUsed[n] & 1) == 0)
				{
					if ((n & 2) != 0)
					{
						sgrMappings[n] = ((sgrMappings[n] & 0x70) | ((scrBg >> 4) | l));
					}
					else
					{
						sgrMappings[n] = ((sgrMappings[n] & 0x70) | (scrFg | l));
					}
				}
				if ((sgrMappingsUsed[n] & 2) == 0)
				{
					if ((n & 2) != 0)
					{
						sgrMappings[n] = ((sgrMappings[n] & 0x0f) | (scrFg << 4));
					}
					else
					{
						sgrMappings[n] = ((sgrMappings[n] & 0x0f) | scrBg);
					}
				}
			}
		}
		
		/// <summary> Makes up colour mapping according to the settings
		/// </summary>
		public void  produceMap()
		{
			// scrBg stays in bits 4-6 so it can be ORed straight into the high nibble; the
			// producers shift it down where it serves as a low nibble.
			int scrFg = scrColor & 7;
			int scrBg = scrColor & 0x70;

			if (sgrMode == SGR_COLOR_A)
			{ // avatar
				produceMapAvatar(scrFg, scrBg);
			}
			else
			{
				produceMapDget7270(scrFg, scrBg);
			}
		}
		
		/// <summary> Accepts avatar/dget7270 letters translates to numbers and attributes
		/// </summary>
		/// <param name="pp">The character received by Scanf
		/// </param>
		private int scanValAvatar(char pp)
		{
			byte att = 0;
			
			// Upper-case letters strictly between 'A' and 'Z' add intensity bit 8; lower-case
			// letters and digits do not. So 'G' gives 10, while 'g' or '2' gives 2.
			if (pp > 'A' && pp < 'Z')
			{
				att = 8;
			}
			else if (pp >= '\0' && pp <= '9')
			{
				att = 0;
			}
			switch (pp)
			{
				
				// These take the configured screen colours, and white (7) is promoted to bright
				// white 15.
				case '+': case '=': 
					int cf = scrColor & 0xf;
					if (cf == 7)
						return 15;
					return cf;
				
				case '#': 
					cf = (scrColor >> 4) & 7;
					if (cf == 7)
						return 15;
					return cf;

				// The background colour, without the promotion to 15.
				case '-':
					return (scrColor >> 4) & 7;

				case '0': case 'B': case 'b':
					return att; // Black
					
				case '1': case 'u': case 'U':
					return (1 | att);
					
				case '2': case 'G': case 'g':
					return (2 | att); // Green
					
				case '3': case 'c': case 'C':
					return (3 | att); // Cyan
					
				case '4': case 'r': case 'R':
					return (4 | att); // Red
					
				case '5': case 'm': case 'M':
					return (5 | att); // Magenta
					
				case '6': case 'y': case 'Y':
					return (6 | att); // Yellow
					
				case '7': case 'w': case 'W':
					return (7 | att); // White
			}
			// Any other character yields just the intensity bit: 8 for a stray upper-case letter,
			// 0 for anything else.
			return (att); // ?
		}
		
		/*
		* Just initializes the right array
		*/
		public void  initMap(int sgrColor, string type)
		{
			System.String base_Renamed = null;
			
            this.sgrColor = sgrColor;
            // Only these two emulation types select the avatar mapping; all others use dget7270.
            if (type.Equals(StringTable.GetString2(7294)) || type.Equals(StringTable.GetString2(7270)))
            {
                sgrMode = SGR_COLOR_A;
            }
            else
            {
                sgrMode = SGR_COLOR_M;
            }

			// Values 0 to 3 pick a built-in map. Anything else, including SDR_COLOR_C, uses
			// sgrUserMap.
			switch (sgrColor)
			{
				
				default: 
					base_Renamed = sgrUserMap;
					break;
				
				case SGR_COLOR_M: 
					base_Renamed = sgrMapMono;
					break;
				
				case SGR_COLOR_A: 
					base_Renamed = sgrMapAmber;
					break;
				
				case SGR_COLOR_B: 
					base_Renamed = sgrMapBlue;
					break;
				
				case SGR_COLOR_7: 
					base_Renamed = sgrMap7;
					break;
			}
			// A map must hold exactly 48 characters, a foreground and a background letter for each
			// of the 24 entries. Any other length, or null, leaves every entry zero and unmarked,
			// so produceMap fills them all.
			if (base_Renamed != null)
			{
				if (base_Renamed.Length != 48)
					base_Renamed = null;
			}
			for (int n = 0; n < 24; n++)
			{
				sgrMappingsUsed[n] = 0;
				sgrMappings[n] = 0;
				if (base_Renamed == null)
					continue;
				char pp = base_Renamed[2 * n];
				sgrMappingsUsed[n] |= 1;
				// The entry was just zeroed, so this stores the foreground value in the low
				// nibble.
				sgrMappings[n] = (sgrMappings[n] & 0xf0) | scanValAvatar(pp);
				pp = base_Renamed[2 * n + 1];
				sgrMappingsUsed[n] |= 2;
				// The background is shifted into bits 4-6 and masked with 0x7F, which drops its
				// intensity bit: 'R' (12) becomes 0x40.
				sgrMappings[n] = (sgrMappings[n] & 0x0f) | ((scanValAvatar(pp) << 4) & 0x7f);
			}
		}
	}
}
