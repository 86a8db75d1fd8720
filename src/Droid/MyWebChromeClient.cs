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
            // Confirm releases the page's blocked alert call before the native handling runs.
            result.Confirm();
            // The alert text must be a number within Int16 range; anything else throws here.
            int x = Convert.ToInt16(message);
            ((MainActivity)mContext).ProceedBackPressed(x);
            return true;
        }
    }
}
