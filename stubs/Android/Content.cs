// Stands in for Android.Content (Context, Intent, clipboard, dialog events) and Android.Content.PM / Res, served by the host (AndroidHost).
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.OS;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string ClipboardService = "clipboard";
		public const string AudioService = "audio";
		public const string VibratorService = "vibrator";
		public const string InputMethodService = "input_method";
		public const string WindowService = "window";

		protected Context()
		{
		}

		protected Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public virtual Context ApplicationContext => AndroidHost.Current.Application;

		public virtual string PackageName => AndroidHost.Current.PackageName;

		public virtual Android.Content.PM.PackageManager PackageManager => new Android.Content.PM.PackageManager();

		public virtual Android.Content.PM.ApplicationInfo ApplicationInfo => new Android.Content.PM.ApplicationInfo();

		public virtual Android.Content.Res.AssetManager Assets => new Android.Content.Res.AssetManager(AndroidHost.Current.AssetsDir);

		public virtual ContentResolver ContentResolver => new ContentResolver();

		public virtual Java.IO.File FilesDir => new Java.IO.File(AndroidHost.Current.FilesDir);

		public virtual Android.Content.Res.Resources Resources => new Android.Content.Res.Resources();

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			return AndroidHost.Current.GetSystemService(name);
		}

		public virtual void StartActivity(Intent intent)
		{
			AndroidHost.Current.StartActivity(this as Activity, intent, -1);
		}

		public virtual void StartActivity(Type type)
		{
			StartActivity(new Intent(this, type));
		}
	}

	public class ContextWrapper : Context
	{
		public ContextWrapper()
		{
		}

		protected ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
	}

	[Flags]
	public enum ActivityFlags
	{
		NewTask = 0x10000000,
		ClearTop = 0x04000000,
		SingleTop = 0x20000000,
		NoHistory = 0x40000000,
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		Bundle extras;

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent(Context packageContext, Type type)
		{
			// The context is ignored and only the Activity type is kept, where Android builds the
			// component from the context's package and the class name.
			Component = type;
		}

		// The Activity type this Intent starts (null for an action meant for another app).
		public Type Component { get; set; }

		public string Action { get; set; }

		public Android.Net.Uri Data { get; set; }

		public string Type { get; private set; }

		public ActivityFlags Flags { get; set; }

		public Bundle Extras => extras;

		Bundle Put()
		{
			return extras ?? (extras = new Bundle());
		}

		public Intent PutExtra(string name, string value)
		{
			Put().PutObject(name, value);
			return this;
		}

		public Intent PutExtra(string name, string[] value)
		{
			Put().PutObject(name, value);
			return this;
		}

		public Intent PutExtra(string name, int value)
		{
			Put().PutObject(name, value);
			return this;
		}

		public Intent PutExtra(string name, long value)
		{
			Put().PutObject(name, value);
			return this;
		}

		public Intent PutExtra(string name, bool value)
		{
			Put().PutObject(name, value);
			return this;
		}

		public Intent PutExtra(string name, Java.Lang.Object value)
		{
			Put().PutObject(name, value);
			return this;
		}

		public Intent PutExtras(Bundle value)
		{
			Put().PutAll(value);
			return this;
		}

		public string GetStringExtra(string name)
		{
			return extras?.GetString(name);
		}

		public string[] GetStringArrayExtra(string name)
		{
			return extras?.GetObject(name) as string[];
		}

		public int GetIntExtra(string name, int defaultValue)
		{
			return extras == null ? defaultValue : extras.GetInt(name, defaultValue);
		}

		public long GetLongExtra(string name, long defaultValue)
		{
			return extras == null ? defaultValue : extras.GetLong(name, defaultValue);
		}

		public bool GetBooleanExtra(string name, bool defaultValue)
		{
			return extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
		}

		public bool HasExtra(string name)
		{
			return extras != null && extras.ContainsKey(name);
		}

		public Intent SetData(Android.Net.Uri data)
		{
			Data = data;
			return this;
		}

		public Intent SetType(string type)
		{
			Type = type;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent SetFlags(ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}

		public static Intent CreateChooser(Intent target, string title)
		{
			Intent chooser = new Intent(ActionChooser);
			chooser.PutExtra(ExtraIntent, target);
			chooser.PutExtra(ExtraTitle, title);
			return chooser;
		}

		public override string ToString()
		{
			// Only one of cmp= and act= is printed and the extras are written out in full, unlike
			// Android, which lists both and shows extras only as (has extras).
			string s = "Intent { " + (Component != null ? "cmp=" + Component.FullName : "act=" + Action);
			if (Data != null)
			{
				s += " dat=" + Data;
			}
			if (Type != null)
			{
				s += " typ=" + Type;
			}
			if (extras != null)
			{
				s += " " + extras;
			}
			return s + " }";
		}
	}

	public interface IDialogInterface : Android.Runtime.IJavaObject
	{
		void Cancel();
		void Dismiss();
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; }
	}

	public class DialogMultiChoiceClickEventArgs : EventArgs
	{
		public DialogMultiChoiceClickEventArgs(int which, bool isChecked)
		{
			Which = which;
			IsChecked = isChecked;
		}

		public int Which { get; }

		public bool IsChecked { get; }
	}

	public enum DialogButtonType
	{
		Positive = -1,
		Negative = -2,
		Neutral = -3,
	}

	// The clipboard: kept in memory by the host.
	public class ClipboardManager : Java.Lang.Object
	{
		public string Text
		{
			get { return AndroidHost.Current.Clipboard; }
			set { AndroidHost.Current.Clipboard = value; }
		}

		public bool HasText => !string.IsNullOrEmpty(AndroidHost.Current.Clipboard);
	}

	public class ContentResolver : Java.Lang.Object
	{
		// Opens a file: or content: Uri by its path; the host has no other providers.
		public Stream OpenInputStream(Android.Net.Uri uri)
		{
			string s = uri.ToString();
			int i = s.IndexOf(':');
			string path = i >= 0 ? s.Substring(i + 1) : s;
			while (path.StartsWith("//"))
			{
				path = path.Substring(1);
			}
			return System.IO.File.OpenRead(Uri.UnescapeDataString(path));
		}
	}

	public class ActivityNotFoundException : Exception
	{
		/// <summary>
		/// This derives from System.Exception here, while the Xamarin class derives from
		/// Java.Lang.RuntimeException, so a catch of Java.Lang.Exception does not catch this one.
		/// </summary>
		public ActivityNotFoundException(string message) : base(message)
		{
		}
	}
}

