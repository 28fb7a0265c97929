/*
 * Drives the app's own start through MainActivity and checks the login page's refusals, a
 * successful login and Cancel. It also checks that the session survives a fresh start until Log
 * Out ends it. Menus are compared as exact numbered rows for the logged-in and logged-out states.
 * StartLoggedOut gives each test the same starting point whatever session an earlier test left.
 * One step stops the server for a connection error and restarts it in a finally block.
 */
using FormsPlatform;
using NORVELOR.Host;
using Xunit;

namespace NORVELOR.Tests
{
    /// <summary>
    /// Log in, log out and the kept session, through the head's own start and the text screen.
    /// </summary>
    [Collection("portal")]
    public class LoginTests
    {
        private static readonly string[] LoggedInMenu =
        {
            "[1] Home", "[2] My Account", "[3] Profile", "[4] Billing History", "[5] My Rebates", "[6] Consumption",
            "[7] Tariff", "[8] Check gas availability", "[9] Gas Info", "[10] Log Out",
        };

        private static readonly string[] LoggedOutMenu =
        {
            "[1] Home", "[2] Log In", "[3] Tariff", "[4] Check gas availability", "[5] Gas Info",
        };

        private readonly PortalFixture portal;

        public LoginTests(PortalFixture portal)
        {
            this.portal = portal;
        }

        /// <summary>
        /// Only numbered lines such as "[2] Log In", so both the order and the count of items are
        /// checked.
        /// </summary>
        private static string[] Rows(string menu) => menu.Split('\n').Where(line => line.StartsWith("[")).ToArray();

        /// <summary>
        /// A fresh app, logged out through its menu if the kept session says logged in, with the menu open.
        /// </summary>
        private static TextScreen StartLoggedOut()
        {
            var screen = MainActivity.Start();
            var menu = screen.Menu();
            // Log Out ends a kept session. Otherwise Home is tapped, which also leaves the menu,
            // so both paths end on a page.
            screen.Tap(menu.Contains("Log Out") ? screen.Number("Log Out") : screen.Number("Home"));
            screen.Menu();
            return screen;
        }

        [Fact]
        public void LoginRefusesEmptyFieldsAWrongPasswordAndNoServerThenOpensMyAccount()
        {
            var screen = StartLoggedOut();
            var shown = screen.Tap(screen.Number("Log In"));
            Assert.StartsWith("== LoginPage ==", shown);

            // An empty username is reported before the password is looked at.
            shown = screen.Tap(screen.Number("(Log In)"));
            Assert.Contains("** alert: Unable to login\nUsername should not be empty", shown);
            screen.Answer("OK");
            screen.Type(screen.Number("Username"), "jdoe");
            shown = screen.Tap(screen.Number("(Log In)"));
            Assert.Contains("** alert: Unable to login\nPassword should not be empty", shown);
            screen.Answer("OK");

            screen.Type(screen.Number("Password"), "Wrong1");
            shown = screen.Tap(screen.Number("(Log In)"));
            Assert.Contains("** alert: Error\nUnable to log in (Invalid user name or password)", shown);
            // Dismissing the error returns to the login page with its Log In button still in
            // place.
            shown = screen.Answer("OK");
            Assert.StartsWith("== LoginPage ==", shown);
            Assert.Contains("[4] (Log In)", shown);

            screen.Type(screen.Number("Password"), "Welcome123");
            portal.Stop();
            try
            {
                shown = screen.Tap(screen.Number("(Log In)"));
            }
            finally
            {
                portal.Start();
            }
            Assert.Contains("** alert: Error\nUnable to log in (Connection timed out)", shown);
            screen.Answer("OK");
            // The typed fields are still filled, so the same tap now logs in and lands on My
            // Account.
            shown = screen.Tap(screen.Number("(Log In)"));
            Assert.StartsWith("== HomePage ==", shown);
            Assert.Contains("# My Account", shown);
            Assert.Contains("Name | Jane M Doe", shown);
            Assert.Equal(LoggedInMenu, Rows(screen.Menu()));
            screen.Tap(screen.Number("Log Out"));
        }

        [Fact]
        public void CancelClosesTheLoginPageAndLogOutEndsTheSessionKeptForANewApp()
        {
            var screen = StartLoggedOut();
            screen.Tap(screen.Number("Log In"));
            var shown = screen.Tap(screen.Number("Cancel"));
            Assert.StartsWith("== HomePage ==", shown);
            Assert.Contains("Tip of the Day", shown);

            screen.Menu();
            screen.Tap(screen.Number("Log In"));
            screen.Type(screen.Number("Username"), "jdoe");
            screen.Type(screen.Number("Password"), "Welcome123");
            screen.Tap(screen.Number("(Log In)"));
            // A new app instance must find the kept session and show the logged-in menu.
            screen = MainActivity.Start();
            Assert.Equal(LoggedInMenu, Rows(screen.Menu()));
            shown = screen.Tap(screen.Number("My Account"));
            Assert.Contains("Name | Jane M Doe", shown);

            screen.Menu();
            shown = screen.Tap(screen.Number("Log Out"));
            Assert.Contains("Tip of the Day", shown);
            Assert.DoesNotContain("# My Account", shown);
            Assert.Equal(LoggedOutMenu, Rows(screen.Menu()));
            // Log Out also clears the kept session, so another fresh app starts logged out.
            Assert.Equal(LoggedOutMenu, Rows(MainActivity.Start().Menu()));
        }
    }
}
