using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Android.Views;
using System;
using Plugin.Connectivity;
using System.IO;
using Xamarin.Forms;
using Java.IO;
using System.Net;
using System.Collections.Specialized;

namespace DorteLor.Droid
{
    /// <summary>
    /// LaunchMode SingleInstance keeps one activity, so the static _mainWebview and CookieString
    /// always refer to this instance's portal page.
    /// </summary>
    [Activity(Label = "DorteLor", Icon = "@drawable/appIcon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = LaunchMode.SingleInstance)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        static readonly string[] PermissionsStorage =
        {
            Manifest.Permission.ReadExternalStorage,
            Manifest.Permission.WriteExternalStorage
        };
        const int RequestStorageId = 0;
        public static Android.Webkit.WebView _mainWebview { get; set; }
        public static string CookieString { get; set; }
        protected override void OnCreate(Bundle bundle)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);
            Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());

            Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
            Window.SetSoftInputMode(SoftInput.AdjustResize);
        }

        public async void DoScan(Context context, Android.Webkit.WebView webview)
        {
            var scanner = new ZXing.Mobile.MobileBarcodeScanner();
            var result = await scanner.Scan(context, ZXing.Mobile.MobileBarcodeScanningOptions.Default);
            if (result != null)
            {
                // Backslashes are escaped before quotes so the quote's added backslash is not
                // doubled; a scan of it's becomes it\'s inside the single-quoted JS argument.
                var text = result.ToString().Replace("\\", "\\\\").Replace("'", "\\'");
                // EvaluateJavascript runs the script as it is, where LoadUrl would decode percent
                // escapes in the text first. It must run on the UI thread because the await may
                // resume elsewhere. A null result means the scan was cancelled and nothing is sent.
                RunOnUiThread(() => webview.EvaluateJavascript("javascript:SetBarcode('" + text + "');", null));
            }
        }
        public void Download(string file, string filename)
        {
            WebClient client = new WebClient();
            System.Uri path = new System.Uri(Settings.LastUsedServer + "/api/Company/Download");
            var parameters = new NameValueCollection();
            parameters.Add("FileName", file);
            // The file name is handed to the request as its user token, so each completion saves
            // under its own name even when a second download starts before the first one ends.
            // Below API 23 storage permission is granted at install time, so no runtime check
            // applies.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                client.UploadValuesAsync(path, "POST", parameters, filename);
                client.UploadValuesCompleted += new UploadValuesCompletedEventHandler(client_UploadValuesCompleted);
            }
            else
            {
                if (CheckSelfPermission(Manifest.Permission.WriteExternalStorage) == Permission.Granted)
                {
                    client.UploadValuesAsync(path, "POST", parameters, filename);
                    client.UploadValuesCompleted += new UploadValuesCompletedEventHandler(client_UploadValuesCompleted);
                }
                else
                {
                    Toast.MakeText(this, "You must first allow permision to access your storage to be able to download. Please try again.", ToastLength.Long).Show();
                }
                // Permission is requested even when already granted; if it was missing, the user
                // must start the download again after allowing it.
                RequestPermissions(PermissionsStorage, RequestStorageId);
            }
        }
        void client_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            try
            {
                var root = Android.OS.Environment.ExternalStorageDirectory.AbsoluteFile + "/PDR";
                // e.Result throws if the request failed or was cancelled, which the catch also
                // reports.
                byte[] data = e.Result;
                // The trailing separator makes the prefix test exact, so a sibling folder such as
                // PDRX cannot pass as inside PDR.
                string rootFull = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(Path.Combine(rootFull, (string)e.UserState));
                // Rejects names like ../x that resolve outside the PDR folder; the exception lands
                // in the catch and appears as a toast.
                if (!fullPath.StartsWith(rootFull, StringComparison.Ordinal))
                {
                    throw new UnauthorizedAccessException("Invalid file name.");
                }
                if (!System.IO.Directory.Exists(root))
                {
                    System.IO.Directory.CreateDirectory(root);
                }
                System.IO.File.WriteAllBytes(fullPath, data);
                Java.IO.File pdfFile = new Java.IO.File(fullPath);
                Android.Net.Uri filepath = Android.Net.Uri.FromFile(pdfFile);
                Intent intent = new Intent(Intent.ActionView);
                // The wildcard MIME type lets the chooser offer any app that claims application
                // content.
                intent.SetDataAndType(filepath, "application/*");
                StartActivity(Intent.CreateChooser(intent, "Choose an Application:"));

            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }

        }
        public override void OnBackPressed()
        {
            // Before any page has loaded in a web view, back works as on any other screen.
            if (_mainWebview?.Url == null)
            {
                base.OnBackPressed();
                return;
            }
            // Order matters: the portal login check comes first, then the offline page, then the
            // applications list, which alone of these falls through to default back handling.
            string url = _mainWebview.Url.ToLower();
            if (url.Contains("webportal"))
            {
                if (url.Contains("login"))
                {
                    MessagingCenter.Send<App, string>((App)Xamarin.Forms.Application.Current, "backtoserverlist", null);
                }
                else
                {
                    _mainWebview.EvaluateJavascript("javascript:BackPressedFromNative();", null);
                    return;
                }
            }
            else
            {
                if (_mainWebview.Title.ToString() == "Webpage not available")
                {
                    MessagingCenter.Send<App, string>((App)Xamarin.Forms.Application.Current, "backtoserverlist", null);
                }
                else
                {
                    if (url.Contains("applications"))
                    {
                        base.OnBackPressed();
                    }
                    else
                    {
                        if (url.Contains("eproduction"))
                        {
                            _mainWebview.EvaluateJavascript("javascript:BackPressed();", null);
                            return;
                        }
                        RunOnUiThread(() =>
                        {
                            _mainWebview.Settings.SetAppCacheEnabled(true);
                            _mainWebview.SetWebChromeClient(new MyWebChromeClient(this));
                            // The page's return value is passed through alert so
                            // MyWebChromeClient.OnJsAlert can carry it to ProceedBackPressed.
                            _mainWebview.EvaluateJavascript("javascript:alert(LordaTra.GALBETRO.App.GoBackFromNativeApp())", null);
                        });
                    }
                }
            }
        }
        protected override void OnPause()
        {
            base.OnPause();



        }
        protected override void OnStop()
        {
            // Runs before base.OnStop so the page and the ServerCall service learn that the app
            // left the foreground; before any page has opened a web view only the service does.
            _mainWebview?.EvaluateJavascript("javascript:alertSessionTimeout();", null);
            var intent = new Intent(this, typeof(ServerCall));
            StartService(intent);
            base.OnStop();

        }
        protected override void OnResume()
        {
            base.OnResume();
        }
        public void ProceedBackPressed(int val)
        {
            // -1 - Quit
            if (val == -1)
            {
                AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                alert.SetMessage("Are you sure you want to quit?");
                alert.SetNeutralButton("Yes", (caller, args) =>
                {
                    Finish();
                });
                alert.SetNegativeButton("No", (caller, args) =>
                {
                });
                alert.Show();
            }
        }
    }
}
