/*
 * Exercises what the loaded page can ask of the app through the object registered as "CSharp" on
 * MainActivity._mainWebview, and how the activity answers back and stop. Open starts the activity
 * on a served site, waits for the first page and clears earlier toasts, so each test begins on
 * MainPage. Tests then load URLs, call interface methods directly or fire the chrome client's
 * alert. Results are read from the scripts the web view ran, Settings, ServerCall's credentials,
 * started activities, print jobs, toasts, or the stub server's ended sessions.
 */
using System.IO;
using System.Linq;
using Android.App;
using Android.Print;
using Android.Webkit;
using Android.Widget;
using DorteLor.Droid;
using ErpServerStub;
using Xamarin.Forms;
using Xunit;
using WebView = Android.Webkit.WebView;

namespace DorteLor.Tests
{
    /// <summary>The jobs the web page starts through the CSharp interface, and the activity's.</summary>
    public class WebPageJobTests
    {
        const string StartupSetting = "{\"DomainId\":\"jsmith\",\"erpPass\":\"secret\",\"company\":\"ACME\",\"SessionID\":\"S-17\"}";

        static WebView Page => MainActivity._mainWebview;
        /// <summary>
        /// The cast fails the test if the activity registered any other type under the name the
        /// page's scripts call.
        /// </summary>
        static MyJavaScriptInterface CSharp => (MyJavaScriptInterface)Page.JavascriptInterfaces["CSharp"];

        static MainActivity Open(ErpServer server)
        {
            var activity = Host.Start(server.Url);
            Host.PageLoaded();
            // Toasts from startup are dropped so later counts of Toast.Shown see only the test's
            // own.
            Toast.Shown.Clear();
            Assert.IsType<MainPage>(Host.TopModal);
            return activity;
        }

        [Fact]
        public void PageFinishedInjectsTheBridgeAndReadsTheCredentials()
        {
            using var server = Host.Serve("Test");
            Open(server);
            Assert.True(Page.Settings.JavaScriptEnabled && Page.Settings.DomStorageEnabled);
            Assert.EndsWith(" XamarinMobileERP_Android", Page.Settings.UserAgentString);

            // Credentials are read when a page finishes, so the storage entry must be set before
            // LoadUrl.
            Page.LocalStorage["StartupSetting"] = StartupSetting;
            Page.LoadUrl(server.Url + "/tcmportal/Test/Mobile/index.html#/home");

            Assert.Contains("javascript: function invokeCSharpAction(data){jsBridge.invokeAction(data);}", Page.Scripts);
            var credentials = ServerCall.clientEnvironmentInfo.Credentials;
            Assert.Equal(("jsmith", "secret", "ACME", "S-17"), (credentials.UserName, credentials.Password, credentials.Company, credentials.SessionID));
        }

        [Fact]
        public void WebPortalCookiesTakeTheCredentialsPlace()
        {
            using var server = Host.Serve("Live");
            Open(server);
            Page.LocalStorage["StartupSetting"] = StartupSetting;
            Page.LoadUrl(server.Url + "/tcmportal/Live/webportal/index.html#/home");
            Assert.Equal("S-17", ServerCall.clientEnvironmentInfo.Credentials.SessionID);

            // Once these cookies exist on the environment URL, AuthToken and SessionID come from
            // them instead of local storage, while UserName still comes from StartupSetting.
            // MainActivity.CookieString ends up holding the AuthToken value.
            CookieManager.Instance.SetCookie(Settings.Environment, "AuthToken=T-5");
            CookieManager.Instance.SetCookie(Settings.Environment, "SessionID=S-99");
            Page.LoadUrl(server.Url + "/tcmportal/Live/webportal/index.html#/home");

            var credentials = ServerCall.clientEnvironmentInfo.Credentials;
            Assert.Equal(("T-5", "S-99", "jsmith"), (credentials.AuthToken, credentials.SessionID, credentials.UserName));
            Assert.Equal("T-5", MainActivity.CookieString);
        }

