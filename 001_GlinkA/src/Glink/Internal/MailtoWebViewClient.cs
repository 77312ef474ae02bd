/*
 * Catches mailto: links clicked inside a WebView and opens the device's email apps through a
 * chooser, so the WebView does not navigate to them. Both ShouldOverrideUrlLoading overloads make
 * the same case-insensitive prefix test. They strip the scheme and pass the rest to sendEMail,
 * which uses the Activity given to the constructor.
 */
using Android.App;
using Android.Content;
using Android.Webkit;

namespace Glink.Internal
{
    internal class MailtoWebViewClient : WebViewClient
    {
        Activity mActivity;
        const string mailtoUri = @"mailto:";

        public MailtoWebViewClient(Activity activity)
        {
            mActivity = activity;
        }
        /// API 24 and above 
        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            var url = request.Url.ToString();
            if (url.ToLower().StartsWith(mailtoUri))
            {
                sendEMail(url.Substring(mailtoUri.Length));
                // True tells the WebView the link was handled; returning false lets it load as
                // normal.
                return true;
            }
            return false;
        }
        /// API level below 24
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            if(url.ToLower().StartsWith(mailtoUri))
            {
                sendEMail(url.Substring(mailtoUri.Length));
                return true;
            }
            return false;
        }
        private void sendEMail(string recipient)
        {
            string[] email             = new [] {recipient};
            Intent   intent            = new Intent(Intent.ActionSend);
            Intent   emailIntentChoice = intent.PutExtra(Intent.ExtraEmail, email);
            Intent   subjectLine       = intent.PutExtra(Intent.ExtraSubject, "Feedback on GLINK");
            Intent   emailType         = intent.SetType("application/email");

            // The subject is fixed, and the chooser lets the user pick which email app sends it.
            mActivity.StartActivity(Intent.CreateChooser(intent, "Send email"));
        }
    }
}
