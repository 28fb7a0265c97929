/*
 * Supplies contact data without any network call: GetAllContacts parses an embedded JSON sample
 * into the private ResponseObject and ResponseObjectData classes and hands back the Contacts list
 * from inside the envelope. Success or failure comes back through the out NetworkServiceResult
 * rather than an exception, but only for JSON errors. Each call parses the sample again, so
 * callers get a fresh list every time and changes to one list do not show up in the next call. The
 * only shared state is the static logger.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NLog;

namespace NORVELOR.BusinessLogic.NetworkServices.Mocks
{
    /// <summary>
    /// Serves a fixed sample wherever an IContactsNetworkService is expected. It has no instance
    /// fields, so any two instances return the same data.
    /// </summary>
    public class ContactsNetworkServiceMock : IContactsNetworkService
    {
        /// <summary>
        /// Shared by all instances and named after this class through GetCurrentClassLogger. It is
        /// written to only when deserialization fails.
        /// </summary>
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Traced with the sample shown, the method returns nine contacts with IDs 3, 4, 5, 6, 8,
        /// 9, 10, 11 and 12 in JSON order, and outResult reports success. Both normal exits assign
        /// outResult, as the out parameter requires.
        /// </summary>
        public IList<ContactNetworkModel> GetAllContacts(out NetworkServiceResult outResult)
        {
            // The try block covers the parse and the member reads that follow it. It does not
            // cover the logging call in the catch.
            try
            {
                // The whole response envelope is parsed even though only Data.Contacts is
                // returned, so the sample keeps the same shape as a live reply.
                var response = JsonConvert.DeserializeObject<ResponseObject>(SampleContactsJson);
                // Success is recorded before Data is read. If Data exists but has no Contacts
                // member, the method returns null while still reporting success, so a null list
                // does not always mean failure.
                outResult = new NetworkServiceResult(true, null);
                // If the JSON has no Data object this throws a NullReferenceException, which the
                // catch below does not handle.
                return response.Data.Contacts;
            }
            catch (JsonException e)
            {
                // A JsonException is the only failure caught; any other exception escapes to the
                // caller.
                Log.Error($"Cannot deserialize GetContacts response data: {e}");
                // On failure the result carries a Deserialization error and the list is null, so
                // callers must check outResult before using the return value.
                outResult = new NetworkServiceResult(false, NetworkServiceResult.ErrorType.Deserialization);
                // A sample with an empty Contacts array would parse to an empty list, not null. So
                // null here, paired with a false result, marks a failed parse.
                return null;
            }
        }

        /// <summary>
        /// Sample data keeps its padding as it stands: Type values carry trailing spaces and some
        /// phone and email values have stray spaces, so comparisons on them need trimming.
        /// </summary>
        private string SampleContactsJson => @"
{
    ""ContentEncoding"": null,
    ""ContentType"": null,
    ""Data"": {
        ""Success"": true,
        ""Contacts"": [
            {
                ""ID"": 3,
                ""Type"": ""location  "",
                ""Title"": ""MAPLE GROVE"",
                ""City"": ""Maple Grove"",
                ""Email"": null,
                ""Fax"": ""555.010.0101"",
                ""Hours"": ""Monday - Friday, 8am - 5pm"",
                ""Latitude"": null,
                ""Longitude"": null,
                ""MapURL"": ""https://www.google.com/maps/place/100+Main+St,+Maple+Grove"",
                ""Phone"": "" 555.010.0100"",
                ""State"": ""FL"",
                ""Street"": ""100 Main St."",
                ""URL"": null,
                ""Zip"": null
            },
            {
                ""ID"": 4,
                ""Type"": ""location  "",
                ""Title"": ""CEDAR HILLS"",
                ""City"": ""Cedar Hills"",
                ""Email"": null,
                ""Fax"": ""555.010.0102"",
                ""Hours"": ""Monday – Friday,\r\n8am – 5pm\r\n(Closed 1pm-2pm)"",
                ""Latitude"": null,
                ""Longitude"": null,
                ""MapURL"": ""http://maps.google.com/maps?q=200+Oak+Avenue,+Cedar+Hills,+FL&hl=en&t=m&z=15"",
                ""Phone"": ""555.010.0100"",
                ""State"": ""FL"",
                ""Street"": ""200 Oak Avenue"",
                ""URL"": null,
                ""Zip"": null
            },
            {
                ""ID"": 5,
                ""Type"": ""email     "",
                ""Title"": ""Marketing"",
                ""City"": null,
                ""Email"": ""marketing@cityservice.example"",
                ""Fax"": null,
                ""Hours"": null,
                ""Latitude"": null,
                ""Longitude"": null,
                ""MapURL"": null,
                ""Phone"": null,
                ""State"": null,
                ""Street"": null,
                ""URL"": null,
                ""Zip"": null
            },
            {
                ""ID"": 6,
                ""Type"": ""service   "",
                ""Title"": ""Request / Cancel Service"",
                ""City"": null,
                ""Email"": null,
                ""Fax"": null,
                ""Hours"": null,
                ""Latitude"": null,
                ""Longitude"": null,
                ""MapURL"": null,
                ""Phone"": null,
                ""State"": null,
                ""Street"": null,
                ""URL"": ""https://www.cityservice.example/Residential/Services"",
                ""Zip"": null
            },
            {
                ""ID"": 8,
                ""Type"": ""location  "",
                ""Title"": ""PINE VALLEY"",
                ""City"": ""Pine Valley"",
                ""Email"": null,
                ""Fax"": ""(555) 010-0104"",
                ""Hours"": ""Monday – Friday,\r\n8am – 5:00pm\r\n(Closed Noon-1pm)"",
                ""Latitude"": null,
                ""Longitude"": null,
                ""MapURL"": ""http://maps.google.com/maps?q=300+Elm+St,+Pine+Valley,+FL&hl=en&t=m&z=17"",
                ""Phone"": ""(555) 010-0103"",
                ""State"": ""FL"",
                ""Street"": ""300 Elm St."",
                ""URL"": null,
                ""Zip"": null
            },
            {
                ""ID"": 9,
                ""Type"": ""email     "",
                ""Title"": ""Customer Service"",
                ""City"": null,
                ""Email"": ""custsvc@cityservice.example "",
                ""Fax"": null,
                ""Hours"": null,
                ""Latitude"": null,
                ""Longitude"": null,
                ""MapURL"": null,
                ""Phone"": null,
                ""State"": null,
                ""Street"": null,
                ""URL"": null,
                ""Zip"": null
            },
            {
                ""ID"": 10,
                ""Type"": ""email     "",
                ""Title"": ""Human Resources"",
                ""City"": null,
                ""Email"": ""hr@cityservice.example "",
                ""Fax"": null,
                ""Hours"": null,
                ""Latitude"": null,
                ""Longitude"": null,
                ""MapURL"": null,
                ""Phone"": null,
                ""State"": null,
                ""Street"": null,
                ""URL"": null,
                ""Zip"": null
            },
            {
                ""ID"": 11,
                ""Type"": ""email     "",
                ""Title"": ""Billing"",
                ""City"": null,
                ""Email"": ""utilitybilling@cityservice.example"",
                ""Fax"": null,
                ""Hours"": null,
                ""Latitude"": null,
                ""Longitude"": null,
                ""MapURL"": null,
                ""Phone"": null,
                ""State"": null,
                ""Street"": null,
                ""URL"": null,
                ""Zip"": null
            },
            {
                ""ID"": 12,
                ""Type"": ""service   "",
                ""Title"": ""Call 811 Before You Dig"",
                ""City"": null,
                ""Email"": null,
                ""Fax"": null,
                ""Hours"": null,
                ""Latitude"": null,
                ""Longitude"": null,
                ""MapURL"": null,
                ""Phone"": null,
                ""State"": null,
                ""Street"": null,
                ""URL"": ""https://www.cityservice.example/Safety/EightEleven"",
                ""Zip"": null
            }
        ]
    },
    ""JsonRequestBehavior"": 1,
    ""MaxJsonLength"": null,
    ""RecursionLimit"": null
}
                    ";

        /// <summary>
        /// Mirrors only the envelope fields needed; extra JSON members such as JsonRequestBehavior
        /// are ignored by the deserializer.
        /// </summary>
        private class ResponseObject
        {
            /// <summary>
            /// ContentEncoding and ContentType are null in the sample and GetAllContacts never
            /// reads them. They exist so the envelope's full shape can be deserialized.
            /// </summary>
            public string ContentEncoding { get; set; }
            public string ContentType { get; set; }
            /// <summary>
            /// Holds the nested object that GetAllContacts reads. It stays null when the JSON has
            /// no Data member, which leads to the unhandled failure described in the method.
            /// </summary>
            public ResponseObjectData Data { get; set; }
        }

        /// <summary>
        /// Success from the payload is read but never consulted; the method reports success
        /// whenever parsing works.
        /// </summary>
        private class ResponseObjectData
        {
            /// <summary>
            /// Declared as a concrete List so the deserializer can create and fill it. The method
            /// then returns it as an IList without copying. Each array element is mapped onto a
            /// ContactNetworkModel.
            /// </summary>
            public List<ContactNetworkModel> Contacts { get; set; }
            public bool Success { get; set; }
        }
    }
}
