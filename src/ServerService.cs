/*
 * Fetches Environment.xml from a server base URL and turns each environment element into an
 * Environment entry. The call is synchronous. Any SystemException, from a bad URL or timeout to a
 * missing element or malformed XML, becomes an appended error entry whose errType classifies the
 * failure.
 */
using System;
using System.Net;
using System.Net.Security;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace DorteLor
{
    public class ServerService
    {
        public ServerService()
        {
        }

        public List<Environment> GetServerEnvironment(String url)
        {
            List<Environment> env = new List<Environment>();

            //Actually getting the list of environments
            try
            {
                // The file name is appended directly to url; a value Uri cannot parse throws
                // UriFormatException, which the catch turns into an errType -1 entry.
                var requestUri = new Uri(url + "/Environment.xml");

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUri);
                request.ContentType = "application/json";
                request.ContentLength = 0;
                request.Timeout = 5000; //5 second timeout
                request.Method = "GET";
                // Accepts the server certificate only when the SSL policy check reports no errors.
                request.ServerCertificateValidationCallback += (sender, cert, chain, sslpolicy) => sslpolicy == SslPolicyErrors.None;

                using (WebResponse response = request.GetResponse())
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        XDocument doc = XDocument.Load(responseStream);
                        // The query is deferred, so the Element lookups run during the foreach
                        // inside the try, and an environment missing name, description or value
                        // ends up as an errType -1 entry.
                        var entries = from r in doc.Descendants("environment")
                                      select new
                                      {
                                          Name = r.Element("name").Value,
                                          Description = r.Element("description").Value,
                                          Url = r.Element("value").Value,
                                      };

                        foreach (var entry in entries)
                            env.Add(new Environment
                            {
                                Name = entry.Name,
                                Description = entry.Description,
                                Url = entry.Url,
                                errType = 0
                            });

                        // A document with no environment elements returns an empty list here, not
                        // an error entry.
                        return env; //END OF CODE
                    }
                }
            }
            catch (SystemException e)
            {
                Environment errorEntry = new Environment { Name = "", Url = "" };
                // Failures are classified by message text: unreachable network gives 1, a 404
                // gives 2, and anything else gives -1; only -1 keeps the message in Description.
                if (e.Message.Contains("Error: ConnectFailure (Network is unreachable)"))
                {
                    errorEntry.errType = 1;
                }

                else if (e.Message.Contains("The remote server returned an error: (404) Not Found."))
                {
                    errorEntry.errType = 2;
                }
                else
                {
                    errorEntry.errType = -1;
                    errorEntry.Description = e.Message;
                }

                env.Add(errorEntry);
            }

            // Reached only through the catch, with the error entry appended last.
            return env;
        }
    }
}
