using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using System.Net;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    /// <summary>
    /// Abstracts away all service request-related interactions from higher level code, greatly simplifying it.
    /// </summary>
    class NetworkRequestExecutor
    {
        /// <summary>
        /// Returns the body even for HTTP error statuses, and null when there was no response at
        /// all. The response and the reader are disposed, which releases the connection.
        /// </summary>
        public string GetStringResult(HttpWebRequest request)
        {
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader readStream = new StreamReader(response.GetResponseStream()))
                {
                    return readStream.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    using (ex.Response)
                    using (StreamReader readStream = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        return readStream.ReadToEnd();
                    }
                }
                else return null;
            }
        }

        /// <summary>
        /// A WebException carrying a response still yields that response, so the caller can
        /// classify 4xx and 5xx from the status. With no response, null is returned, which
        /// NetworkServiceResult treats as a timeout. The reader is disposed, which closes the
        /// response stream and releases the connection; the response's status stays readable.
        /// </summary>
        public HttpWebResponse GetResult(HttpWebRequest request, out string responseString)
        {
            try
            {
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                using (StreamReader readStream = new StreamReader(response.GetResponseStream()))
                {
                    responseString = readStream.ReadToEnd();
                }

                return response;
            }
            catch (WebException ex)
            {
                var response = (HttpWebResponse)ex.Response;
                if (response != null)
                {
                    using (StreamReader readStream = new StreamReader(response.GetResponseStream()))
                    {
                        responseString = readStream.ReadToEnd();
                    }
                }
                else responseString = null;

                return response;
            }
        }

        public JObject GetJObject(HttpWebRequest request)
        {
            var result = GetStringResult(request);

            // JObject.Parse throws when result is null, that is, when there was no response.
            return JObject.Parse(result);
        }
    }
}
