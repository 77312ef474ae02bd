#pragma warning disable 1591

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
