// Stand-in for Android's web view and printing (Mono.Android): no browser engine behind it.
// LoadUrl fetches the page over HTTP and reads its title; scripts are recorded, not run; the page
// (a test) calls the Java objects added to the view and fills its LocalStorage.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Android.Content;

namespace Android.Webkit
{
    public enum CacheModes { Default = -1 }

    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool DatabaseEnabled { get; set; }
        public CacheModes CacheMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AppCacheEnabled { get; private set; }
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 10) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/83.0 Mobile Safari/537.36";

        public void SetAppCacheEnabled(bool enabled) => AppCacheEnabled = enabled;
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result) => false;
    }

    public class JsResult : Java.Lang.Object
    {
        public bool Confirmed { get; private set; }

        public void Confirm() => Confirmed = true;
    }

    public class WebView : Java.Lang.Object
    {
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public WebView(Context context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string Title { get; private set; }
        public WebViewClient WebViewClient { get; private set; }
        public WebChromeClient WebChromeClient { get; private set; }
        /// <summary>The Java objects the page can call, by name.</summary>
        public IDictionary<string, Java.Lang.Object> JavascriptInterfaces { get; } = new ConcurrentDictionary<string, Java.Lang.Object>();
        /// <summary>The page's localStorage, as its scripts fill it.</summary>
        public IDictionary<string, string> LocalStorage { get; } = new ConcurrentDictionary<string, string>();
        /// <summary>The scripts run in the page, in order.</summary>
        public ConcurrentQueue<string> Scripts { get; } = new ConcurrentQueue<string>();

        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;
        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => JavascriptInterfaces[name] = obj;
        public void RemoveJavascriptInterface(string name) => JavascriptInterfaces.Remove(name);

        /// <summary>A javascript: URL runs its script with the percent escapes decoded.</summary>
        public void LoadUrl(string url)
        {
            if (url.StartsWith("javascript:"))
            {
                Scripts.Enqueue(Uri.UnescapeDataString(url));
                return;
            }
            try
            {
                // Fetches the page synchronously, so the caller is blocked until it arrives or the
                // 10-second timeout passes, while Android's LoadUrl returns at once and loads in
                // the background.
                var response = Http.GetAsync(url).Result;
                string html = response.Content.ReadAsStringAsync().Result;
                var title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                Title = response.IsSuccessStatusCode ? (title.Success ? title.Groups[1].Value.Trim() : url) : "Webpage not available";
            }
            catch (Exception)
            {
                Title = "Webpage not available";
            }
            Url = url;
            Console.WriteLine("[web] " + url + " - " + Title);
            // Called straight after the fetch on the same thread, with none of the page's scripts
            // run.
            WebViewClient?.OnPageFinished(this, url);
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            Scripts.Enqueue(script);
            if (resultCallback == null) return;
            // Only a script of the form localStorage.getItem('key') gets a value, and any other
            // script answers "null", while Android runs the script and returns its result as JSON.
            var key = Regex.Match(script, @"^localStorage\.getItem\('(.*)'\)$");
            string result = "null";
            if (key.Success && LocalStorage.TryGetValue(key.Groups[1].Value, out string value))
                result = "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            resultCallback.OnReceiveValue(new Java.Lang.String(result));
        }

        public Android.Print.PrintDocumentAdapter CreatePrintDocumentAdapter() => new Android.Print.PrintDocumentAdapter(Url);
    }

    public class CookieManager
    {
        readonly ConcurrentDictionary<string, List<KeyValuePair<string, string>>> cookies = new ConcurrentDictionary<string, List<KeyValuePair<string, string>>>();

        public static CookieManager Instance { get; } = new CookieManager();

        static string Site(string url) => new Uri(url).GetLeftPart(UriPartial.Authority).ToLowerInvariant();

        public void SetCookie(string url, string value)
        {
            // Keeps only the cookie's name and value, in one list per scheme, host and port, so
            // attributes such as Path, Domain and Expires are dropped, unlike Android's
            // CookieManager.
            var pair = value.Split(';')[0].Split('=', 2);
            var list = cookies.GetOrAdd(Site(url), _ => new List<KeyValuePair<string, string>>());
            lock (list)
            {
                list.RemoveAll(c => c.Key == pair[0].Trim());
                list.Add(new KeyValuePair<string, string>(pair[0].Trim(), pair.Length > 1 ? pair[1] : ""));
            }
        }

        /// <summary>"a=1; b=2" for the URL's site, null when it has none.</summary>
        public string GetCookie(string url)
        {
            if (!cookies.TryGetValue(Site(url), out var list)) return null;
            lock (list)
                return list.Count == 0 ? null : string.Join("; ", list.Select(c => c.Key + "=" + c.Value));
        }
    }
}

namespace Android.Print
{
    public class PrintAttributes
    {
    }

    public class PrintDocumentAdapter
    {
        public PrintDocumentAdapter(string url) { Url = url; }

        /// <summary>The page that is printed.</summary>
        public string Url { get; }
    }

    public class PrintManager : Java.Lang.Object
    {
        /// <summary>The print jobs started: each job's name and page.</summary>
        public ConcurrentQueue<(string Name, string Url)> Jobs { get; } = new ConcurrentQueue<(string, string)>();

        public void Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes) =>
            Jobs.Enqueue((printJobName, documentAdapter.Url));
    }
}
