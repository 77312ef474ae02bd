// Stands in for the Socket-Mobile-style ScanAPI library: the Java side its bindings (001_GlinkA/src/ElriZo/ScanAPI) reach through JNIEnv, and the interfaces they name but lack. No scanner is attached: only a test's own call (ScanApi.Supply) gives a decoded barcode.
using System.Collections.Concurrent;
using Android.Runtime;

namespace ElriZo.ScanAPI
{
	[Register("com/elrizo/scanapi/ISktScanProperty", "", "ElriZo.ScanAPI.ISktScanPropertyInvoker")]
	public interface ISktScanProperty : IJavaObject
	{
	}
}

namespace ScanAPI
{
	// The Java class com.elrizo.scanapi.SktClassFactory: makes the ScanAPI object.
	[Register("com/elrizo/scanapi/SktClassFactory")]
	public static class SktClassFactory
	{
		public static ScanApi createScanApiInstance()
		{
			return new ScanApi();
		}
	}

	// The Java ScanAPI object (ISktScanApi) with no scanner: WaitForScanObject hands over each supplied barcode as a
	// decoded-data event (result 0, ESKT_NOERROR) or times out (1, ESKT_WAITTIMEOUT).
	public sealed class ScanApi : Java.Lang.Object
	{
		static readonly BlockingCollection<string> supplied = new BlockingCollection<string>();

		// Test hook: a scanner decoded this barcode.
		public static void Supply(string data)
		{
			supplied.Add(data);
		}

		internal ScanApi()
		{
			SetHandle(AddHandle(this), JniHandleOwnership.TransferLocalRef);
		}

		public long Open(string name) { return 0; }
		public long ReleaseScanObject(object scanObj) { return 0; }

		public long WaitForScanObject(object[] scanObj, long timeout)
		{
			string data;
			if (!supplied.TryTake(out data, (int)timeout))
			{
				return 1;
			}
			scanObj[0] = new DecodedScan(data);
			return 0;
		}

		// A scan object holding one decoded-data event: the object, its message, event and decoded data at once.
		sealed class DecodedScan : Java.Lang.Object
		{
			readonly string data;

			internal DecodedScan(string data)
			{
				this.data = data;
			}

			public DecodedScan getMessage() { return this; }
			public DecodedScan getEvent() { return this; }
			public DecodedScan getDataDecoded() { return this; }
			public char[] getData() { return data.ToCharArray(); }
		}
	}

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