namespace Android.Content.PM
{
	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public string VersionName { get; set; }
		public int VersionCode { get; set; }
	}

	[Flags]
	public enum PackageInfoFlags
	{
		Activities = 1,
	}

	public class PackageManager : Java.Lang.Object
	{
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			AndroidHost h = AndroidHost.Current;
			// Only the host's own package is known here, so every other name throws
			// NameNotFoundException, even one that Android would find installed.
			if (packageName != h.PackageName)
			{
				throw new NameNotFoundException(packageName);
			}
			return new PackageInfo { PackageName = h.PackageName, VersionName = h.VersionName, VersionCode = h.VersionCode };
		}

		public class NameNotFoundException : Exception
		{
			public NameNotFoundException(string name) : base(name)
			{
			}
		}
	}

	public class ApplicationInfo : Java.Lang.Object
	{
		public string PackageName => AndroidHost.Current.PackageName;

		public string LoadLabel(PackageManager pm)
		{
			// The PackageManager argument is ignored and the label always comes from the host.
			return AndroidHost.Current.Label;
		}
	}
}

namespace Android.Content.Res
{
	// The app's Assets/ folder, found next to the app assembly.
	public class AssetManager : Java.Lang.Object
	{
		readonly string root;

		internal AssetManager(string root)
		{
			this.root = root;
		}

		string Full(string path)
		{
			// A leading '/' and doubled '//' (paths joined by the app) are taken as one.
			return Path.Combine(root, string.Join(Path.DirectorySeparatorChar, (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries)));
		}

		public Stream Open(string fileName)
		{
			string f = Full(fileName);
			if (!System.IO.File.Exists(f))
			{
				throw new Java.IO.FileNotFoundException(fileName);
			}
			return System.IO.File.OpenRead(f);
		}

		public string[] List(string path)
		{
			string d = Full(path);
			if (!Directory.Exists(d))
			{
				return new string[0];
			}
			List<string> names = new List<string>();
			foreach (string e in Directory.GetFileSystemEntries(d))
			{
				names.Add(Path.GetFileName(e));
			}
			names.Sort(StringComparer.Ordinal);
			return names.ToArray();
		}
	}

	public class Configuration : Java.Lang.Object
	{
		// The host's keyboard is a hardware one, always there.
		public HardKeyboardHidden HardKeyboardHidden => HardKeyboardHidden.No;

		public Orientation Orientation => AndroidHost.Current.ScreenWidth > AndroidHost.Current.ScreenHeight ? Orientation.Landscape : Orientation.Portrait;
	}

	public enum HardKeyboardHidden
	{
		Undefined = 0,
		No = 1,
		Yes = 2,
	}

	public enum Orientation
	{
		Undefined = 0,
		Portrait = 1,
		Landscape = 2,
	}
}
