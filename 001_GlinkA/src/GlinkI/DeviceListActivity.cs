/*
 * Copies the default Bluetooth adapter's bonded devices into a list once, at creation. A nested
 * adapter shows that same list as name-and-address rows. The activity finishes with the tapped
 * device's address as the result.
 */
using System.Collections.Generic;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace GlinkI
{
	// Lists the Bluetooth devices paired with this one; tapping one returns its address to the caller
	// (ScanApiPairing) as extra "device_address". With no Bluetooth adapter the list is empty.
	[Activity(Label = "Select a device")]
	public class DeviceListActivity : Activity
	{
		internal const string EXTRA_DEVICE_ADDRESS = "device_address";

		private List<BluetoothDevice> devices = new List<BluetoothDevice>();

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// The result is set to Canceled before anything else, so leaving with Back, without
			// tapping a device, reports no selection.
			SetResult(Result.Canceled);
			SetContentView(Resource.Layout.device_list);

			BluetoothAdapter adapter = BluetoothAdapter.DefaultAdapter;
			// Both the adapter and its BondedDevices set are null-checked; if either is missing,
			// the list stays empty.
			if (adapter != null && adapter.BondedDevices != null)
			{
				devices.AddRange(adapter.BondedDevices);
			}
			ListView list = FindViewById<ListView>(Resource.Id.paired_devices);
			list.Adapter = new DeviceAdapter(this);
			list.ItemClick += deviceClick;
		}

		private void deviceClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			Intent result = new Intent();
			// e.Position can index devices directly because the adapter's rows are exactly that
			// list, in the same order.
			result.PutExtra(EXTRA_DEVICE_ADDRESS, devices[e.Position].Address);
			SetResult(Result.Ok, result);
			Finish();
		}

		private class DeviceAdapter : BaseAdapter<Java.Lang.Object>
		{
			private DeviceListActivity context;

			public DeviceAdapter(DeviceListActivity context)
			{
				this.context = context;
			}

			public override long GetItemId(int position) { return position; }
			public override Java.Lang.Object this[int position] { get { return context.devices[position]; } }
			public override int Count { get { return context.devices.Count; } }

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// A recycled row is reused and only its text is replaced. Otherwise device_name is
				// inflated, and its root must be a TextView for the cast to work.
				TextView v = (TextView)(convertView ?? context.LayoutInflater.Inflate(Resource.Layout.device_name, null));
				v.Text = context.devices[position].Name + "\n" + context.devices[position].Address;
				return v;
			}
		}
	}
}