        [Fact]
        public void PrintOpensThePageAndPrintsItOnce()
        {
            using var server = Host.Serve("Test");
            var activity = Open(server);
            string url = server.Url + "/tcmportal/Test/Mobile/index.html";

            // The print page arrives as a NavigationPage modal, and _mainWebview afterwards
            // reports the requested URL.
            CSharp.OpenPageForPrinting(url);

            var print = (PrintWebView)((NavigationPage)Host.TopModal).CurrentPage;
            Assert.Equal(url, Page.Url);
            Host.Tap(print, "Print");
            // One tap gives exactly one job, named eProduction, for the URL. The CustomWebView's
            // Print flag is then false, so the page is not printed again, and Close returns to
            // MainPage.
            Assert.Equal(new[] { ("eProduction", url) }, ((PrintManager)activity.GetSystemService("print")).Jobs);
            Assert.False(Host.Find<CustomWebView>(print).Print);
            Host.Tap(print, "Close");
            Assert.IsType<MainPage>(Host.TopModal);
        }

        [Fact]
        public void OnlineHelpOpensAndCloses()
        {
            using var server = Host.Serve("Test");
            Open(server);
            string url = server.Url + "/tcmportal/Test/Mobile/index.html#/help";

            CSharp.openOnlineHelp(url);

            var help = (HelpView)((NavigationPage)Host.TopModal).CurrentPage;
            Assert.Equal(url, Page.Url);
            Host.Tap(help, "Close");
            Assert.IsType<MainPage>(Host.TopModal);
        }

        [Fact]
        public void LocalCredentialsAreKeptForThePage()
        {
            using var server = Host.Serve("Test");
            Open(server);

            // The text is kept verbatim in Settings.Credentials. GetLocalCredentials hands it back
            // unquoted as the argument of SetLocalCredentials.
            CSharp.LocalCredentials("{user:'jsmith'}");
            CSharp.GetLocalCredentials();

            Assert.Equal("{user:'jsmith'}", Settings.Credentials);
            Assert.Equal("javascript: SetLocalCredentials({user:'jsmith'});", Page.Scripts.Last());
        }

        [Fact]
        public void DownloadAsksForStorageThenSavesAndOpensTheFile()
        {
            using var server = Host.Serve("Test");
            var activity = Open(server);
            string pdr = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "PDR");

            CSharp.Download("report.txt", "report.txt");
            Assert.StartsWith("You must first allow", Assert.Single(Toast.Shown));

            CSharp.Download("report.txt", "report.txt");
            Host.Until(() => activity.StartedActivities.Count == 1);
            var chooser = activity.StartedActivities[0];
            Assert.Equal(("Choose an Application:", "application/*"), (chooser.Title, chooser.Target.Type));
            Assert.Equal("file://" + Path.Combine(pdr, "report.txt"), chooser.Target.Data.ToString());
            Assert.Equal("Delivery note 1001\n", File.ReadAllText(Path.Combine(pdr, "report.txt")));

            // A target name that climbs out of PDR is refused with a toast, and nothing is written
            // beside PDR.
            CSharp.Download("report.txt", "../escaped.txt");
            Host.Until(() => Toast.Shown.Count == 2);
            Assert.Equal("Invalid file name.", Toast.Shown.Last());
            Assert.False(File.Exists(Path.Combine(pdr, "..", "escaped.txt")));

            // A file the server lacks gives a third toast, writes nothing and starts no second
            // activity.
            CSharp.Download("missing.txt", "missing.txt");
            Host.Until(() => Toast.Shown.Count == 3);
            Assert.False(File.Exists(Path.Combine(pdr, "missing.txt")));
            Assert.Single(activity.StartedActivities);
        }

