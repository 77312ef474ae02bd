// Stands in for Google Mobile Ads (Android.Gms.Ads): the app only imports the namespace; no ad is ever loaded or shown.
namespace Android.Gms.Ads
{
	public class InterstitialAd : Java.Lang.Object
	{
		public InterstitialAd(Android.Content.Context context)
		{
		}
	}
}
