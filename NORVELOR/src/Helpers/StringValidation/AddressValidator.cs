using System.Text.RegularExpressions;

namespace NORVELOR.Helpers.StringValidation
{
    public static class AddressValidator
    {
        /// <summary>
        /// A US ZIP code: 5 digits, optionally followed by "-" and 4 digits; null is invalid.
        /// </summary>
        public static bool IsZipCodeValid(string zip)
        {
            return zip != null && Regex.IsMatch(zip, @"^\d{5}(-\d{4})?$");
        }
    }
}
