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
            Settings.Environment = environment.Url.Split("/tcmportal")[0].ToString();
            CheckWebPortal(environment);
        }

        public async void CheckWebPortal(Environment environment)
        {
            string webPortalIndexHtml = environment.Url + "/WebPortal/index.html";
            using (var client = new HttpClient())
            {

              
                var response = client.GetAsync(webPortalIndexHtml).Result;
                if (response.IsSuccessStatusCode)
                {
                    Settings.UseWebPortal = "true";
                    MainPage_Webview.Source = environment.Url + "/webportal/index.html";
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
