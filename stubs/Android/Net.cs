// Stands in for Android.Net (Uri, as the app parses, passes on and reads it).
namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object
	{
		readonly string text;

		Uri(string text)
		{
			this.text = text;
		}

		public static Uri Parse(string uriString)
		{
			return new Uri(uriString);
		}

		public static Uri FromFile(Java.IO.File file)
		{
			return new Uri("file://" + file.AbsolutePath);
		}

		// The part before the first ':' (null for a relative reference).
		public string Scheme
		{
			get
			{
				int i = text.IndexOf(':');
				int s = text.IndexOf('/');
				return i > 0 && (s < 0 || i < s) ? text.Substring(0, i) : null;
			}
		}

		public override string ToString()
		{
			return text;
		}
	}
}
