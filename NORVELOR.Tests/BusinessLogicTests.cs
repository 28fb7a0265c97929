/*
 * Unit tests, outside the portal collection, for the business layer. NetworkServiceResult is
 * classified from real HTTP responses served by a local listener. ServiceConfig builds URLs, and
 * the contact composer handles an empty case. The UserService session persists across instances
 * and clears.
 */
using System.Net;
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices;
using NORVELOR.BusinessLogic.Services;
using Xunit;

namespace NORVELOR.Tests
{
    /// <summary>
    /// The business logic's own rules that every network call and the session rest on.
    /// </summary>
    public class BusinessLogicTests
    {
        /// <summary>
        /// The response to one request to a listener on a free loopback port that answers it with this status.
        /// </summary>
        private static HttpWebResponse ResponseWithStatus(int status)
        {
            // Port 0 makes the OS choose a free port, which is read back and then released so
            // HttpListener can bind it.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var prefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // GetContext blocks until the request arrives, so it runs on its own task started
            // before the request is sent.
            var answer = Task.Run(() =>
            {
                var context = listener.GetContext();
                context.Response.StatusCode = status;
                context.Response.Close();
            });
            try
            {
                // The path ends with the status only to make each request distinct.
                return (HttpWebResponse)WebRequest.CreateHttp(prefix + status).GetResponse();
            }
            catch (WebException ex)
            {
                // For 4xx and 5xx, GetResponse throws WebException, and the response is taken from
                // the exception instead.
                return (HttpWebResponse)ex.Response;
            }
            finally
            {
                // Waits for the server side to finish before the using block disposes the
                // listener.
                answer.Wait();
            }
        }

        [Fact]
        public void NetworkServiceResultClassifiesTheStatus()
        {
            var ok = new NetworkServiceResult(ResponseWithStatus(200));
            Assert.True(ok.Success);
            Assert.Null(ok.Error);
            // Success gives an empty message, not null.
            Assert.Equal("", ok.UserErrorMessage);

            var client = new NetworkServiceResult(ResponseWithStatus(404));
            Assert.False(client.Success);
            Assert.Equal(NetworkServiceResult.ErrorType.Client, client.Error);
            Assert.Equal(HttpStatusCode.NotFound, client.HttpStatusCode);
            Assert.Equal("Web service error", client.UserErrorMessage);

            var server = new NetworkServiceResult(ResponseWithStatus(503));
            Assert.False(server.Success);
            Assert.Equal("Server error", server.UserErrorMessage);

            // A missing response is classed as a timeout.
            var none = new NetworkServiceResult((HttpWebResponse)null);
            Assert.False(none.Success);
            Assert.Equal(NetworkServiceResult.ErrorType.Timeout, none.Error);
            Assert.Equal("Connection timed out", none.UserErrorMessage);
        }

        [Fact]
        public void ServiceUrlJoinsTheSubpathAndKeyValuePairs()
        {
            var config = new ServiceConfig();
            // Trimmed so each expected URL joins with exactly one slash.
            var host = config.ServiceHost().TrimEnd('/');

            Assert.Equal(host + "/account/news", config.ServiceUrl("account/news").ToString());
            // Arguments after the subpath alternate between key and value.
            Assert.Equal(host + "/account/GetFAQs?x=1&y=2", config.ServiceUrl("account/GetFAQs", "x", 1, "y", 2).ToString());
            // A subpath that already has a query gets the new pairs after "&".
            Assert.Equal(host + "/account/GetFAQs?a=b&x=1", config.ServiceUrl("account/GetFAQs?a=b", "x", 1).ToString());
            // A trailing key with no value is dropped.
            Assert.Equal(host + "/account/GetFAQs?x=1", config.ServiceUrl("account/GetFAQs", "x", 1, "dangling").ToString());
        }

        [Fact]
        public void ContactsWithoutAnEmailComposeAnEmptyEmailsSection()
        {
            // The type has a trailing space and is still taken as an office location; with no
            // email contacts, the emails section is empty.
            var composer = new ContactContentComposer(new List<ContactNetworkModel> { new ContactNetworkModel { Type = "location ", Title = "Main Office" } });
            Assert.Equal("", composer.EmailsHtml());
            Assert.Equal("Main Office", composer.OfficeLocationsModels().Single().name);
        }

        [Fact]
        public void SessionSurvivesANewUserServiceAndClears()
        {
            var service = new UserService();
            // A second UserService reads the session back, so the session is stored outside the
            // instance.
            service.AuthenticateUser("token-1", "jdoe", "1001", 7);

            var restored = new UserService();
            Assert.True(restored.IsAuthenticated);
            Assert.Equal("jdoe", restored.Username);
            Assert.Equal(7, restored.LocationId);

            restored.ClearAuthentication();
            Assert.False(new UserService().IsAuthenticated);
            // After clearing, the stored token is an empty string.
            Assert.Equal("", AppSettings.Token);
        }
    }
}
