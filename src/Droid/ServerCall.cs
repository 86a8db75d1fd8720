using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Android.App;
using Android.Content;
using Android.OS;

namespace DorteLor.Droid
{
    [Service]
    public class ServerCall : IntentService
    {
        public ServerCall() { }
      
        public static ClientEnvironmentInfo clientEnvironmentInfo { get; set; }

        public override void OnStart(Android.Content.Intent intent, int startId)
        {
            base.OnStart(intent, startId);
        }

        // the intent will call back here
        protected override void OnHandleIntent(Android.Content.Intent intent)
        {
            Kick();
        }

        protected async void Kick()
        { 
            string objuser = JsonConvert.SerializeObject(clientEnvironmentInfo);
            string baseaddress = Settings.Environment;
            // Settings.Environment must hold an absolute URI; anything else throws here, before
            // the try.
            var httpClient = new HttpClient { BaseAddress = new Uri(baseaddress) };
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            httpClient.Timeout = TimeSpan.FromSeconds(100);

            HttpRequestMessage request;

            // Only the exact string "true" selects POST; any other value, null included, sends
            // GET.
            if (Settings.UseWebPortal == "true")
            {
                request = new HttpRequestMessage(HttpMethod.Post, "/zenvato/api/Navigator/Kick");                   
            } else 
            {
                request = new HttpRequestMessage(HttpMethod.Get, "/zenvato/api/Navigator/Kick");                
            }

            // clientEnvironmentInfo and its Credentials must be set before the service starts;
            // this runs outside the try, so a null fails here uncaught.
            request.Headers.Add("sesKey", clientEnvironmentInfo.Credentials.SessionID);
            request.Headers.Add("devType", "Android");
            try
            {
                await httpClient.SendAsync(request);
            }
            catch (Exception ex)
            {
                string getErrMessage = ex.Message;              
            }
        }
    }

}
