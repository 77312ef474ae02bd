// Stands in for Android.Media (audio effects, notification sound): nothing sounds; each call is remembered in AudioManager.Played and noted in the host's output.
using System.Collections.Generic;

namespace Android.Media
{
	public enum SoundEffect
	{
		KeyClick = 0,
		KeypressDelete = 7,
	}

	public enum RingtoneType
	{
		Notification = 2,
	}

	public class AudioManager : Java.Lang.Object
	{
		// Every sound "played", oldest first ("effect KeyClick", "play content://..."): a test reads it to see a bell rang.
		public static readonly List<string> Played = new List<string>();

		internal static void Record(string what)
		{
			lock (Played)
			{
				Played.Add(what);
			}
			Android.App.AndroidHost.Current.Note("sound: " + what);
		}

		internal AudioManager()
		{
		}

		public void PlaySoundEffect(SoundEffect effectType, float volume)
		{
			Record("effect " + effectType);
		}
	}

	public static class RingtoneManager
	{
		public static Android.Net.Uri GetDefaultUri(RingtoneType type)
		{
			return Android.Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
		}
	}

	public class MediaPlayer : Java.Lang.Object
	{
		readonly Android.Net.Uri uri;

		MediaPlayer(Android.Net.Uri uri)
		{
			this.uri = uri;
		}

		public static MediaPlayer Create(Android.Content.Context context, Android.Net.Uri uri)
		{
			return uri == null ? null : new MediaPlayer(uri);
		}

		public void Start()
		{
			AudioManager.Record("play " + uri);
		}
	}
}
