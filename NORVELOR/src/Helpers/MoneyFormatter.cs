using System.Globalization;

namespace NORVELOR.Helpers
{
    /// <summary>
    /// Amounts in US dollars as text, always with two decimals.
    /// </summary>
    public static class MoneyFormatter
    {
        private static readonly CultureInfo MoneyCulture = new CultureInfo("en-US");

        /// <summary>
        /// 1234.5 gives "1,234.50"; with prependedWithCurrencyCode "$1,234.50"; without grouping
        /// "1234.50", which decimal.TryParse reads back with NumberStyles.Currency and en-US.
        /// </summary>
        public static string StringFromMoneyValue(decimal value, bool prependedWithCurrencyCode = false, bool useGrouping = true)
        {
            var format = (NumberFormatInfo)MoneyCulture.NumberFormat.Clone();
            if (!useGrouping)
            {
                format.NumberGroupSeparator = "";
                format.CurrencyGroupSeparator = "";
            }

            return value.ToString(prependedWithCurrencyCode ? "C2" : "N2", format);
        }
    }
}
