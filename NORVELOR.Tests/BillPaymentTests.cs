/*
 * Bill-payment flows through the text screen as the default login, plus direct checks of the card
 * and zip rules the form uses. The shown Balance belongs to the location on screen. A payment to
 * another picked location leaves it unchanged and lowers that location's balance in the fixture
 * instead. Element numbers are worked out from fixed offsets, so the helpers depend on the form's
 * layout.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using FormsPlatform;
using NORVELOR.Helpers;
using NORVELOR.Helpers.StringValidation;
using NORVELOR.Host;
using Xunit;

using static NORVELOR.Tests.AppSession;

namespace NORVELOR.Tests
{
    /// <summary>
    /// Bill payment from My Account as jdoe: a new card, a saved method and the survey, saving and removing a method,
    /// the card scan; then the card and zip rules the form rests on. Balances are compared before and after only.
    /// </summary>
    [Collection("portal")]
    public class BillPaymentTests
    {
        /// <summary>
        /// Its state supplies location balances, stored comments and payment profiles to check
        /// against.
        /// </summary>
        private readonly PortalFixture portal;

        public BillPaymentTests(PortalFixture portal)
        {
            this.portal = portal;
        }



        /// <summary>
        /// Takes the first "Balance | ..." value and parses it as en-US currency: "$1,234.56" gives
        /// 1234.56, and a value in parentheses parses as negative.
        /// </summary>
        private static decimal Balance(string shown) =>
            decimal.Parse(Regex.Match(shown, @"\nBalance \| (\S+)").Groups[1].Value, NumberStyles.Currency, new CultureInfo("en-US"));

        /// <summary>
        /// Balance of one named location, read from the fixture rather than the screen.
        /// </summary>
        private decimal PineStreetBalance() =>
            portal.State.Customers.Single(c => c.UserName == "jdoe").Locations.Single(l => l.Address == "35 Pine Street").Balance;

        /// <summary>
        /// Pay my Bill, the location (if given) and the method picked and the amount typed; gives the number of the
        /// payment section's first element (Scan credit card for a new card).
        /// </summary>
        private static int Open(TextScreen screen, string method, string amount, string location = null)
        {
            // The form opens on the default location unless one is picked.
            screen.Tap(screen.Number("(Pay my Bill)"));
            if (location != null)
            {
                screen.Pick(screen.Number("picker Location"), location);
            }
            screen.Pick(screen.Number("picker Payment Method"), method);
            // The amount entry is the element right after the method picker.
            screen.Type(screen.Number("picker Payment Method") + 1, amount);
            // The payment section starts seven elements after Submit Payment. From there, +2 is
            // the number, +3 the month, +4 the year, +5 the code and +6 the save switch.
            return screen.Number("(Submit Payment)") + 7;
        }

        private static void NewCard(TextScreen screen, int first, string number, bool save)
        {
            screen.Type(first + 2, number);
            // The month label is built as "12 - " plus the month name in the current culture,
            // matching the picker's text.
            screen.Pick(first + 3, $"12 - {new DateTime(2000, 12, 1):MMMM}");
            // Two years ahead keeps the new card unexpired whenever the test runs.
            screen.Pick(first + 4, (DateTime.Now.Year + 2).ToString());
            screen.Type(first + 5, "123");
            if (save)
            {
                screen.Tap(first + 6);
            }
        }

        /// <summary>
        /// Submit Payment and the confirmation's continue button (Pay or Proceed with Overpayment).
        /// </summary>
        private static string Submit(TextScreen screen)
        {
            var shown = screen.Tap(screen.Number("(Submit Payment)"));
            // A Yes/No question may come first and is answered No. The continue label is then read
            // from "answer: X | Cancel"; for "answer: Pay | Cancel" the answer sent is "Pay".
            shown = shown.Contains("answer: Yes | No") ? screen.Answer("No") : shown;
            return screen.Answer(Regex.Match(shown, @"answer: (.*) \| Cancel").Groups[1].Value);
        }

        [Fact]
        public void NewCardIsRefusedWhenInvalidThenItAndASavedCardPayThePickedLocation()
        {
            var screen = LogIn();
            var before = Balance(screen.Show());
            var pineStreet = PineStreetBalance();
            var first = Open(screen, "New Credit Card", "5", "35 Pine Street, Cedar Hills");
            // This number is refused by the card-number check (see the rules test below), so the
            // first submit must show the error.
            NewCard(screen, first, "4111111111111112", save: false);

            Assert.Contains("** alert: Error\nIncorrect fields are marked with red", screen.Tap(screen.Number("(Submit Payment)")));
            screen.Answer("OK");
            screen.Type(first + 2, "4111111111111111");
            // The corrected number goes into the same entry, and the rest of the form is kept.
            var survey = Submit(screen);

            Assert.StartsWith("== BillPaymentSurveyPage ==", survey);
            Assert.Matches(@"\nAmount: \$5\.00\nConfirmation: P\d+\nDate: ", survey);
            // The payment went to the picked location, so the balance shown for the default
            // location is unchanged.
            Assert.Equal(before, Balance(screen.Tap(screen.Number("(Close)"))));
            Open(screen, "Saved Card - XXXX1111", "1", "35 Pine Street, Cedar Hills");
            Submit(screen);
            Assert.Equal(before, Balance(screen.Tap(screen.Number("(Close)"))));
            // Both payments, 5 and 1, went to Pine Street: 6 in all.
            Assert.Equal(pineStreet - 6, PineStreetBalance());
            LogOut(screen);
        }

        [Fact]
        public void SavedMethodPaysAnOverpaymentAndTheSurveySendsTheComment()
        {
            var screen = LogIn();
            var before = Balance(screen.Show());
            // One more than the balance, or 1 when nothing is owed. A balance of 42.10 gives
            // 43.10, which brings up the overpayment question.
            var amount = Math.Max(before, 0) + 1;
            Open(screen, "Saved Card - XXXX1111", amount.ToString(CultureInfo.InvariantCulture));

            Assert.Contains("which is more than is owed at this time", screen.Tap(screen.Number("(Submit Payment)")));
            var survey = screen.Answer("Proceed with Overpayment");
            Assert.Contains($"Amount: ${amount:0.00}", survey);
            // The GUID makes the text unique, so the stored comment found below can only be this
            // one.
            var comment = "Quick and easy " + Guid.NewGuid().ToString("N");
            screen.Type(screen.Number("editor"), comment);

            Assert.Contains("** alert: Success\nThank you for your feedback!", screen.Tap(screen.Number("(Submit)")));
            Assert.Contains(portal.State.Comments, c => c.Text == comment && c.UserName == "jdoe");
            // The survey's OK returns to My Account, where the default location now shows the
            // amount taken off.
            Assert.Equal(before - amount, Balance(screen.Answer("OK")));
            LogOut(screen);
        }

        [Fact]
        public void SavedCardIsOfferedItsRefusalShownAndItIsRemoved()
        {
            var screen = LogIn();
            // The save switch is tapped, so this payment also stores the card as a payment method.
            NewCard(screen, Open(screen, "New Credit Card", "1"), "4012888888881881", save: true);
            Submit(screen);
            screen.Tap(screen.Number("(Close)"));
            Open(screen, "Saved Card - XXXX1881", "1");
            var profile = portal.State.Customers.Single(c => c.UserName == "jdoe").PaymentProfiles.Single(p => p.CCNumber == "XXXX1881");
            // The fixture's profile is changed after the form has loaded it, so the expiry is only
            // caught on submit.
            profile.CCExpYear = 2020;

            Assert.Contains("** alert: Error\nThe saved card has expired", Submit(screen));
            screen.Answer("OK");
            Assert.Contains("Payment Method was successfully deleted", screen.Tap(screen.Number("(Remove this Payment Method)")));
            screen.Answer("OK");
            // Opening the picker shows its choices; the removed card must be gone from them and
            // from every customer in the fixture.
            Assert.DoesNotContain("XXXX1881", screen.Tap(screen.Number("picker Payment Method")));
            Assert.DoesNotContain(portal.State.Customers.SelectMany(c => c.PaymentProfiles), p => p.CCNumber == "XXXX1881");
            LogOut(screen);
        }

        [Fact]
        public void ScanCreditCardFillsTheCardFieldsFromTheCamera()
        {
            var screen = LogIn();
            var scan = Open(screen, "New Credit Card", "1");
            // The camera reads the sample given by this variable, for the first tap only; clearing
            // it in finally keeps the setting from reaching later scans or other tests, even when
            // the tap throws.
            Environment.SetEnvironmentVariable(StandIns.Camera.Setting, Path.Combine(AppContext.BaseDirectory, "camera", "card-luhn-fail.pbm"));
            string failed;
            try
            {
                failed = screen.Tap(scan);
            }
            finally
            {
                Environment.SetEnvironmentVariable(StandIns.Camera.Setting, null);
            }
            // The second tap runs with the variable cleared, so the camera reads its default
            // source.
            var shown = screen.Tap(scan);

            // The failed scan leaves the number empty and the month unselected.
            Assert.Contains($"[{scan + 2}] entry : \"\"\nExpiration Month | [{scan + 3}] picker Expiration Month: <select month>", failed);
            Assert.Contains($"Visa\nCard Number | [{scan + 2}] entry : \"4556737586899855\"\nExpiration Month | [{scan + 3}] picker Expiration Month: 08 - ", shown);
            Assert.Contains("picker Expiration Year: 2027", shown);
            LogOut(screen);
        }

        [Theory]
        [InlineData("4111111111111111", CreditCardType.Visa)]
        [InlineData("5500000000000004", CreditCardType.MasterCard)]
        [InlineData("378282246310005", CreditCardType.AmericanExpress)]
        [InlineData("6445644564456445", CreditCardType.Discover)]
        [InlineData("3530111333300000", null)]
        [InlineData("4111-1111-1111-1111", null)]
        public void CardTypeFollowsTheIssuerPrefix(string number, CreditCardType? type)
        {
            Assert.Equal(type, CreditCardHelper.TypeForCreditCardNumber(number));
        }

        [Fact]
        public void CardNumberCodeAndZipRules()
        {
            Assert.True(CreditCardValidator.IsCardNumberValid(CreditCardType.Visa, "4111111111111111"));
            // The American Express number has 15 digits, one fewer than the others here.
            Assert.True(CreditCardValidator.IsCardNumberValid(CreditCardType.AmericanExpress, "378282246310005"));
            Assert.False(CreditCardValidator.IsCardNumberValid(CreditCardType.Visa, "4111111111111112"));
            Assert.False(CreditCardValidator.IsCardNumberValid(CreditCardType.MasterCard, "4111111111111111"));
            // Fourteen digits is too short for Visa, even with the right prefix.
            Assert.False(CreditCardValidator.IsCardNumberValid(CreditCardType.Visa, "41111111111111"));
            Assert.False(CreditCardValidator.IsCVVCodeValid(CreditCardType.AmericanExpress, "123"));
            Assert.False(CreditCardValidator.IsCVVCodeValid(CreditCardType.Visa, "12a"));
            Assert.True(AddressValidator.IsZipCodeValid("34471-0001"));
            Assert.False(AddressValidator.IsZipCodeValid("3447"));
        }
    }
}
