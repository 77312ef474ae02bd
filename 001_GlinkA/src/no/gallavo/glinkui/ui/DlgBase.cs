using GlinkI;
using no.gallavo.glinkui.ui;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.Net;
using Java.Util.Regex;
using ScanAPI;
using ElriZo.ScanAPI;

namespace no.gallavo.glinkui.ui
{
	public class DlgBase : no.gallavo.glink.ui.DlgBase
	{

		private static DlgBase current;			// the running session's dialogs: scans go to its terminal
		private static ISktScanApi scanApi;		// ScanAPI, opened once for the app

		public DlgBase(no.gallavo.glink.GlinkMain glinkMain) : base(glinkMain)
		{
			current = this;
			if (scanApi != null)
				return;
			scanApi = Java.Lang.Object.GetObject<ISktScanApi>(SktClassFactory.createScanApiInstance().Handle, JniHandleOwnership.TransferLocalRef);
			if (scanApi.Open(null) == 0)
				new System.Threading.Thread(waitForScans) { IsBackground = true, Name = "ScanAPI" }.Start();
		}

		// Hands each scan object ScanAPI gives to the callback, then releases it
		private static void waitForScans()
		{
			ISktScanObject[] scanObj = new ISktScanObject[1];
			ICommandContextCallback callback = scanReceived;
			while (true)
			{
				long result = scanApi.WaitForScanObject(scanObj, 500);
				if (result != 0)
					continue;
				callback(result, scanObj[0]);
				scanApi.ReleaseScanObject(scanObj[0]);
			}
		}

		// A decoded barcode is typed into the current field of the terminal
		private static void scanReceived(long result, ISktScanObject scanObj)
		{
			ISktScanEvent scanEvent = scanObj.Message.Event;
			GlinkControl control = current.glmain.glinkControl as GlinkControl;
			if (scanEvent == null || scanEvent.DataDecoded == null || control == null)
				return;
			string text = new string(scanEvent.DataDecoded.GetData());
			control.controller.RunOnUiThread(() => control.controller.sendInputAsString(text));
		}
	}

}
