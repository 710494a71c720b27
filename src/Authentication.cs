/*
 * Talks to a licence service over HTTP: each public method posts a JSON request to the configured
 * service URL plus an action name and returns the HTTP status. Every request carries Basic
 * credentials built from the constructor's client id and secret, and a Tenant-Id header. Failures
 * inside Post are logged and come back as ServiceUnavailable instead of an exception.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;
using log4net;

namespace Cordova
{
    /// <summary>
    /// Client of Cordova's licence service (its address is the LicenseServiceUrl setting of App.config).
    /// Anything but an OK answer, or no answer at all, is a refusal.
    /// </summary>
    public class Authentication
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly string clientId;
        private readonly string tenantId;
        private readonly string clientSecret;

        public Authentication(string clientId, string tenantId, string clientSecret)
        {
            this.clientId = clientId;
            this.tenantId = tenantId;
            this.clientSecret = clientSecret;
        }

        /// <summary>
        /// Only OK with a non-empty Password in the body passes. For example, OK with body {} or
        /// with text that is not JSON gives Unauthorized, and any other status is returned
        /// unchanged.
        /// </summary>
        public HttpStatusCode ValidateLicenseKey(string licenseKey)
        {
            HttpStatusCode status = Post("validate", new LicenseKeyRequest { LicenseKey = licenseKey, ComputerName = Environment.MachineName }, out string body);
            if (status == HttpStatusCode.OK && string.IsNullOrEmpty(Deserialize<LicenseKeyResponse>(body)?.Password))
            {
                return HttpStatusCode.Unauthorized;
            }
            return status;
        }

        public HttpStatusCode ReleaseLicenseKey()
        {
            // Releases the key saved in the application settings, not a key passed in, together
            // with this machine's name; the answer body is discarded.
            return Post("release", new LicenseKeyRequest { LicenseKey = Properties.Settings.Default.LicenseKey, ComputerName = Environment.MachineName }, out _);
        }

        public HttpStatusCode RequestTrial(string email)
        {
            FreeTrialRequest request = new FreeTrialRequest
            {
                HardwareID = Environment.MachineName,
                Application = "Cordova",
                RequestedDateTime = DateTime.Now,
                Email = email
            };
            return Post("trial", request, out _);
        }

        /// <summary>
        /// A new HttpClient is made per call, and .Result blocks the calling thread for up to the
        /// 30-second timeout. A timeout or network error surfaces as an exception, which the catch
        /// turns into ServiceUnavailable with body left null.
        /// </summary>
        private HttpStatusCode Post(string action, object request, out string body)
        {
            body = null;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(Encoding.UTF8.GetBytes(clientId + ":" + clientSecret)));
                    client.DefaultRequestHeaders.Add("Tenant-Id", tenantId);
                    StringContent content = new StringContent(new JavaScriptSerializer().Serialize(request), Encoding.UTF8, "application/json");
                    // The action is resolved relative to the base, so a base ending in /api/ gives
                    // .../api/validate, while one ending in /api gives .../validate. A missing
                    // LicenseServiceUrl setting makes new Uri throw, which also ends as
                    // ServiceUnavailable.
                    using (HttpResponseMessage response = client.PostAsync(new Uri(new Uri(ConfigurationManager.AppSettings["LicenseServiceUrl"]), action), content).Result)
                    {
                        body = response.Content.ReadAsStringAsync().Result;
                        return response.StatusCode;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("The licence service could not be reached.", ex);
                return HttpStatusCode.ServiceUnavailable;
            }
        }

        private static T Deserialize<T>(string body) where T : class
        {
            try
            {
                return new JavaScriptSerializer().Deserialize<T>(body);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
