/*
 * Hosts the app's web content in an Android WebView and connects it to native code. The renderer
 * builds and configures the native view and exposes a CSharp object whose methods pages call for
 * scanning, printing, help, downloads and saved credentials. It also prints on demand when the
 * element's Print flag turns true. After each page load, a WebView client injects a JavaScript
 * helper and reads the StartupSetting entry from local storage. A result callback parses that text
 * into credentials and stores them, with fixed defaults, in ServerCall.clientEnvironmentInfo and
 * MainActivity.CookieString.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Android.Webkit;
using Java.Interop;
using DorteLor.Droid;
using WebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(DorteLor.CustomWebView), typeof(DorteLor.WebviewRendererDroid))]

namespace DorteLor
{
    public class WebviewRendererDroid : WebViewRenderer
    {
        /// <summary>
        /// Injected after every page load so page scripts can call invokeCSharpAction, which
        /// forwards to a jsBridge object.
        /// </summary>
        const string JavascriptFunction = "function invokeCSharpAction(data){jsBridge.invokeAction(data);}";

        /// <summary>
        /// Static, so it holds the last native view any instance of this renderer created.
        /// </summary>
        public static WebView webview;

        Context _context;
        public WebviewRendererDroid(Context context) : base(context)
        {
            _context = context;
        }
        /// <summary>
        /// Printing is driven by a property: setting Print to true on the element opens the system
        /// print dialog for the current page. The flag is then reset to false so a later true
        /// assignment raises a change again.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            bool print = (sender as CustomWebView).Print;
            if (e.PropertyName == "Print")
            {
                if (print)
                {
                    try
                    {
                        Android.Print.PrintManager mgr = (Android.Print.PrintManager)_context.GetSystemService("print");
                        // The adapter prints what the native view is showing; the job name is what
                        // the print dialog displays.
                        mgr.Print("eProduction", Control.CreatePrintDocumentAdapter(), null);

                    }
                    catch (Exception)
                    {
                        // Any exception from the print service is reported with a long toast
                        // instead of ending the app.
                        string message = "Printing not available on your device. Please update to Android 4.4. or newer.";
                        Android.Widget.Toast.MakeText(_context, message, Android.Widget.ToastLength.Long).Show();
                    }

                    (sender as CustomWebView).Print = false;
                }
            }
        }

        /// <summary>
        /// Creates the native view only when no control exists yet. On each element swap it removes
        /// the bridge from the old element, then wires bridge, client and settings for the new one.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                webview = new WebView(_context);
                webview.Settings.JavaScriptEnabled = true;
                webview.Settings.DomStorageEnabled = true;
                webview.Settings.CacheMode = CacheModes.Default;
                SetNativeControl(webview);
            }

            if (e.OldElement != null)
            {
                // Removing the CSharp interface keeps pages from reaching a bridge bound to the
                // detached element.
                Control.RemoveJavascriptInterface("CSharp");
            }
            if (e.NewElement != null)
            {
                // Pages reach the exported methods of MyJavaScriptInterface through a global
                // object named CSharp, for example CSharp.openPageForPrinting(text).
                Control.AddJavascriptInterface(new MyJavaScriptInterface(_context, Control), "CSharp");

                Control.Settings.JavaScriptEnabled = true;
                // The helper is wrapped as a javascript: URL so the client can also run it by
                // loading it as a URL on older Android versions.
                Control.SetWebViewClient(new JavascriptWebViewClient(string.Format("javascript: {0}", JavascriptFunction)));


                Control.Settings.DomStorageEnabled = true;

                // The zoom settings apply only if the view already points at the print version
                // page when the element is attached.
                if (Control.Url != null && Control.Url.Contains("PrintVersion.html"))
                {
                    Control.Settings.UseWideViewPort = true;
                    Control.Settings.LoadWithOverviewMode = true;
                    Control.Settings.BuiltInZoomControls = true;
                    Control.Settings.DisplayZoomControls = false;
                }

                // Appends a marker to the existing user agent text, so requests from this view
                // carry it in their User-Agent header.
                Control.Settings.UserAgentString += " XamarinMobileERP_Android";


                Control.Settings.CacheMode = CacheModes.Default;
                // Shares the current native view with the main activity through a static field.
                DorteLor.Droid.MainActivity._mainWebview = Control;
                Control.Settings.DatabaseEnabled = true;
                // Pages loaded from file URLs may not read other files or other origins.
                Control.Settings.AllowUniversalAccessFromFileURLs = false;
                Control.Settings.AllowFileAccessFromFileURLs = false;
                SetNativeControl(Control);
            }

        }
    }

    /// <summary>
    /// Methods marked with JavascriptInterface and Export run when page script calls them on the
    /// CSharp object; Export gives the name script uses. Android calls them on a background thread,
    /// not the UI thread.
    /// </summary>
    public class MyJavaScriptInterface : Java.Lang.Object
    {
        Context _context;
        WebView _webView;

        public MyJavaScriptInterface(Context context, WebView webView)
        {
            _context = context;
            _webView = webView;
        }

        /// <summary>
        /// Scanning is handed to the main activity together with this view; the context must be
        /// that activity or the cast throws.
        /// </summary>
        [Export]
        [JavascriptInterface]
        public void Barcode()
        {
            ((MainActivity)_context).DoScan(_context, _webView);
        }

        [Export("openPageForPrinting")]
        [JavascriptInterface]
        public void OpenPageForPrinting(string data)
        {
            // The App handler for this message pushes a modal print page built from this text.
            MessagingCenter.Send<App, string>(Xamarin.Forms.Application.Current as App, "OpenPageForPrinting", data);
        }
        [Export("LocalCredentials")]
        [JavascriptInterface]
        public void LocalCredentials(string data)
        {
            // Stores the text as given in persistent settings; GetLocalCredentials later writes it
            // back into the page unchanged.
            Settings.Credentials = data;
        }

        /// <summary>
        /// The saved text is inserted into a script call as is, so it must be a valid JavaScript
        /// expression; with nothing saved the call becomes SetLocalCredentials(). The call is
        /// posted to the main looper because web view methods must run on the UI thread.
        /// </summary>
        [Export("GetLocalCredentials")]
        [JavascriptInterface]
        public void GetLocalCredentials()
        {
            string localCredentials = Settings.Credentials;
            var handler = new Android.OS.Handler(Android.OS.Looper.MainLooper);
            handler.Post(() =>
            {
                _webView.EvaluateJavascript("javascript: SetLocalCredentials(" + localCredentials + ");", null);
            });
        }

        [Export("Download")]
        [JavascriptInterface]
        public void Download(string file, string filename)
        {
            ((MainActivity)_context).Download(file, filename);
        }

        /// <summary>
        /// The App handler for this message pushes a modal help page built from this text.
        /// </summary>
        [Export("openOnlineHelp")]
        [JavascriptInterface]
        public void openOnlineHelp(string data)
        {
            MessagingCenter.Send<App, string>(Xamarin.Forms.Application.Current as App, "openOnlineHelp", data);
        }

        /// <summary>
        /// Does the same as GetLocalCredentials, but without the script attributes, so page script
        /// cannot call it.
        /// </summary>
        public void OnBackPressed()
        {
            string localCredentials = Settings.Credentials;
            var handler = new Android.OS.Handler(Android.OS.Looper.MainLooper);
            handler.Post(() =>
            {
                _webView.EvaluateJavascript("javascript: SetLocalCredentials(" + localCredentials + ");", null);
            });
        }
    }

    public class JavascriptWebViewClient : WebViewClient
    {
        string _javascript;

        public JavascriptWebViewClient(string javascript)
        {
            _javascript = javascript;
        }

        /// <summary>
        /// Runs after each page load: first defines the bridge helper, then asks for the
        /// StartupSetting local storage entry, whose text goes to LocalStorageResult.
        /// </summary>
        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);

            // EvaluateJavascript exists from KitKat on; older versions run the javascript: URL
            // through LoadUrl instead.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat)
            {
                view.EvaluateJavascript(_javascript, null);
            }
            else
            {
                view.LoadUrl(_javascript);
            }

            view.EvaluateJavascript("localStorage.getItem('StartupSetting')", new LocalStorageResult());
        }
    }

    /// <summary>
    /// Parses the StartupSetting text without a JSON parser: it splits on commas, finds each piece
    /// by key name, and takes the text after a colon.
    /// </summary>
    public class LocalStorageResult : Java.Lang.Object, IValueCallback
    {
        public void OnReceiveValue(Java.Lang.Object value)
        {
            Credentials credentials = new Credentials();

            // A result equal to the text null means the entry is missing, and nothing is changed.
            if (!value.Equals("null"))
            {
                string[] pairs = value.ToString().Split(",");
                foreach (string st in pairs)
                {
                    if (st.Contains("DomainId"))
                    {
                        string[] stArray = st.Split(":");

                        // Example: the piece \"DomainId\":\"u1\" splits into \"DomainId\" and
                        // \"u1\"; removing backslashes leaves "u1", and Substring(1, Length - 2)
                        // drops the first and last characters to give u1.
                        string username = stArray[1].Replace(@"\", "");
                        username = username.Substring(1, username.Length - 2);
                        credentials.UserName = username;
                    }
                    if (st.Contains("erpPass"))
                    {
                        string[] stArray = st.Split(":");

                        string password = stArray[1].Replace(@"\", "");
                        password = password.Substring(1, password.Length - 2);
                        credentials.Password = password;
                    }

                    if (st.Contains("company"))
                    {
                        string[] stArray = st.Split(":");
                        string company = string.Empty;
                        // With exactly two parts the value is the second; with more, such as
                        // a:"company":"X", the third part "X" is used, which trims to X.
                        if (stArray.Length == 2)
                        {
                            company = stArray[1].Replace(@"\", "");
                        }
                        else
                        {
                            company = stArray[2].Replace(@"\", "");
                        }
                        company = company.Substring(1, company.Length - 2);
                        credentials.Company = company;
                    }

                    if (st.Contains("AuthToken"))
                    {
                        string[] stArray = st.Split(":");

                        string authToken = stArray[1].Replace(@"\", "");
                        authToken = authToken.Substring(1, authToken.Length - 4);
                        credentials.AuthToken = null;
                    }
                    if (st.Contains("SessionID"))
                    {
                        string[] stArray = st.Split(":");

                        string sessionID = stArray[1].Replace(@"\", "");
                        sessionID = sessionID.Substring(1, sessionID.Length - 4);
                        credentials.SessionID = sessionID;
                    }
                    if (st.Contains("DomainLoginName"))
                    {
                        string[] stArray = st.Split(":");

                        string domainLoginName = stArray[1].Replace(@"\", "");
                        domainLoginName = domainLoginName.Substring(1, domainLoginName.Length - 2);
                        credentials.LoginName = null;
                    }

                }
                // In web portal mode the cookies for the saved environment URL override token and
                // session: for "a=1; b=2", AuthToken becomes 1 and SessionID becomes 2.
                if (Settings.UseWebPortal == "true")
                {
                    if(!string.IsNullOrEmpty(CookieManager.Instance.GetCookie(Settings.Environment)))
                    {
                        string[] cookies = CookieManager.Instance.GetCookie(Settings.Environment).Split(";");

                        credentials.AuthToken = cookies[0].Split("=")[1];
                        if (cookies.Length > 1)
                        {
                            credentials.SessionID = cookies[1].Split("=")[1];
                        }
                    }
                }
                // Apart from the credentials and today's date, the environment info gets the same
                // fixed values each time.
                ClientEnvironmentInfo clientEnvironmentInfo = new ClientEnvironmentInfo();
                clientEnvironmentInfo.Credentials = credentials;
                clientEnvironmentInfo.RuntimeLayerCode = null;
                clientEnvironmentInfo.RuntimeTypeCode = null;
                clientEnvironmentInfo.DeviceId = null;
                clientEnvironmentInfo.ClientToday = DateTime.Today;
                clientEnvironmentInfo.Culture = "en-US";
                clientEnvironmentInfo.Query = new SqlQuery() { sqlQuery = "" };
                // These are static fields, so the latest parse replaces any earlier result.
                ServerCall.clientEnvironmentInfo = clientEnvironmentInfo;
                MainActivity.CookieString = credentials.AuthToken;

            }

        }
    }
    /// <summary>
    /// Parses the same text the same way as LocalStorageResult, but skips the web portal cookie
    /// step and sets LoginName to a fixed value.
    /// </summary>
    public class CookieResult : Java.Lang.Object, IValueCallback
    {
        public void OnReceiveValue(Java.Lang.Object value)
        {
            Credentials credentials = new Credentials();

            if (!value.Equals("null"))
            {
                string[] pairs = value.ToString().Split(",");
                foreach (string st in pairs)
                {
                    if (st.Contains("DomainId"))
                    {
                        string[] stArray = st.Split(":");

                        string username = stArray[1].Replace(@"\", "");
                        username = username.Substring(1, username.Length - 2);
                        credentials.UserName = username;
                    }
                    if (st.Contains("erpPass"))
                    {
                        string[] stArray = st.Split(":");

                        string password = stArray[1].Replace(@"\", "");
                        password = password.Substring(1, password.Length - 2);
                        credentials.Password = password;
                    }

                    if (st.Contains("company"))
                    {
                        string[] stArray = st.Split(":");
                        string company = string.Empty;
                        if (stArray.Length == 2)
                        {
                            company = stArray[1].Replace(@"\", "");
                        }
                        else
                        {
                            company = stArray[2].Replace(@"\", "");
                        }
                        company = company.Substring(1, company.Length - 2);
                        credentials.Company = company;
                    }

                    if (st.Contains("AuthToken"))
                    {
                        string[] stArray = st.Split(":");

                        string authToken = stArray[1].Replace(@"\", "");
                        authToken = authToken.Substring(1, authToken.Length - 4);
                        credentials.AuthToken = null;
                    }
                    if (st.Contains("SessionID"))
                    {
                        string[] stArray = st.Split(":");

                        string sessionID = stArray[1].Replace(@"\", "");
                        sessionID = sessionID.Substring(1, sessionID.Length - 4);
                        credentials.SessionID = sessionID;
                    }
                    if (st.Contains("DomainLoginName"))
                    {
                        string[] stArray = st.Split(":");

                        string domainLoginName = stArray[1].Replace(@"\", "");
                        domainLoginName = domainLoginName.Substring(1, domainLoginName.Length - 2);
                        credentials.LoginName = @"exampledomain\jsmith";
                    }

                }

                ClientEnvironmentInfo clientEnvironmentInfo = new ClientEnvironmentInfo();
                clientEnvironmentInfo.Credentials = credentials;
                clientEnvironmentInfo.RuntimeLayerCode = null;
                clientEnvironmentInfo.RuntimeTypeCode = null;
                clientEnvironmentInfo.DeviceId = null;
                clientEnvironmentInfo.ClientToday = DateTime.Today;
                clientEnvironmentInfo.Culture = "en-US";
                clientEnvironmentInfo.Query = new SqlQuery() { sqlQuery = "" };
                ServerCall.clientEnvironmentInfo = clientEnvironmentInfo;
                MainActivity.CookieString = credentials.AuthToken;

            }
        }
    }

    /// <summary>
    /// Holder for the parsed sign-in values; a property stays null when its key is absent.
    /// </summary>
    public class Credentials
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Company { get; set; }
        public string SessionID { get; set; }
        public string LoginName { get; set; }
        public string AuthToken { get; set; }
    }

    public class SqlQuery
    {
        public string sqlQuery { get; set; }
    }

    /// <summary>
    /// Built after each parse and kept in ServerCall.clientEnvironmentInfo.
    /// </summary>
    public class ClientEnvironmentInfo
    {
        public Credentials Credentials { get; set; }
        public string RuntimeLayerCode { get; set; }
        public string RuntimeTypeCode { get; set; }
        public string DeviceId { get; set; }
        public DateTime ClientToday { get; set; }
        public string Culture { get; set; }
        public SqlQuery Query { get; set; }
    }
}
