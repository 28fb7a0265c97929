using System.Text.RegularExpressions;

namespace NORVELOR.Helpers.StringValidation
{
    public static class PhoneNumberValidator
    {
        /// <summary>
        /// A 10-digit US number, plain or punctuated as "(555)555-0100", "(555) 555-0100",
        /// "555-555-0100" or "555.555.0100"; null is invalid.
        /// </summary>
        public static bool IsUSNumberValid(string phoneNumber)
        {
            return phoneNumber != null && Regex.IsMatch(phoneNumber, @"^(\(\d{3}\) ?|\d{3}[-. ]?)\d{3}[-. ]?\d{4}$");
        }
    }
}
