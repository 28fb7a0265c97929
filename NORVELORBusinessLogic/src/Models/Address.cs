/*
 * Holds a postal address as five independent strings; no field is validated or required.
 */
namespace NORVELOR.BusinessLogic.Models
{
    public struct Address
    {
        public string Street { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }

        public string Country { get; set; }
    }
}
