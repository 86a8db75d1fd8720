/*
 * Opens a chosen environment: it saves the base address and loads either the environment's web
 * portal or its mobile page, depending on whether the portal's index page answers.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;

namespace DorteLor
{
    public partial class MainPage : ContentPage
    {
        public MainPage(Environment environment)
        {
            InitializeComponent();
            // Keeps the part before /tcmportal: for host/tcmportal/x it saves host, and for a URL
            // without that text it saves the whole URL.
            Settings.Environment = environment.Url.Split("/tcmportal")[0];
            CheckWebPortal(environment);
        }

        /// <summary>
        /// The constructor starts this without waiting, so the web view source is set only after
        /// the probe completes.
        /// </summary>
        public async void CheckWebPortal(Environment environment)
        {
            string webPortalIndexHtml = environment.Url + "/WebPortal/index.html";
            using (var client = new HttpClient())
            {
                // A request that fails counts as no web portal, so the mobile page shows the
                // failure.
                HttpResponseMessage response = null;
                try
                {
                    response = await client.GetAsync(webPortalIndexHtml);
                }
                catch (Exception)
                {
                }
                if (response != null && response.IsSuccessStatusCode)
                {
                    // The flag is stored as text, and the local storage parser compares it with
                    // "true" to decide whether to read cookies.
                    Settings.UseWebPortal = "true";
                    MainPage_Webview.Source = webPortalIndexHtml;
                }
                else
                {
                    Settings.UseWebPortal = "false";
                    MainPage_Webview.Source = environment.Url + "/Mobile/index.html";
                }
            }
        }
    }
}
