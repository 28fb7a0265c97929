/*
 * Classifies the outcome of a service call as success or a typed error and maps that error to a
 * short message for the user. It is built either from an HttpWebResponse, where the status code
 * decides, or directly by callers that catch exceptions or fail to parse a body.
 */
using Newtonsoft.Json.Linq;
using NLog;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    public class NetworkServiceResult
    {
        public bool Success { get; set; }

        public HttpStatusCode? HttpStatusCode { get; set; }

        public ErrorType? Error { get; set; }

        public string UserErrorMessage
        {
            get
            {
                // Results without an Error, including every default-constructed success, yield an
                // empty string.
                if (!Error.HasValue) return "";

                var map = new Dictionary<ErrorType, string>
                {
                    { ErrorType.Deserialization, "Incorrect data" },
                    { ErrorType.Client, "Web service error" },
                    { ErrorType.Server, "Server error" },
                    { ErrorType.Timeout, "Connection timed out" },
                    { ErrorType.Unknown, "Unknown error" }
                };

                return map[Error.Value];
            }
        }

        public NetworkServiceResult(bool success = true, ErrorType? error = null)
        {
            Success = success;
            Error = error;
        }

        /// <summary>
        /// Chains to the default constructor, so Error starts null. Example: 404 gives Success
        /// false with Client; 503 gives Server; 302 gives Success false with no Error, so
        /// UserErrorMessage is empty.
        /// </summary>
        public NetworkServiceResult(HttpWebResponse response) : this()
        {
            if (response == null)
            {
                Success = false;
                Error = ErrorType.Timeout;
                return;
            }

            var status = response.StatusCode;
            Success = (int)status >= 200 && (int)status < 300;
            if ((int)status >= 400 && (int)status < 500)
            {
                Error = ErrorType.Client;
            }
            else if ((int)status >= 500)
            {
                Error = ErrorType.Server;
            }

            HttpStatusCode = status;
        }

        public override string ToString()
        {
            if (Success)
            {
                return $"(Success | StatusCode: {HttpStatusCode})";
            }

            // A failure without a status, such as a timeout, prints code 0.
            var sb = new StringBuilder($"(Failure | StatusCode: {(int)HttpStatusCode.GetValueOrDefault()}");
            if (Error.HasValue)
                sb.Append(" | ErrorType: " + Error.Value.ToString());

            sb.Append(")");
            return sb.ToString();
        }

        public enum ErrorType
        {
            Deserialization,
            Client,
            Server,
            Timeout,
            Unknown
        }
    }
}