        [Fact]
        public void BarcodeIsHandedToThePageEscaped()
        {
            using var server = Host.Serve("Test");
            Open(server);
            try
            {
                // Quotes and backslashes in the scanned text are backslash-escaped for the
                // single-quoted JavaScript string, while percent-encoded text passes through
                // unchanged.
                ZXing.Mobile.MobileBarcodeScanner.CameraText = @"it's a\b";
                CSharp.Barcode();
                Assert.Equal(@"javascript:SetBarcode('it\'s a\\b');", Page.Scripts.Last());
                ZXing.Mobile.MobileBarcodeScanner.CameraText = "O%27Neil";
                CSharp.Barcode();
                Assert.Equal("javascript:SetBarcode('O%27Neil');", Page.Scripts.Last());

                // With no scanned text, Barcode runs no script at all.
                ZXing.Mobile.MobileBarcodeScanner.CameraText = null;
                int scripts = Page.Scripts.Count;
                CSharp.Barcode();
                Assert.Equal(scripts, Page.Scripts.Count);
            }
            finally
            {
                // CameraText is static, so it is reset even when an assertion fails, and later
                // tests do not scan leftover text.
                ZXing.Mobile.MobileBarcodeScanner.CameraText = null;
            }
        }

        /// <summary>
        /// expected is "list" when back closes MainPage, "finish" when the activity finishes, or
        /// else the script back must run. On Live a login page returns to the list and other pages
        /// call BackPressedFromNative. On Test a page other than index.html returns to the list,
        /// applications finishes, and eproduction calls BackPressed.
        /// </summary>
        [Theory]
        [InlineData("Live", "/tcmportal/Live/webportal/index.html#/login", "list")]
        [InlineData("Live", "/tcmportal/Live/webportal/index.html#/orders", "javascript:BackPressedFromNative();")]
        [InlineData("Test", "/tcmportal/Test/Mobile/gone.html", "list")]
        [InlineData("Test", "/tcmportal/Test/Mobile/index.html#/applications", "finish")]
        [InlineData("Test", "/tcmportal/Test/Mobile/index.html#/eproduction", "javascript:BackPressed();")]
        public void BackButtonFollowsThePage(string environment, string page, string expected)
        {
            using var server = Host.Serve(environment);
            var activity = Open(server);
            Page.LoadUrl(server.Url + page);

            activity.OnBackPressed();

            if (expected == "list") Assert.Null(Host.TopModal);
            else if (expected == "finish") Assert.True(activity.IsFinishing);
            else Assert.Equal(expected, Page.Scripts.Last());
        }

        [Fact]
        public void BackButtonElsewhereAsksBeforeQuitting()
        {
            using var server = Host.Serve("Test");
            var activity = Open(server);

            activity.OnBackPressed();

            // On other Mobile pages back asks the page through a JavaScript alert. The chrome
            // client answers "Saved" by returning false with no dialog, and "-1" by handling the
            // alert and showing a quit dialog whose Yes finishes the activity.
            Assert.Equal("javascript:alert(LordaTra.GALBETRO.App.GoBackFromNativeApp())", Page.Scripts.Last());
            Assert.False(Page.WebChromeClient.OnJsAlert(Page, Page.Url, "Saved", new JsResult()));
            Assert.Empty(AlertDialog.Shown);
            Assert.True(Page.WebChromeClient.OnJsAlert(Page, Page.Url, "-1", new JsResult()));
            AlertDialog.Shown.TryDequeue(out var dialog);
            Assert.Equal("Are you sure you want to quit?", dialog.Message);
            Assert.False(activity.IsFinishing);
            dialog.Click("Yes");
            Assert.True(activity.IsFinishing);
        }

        [Theory]
        [InlineData("Live", "POST")]
        [InlineData("Test", "GET")]
        public void LeavingTheAppEndsTheSession(string environment, string method)
        {
            using var server = Host.Serve(environment);
            var activity = Open(server);
            Page.LocalStorage["StartupSetting"] = StartupSetting;
            Page.LoadUrl(Page.Url + "#/home");

            // Stopping runs alertSessionTimeout in the page and ends session S-17 from the local
            // storage JSON on the server, by POST on Live and GET on Test. The stub records it
            // asynchronously, so the test waits with Until.
            activity.Stop();

            Assert.Equal("javascript:alertSessionTimeout();", Page.Scripts.Last());
            Host.Until(() => server.EndedSessions.Count == 1);
            Assert.Equal(new Kick("S-17", "Android", method), server.EndedSessions.Single());
        }
    }
}
