#pragma warning disable 1591
global using GlinkA;

namespace GlinkA
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues()
		{
			global::Google.CloudPrint.Resource.String.library_name = global::GlinkA.Resource.String.library_name;
			global::ZXing.Mobile.Resource.Id.contentFrame = global::GlinkA.Resource.Id.contentFrame;
			global::ZXing.Mobile.Resource.Layout.zxingscanneractivitylayout = global::GlinkA.Resource.Layout.zxingscanneractivitylayout;
			global::ZXing.Mobile.Resource.Layout.zxingscannerfragmentlayout = global::GlinkA.Resource.Layout.zxingscannerfragmentlayout;
		}
		
		public class Attribute
		{
			
			public const int adSize = 2130771974;
			
			public const int adSizes = 2130771975;
			
			public const int adUnitId = 2130771976;
			
			public const int buttonSize = 2130771971;
			
			public const int circleCrop = 2130771970;
			
			public const int colorScheme = 2130771972;
			
			public const int imageAspectRatio = 2130771969;
			
			public const int imageAspectRatioAdjust = 2130771968;
			
			public const int scopeUris = 2130771973;
			
			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute()
			{
			}
		}
		
		public class Color
		{
			
			public const int common_google_signin_btn_text_dark = 2131034124;
			
			public const int common_google_signin_btn_text_dark_default = 2131034112;
			
			public const int common_google_signin_btn_text_dark_disabled = 2131034113;
			
			public const int common_google_signin_btn_text_dark_focused = 2131034114;
			
			public const int common_google_signin_btn_text_dark_pressed = 2131034115;
			
			public const int common_google_signin_btn_text_light = 2131034125;
			
			public const int common_google_signin_btn_text_light_default = 2131034116;
			
			public const int common_google_signin_btn_text_light_disabled = 2131034117;
			
			public const int common_google_signin_btn_text_light_focused = 2131034118;
			
			public const int common_google_signin_btn_text_light_pressed = 2131034119;
			
			public const int hdrBB = 2131034122;
			
			public const int hdrFG = 2131034123;
			
			public const int myblue = 2131034121;
			
			public const int myred = 2131034120;
			
			static Color()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color()
			{
			}
		}
		
		public class Drawable
		{

			public const int ad = 2130837504;

			public const int ad3270 = 2130837505;

			public const int ad5250 = 2130837506;

			public const int advt = 2130837507;

			public const int bBarcode = 2130837508;

			public const int bConnect = 2130837509;

			public const int bConnected = 2130837510;

			public const int bDebug = 2130837511;

			public const int bDefine = 2130837512;

			public const int bDelete = 2130837513;

			public const int bDisconnect = 2130837514;

			public const int bDisconnected = 2130837515;

			public const int bFnKeysDn = 2130837516;

			public const int bFnKeysUp = 2130837517;

			public const int bHelp = 2130837518;

			public const int bKeyboardDn = 2130837519;

			public const int bKeyboardUp = 2130837520;

			public const int bLockSSL = 2130837521;

			public const int bPrint = 2130837522;

			public const int bSelectGlink = 2130837523;

			public const int bSettings = 2130837524;

			public const int bTbToggle = 2130837525;

			public const int ButtonShape = 2130837526;

			public const int common_full_open_on_phone = 2130837527;

			public const int common_google_signin_btn_icon_dark = 2130837528;

			public const int common_google_signin_btn_icon_dark_disabled = 2130837529;

			public const int common_google_signin_btn_icon_dark_focused = 2130837530;

			public const int common_google_signin_btn_icon_dark_normal = 2130837531;

			public const int common_google_signin_btn_icon_dark_pressed = 2130837532;

			public const int common_google_signin_btn_icon_light = 2130837533;

			public const int common_google_signin_btn_icon_light_disabled = 2130837534;

			public const int common_google_signin_btn_icon_light_focused = 2130837535;

			public const int common_google_signin_btn_icon_light_normal = 2130837536;

			public const int common_google_signin_btn_icon_light_pressed = 2130837537;

			public const int common_google_signin_btn_text_dark = 2130837538;

			public const int common_google_signin_btn_text_dark_disabled = 2130837539;

			public const int common_google_signin_btn_text_dark_focused = 2130837540;

			public const int common_google_signin_btn_text_dark_normal = 2130837541;

			public const int common_google_signin_btn_text_dark_pressed = 2130837542;

			public const int common_google_signin_btn_text_light = 2130837543;

			public const int common_google_signin_btn_text_light_disabled = 2130837544;

			public const int common_google_signin_btn_text_light_focused = 2130837545;

			public const int common_google_signin_btn_text_light_normal = 2130837546;

			public const int common_google_signin_btn_text_light_pressed = 2130837547;

			public const int CustomSelector = 2130837548;

			public const int icon = 2130837549;

			public const int icon72 = 2130837550;

			public const int icon_3270 = 2130837551;

			public const int icon_5250 = 2130837552;

			public const int icon_vt = 2130837553;
			
			public const int Delete = 2130837554;
			
			public const int drag64x80 = 2130837555;
			
			public const int File = 2130837556;
			
			public const int help = 2130837557;
			
			public const int Help = 2130837558;
			
			public const int ic_help = 2130837559;
			
			public const int ic_menu_help = 2130837560;
			
			public const int ic_scanner = 2130837561;
			
			public const int Launch = 2130837562;
			
			public const int Settings = 2130837563;
			
			public const int webhelp = 2130837564;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
		
		public class Id
		{

			public const int AboutGlinkId = 2131230732;

			public const int AboutGlinkIdH = 2131230731;

			public const int AboutGlinkKey = 2131230734;

			public const int AboutGlinkKeyH = 2131230733;

			public const int AboutGlinkLicensed = 2131230730;

			public const int AboutGlinkVersion = 2131230729;

			public const int AdjColorHdrB = 2131230741;

			public const int AdjColorHdrG = 2131230738;

			public const int AdjColorHdrR = 2131230735;

			public const int AdjColorSampleBG = 2131230745;

			public const int AdjColorSampleText = 2131230744;

			public const int AdjColorSeekbarB = 2131230742;

			public const int AdjColorSeekbarG = 2131230739;

			public const int AdjColorSeekbarR = 2131230736;

			public const int AdjColorValueB = 2131230743;

			public const int AdjColorValueG = 2131230740;

			public const int AdjColorValueR = 2131230737;

			public const int BarcodeHdr = 2131230746;

			public const int BarcodeImage = 2131230747;

			public const int BarcodeText = 2131230748;

			public const int ButtonCell2Hdr = 2131230762;

			public const int ButtonCell2Text = 2131230761;

			public const int ButtonCellB = 2131230759;

			public const int ButtonCellHdr = 2131230763;

			public const int ButtonCellText = 2131230760;

			public const int ButtonModifyMacro = 2131230765;

			public const int ButtonModifyMacroH = 2131230764;

			public const int ButtonModifyName = 2131230767;

			public const int ButtonModifyNameH = 2131230766;

			public const int ButtonModifyText = 2131230769;

			public const int ButtonModifyTextH = 2131230768;

			public const int ButtonScaleX = 2131230770;

			public const int ButtonScaleY = 2131230771;

			public const int ButtonSelectCellB = 2131230772;

			public const int ButtonSelectCellSwitch = 2131230774;

			public const int ButtonSelectCellText = 2131230773;

			public const int CheckPasswordInfo1 = 2131230775;

			public const int CheckPasswordInfo2 = 2131230778;

			public const int CheckPasswordPassword = 2131230777;

			public const int CheckPasswordPasswordH = 2131230776;

			public const int ColorCell = 2131230779;

			public const int ColorCellFlag = 2131230782;

			public const int ColorCellHdr = 2131230780;

			public const int ColorCellSwitch = 2131230785;

			public const int ColorCellValue1 = 2131230783;

			public const int ColorCellValue2 = 2131230784;

			public const int ColorCellValue3 = 2131230781;

			public const int MacroButtonInfo = 2131230795;

			public const int OptionCellFlag = 2131230799;

			public const int OptionCellFooter = 2131230800;

			public const int OptionCellHdr = 2131230797;

			public const int OptionCellInfo = 2131230801;

			public const int OptionCellSwitchHdr = 2131230802;

			public const int OptionCellSwitchValue = 2131230803;

			public const int OptionCellValue = 2131230798;

			public const int QRhdr = 2131230749;

			public const int QRimage = 2131230750;

			public const int QRtext = 2131230751;

			public const int ScreenListView = 2131230804;

			public const int ScreenListViewDrag = 2131230805;

			public const int ScreenTextView = 2131230806;

			public const int SessionsImg1 = 2131230807;

			public const int SessionsTxt = 2131230808;

			public const int WebHelp = 2131230813;

			public const int adjust_height = 2131230720;

			public const int adjust_width = 2131230721;

			public const int auto = 2131230726;

			public const int bomveiInfo = 2131230752;

			public const int bomveiPaste = 2131230753;

			public const int bomveiSubmit = 2131230758;

			public const int bomveiTV0 = 2131230754;

			public const int bomveiTV1 = 2131230755;

			public const int bomveiTV2 = 2131230756;

			public const int bomveiTV3 = 2131230757;

			public const int button_scan = 2131230794;

			public const int comPort = 2131230789;

			public const int comPortH = 2131230788;

			public const int comServer = 2131230787;

			public const int comServerH = 2131230786;

			public const int contentFrame = 2131230814;

			public const int dark = 2131230727;

			public const int icon_only = 2131230723;

			public const int light = 2131230728;

			public const int myButton = 2131230796;

			public const int new_devices = 2131230793;

			public const int none = 2131230722;

			public const int paired_devices = 2131230791;

			public const int sshLogonPassword = 2131230812;

			public const int sshLogonPasswordH = 2131230811;

			public const int sshLogonUser = 2131230810;

			public const int sshLogonUserH = 2131230809;

			public const int standard = 2131230724;

			public const int title_new_devices = 2131230792;

			public const int title_paired_devices = 2131230790;

			public const int wide = 2131230725;
			
			public const int ActivateButton = 2131230815;
			
			public const int ActivationEditText1 = 2131230816;
			
			public const int ActivationEditText2 = 2131230817;
			
			public const int ActivationEditText3 = 2131230818;
			
			public const int ActivationEditText4 = 2131230819;
			
			public const int cell_edit = 2131230820;
			
			public const int cell_icon = 2131230821;
			
			public const int cellFooterText = 2131230822;
			
			public const int cellHeading = 2131230823;
			
			public const int cellInfo = 2131230824;
			
			public const int cellSwitchItem = 2131230825;
			
			public const int cellSwitchText = 2131230826;
			
			public const int checkbox = 2131230827;
			
			public const int checkbox1 = 2131230828;
			
			public const int checkHeader = 2131230829;
			
			public const int colorBack = 2131230830;
			
			public const int colorcellButtons = 2131230831;
			
			public const int colorcellText = 2131230832;
			
			public const int colorFront = 2131230833;
			
			public const int colorList = 2131230834;
			
			public const int colorlist = 2131230835;
			
			public const int colorToDo = 2131230836;
			
			public const int cpassword = 2131230837;
			
			public const int cuser = 2131230838;
			
			public const int detail = 2131230839;
			
			public const int deviceIdTextView = 2131230840;
			
			public const int editText1 = 2131230841;
			
			public const int editText2 = 2131230842;
			
			public const int FromClipboardButton = 2131230843;
			
			public const int glConString = 2131230844;
			
			public const int glConStringName = 2131230845;
			
			public const int glGlKeyLabel = 2131230846;
			
			public const int glKeyLabelVal = 2131230847;
			
			public const int glMenuLabel = 2131230848;
			
			public const int glMenuLabelVal = 2131230849;
			
			public const int host = 2131230850;
			
			public const int host_label = 2131230851;
			
			public const int img = 2131230852;
			
			public const int imgMain = 2131230853;
			
			public const int imgSub = 2131230854;
			
			public const int ivDragIcon = 2131230855;
			
			public const int lbl1Row = 2131230856;
			
			public const int lblRow = 2131230857;
			
			public const int list = 2131230858;
			
			public const int listView1 = 2131230859;
			
			public const int lstOptions = 2131230860;
			
			public const int lv_settings = 2131230861;
			
			public const int mylist3 = 2131230862;
			
			public const int optCheckbox = 2131230863;
			
			public const int optExampleBg = 2131230864;
			
			public const int optExampleFg = 2131230865;
			
			public const int optHdr = 2131230866;
			
			public const int optionListView = 2131230867;
			
			public const int optionsTbl = 2131230868;
			
			public const int optionTable = 2131230869;
			
			public const int optLabel = 2131230870;
			
			public const int optLayout = 2131230871;
			
			public const int optValue = 2131230872;
			
			public const int paramHeader = 2131230873;
			
			public const int paramValue = 2131230874;
			
			public const int password_label = 2131230875;
			
			public const int port = 2131230876;
			
			public const int port_label = 2131230877;
			
			public const int ScreenText = 2131230878;
			
			public const int SelectSession_ListView = 2131230879;
			
			public const int textView1 = 2131230880;
			
			public const int textview1 = 2131230881;
			
			public const int textview2 = 2131230882;
			
			public const int textView2 = 2131230883;
			
			public const int textview3 = 2131230884;
			
			public const int textView3 = 2131230885;
			
			public const int textview4 = 2131230886;
			
			public const int textView4 = 2131230887;
			
			public const int textview5 = 2131230888;
			
			public const int textView_description = 2131230889;
			
			public const int textViewPrint = 2131230890;
			
			public const int title = 2131230891;
			
			public const int tvTitle = 2131230892;
			
			public const int txtMain = 2131230893;
			
			public const int txtSub = 2131230894;
			
			public const int user_label = 2131230895;
			
			public const int webview = 2131230896;
			
			// GlinkIViewController
			public const int graphics = 2131230897;
			
			public const int fnkeylayout = 2131230898;
			
			public const int statusline = 2131230899;
			
			// FnKeyBarSetup (GlinkUI.Resource)
			public const int glFnKeyBarList = 2131230950;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id()
			{
			}
		}
		
		public class Integer
		{
			
			public const int google_play_services_version = 2131165184;
			
			static Integer()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer()
			{
			}
		}
		
		public class Layout
		{
			public const int AboutGlink = 2130903040;

			public const int AboutGlinkGallaVo = 2130903041;

			public const int AdjColor = 2130903042;

			public const int Barcode = 2130903043;

			public const int Bomvei = 2130903044;

			public const int ButtonCell = 2130903045;

			public const int ButtonCell2 = 2130903046;

			public const int ButtonCellHdr = 2130903047;

			public const int ButtonModify = 2130903048;

			public const int ButtonModify2 = 2130903049;

			public const int ButtonModify_ = 2130903050;

			public const int ButtonScaling = 2130903051;

			public const int ButtonSelectCell = 2130903052;

			public const int CheckPassword = 2130903053;

			public const int ColorCell = 2130903054;

			public const int ComLogon = 2130903055;

			public const int device_list = 2130903056;

			public const int device_name = 2130903057;

			public const int MacroButton = 2130903058;

			public const int Main = 2130903059;

			public const int OptionCell = 2130903060;

			public const int OptionCellFooter = 2130903061;

			public const int OptionCellHdr = 2130903062;

			public const int OptionCellInfo = 2130903063;

			public const int OptionCellSwitch = 2130903064;

			public const int ScreenList = 2130903065;

			public const int ScreenListDrag = 2130903066;

			public const int ScreenTextView = 2130903067;

			public const int SessionsCell = 2130903068;

			public const int SshLogon = 2130903069;

			public const int WebHelp = 2130903070;

			public const int zxingscanneractivitylayout = 2130903071;

			public const int zxingscannerfragmentlayout = 2130903072;
			
			public const int activate = 2130903073;
			
			public const int AtrVipColors = 2130903074;
			
			public const int Browser = 2130903075;
			
			public const int browser = 2130903076;
			
			public const int CBoxListLine = 2130903077;
			
			public const int cell = 2130903078;
			
			public const int CellColor = 2130903079;
			
			public const int CellHeading = 2130903080;
			
			public const int comparams = 2130903081;
			
			public const int comparamssh = 2130903082;
			
			public const int Gwebview = 2130903083;
			
			public const int keySetup = 2130903084;
			
			public const int keySetupNoAction = 2130903085;
			
			public const int List4Hdr = 2130903086;
			
			public const int List4Line = 2130903087;
			
			public const int listtwoitem = 2130903088;
			
			public const int mylist1 = 2130903089;
			
			public const int opt_table = 2130903090;
			
			public const int option_cell = 2130903091;
			
			public const int option_cell_fot = 2130903092;
			
			public const int option_cell_hdr = 2130903093;
			
			public const int option_cell_info = 2130903094;
			
			public const int option_cell_swch = 2130903095;
			
			public const int OptionTable = 2130903096;
			
			public const int print_view = 2130903097;
			
			public const int recorddialog1 = 2130903098;
			
			public const int recorddialog2 = 2130903099;
			
			public const int ScanApiPairing = 2130903100;
			
			public const int ScreenColors = 2130903101;
			
			public const int screencolors = 2130903102;
			
			public const int SelectSession = 2130903103;
			
			public const int SettingsView = 2130903104;
			
			public const int SGR = 2130903105;
			
			public const int sslcert = 2130903106;
			
			public const int toolbarselectcell1 = 2130903107;
			
			public const int toolbarselectcell2 = 2130903108;
			
			public const int toolbarselectheader = 2130903109;
			
			// GlinkIViewController
			public const int glinkview = 2130903110;
			
			// FnKeyBarSetup (GlinkUI.Resource)
			public const int pFnKeyBarSetup = 2130903150;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public class String
		{
			
			public const int accept = 2130968576;
			
			public const int app_name = 2130968604;
			
			public const int button_scan = 2130968612;
			
			public const int common_google_play_services_enable_button = 2130968586;
			
			public const int common_google_play_services_enable_text = 2130968587;
			
			public const int common_google_play_services_enable_title = 2130968588;
			
			public const int common_google_play_services_install_button = 2130968589;
			
			public const int common_google_play_services_install_text = 2130968590;
			
			public const int common_google_play_services_install_title = 2130968591;
			
			public const int common_google_play_services_notification_ticker = 2130968592;
			
			public const int common_google_play_services_unknown_issue = 2130968602;
			
			public const int common_google_play_services_unsupported_text = 2130968593;
			
			public const int common_google_play_services_update_button = 2130968594;
			
			public const int common_google_play_services_update_text = 2130968595;
			
			public const int common_google_play_services_update_title = 2130968596;
			
			public const int common_google_play_services_updating_text = 2130968597;
			
			public const int common_google_play_services_wear_update_text = 2130968598;
			
			public const int common_open_on_phone = 2130968599;
			
			public const int common_signin_button_text = 2130968600;
			
			public const int common_signin_button_text_long = 2130968601;
			
			public const int create_calendar_message = 2130968577;
			
			public const int create_calendar_title = 2130968578;
			
			public const int debug_menu_ad_information = 2130968579;
			
			public const int debug_menu_creative_preview = 2130968580;
			
			public const int debug_menu_title = 2130968581;
			
			public const int debug_menu_troubleshooting = 2130968582;
			
			public const int decline = 2130968583;
			
			public const int hello = 2130968603;
			
			public const int library_name = 2130968605;
			
			public const int none_found = 2130968609;
			
			public const int none_paired = 2130968608;
			
			public const int scanning = 2130968606;
			
			public const int select_device = 2130968607;
			
			public const int store_picture_message = 2130968584;
			
			public const int store_picture_title = 2130968585;
			
			public const int title_other_devices = 2130968611;
			
			public const int title_paired_devices = 2130968610;
			
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String()
			{
			}
		}
		
		public class Style
		{
			
			public const int Theme_IAPTheme = 2131099648;
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
		
		public class Styleable
		{
			/// <summary>Attributes that can be used with a AdsAttrs.</summary>
			public static int[] AdsAttrs;

			/// <summary>Attribute <c>com.google.android.gms:adSize</c>.
			///<para>
			///int
			///as a reference to a dimen resource holding the value of the size of the view
			///</para></summary>
			// aapt resource value: 0
			public const int AdsAttrs_adSize = 0;
			
			/// <summary>Attribute <c>com.google.android.gms:adSizes</c>.
			///<para>
			///int
			///as a reference to a string resource holding a list of 
			///%s
			/// values for the possible ad sizes the view can render.
			///</para></summary>
			// aapt resource value: 1
			public const int AdsAttrs_adSizes = 1;
			
			/// <summary>Attribute <c>com.google.android.gms:adUnitId</c>.
			///<para>int
			///as a string representing the ad unit ID associated with this view
			///</para></summary>
			// aapt resource value: 2
			public const int AdsAttrs_adUnitId = 2;
			
			/// <summary>Attributes that can be used with a LoadingImageView.</summary>
			public static int[] LoadingImageView;

			/// <summary>Attribute <c>com.google.android.gms:circleCrop</c>.
			///<para>boolean
			///as a boolean, true if the image should be cropped to fit within a circle
			///</para></summary>
			// aapt resource value: 2
			public const int LoadingImageView_circleCrop = 2;
			
			/// <summary>Attribute <c>com.google.android.gms:imageAspectRatio</c>.
			///<para>
			///float
			///as a float, representing the aspect ratio (width / height) that the image should be shown at
			///</para></summary>
			// aapt resource value: 1
			public const int LoadingImageView_imageAspectRatio = 1;
			
			/// <summary>Attribute <c>com.google.android.gms:imageAspectRatioAdjust</c>.
			///<para>
			///enum
			///as one of "none" (false) or "adjust_width" (true)
			///</para></summary>
			// aapt resource value: 0
			public const int LoadingImageView_imageAspectRatioAdjust = 0;
			
			/// <summary>Attributes that can be used with a SignInButton.</summary>
			public static int[] SignInButton;

			/// <summary>Attribute <c>com.google.android.gms:buttonSize</c>.
			///<para>
			///enum
			///corresponding to the size of the sign-in button (IconOnly, Standard, or Wide)
			///</para></summary>
			// aapt resource value: 0
			public const int SignInButton_buttonSize = 0;
			
			/// <summary>Attribute <c>com.google.android.gms:colorScheme</c>.
			///<para>
			///enum
			///corresponding to the color scheme of the sign-in button (Light, Dark, or Auto)
			///</para></summary>
			// aapt resource value: 1
			public const int SignInButton_colorScheme = 1;
			
			/// <summary>Attribute <c>com.google.android.gms:scopeUris</c>.
			///<para>
			///string
			///corresponding to an optional array of additional String scopes
			///</para></summary>
			// aapt resource value: 2
			public const int SignInButton_scopeUris = 2;
			
			static Styleable()
			{
				AdsAttrs = new int[] { 2130771974, 2130771975, 2130771976 };
				LoadingImageView = new int[] { 2130771968, 2130771969, 2130771970 };
				SignInButton = new int[] { 2130771971, 2130771972, 2130771973 };
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Styleable()
			{
			}
		}
	}
}
#pragma warning restore 1591

namespace GLink.Resource
{
}

namespace GlinkUI
{
	public class Resource : global::GlinkA.Resource
	{
	}
}
