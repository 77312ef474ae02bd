/*
 * Activity that lists scanner pairing options and, for the Bluetooth option, walks the user
 * through choosing a device and pairing with it. A tap on a Bluetooth row runs activateHid, which
 * stores the adapter in _bluetooth and may first ask to turn Bluetooth on. It then opens
 * DeviceListActivity, and OnActivityResult resolves the returned address into _device. An already
 * bonded device is unbonded and the user is asked to choose again. Otherwise connectAndPair runs
 * on a background thread and reads _device, which is why its dialogs go through RunOnUiThread.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

using System;
using System.Collections.Generic;

using Android.Bluetooth;
using Android.Util;
using System.Threading;
using Java.Lang.Reflect;
using Java.IO;
using Java.Util;
using Glink.Internal;

namespace GlinkI
{
	[Activity(Label = "Scanner Pairing")]			
	public class ScanApiPairing : Activity
	{
		/// <summary>
		/// Cell kinds; the numeric value is stored in each OptionCell and passed to BarcodeView as
		/// "BarcodeType", so values must stay in this order (None=0 through DeviceAddress=5).
		/// </summary>
		internal enum PairingOption :  int {
			None,
			NotSupported,
			PairingCode,
			EnableBluetooth,
			ScanCode,
			DeviceAddress
		};

		private ListView listView;
		/// <summary>
		/// Row order here is the position order that HandleItemClick indexes with e.Position, and
		/// the adapter shares this same list instance.
		/// </summary>
		private List<OptionCell> optionList	= new List<OptionCell>();

		public ScanApiPairing()
		{
			return;
		}


		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			Window.SetSoftInputMode(SoftInput.AdjustPan);
			SetContentView (Resource.Layout.ScanApiPairing);

			this.listView = FindViewById<ListView> (Resource.Id.optionListView);
			this.listView.ItemsCanFocus = false;
			this.listView.DescendantFocusability = DescendantFocusability.AfterDescendants;
			this.listView.Focusable = false;
			this.listView.ChoiceMode = ChoiceMode.Single;
			this.listView.Adapter = new OptionTableAdapter(this, this.optionList);
			this.listView.ItemClick += HandleItemClick;		// sets ItemClick handler
			
			// The initial option list
			loadOptionTable();


			ActionBar.SetDisplayHomeAsUpEnabled(true);
		}

		/// <summary>
		/// UUID used to open the RFCOMM socket in connectAndPair; assigned once by the static
		/// constructor.
		/// </summary>
		static UUID MY_UUID;

		const int REQUEST_CONNECT_DEVICE = 1;
		const int REQUEST_ENABLE_BT = 2;

		const int ID_HELP = 99;

		/// <summary>
		/// Set only by activateHid, which is the only route to a REQUEST_CONNECT_DEVICE result, so
		/// it is non-null when OnActivityResult uses it.
		/// </summary>
		BluetoothAdapter _bluetooth;
		protected Thread connectThread;
		BluetoothDevice _device;

		static ScanApiPairing() {
			MY_UUID = UUID.FromString ("00001101-0000-1000-8000-00805f9b34fb");
		}

		/// <summary>
		/// Both request codes form a chain: after REQUEST_ENABLE_BT succeeds, the device picker
		/// opens, and the picker's result arrives here as REQUEST_CONNECT_DEVICE.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			switch (requestCode) {
			case REQUEST_CONNECT_DEVICE:
				if ((int) resultCode == ((int)Result.Ok )) {
					try {
						// Any failure in reading the extras or resolving the address lands in the
						// catch, which shows a toast and starts no thread.
						var address = data.Extras.GetString("device_address");
						this._device = this._bluetooth.GetRemoteDevice(address);
						// A bonded device is unbonded and the user is offered the picker again;
						// the break skips the connect thread.
						if (this._device.BondState == Bond.Bonded) {
							this.unpairDevice(this._device);
							this.bluetoothPairAlert();
							break;
						}
					} catch (System.Exception ex) {
						this.showToast("Error connecting ... ");
						break;
					}

					// Connecting blocks, so it runs off the UI thread; it reads _device, which is
					// set just above.
					this.connectThread = new Thread(this.connectAndPair)
					{
						Name = "connectPairThread"
					};
					this.connectThread.Start();
					
					for (int x = 0; x < 2; x++) {
						this.showToast("Setting option to MFI...");
					}
					
				} // end if
				break;
			case REQUEST_ENABLE_BT:
				// When the request to enable Bluetooth returns
				if ((int) resultCode == ((int) Result.Ok) ) {
					this.bluetoothSelectPrinter();
				} else {
					this.showAlertBox(StringTable.GetString2(35707), "bluetooth pairing error - code 42i");
				}
				break;
			}
		}

		private void loadOptionTable()
		{
			// Two None header cells with green titles enclose four selectable rows; the header
			// taps are ignored.
			this.optionList.Add(new OptionCell((int)PairingOption.None, StringTable.GetString2(35769), (int)Android.Graphics.Color.ParseColor("#86B624")));
			this.optionList.Add(new OptionCell((int)PairingOption.NotSupported, "", StringTable.GetString2(35855)));
			this.optionList.Add(new OptionCell((int)PairingOption.PairingCode, "", StringTable.GetString2(35892)));
			this.optionList.Add(new OptionCell((int)PairingOption.ScanCode, "", StringTable.GetString2(35965)));
			this.optionList.Add(new OptionCell((int)PairingOption.EnableBluetooth, "", "This Printers Name"));
			this.optionList.Add(new OptionCell((int)PairingOption.None, StringTable.GetString2(36079), (int)Android.Graphics.Color.ParseColor("#86B624")));
		}

		void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e) {
			// The cell type comes from the tapped row, not from the position itself.
			PairingOption cellType	= (PairingOption) this.optionList[e.Position].profileType;
			switch (cellType) {
				case PairingOption.None: // adornment cell
					break;
				case PairingOption.NotSupported: // Not supported
					this.showAlertBox(StringTable.GetString2(36230), StringTable.GetString2(36259));
					break;
				case PairingOption.EnableBluetooth: // Bluetooth pairing
					this.activateHid();
					break;
				// PairingCode and ScanCode (2 and 4) reach this case, and BarcodeView receives
				// that number.
				default:
					// Open the barcode activity
					Intent barView	= new Intent(this, typeof(GlinkI.BarcodeView));
					barView.PutExtra("BarcodeType", (int) cellType);
					this.StartActivity(barView);
					break;
			}
		} // end func HandleItemClick

		private void bluetoothPairAlert() {
			Android.App.AlertDialog.Builder pairingAlertBuilder = new AlertDialog.Builder (this);
			var title	= pairingAlertBuilder.SetTitle("Device already paired");
			var message	= pairingAlertBuilder.SetMessage("Remove this printer from settings for Bluetooth and try pairing again.");
			// OK reopens the device picker through the dialog-handler overload; Cancel just closes
			// the dialog.
			pairingAlertBuilder.SetPositiveButton ("OK", this.bluetoothSelectPrinter);
			pairingAlertBuilder.SetNegativeButton("Cancel", (EventHandler<DialogClickEventArgs>)null);
			var dialog	= pairingAlertBuilder.Show ();
		}

		private void bluetoothSelectPrinter(object sender, DialogClickEventArgs e) {
			this.bluetoothSelectPrinter();
		}
		private void bluetoothSelectPrinter() {
			Intent serverIntent = new Intent(this, typeof(DeviceListActivity));
			this.StartActivityForResult(serverIntent, REQUEST_CONNECT_DEVICE);
		}

		private void activateHid() {
			this._bluetooth = BluetoothAdapter.DefaultAdapter;
			// A null default adapter means the device has no Bluetooth radio.
			if (this._bluetooth == null) {
				this.showAlertBox(StringTable.GetString2(35707), "Your Android device does not support Bluetooth.");
				return;
			}

			if (!this._bluetooth.IsEnabled) {
				// The system prompt's answer returns to OnActivityResult as REQUEST_ENABLE_BT.
				Intent enableIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
				StartActivityForResult(enableIntent, REQUEST_ENABLE_BT);
			} else {
				this.bluetoothSelectPrinter();
			}
		} // end func activateHid

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			ActionBar.Subtitle = "Click a type for settings";

			this.AddMenuItem(menu, ID_HELP, "Demo and Help", ShowAsAction.Always | ShowAsAction.WithText, Resource.Drawable.help, true);
			return true;
		}

		private void AddMenuItem(IMenu menu, int itemId, string itemText, ShowAsAction showAsAction, int itemIconResourceId, bool visible)
		{
			var menuItem = menu.Add(0, itemId, 0, itemText);
			
			menuItem.SetShowAsAction(showAsAction);

			// The icon is applied only for a positive resource id.
			if (itemIconResourceId > 0)
				menuItem.SetIcon(itemIconResourceId);

			// Items are visible by default, so visibility is changed only when hiding.
			if (!visible) {
				menuItem.SetVisible(visible);
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			int id = item.ItemId;

			switch (id)
			{
				case Android.Resource.Id.Home:
					Finish();
					break;
				case ID_HELP:
					// Start the Help view controller
					Intent helpView = new Intent(this, typeof(WebHelp));
					helpView.PutExtra("LocalURL", "/xamarin/printerPairing");
					// Forwards the "Website" extra that this activity was started with.
					helpView.PutExtra("Website", Intent.GetStringExtra("Website"));
					StartActivity(helpView);
				break;
			}

			// Returns true for every item, including unhandled ids.
			return true;
		}
		private void showToast(string msg) {
			// Marshals to the UI thread so that connectAndPair can call this from its worker
			// thread.
			base.RunOnUiThread(delegate
			{
				Toast.MakeText(this, msg, ToastLength.Long).Show();
			});
		}

		private void showAlertBox(String title, String message) {
			base.RunOnUiThread(delegate
			{
				Android.App.AlertDialog.Builder builder = new AlertDialog.Builder(this);

				builder.SetTitle(title);
				builder.SetMessage(message);
				builder.SetPositiveButton("OK", (EventHandler<DialogClickEventArgs>)null);
            
				AlertDialog dialog = builder.Create();
				builder.Show();
			});
		}

		/// <summary>
		/// Unpairs the device.  Uses Reflection.
		/// </summary>
		/// <param name="device">Device.</param>
		private void unpairDevice(BluetoothDevice device) {

			// removeBond is looked up by name with no parameters, and its return value is ignored.
			Method m = (device.Class).GetMethod("removeBond", null);
			Java.Lang.Object o = m.Invoke(device, null);
		}

		private void showResultBarcode() {
			Intent nameView	= new Intent(this, typeof(GlinkI.BarcodeView));
			// 5 is the value of PairingOption.DeviceAddress.
			nameView.PutExtra("BarcodeType", 5);
			this.StartActivity(nameView);
		}

		private void connectAndPair() {
			BluetoothSocket bluetoothSocket = null;

			try {
				// The socket is connected and then closed at once; success is the only thing used
				// from it.
				bluetoothSocket = this._device.CreateRfcommSocketToServiceRecord(MY_UUID);
				bluetoothSocket.Connect();                
				bluetoothSocket.Close();
			} catch (IOException ex) {
				this.showAlertBox("Error", "Trouble accessing Android Bluetooth subsystem");
				return;
			}
			this.showResultBarcode();
		}
	}
}
