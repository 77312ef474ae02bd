// Stands in for Android.Bluetooth: the host has no Bluetooth adapter (DefaultAdapter is null), so nothing here is ever reached.
namespace Android.Bluetooth
{
	public enum Bond
	{
		None = 10,
		Bonded = 12,
	}

	public sealed class BluetoothAdapter : Java.Lang.Object
	{
		public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";

		BluetoothAdapter()
		{
		}

		// No adapter on this device.
		public static BluetoothAdapter DefaultAdapter
		{
			get { return null; }
		}

		public bool IsEnabled
		{
			get { return false; }
		}

		public string Address
		{
			get { return null; }
		}

		public System.Collections.Generic.ICollection<BluetoothDevice> BondedDevices
		{
			get { return new BluetoothDevice[0]; }
		}

		public BluetoothDevice GetRemoteDevice(string address)
		{
			// Any string, even null or malformed, gives a device here, unlike Android, which
			// throws IllegalArgumentException for an address that is not valid.
			return new BluetoothDevice(address);
		}
	}

	public sealed class BluetoothDevice : Java.Lang.Object
	{
		internal BluetoothDevice(string address)
		{
			Address = address;
		}

		public string Address { get; }

		public string Name
		{
			get { return null; }
		}

		public Bond BondState
		{
			get { return Bond.None; }
		}

		public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid)
		{
			return new BluetoothSocket();
		}
	}

	public sealed class BluetoothSocket : Java.Lang.Object
	{
		internal BluetoothSocket()
		{
		}

		// No device answers.
		public void Connect()
		{
			throw new Java.IO.IOException("read failed, socket might closed or timeout");
		}

		public void Close()
		{
		}
	}
}
