using System.Text.RegularExpressions;

namespace NORVELOR.Helpers.StringValidation
{
    public static class EmailValidator
    {
        /// <summary>
        /// name@domain.tld with no spaces and a single "@"; null or empty is invalid.
        /// </summary>
        public static bool IsEmailValid(string email)
        {
            return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
