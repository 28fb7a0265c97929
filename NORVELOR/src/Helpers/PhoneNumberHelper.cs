using System.Linq;

namespace NORVELOR.Helpers
{
    /// <summary>
    /// US phone numbers as stored by the server (any punctuation, 7 or 10 digits) turned into the
    /// forms the screens use.
    /// </summary>
    public static class PhoneNumberHelper
    {
        /// <summary>
        /// Display form: 10 digits give "(555) 555-0100", 7 digits "555-0100"; anything else is
        /// shown as stored.
        /// </summary>
        public static string FormatPhoneNumber(string phoneNumber)
        {
            var digits = DigitsOf(phoneNumber);
            switch (digits.Length)
            {
                case 10:
                    return $"({digits.Substring(0, 3)}) {digits.Substring(3, 3)}-{digits.Substring(6)}";
                case 7:
                    return $"{digits.Substring(0, 3)}-{digits.Substring(3)}";
                default:
                    return phoneNumber;
            }
        }

        /// <summary>
        /// Editable form for the "(XXX)XXX-XXXX" masked entry: 10 digits give "(555)555-0100";
        /// otherwise only the digits are kept, for the user to complete.
        /// </summary>
        public static string NormalizePhoneNumber(string phoneNumber)
        {
            var digits = DigitsOf(phoneNumber);
            if (digits.Length == 10)
            {
                return $"({digits.Substring(0, 3)}){digits.Substring(3, 3)}-{digits.Substring(6)}";
            }

            return digits;
        }

        private static string DigitsOf(string text)
        {
            return new string(text.Where(char.IsDigit).ToArray());
        }
    }
}
