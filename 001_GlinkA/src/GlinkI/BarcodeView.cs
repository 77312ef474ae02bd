using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZXing.Mobile;
using ZXing;
using Android.Graphics;
using ZXing.Common;
using Android.Bluetooth;
using Glink.Internal;

namespace GlinkI
{
	/// <summary>
	/// Activity that shows one pairing value three ways: as a Code 128 barcode, as a QR code and as
	/// text. The caller chooses which value through the "BarcodeType" int extra.
	/// </summary>
	[Activity(Label = "BarcodeView")]			
	public class BarcodeView : Activity
	{
		internal enum BarcodeKind : int {
			Pairing,
			Alternate,
			Address
		};
		/// <summary>
		/// Option read from the intent; it decides the title and the text that gets encoded.
		/// </summary>
		internal ScanApiPairing.PairingOption kind;
		TextView main;
		ImageView simg;

		TextView sub;
		ImageView subimg;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// If the extra is missing, the value falls back to 0 and is cast to whichever option
			// has that value; a value that matches no option takes the final error branch.
			this.kind	= (ScanApiPairing.PairingOption) Intent.GetIntExtra("BarcodeType", 0);
			SetContentView (Resource.Layout.Gwebview);
			this.main	= FindViewById<TextView> (Resource.Id.txtMain);
			this.sub	= FindViewById<TextView>(Resource.Id.txtSub);
			this.simg	= FindViewById<ImageView> (Resource.Id.imgMain);
			this.subimg = FindViewById<ImageView>(Resource.Id.imgSub);

			Android.Graphics.Rect r = new Android.Graphics.Rect();
			this.simg.GetWindowVisibleDisplayFrame(r);
			// The width is 900 pixels unless the frame is 900 or narrower, in which case it is the
			// frame width minus 30: a 720-wide frame gives 690, and a 1080-wide frame gives 900.
			int barWidth = 900 >= r.Width () ? r.Width () - 30 : 900;
			int barHeight = 250;

			string subTitle	= no.gallavo.glink.Texts.getText(5203);
			string title	= "";
			string qrText	= "";
			string barText	= "";
			// Each option sets the title, qrText (encoded and shown in the main text view) and
			// barText (shown only in the sub text view).
			if (this.kind == ScanApiPairing.PairingOption.PairingCode) {
				title	= no.gallavo.glink.Texts.getText(5204);
				qrText	= StringTable.GetString2(35315);
				barText	= StringTable.GetString2(35334);
			} else if (this.kind == ScanApiPairing.PairingOption.ScanCode) {
				title	= no.gallavo.glink.Texts.getText(5205);
				qrText	= StringTable.GetString2(35365);
				barText	= StringTable.GetString2(35392);
			} else if (this.kind == ScanApiPairing.PairingOption.DeviceAddress) {
				title	= no.gallavo.glink.Texts.getText(5206);
				// Colons are removed, so six colon-separated hex pairs become twelve hex digits in
				// the encoded text.
				var mac	= BluetoothAdapter.DefaultAdapter.Address.Replace(":", string.Empty);
				if (mac != null) {
					mac = mac.Replace(":", string.Empty);
				}

				qrText	= "BTAddress:" + mac + ";";
				barText	= "BT: " + mac + ";";
			} else {
				title = no.gallavo.glink.Texts.getText(5207);
				// Any other option shows and encodes the literal "Error".
				qrText	= barText = "Error";
			}

			ActionBar.Title = title;
			// Both images encode qrText, so barText never appears as a barcode.
			simg.SetImageBitmap(GenerateBarcode128(qrText, barWidth, barHeight));
			subimg.SetImageBitmap(GenerateBarcode(qrText, 350, 350));

			main.Text	= qrText;
			sub.Text	= barText;

			// The subtitle is set only when the lookup returns non-empty text; otherwise the
			// action bar keeps its default.
			if (subTitle != null && subTitle.Length > 0) {
				ActionBar.Subtitle = subTitle;
			}
			
			ActionBar.SetDisplayHomeAsUpEnabled(true);
		}

		/// <summary>
		/// Only the Up/Home item finishes the activity, yet the method returns true for every item,
		/// marking each as handled.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Finish();
					break;
			}

			return true;
		}


		/// <summary>
		/// Renders the text as a QR code bitmap with a margin of 10. The default size applies only
		/// when no size is passed; OnCreate passes 350 by 350.
		/// </summary>
		private Bitmap GenerateBarcode(string stringToEncode, int NewWidth = 300, int NewHeight = 130)
		{
			var writer = new ZXing.Mobile.BarcodeWriter (){
				Format = BarcodeFormat.QR_CODE,
				Options = new EncodingOptions() {
					Width = NewWidth,
					Height = NewHeight,
					Margin = 10
				}
			};
			writer.Renderer = new BitmapRenderer ();
			Bitmap bitmap = writer.Write (stringToEncode);
			return bitmap;
		}

		/// <summary>
		/// Works like GenerateBarcode but produces a Code 128 linear barcode; OnCreate passes the
		/// computed width and a height of 250.
		/// </summary>
		private Bitmap GenerateBarcode128(string stringToEncode, int NewWidth = 300, int NewHeight = 130)
		{
			var writer = new ZXing.Mobile.BarcodeWriter (){
				Format = BarcodeFormat.CODE_128,
				Options = new EncodingOptions() {
					Width = NewWidth,
					Height = NewHeight,
					Margin = 10
				}
			};
			writer.Renderer = new BitmapRenderer ();
			Bitmap bitmap = writer.Write (stringToEncode);
			return bitmap;
		}
	} // end class
} // end ns
