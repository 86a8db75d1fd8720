using System;
using Android.Content;
using Android.Webkit;

namespace DorteLor.Droid
{
    internal sealed class MyWebChromeClient : WebChromeClient
    {
        Context mContext;

        public MyWebChromeClient(Context mContext)
        {
            this.mContext = mContext;
        }

        public override bool OnJsAlert(WebView view, string url, string message, JsResult result)
        {
            // Only a number within Int16 range carries the page's back press answer; any other
            // alert gets the web view's own dialog.
            if (!short.TryParse(message, out short answer)) return base.OnJsAlert(view, url, message, result);
            // Confirm releases the page's blocked alert call before the native handling runs.
            result.Confirm();
            ((MainActivity)mContext).ProceedBackPressed(answer);
            return true;
        }
    }
}
