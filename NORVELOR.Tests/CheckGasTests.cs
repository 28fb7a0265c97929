/*
 * Tests for the check-gas flow, driven through a fresh app's text screen. They cover form
 * validation, address candidates in LocationSelectorPage, the current-location fill and the result
 * page. When the user says yes, they check the service order stored in the portal fixture. The
 * address lookup finishes after the submit tap returns, so the tests poll the screen with Until.
 * The last test calls DistanceTypeFromDistance directly at the edges of each range.
 */
using FormsPlatform;
using NORVELOR.BusinessLogic.NetworkServices;
using NORVELOR.Host;
using Xunit;
using static NORVELOR.BusinessLogic.NetworkServices.CheckGasAvailabilityService;

namespace NORVELOR.Tests
{
    /// <summary>
    /// Check gas availability from the menu: the form, the address candidates in LocationSelectorPage or the current
    /// location, then the result page and the service order (Cedar Hills data of the replacement server).
    /// </summary>
    [Collection("portal")]
    public class CheckGasTests
    {
        /// <summary>
        /// Button text used to find the submit element, and the result text shown when there is no
        /// service.
        /// </summary>
        private const string Submit = "Submit the Address", NoService = "We do not have gas service near the address";
        /// <summary>
        /// Its service orders are checked to see whether a run stored one.
        /// </summary>
        private readonly PortalFixture portal;

        public CheckGasTests(PortalFixture portal)
        {
            this.portal = portal;
        }

        /// <summary>
        /// The form with these fields typed (entries [3]..[8]: name, phone, email, address, city, zip).
        /// </summary>
        private static TextScreen Form(string name, string phone, string email, string address, string zip)
        {
            // Each form starts a fresh App, so no earlier screen state carries over.
            var screen = MainActivity.Start();
            screen.Menu();
            screen.Tap(screen.Number("Check gas availability"));
            string[] values = { name, phone, email, address, "Cedar Hills" };
            for (int i = 0; i < values.Length; i++)
            {
                // Entry numbers are fixed: i = 0 types the name into [3], and i = 4 types the city
                // into [7].
                screen.Type(3 + i, values[i]);
            }
            // The zip entry is [8], after the state, which is shown as text rather than an entry.
            screen.Type(8, zip);
            return screen;
        }

        /// <summary>
        /// The address lookup runs as a task the submit button does not wait for: show until the text is there.
        /// </summary>
        private static string Until(TextScreen screen, string text)
        {
            // Polls up to 101 times and returns the last rendering even without the text, so the
            // assertion that follows reports the failure.
            var shown = screen.Show();
            for (int i = 0; i < 100 && !shown.Contains(text); i++)
            {
                shown = screen.Show();
            }
            return shown;
        }

        [Fact]
        public void AddressNearAGasMainIsGuaranteedAndYesStoresTheOrder()
        {
            // Eight hex characters from a GUID make a name no other run uses, so Single finds only
            // this run's order.
            var name = "Gas " + Guid.NewGuid().ToString("N")[..8];
            var screen = Form(name, "3525550100", "jane@example.com", "240 Oak Avenue", "34471");
            screen.Tap(screen.Number(Submit));

            Assert.Contains("240 Oak Avenue, Cedar Hills, Florida, 34471 (Score: 100) | [2] (Select)", Until(screen, "== LocationSelectorPage"));
            screen.Tap(screen.Number("Select"));
            Assert.Contains("Great news!", Until(screen, "== CheckGasResultPage"));
            Assert.Contains("** alert: Success\nThank you! A Marketing representative", screen.Tap(screen.Number("Yes, please")));
            // The alert's OK leads back to the form.
            Assert.Contains(Submit, screen.Answer("OK"));

            var order = Assert.Single(portal.State.ServiceOrders, o => o.FullName == name);
            // The typed phone is stored in its formatted form, and the order is classed as
            // residential and Guaranteed.
            Assert.Equal(("(352)555-0100", "jane@example.com", "240 Oak Avenue", "Florida", "residential", "Guaranteed"),
                (order.PhoneNumber, order.Email, order.Address, order.State, order.AddressType, order.Availability));
        }

