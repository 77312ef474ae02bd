// Stands in for Android.Webkit: a WebView that loads nothing but remembers the pages it was asked to load (Url, History).
using System.Collections.Generic;
using Android.Content;

namespace Android.Webkit
{
	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
	}

	public interface IWebResourceRequest
	{
		Android.Net.Uri Url { get; }
	}

	public class WebViewClient : Java.Lang.Object
	{
		sealed class Request : IWebResourceRequest
		{
			public Android.Net.Uri Url { get; set; }
		}

		// A link followed in the page: true when the client handled it itself.
		public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
		{
			return ShouldOverrideUrlLoading(view, request.Url.ToString());
		}

		public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			return false;
		}

		internal static IWebResourceRequest RequestFor(string url)
		{
			return new Request { Url = Android.Net.Uri.Parse(url) };
		}
	}

	public class WebView : Android.Views.View
	{
		WebViewClient client;

		public WebView(Context context) : base(context)
		{
		}

		public WebSettings Settings { get; } = new WebSettings();

		// The pages loaded, oldest first; the last is the one shown.
		public List<string> History { get; } = new List<string>();

		public string Url
		{
			get { return History.Count > 0 ? History[History.Count - 1] : null; }
		}

		public void LoadUrl(string url)
		{
			History.Add(url);
		}

		public bool CanGoBack()
		{
			return History.Count > 1;
		}

		public void GoBack()
		{
			if (CanGoBack())
			{
				History.RemoveAt(History.Count - 1);
			}
		}

		public void SetWebViewClient(WebViewClient client)
		{
			this.client = client;
		}

		// Host/test hook: the user taps a link to url in the page; the client may take it, else the page is loaded.
		public void FollowLink(string url)
		{
			if (client == null || !client.ShouldOverrideUrlLoading(this, WebViewClient.RequestFor(url)))
			{
				LoadUrl(url);
			}
		}
	}
}
