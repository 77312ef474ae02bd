// Stands in for the Socket-Mobile-style ScanAPI library: the Java side its bindings (002_tests/src) reach through JNIEnv, and the interfaces they name but lack. No scanner is attached.
using Android.Runtime;

namespace ElriZo.ScanAPI
{
	[Register("com/elrizo/scanapi/ISktScanEvent", "", "ElriZo.ScanAPI.ISktScanEventInvoker")]
	public interface ISktScanEvent : IJavaObject
	{
	}

	[Register("com/elrizo/scanapi/ISktScanProperty", "", "ElriZo.ScanAPI.ISktScanPropertyInvoker")]
	public interface ISktScanProperty : IJavaObject
	{
	}
}

namespace ScanAPI
{
	// The Java class com.elrizo.scanapi.SoftScanActivity (the camera soft-scanner): its static fields are the names of the Intent extras it reads.
	[Register("com/elrizo/scanapi/SoftScanActivity")]
	public static class JavaSoftScanActivity
	{
		public static string DO_BEEP = "DO_BEEP";
		public static string DO_CODABAR = "DO_CODABAR";
		public static string DO_CODE128 = "DO_CODE128";
		public static string DO_CODE39 = "DO_CODE39";
		public static string DO_CODE93 = "DO_CODE93";
		public static string DO_DATAMATRIX = "DO_DATAMATRIX";
		public static string DO_EAN13 = "DO_EAN13";
		public static string DO_EAN8 = "DO_EAN8";
		public static string DO_FLASHBUTTONID = "DO_FLASHBUTTONID";
		public static string DO_ITF = "DO_ITF";
		public static string DO_LAYOUTID = "DO_LAYOUTID";
		public static string DO_QRCODE = "DO_QRCODE";
		public static string DO_RSS14 = "DO_RSS14";
		public static string DO_STICKY = "DO_STICKY";
		public static string DO_UPCE = "DO_UPCE";
		public static string DO_VIBRATE = "DO_VIBRATE";
		public static string DO_VIEWFINDERID = "DO_VIEWFINDERID";
		public static string INTENT_ZXING = "INTENT_ZXING";
	}
}
