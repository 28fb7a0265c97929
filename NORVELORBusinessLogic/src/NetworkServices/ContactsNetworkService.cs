/*
 * Fetches the contact list from the account service with a JSON GET and turns the response into
 * contact models, reporting the outcome through a NetworkServiceResult. NetworkRequestExecutor
 * performs the request, and NetworkServiceResult classifies its response status. The body is
 * deserialized only when that classification succeeds. Each failure path returns null and replaces
 * outResult with the matching error type.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace NORVELOR.BusinessLogic.NetworkServices
{
    public class ContactsNetworkService : IContactsNetworkService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();
        IServiceConfig serviceConfig;
        /// <summary>
        /// Relative to the configured host; ServiceConfig joins it onto the host to form the
        /// request URI.
        /// </summary>
        string urlSubpath = "account/GetContacts";

        public ContactsNetworkService(IServiceConfig serviceConfig)
        {
            this.serviceConfig = serviceConfig;
        }

        /// <summary>
        /// Returns null on any failure, and outResult carries the reason. A body without Data is a
        /// Deserialization failure.
        /// </summary>
        public IList<ContactNetworkModel> GetAllContacts(out NetworkServiceResult outResult)
        {
            string responseData = null;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(serviceConfig.ServiceUrl(urlSubpath));
                request.Method = "GET";
                request.Accept = "application/json";
                request.UserAgent = serviceConfig.DefaultUserAgent();
                var helper = new NetworkRequestExecutor();
                // GetResult returns null when no response arrived, which this constructor maps to
                // Timeout. A 4xx or 5xx body still reaches responseData for the log below.
                var result = new NetworkServiceResult(helper.GetResult(request, out responseData));
                outResult = result;
                if (!result.Success)
                {
                    Log.Error($"Network call failed | GetContacts | Result:{result} | Data:{responseData}");
                    return null;
                }
            }
            catch (WebException ex)
            {
                Log.Error($"WebException occured: {ex}");
                // Any WebException escaping the transport step is reported as Timeout, whatever
                // its status.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Timeout);
                return null;
            }
            catch (Exception ex)
            {
                Log.Error($"General exception occured: {ex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Unknown);
                return null;
            }

            try
            {
                // outResult already holds the successful transport result here and is replaced
                // only if parsing fails.
                var responseObj = JsonConvert.DeserializeObject<ResponseObject>(responseData);
                if (responseObj?.Data == null)
                {
                    throw new JsonSerializationException("The response has no Data object");
                }
                // Contacts is null if the Data object lacks that field, and the Success flag in
                // ResponseObjectData is not consulted here.
                return responseObj.Data.Contacts;
            }
            catch (JsonException ex)
            {
                Log.Error($"Cannot deserialize GetContacts response data: {ex}");
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                return null;
            }
        }

        /// <summary>
        /// Envelope shape the service returns; only Data is read.
        /// </summary>
        private class ResponseObject
        {
            public string ContentEncoding { get; set; }
            public string ContentType { get; set; }
            public ResponseObjectData Data { get; set; }
        }

        private class ResponseObjectData
        {
            public List<ContactNetworkModel> Contacts { get; set; }
            public bool Success { get; set; }
        }
    }
}
