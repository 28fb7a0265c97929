/*
 * End-to-end tests that log in through the app's text screen and check what it renders against the
 * shared portal fixture's state. They also check that actions change that state, such as enrolling
 * in e-billing or updating the profile. The last two tests exercise the mask behavior and the
 * validators directly, with no session. Every test in the "portal" collection shares one fixture,
 * and xUnit runs them one after another.
 */
using FormsPlatform;
using NORVELOR.Behaviors;
using NORVELOR.Helpers.StringValidation;
using NORVELOR.Host;
using UtilityPortal;
using Xamarin.Forms;
using Xunit;

using static NORVELOR.Tests.AppSession;

namespace NORVELOR.Tests
{
    /// <summary>
    /// My Account and Profile, logged in through the app: jdoe's account info and e-billing campaign, asmith's profile
    /// (the payments go to jdoe); then the profile's validation rules and phone mask.
    /// </summary>
    [Collection("portal")]
    public class AccountProfileTests
    {
        /// <summary>
        /// Read directly to get expected values and to see the server-side effects of taps.
        /// </summary>
        private readonly PortalFixture portal;

        public AccountProfileTests(PortalFixture portal)
        {
            this.portal = portal;
        }




        [Fact]
        public void MyAccountShowsTheServersAccountAndEnrolsInEBilling()
        {
            // Expected values come from the first location of that customer in the fixture, so the
            // test follows whatever the fixture holds.
            var location = portal.State.Customers.Single(c => c.UserName == "jdoe").Locations[0];
            var screen = LogIn("jdoe", "Welcome123");

            var shown = screen.Show();
            Assert.Contains("Balance | " + PortalState.Money(location.Balance) + "\n", shown);
            // The due date expected is that of the last bill in the location's list.
            Assert.Contains("Due Date | " + location.Bills.Last().DueDate.Value.ToString("d") + "\n", shown);

            // Number finds an element's number from text in the rendering; Tap returns the screen
            // rendered after the tap.
            shown = screen.Tap(screen.Number("Switch to e-billing"));
            Assert.Contains("** alert: Information\nYou are now enrolled in paperless billing.", shown);
            // Checks the flag changed in the fixture's state, not only that the alert appeared.
            Assert.True(location.EletronicBill);
            shown = screen.Answer("OK");
            Assert.DoesNotContain("E-Billing Alert", shown);
            // The banner must stay gone after a tap elsewhere too, not only right after the alert
            // closes.
            shown = screen.Tap(screen.Number("(button)"));
            Assert.DoesNotContain("E-Billing Alert", shown);
            Assert.Contains("Balance | " + PortalState.Money(location.Balance) + "\n", shown);

            screen.Tap(screen.Number("Pay my Bill"));
            Assert.Contains("(Submit Payment)", screen.Show());
            LogOut(screen);
        }

        [Fact]
        public void ProfileUpdateIsRefusedForABadEmailAndShownInAccountInfo()
        {
            var screen = LogIn("asmith", "Spring2026");
            screen.Menu();
            screen.Tap(screen.Number("Profile"));
            var shown = screen.Show();
            Assert.Contains("picker State: Florida", shown);

            // An address with no dot in its domain, which the validator below also refuses, so the
            // update is blocked.
            screen.Type(screen.Number("@"), "alan@bakery");
            shown = screen.Tap(screen.Number("(Update)"));
            Assert.Contains("** alert: Error\nPlease check entered data, some fields are incorrect", shown);
            screen.Answer("OK");

            // The remainder 0–99999 makes the address differ between runs, so the later check can
            // only match what this run stored.
            var email = $"alan{Environment.TickCount64 % 100000}@bakery.example";
            screen.Type(screen.Number("@"), email);
            // The phone entry is found by its masked prefix; ten digits typed come back as
            // "(352)555-0177", while My Account later shows it with a space after the area code.
            shown = screen.Type(screen.Number("entry : \"(352)"), "3525550177");
            Assert.Contains("entry : \"(352)555-0177\"", shown);
            shown = screen.Tap(screen.Number("(Update)"));
            Assert.Contains("** alert: Success\nYour profile was updated", shown);
            screen.Answer("OK");

            screen.Menu();
            screen.Tap(screen.Number("My Account"));
            shown = screen.Show();
            Assert.Contains($"Email | {email}\n", shown);
            Assert.Contains("Phone | (352) 555-0177\n", shown);
            LogOut(screen);
        }

        /// <summary>
        /// Digits are laid into the X slots in order: "352-555-0177 99" gives the digits
        /// 352555017799, and the two beyond the tenth slot are dropped. A short input fills only as
        /// far as it goes, so "(352)55" stays as typed.
        /// </summary>
        [Theory]
        [InlineData("3525550177", "(352)555-0177")]
        [InlineData("352-555-0177 99", "(352)555-0177")]
        [InlineData("(352)55", "(352)55")]
        [InlineData("(352", "(352")]
        public void MaskedBehaviorLaysTheDigitsIntoTheMask(string typed, string shown)
        {
            var entry = new Entry();
            entry.Behaviors.Add(new MaskedBehavior { Mask = "(XXX)XXX-XXXX" });
            // Setting Text is what triggers the behavior to reformat the text.
            entry.Text = typed;
            Assert.Equal(shown, entry.Text);
        }

        [Fact]
        public void ProfileFieldsAreValidatedAsTheViewModelAsks()
        {
            Assert.True(EmailValidator.IsEmailValid("alan@bakery.example"));
            // Empty and null count as invalid along with malformed addresses.
            Assert.All(new[] { "alan@bakery", "alan smith@bakery.example", "a@b@c.example", "", null },
                email => Assert.False(EmailValidator.IsEmailValid(email)));
            Assert.All(new[] { "(352)555-0177", "352-555-0177", "3525550177" },
                phone => Assert.True(PhoneNumberValidator.IsUSNumberValid(phone)));
            // Seven digits with no area code is refused.
            Assert.All(new[] { "(352)55", "555-0177", null }, phone => Assert.False(PhoneNumberValidator.IsUSNumberValid(phone)));
            Assert.All(new[] { "34471", "34471-1234" }, zip => Assert.True(AddressValidator.IsZipCodeValid(zip)));
            // A zip is valid only as five digits or five plus four; a partial extension or a
            // letter fails.
            Assert.All(new[] { "3447", "34471-12", "3447a", null }, zip => Assert.False(AddressValidator.IsZipCodeValid(zip)));
        }
    }
}
