using System.Collections.Generic;
using System.Linq;

namespace NORVELOR.Helpers
{
    /// <summary>
    /// The card types offered for payment, their names in the Card Type list, and the type a card
    /// number belongs to by its leading digits.
    /// </summary>
    public static class CreditCardHelper
    {
        private static readonly Dictionary<CreditCardType, string> Names = new Dictionary<CreditCardType, string>
        {
            { CreditCardType.Visa, "Visa" },
            { CreditCardType.MasterCard, "MasterCard" },
            { CreditCardType.AmericanExpress, "American Express" },
            { CreditCardType.Discover, "Discover" },
        };

        /// <summary>
        /// In the order of the Card Type list.
        /// </summary>
        public static IEnumerable<CreditCardType> All()
        {
            return Names.Keys.OrderBy(type => type);
        }

        public static string CardNameForType(CreditCardType type)
        {
            return Names[type];
        }

        /// <summary>
        /// null when no type has that name.
        /// </summary>
        public static CreditCardType? TypeForName(string cardName)
        {
            var match = Names.Where(pair => pair.Value == cardName).ToList();
            return match.Count == 0 ? (CreditCardType?)null : match[0].Key;
        }

        /// <summary>
        /// By the issuer prefix: 4 Visa; 51-55 and 2221-2720 MasterCard; 34 and 37 American
        /// Express; 6011, 644-649 and 65 Discover. null for any other number.
        /// </summary>
        public static CreditCardType? TypeForCreditCardNumber(string cardNumber)
        {
            if (string.IsNullOrEmpty(cardNumber) || !cardNumber.All(char.IsDigit))
            {
                return null;
            }

            if (cardNumber.StartsWith("4"))
            {
                return CreditCardType.Visa;
            }
            if (cardNumber.StartsWith("34") || cardNumber.StartsWith("37"))
            {
                return CreditCardType.AmericanExpress;
            }
            if (cardNumber.StartsWith("6011") || cardNumber.StartsWith("65") || PrefixInRange(cardNumber, 644, 649))
            {
                return CreditCardType.Discover;
            }
            if (PrefixInRange(cardNumber, 51, 55) || PrefixInRange(cardNumber, 2221, 2720))
            {
                return CreditCardType.MasterCard;
            }

            return null;
        }

        /// <summary>
        /// Whether the number's first digits, as many as the bounds have, lie between them.
        /// </summary>
        private static bool PrefixInRange(string cardNumber, int from, int to)
        {
            var length = from.ToString().Length;
            if (cardNumber.Length < length)
            {
                return false;
            }

            var prefix = int.Parse(cardNumber.Substring(0, length));
            return prefix >= from && prefix <= to;
        }
    }
}
