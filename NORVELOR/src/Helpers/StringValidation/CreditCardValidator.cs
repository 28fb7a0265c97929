using System.Linq;

namespace NORVELOR.Helpers.StringValidation
{
    public static class CreditCardValidator
    {
        /// <summary>
        /// Digits only, the prefix and length of the given type (Visa 13, 16 or 19; MasterCard 16;
        /// American Express 15; Discover 16 or 19), and the Luhn check digit.
        /// </summary>
        public static bool IsCardNumberValid(CreditCardType type, string cardNumber)
        {
            if (CreditCardHelper.TypeForCreditCardNumber(cardNumber) != type)
            {
                return false;
            }

            return LengthsOf(type).Contains(cardNumber.Length) && PassesLuhnCheck(cardNumber);
        }

        /// <summary>
        /// 4 digits for American Express, 3 for the other types.
        /// </summary>
        public static bool IsCVVCodeValid(CreditCardType type, string cvv)
        {
            var length = type == CreditCardType.AmericanExpress ? 4 : 3;
            return cvv != null && cvv.Length == length && cvv.All(char.IsDigit);
        }

        private static int[] LengthsOf(CreditCardType type)
        {
            switch (type)
            {
                case CreditCardType.Visa:
                    return new[] { 13, 16, 19 };
                case CreditCardType.AmericanExpress:
                    return new[] { 15 };
                case CreditCardType.Discover:
                    return new[] { 16, 19 };
                default:
                    return new[] { 16 };
            }
        }

        /// <summary>
        /// From the right, every second digit is doubled (less 9 above 9); the sum must end in 0.
        /// </summary>
        private static bool PassesLuhnCheck(string cardNumber)
        {
            var sum = 0;
            for (var i = 0; i < cardNumber.Length; i++)
            {
                var digit = cardNumber[cardNumber.Length - 1 - i] - '0';
                if (i % 2 == 1)
                {
                    digit *= 2;
                    if (digit > 9)
                    {
                        digit -= 9;
                    }
                }
                sum += digit;
            }

            return sum % 10 == 0;
        }
    }
}
