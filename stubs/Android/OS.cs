// Stands in for Android.OS (Bundle, Build, Environment, Handler, Looper), with device facts from the host's settings.
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> map = new Dictionary<string, object>();

		internal void PutObject(string key, object value)
		{
			map[key] = value;
		}

		internal object GetObject(string key)
		{
			object o;
			return key != null && map.TryGetValue(key, out o) ? o : null;
		}

		internal void PutAll(Bundle other)
		{
			if (other != null)
			{
				foreach (KeyValuePair<string, object> kv in other.map)
				{
					map[kv.Key] = kv.Value;
				}
			}
		}

		public bool ContainsKey(string key)
		{
			return map.ContainsKey(key);
		}

		public ICollection<string> KeySet()
		{
			return map.Keys;
		}

		public bool IsEmpty => map.Count == 0;

		public int Size()
		{
			return map.Count;
		}

		public void PutString(string key, string value)
		{
			map[key] = value;
		}

		public string GetString(string key)
		{
			object o = GetObject(key);
			return o as string;
		}

		public void PutInt(string key, int value)
		{
			map[key] = value;
		}

		public int GetInt(string key, int defaultValue = 0)
		{
			return GetObject(key) is int i ? i : defaultValue;
		}

		public void PutLong(string key, long value)
		{
			map[key] = value;
		}

		public long GetLong(string key, long defaultValue = 0)
		{
			object o = GetObject(key);
			// A stored int is widened and returned here. Android's getLong returns the default for
			// a value that was put as an int.
			return o is long l ? l : o is int i ? i : defaultValue;
		}

		public void PutBoolean(string key, bool value)
		{
			map[key] = value;
		}

		public bool GetBoolean(string key, bool defaultValue = false)
		{
			return GetObject(key) is bool b ? b : defaultValue;
		}

		public Java.Lang.Object Get(string key)
		{
			object o = GetObject(key);
			return o as Java.Lang.Object ?? (o == null ? null : new Java.Lang.Boxed(o));
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("Bundle[");
			foreach (KeyValuePair<string, object> kv in map)
			{
				if (sb.Length > 7)
				{
					sb.Append(", ");
				}
				sb.Append(kv.Key).Append('=').Append(kv.Value is string[] a ? "[" + string.Join(", ", a) + "]" : kv.Value);
			}
			return sb.Append(']').ToString();
		}
	}

	public static class Build
	{
		public static string Model => AndroidHost.Current.Model;

		public static string Manufacturer => AndroidHost.Current.Manufacturer;

		public static class VERSION
		{
			public static string Release => AndroidHost.Current.Release;

			public static int SdkInt => AndroidHost.Current.SdkInt;
		}
	}

	public static class Environment
	{
		// External storage is the host's data folder.
		public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(AndroidHost.Current.DataDir);

		public static Java.IO.File DataDirectory => new Java.IO.File(AndroidHost.Current.DataDir);

		public static string ExternalStorageState => "mounted";
	}

	public sealed class Looper : Java.Lang.Object
	{
		static readonly Looper main = new Looper();

		Looper()
		{
		}

		public static Looper MainLooper => main;

		public static Looper MyLooper()
		{
			return AndroidHost.Current.IsUiThread ? main : null;
		}
	}

	// Posts work onto the one UI thread that the host loop runs.
	public class Handler : Java.Lang.Object
	{
		public Handler()
		{
		}

		/// <summary>
		/// The looper is ignored in this stub, and work is always posted to the host's UI thread.
		/// An Android Handler runs it on the thread of the looper it was given.
		/// </summary>
		public Handler(Looper looper)
		{
		}

		public bool Post(Action action)
		{
			AndroidHost.Current.Post(action, 0);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			AndroidHost.Current.Post(action, delayMillis);
			return true;
		}

		public void RemoveCallbacks(Action action)
		{
			AndroidHost.Current.RemovePosted(action);
		}
	}
}