        [Fact]
        public void FarAddressIsTooFarAndNoCandidateHasNoService()
        {
            var name = "Gas " + Guid.NewGuid().ToString("N")[..8];
            // The phone is left empty, so the email alone is enough to get past validation here.
            var screen = Form(name, "", "jane@example.com", "900 Magnolia Drive", "34472");
            screen.Tap(screen.Number(Submit));
            Until(screen, "== LocationSelectorPage");
            // Cancel on the candidate list returns to the form without going on.
            Assert.DoesNotContain("LocationSelectorPage", screen.Tap(screen.Number("Cancel")));

            screen.Tap(screen.Number(Submit));
            Assert.Contains("900 Magnolia Drive, Cedar Hills, Florida, 34472", Until(screen, "== LocationSelectorPage"));
            screen.Tap(screen.Number("Select"));
            Assert.Contains(NoService, Until(screen, "== CheckGasResultPage"));
            Assert.Contains(Submit, screen.Tap(screen.Number("No, thank you")));

            // Entry [6] is the address. An unknown one goes straight to the no-service result,
            // with no candidate list.
            screen.Type(6, "77 Nowhere Road");
            screen.Tap(screen.Number(Submit));
            Assert.Contains(NoService, Until(screen, "== CheckGasResultPage"));
            Assert.Contains(Submit, screen.Tap(screen.Number("Cancel")));
            // The user never accepted an order, so none is stored for this name.
            Assert.DoesNotContain(portal.State.ServiceOrders, o => o.FullName == name);
        }

        [Fact]
        public void FormWithBadPhoneIsRefusedWithABadOrAGoodEmail()
        {
            // "352" is too short for a phone and "jane@" is not a valid email.
            var screen = Form("Jane Doe", "352", "jane@", "240 Oak Avenue", "34471");
            var shown = screen.Tap(screen.Number(Submit));
            Assert.Contains("** alert: Error\nPlease fill in the phone number or email field", shown);
            Assert.DoesNotContain("LocationSelectorPage", screen.Answer("OK"));

            // Entry [5] is the email. A valid email does not lift the refusal while the phone is
            // still invalid.
            screen.Type(5, "jane@example.com");
            Assert.Contains("** alert: Error\nPlease fill in the phone number or email field", screen.Tap(screen.Number(Submit)));
            Assert.DoesNotContain("LocationSelectorPage", screen.Answer("OK"));
        }

        [Fact]
        public void CurrentLocationFillsTheAddressOrTellsThereIsNoFix()
        {
            var screen = Form("", "", "", "", "");
            string shown;
            // The variable supplies a location fix for one tap only and is cleared in finally; the
            // fix fills in the address, city, state and zip.
            Environment.SetEnvironmentVariable(Xamarin.Essentials.Geolocation.LocationVariableName, "29.1808,-82.1365");
            try
            {
                shown = screen.Tap(screen.Number("Use my current location"));
            }
            finally
            {
                Environment.SetEnvironmentVariable(Xamarin.Essentials.Geolocation.LocationVariableName, null);
            }
            Assert.Contains("Address* | [6] entry : \"240 Oak Avenue\"\nCity* | [7] entry : \"Cedar Hills\"\nState | Florida\nZip* | [8] entry : \"34471\"", shown);

            // With the variable cleared there is no fix, so the second tap shows the error.
            shown = screen.Tap(screen.Number("Use my current location"));
            Assert.Contains("** alert: Error\nUnable to get your current location", shown);
            screen.Answer("OK");
        }

        [Theory]
        [InlineData(150.99, DistanceType.Guaranteed)]
        [InlineData(151, DistanceType.Possible)]
        [InlineData(300.99, DistanceType.Possible)]
        [InlineData(301, DistanceType.TooFar)]
        public void DistanceTypeFromDistanceBounds(double meters, DistanceType expected)
        {
            Assert.Equal(expected, new CheckGasAvailabilityService(new ServiceConfig()).DistanceTypeFromDistance(meters));
        }
    }
}
