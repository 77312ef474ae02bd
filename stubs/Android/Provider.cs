// Stands in for Android.Provider.Settings.Secure: ANDROID_ID comes from the host's settings.
using Android.App;
using Android.Content;

namespace Android.Provider
{
	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";

			// The host keeps no other secure settings.
			public static string GetString(ContentResolver resolver, string name)
			{
				return name == AndroidId ? AndroidHost.Current.AndroidId : null;
			}
		}
	}
}
