using System;

namespace NORVELOR.BusinessLogic.Helpers
{
    /// <summary>
    /// String extensions.
    /// Already implemented String extensions in .Net
    /// More additional String extensions https://www.nuget.org/packages/Nancy.String.Extensions/
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Capitalize the first letter of the current string.
        /// </summary>
        /// <param name="s">The string to capitalize.</param>
        /// <returns>
        /// The capitalized string.
        /// </returns>
        /// <example>"user" = "User"</example>
        public static string Capitalized(this string s)
        {
            // Null and empty both give "", so null never comes back.
            if(string.IsNullOrEmpty(s)) {
                return "";
            }
            var chars = s.ToCharArray();
            // Only the first char changes, e.g. "user" gives "User"; the rest is untouched and
            // ToUpper uses the current culture.
            chars[0] = char.ToUpper(chars[0]);
            return new string(chars);
        }
    }
}
