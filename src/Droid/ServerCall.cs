using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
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

        // the intent will call back here; it waits for the kick, so the service stays up until the
        // request ends, and a kick that fails before it is sent is dropped as one that fails to send.
        protected override void OnHandleIntent(Android.Content.Intent intent)
        {
            try
            {
                Kick().Wait();
            }
            catch (AggregateException)
            {
            }
        }

        protected async Task Kick()
        { 
            string objuser = JsonConvert.SerializeObject(clientEnvironmentInfo);
            // Settings.Environment must hold an absolute URI; anything else throws here, before
            // the try, and OnHandleIntent drops the kick.
            using var httpClient = new HttpClient { BaseAddress = new Uri(Settings.Environment) };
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
            // this runs outside the try, so a null fails here and OnHandleIntent drops the kick.
            request.Headers.Add("sesKey", clientEnvironmentInfo.Credentials.SessionID);
            request.Headers.Add("devType", "Android");
            try
            {
                using var response = await httpClient.SendAsync(request);
            }
            catch (Exception)
            {
            }
        }
    }

}
