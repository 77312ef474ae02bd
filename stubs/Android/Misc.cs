// Stands in for the small Android namespaces the app names: Android.Text, Android.Util, Android.Resource, Java.Lang exceptions.
using System;

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		Null = 0,
		ClassText = 1,
		ClassNumber = 2,
		ClassPhone = 3,
		TextVariationUri = 16,
		TextVariationEmailAddress = 32,
		TextVariationPassword = 128,
		TextVariationVisiblePassword = 144,
		TextFlagCapCharacters = 4096,
		TextFlagAutoCorrect = 32768,
		TextFlagMultiLine = 131072,
		TextFlagNoSuggestions = 524288,
		NumberFlagSigned = 4096,
		NumberFlagDecimal = 8192,
	}

	public class TextPaint : Android.Graphics.Paint
	{
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(string text, int start, int before, int after)
		{
			Text = text;
			Start = start;
			BeforeCount = before;
			AfterCount = after;
		}

		public string Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(string editable)
		{
			Editable = editable;
		}

		public string Editable { get; }
	}
}

namespace Android.Text.Style
{
	public class UnderlineSpan : Java.Lang.Object
	{
	}
}

namespace Android.Util
{
	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2,
		Pt = 3,
		In = 4,
		Mm = 5,
	}

	// The attributes of a layout element (name without namespace prefix -> value).
	public interface IAttributeSet : Android.Runtime.IJavaObject
	{
		int AttributeCount { get; }
		string GetAttributeName(int index);
		string GetAttributeValue(int index);
		string GetAttributeValue(string namespaceUri, string name);
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
		/// <summary>
		/// A new instance starts at density 3 and 480 dpi in this stub. On Android, a newly built
		/// DisplayMetrics holds zeros in every field until something fills it.
		/// </summary>
		public float Density { get; set; } = 3f;
		public float ScaledDensity { get; set; } = 3f;
		public int DensityDpi { get; set; } = 480;
	}
}

namespace Android
{
	public static class Resource
	{
		public static class Id
		{
			public const int Home = 16908332;
			public const int Content = 16908290;
		}
	}
}

namespace Java.Lang
{
	/// <summary>
	/// This stub derives from InvalidOperationException, so a catch of Java.Lang.RuntimeException
	/// misses it. On Android, IllegalStateException is a RuntimeException.
	/// </summary>
	public class IllegalStateException : InvalidOperationException
	{
		public IllegalStateException(string message) : base(message)
		{
		}
	}

	public class RuntimeException : System.Exception
	{
		public RuntimeException(string message) : base(message)
		{
		}
	}
}

// Namespaces the app names in using directives without using a type of them: one type each, so that they exist.
namespace Android.Hardware
{
	public class Camera : Java.Lang.Object
	{
	}
}

namespace Android.Text.Method
{
	public class PasswordTransformationMethod : Java.Lang.Object
	{
	}
}

namespace Android.Views.Animations
{
	public class Animation : Java.Lang.Object
	{
	}
}

namespace Android.Preferences
{
	public class PreferenceManager : Java.Lang.Object
	{
	}
}

namespace Android.App.Job
{
	public class JobScheduler : Java.Lang.Object
	{
	}
}

namespace Java.Net
{
	public class URL : Java.Lang.Object
	{
	}
}

namespace Java.Util.Regex
{
	public class Pattern : Java.Lang.Object
	{
	}
}
