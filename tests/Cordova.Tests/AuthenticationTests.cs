/*
 * Checks that Authentication's three licence-service calls return a non-OK status when nothing
 * answers, and when a local HttpListener answers with a fixed status and body. Parallel runs are
 * off for the whole assembly, so no two tests use the fixed listener port at once.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cordova.Tests
{
    // The licence service's address comes from this assembly's App.config (LicenseServiceUrl, on this machine).
    public class AuthenticationTests
    {
        private static Authentication NewAuthentication()
        {
            return new Authentication("<client-id>", "<tenant-id>", "<client-secret>");
        }

        [Fact]
        public void UnreachableServiceIsARefusal()
        {
            Authentication authentication = NewAuthentication();

            Assert.NotEqual(HttpStatusCode.OK, authentication.ValidateLicenseKey("ANY-KEY"));
            Assert.NotEqual(HttpStatusCode.OK, authentication.ReleaseLicenseKey());
            Assert.NotEqual(HttpStatusCode.OK, authentication.RequestTrial("someone@example.com"));
        }

        [Theory]
        [InlineData(HttpStatusCode.Forbidden, "")]
        [InlineData(HttpStatusCode.OK, "{}")]
        public async Task RefusingServiceIsARefusal(HttpStatusCode answer, string body)
        {
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://localhost:5081/api/license/");
                listener.Start();
                Task serving = Task.Run(() =>
                {
                    // Serves exactly three requests, one per call below; if a call sent none,
                    // GetContext would block and serving would never finish.
                    for (int i = 0; i < 3; i++)
                    {
                        HttpListenerContext context = listener.GetContext();
                        context.Response.StatusCode = (int)answer;
                        byte[] bytes = Encoding.UTF8.GetBytes(body);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });

                Authentication authentication = NewAuthentication();
                // Even a 200 answer with the body {} is not accepted as a valid key.
                Assert.NotEqual(HttpStatusCode.OK, authentication.ValidateLicenseKey("ANY-KEY"));
                // Release and trial return the listener's status unchanged: 403 in the first case,
                // OK in the second.
                Assert.Equal(answer, authentication.ReleaseLicenseKey());
                Assert.Equal(answer, authentication.RequestTrial("someone@example.com"));
                // WhenAny returns serving only if all three requests arrived within ten seconds;
                // otherwise the delay wins and the assertion fails.
                Assert.Same(serving, await Task.WhenAny(serving, Task.Delay(TimeSpan.FromSeconds(10))));
            }
        }
    }
}
