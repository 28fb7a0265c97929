/*
 * One contact point, such as an office, with address, phone, email, hours and web links. Latitude
 * and Longitude are strings here, so they must be parsed before building Coordinates.
 */
using System;

namespace NORVELOR.BusinessLogic.NetworkModels
{
    public class ContactNetworkModel
    {
        public int ID { get; set; }
        public string Type { get; set; }

        public string Title { get; set; }

        public string City { get; set; }
        public string Email { get; set; }
        public string Fax { get; set; }
        public string Hours { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string MapURL { get; set; }
        public string Phone { get; set; }
        public string State { get; set; }
        public string Street { get; set; }

        public string URL { get; set; }
        public string Zip { get; set; }
    }
}
