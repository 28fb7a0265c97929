/*
 * Checks the start screen against the shared portal fixture. With the server up, it shows one of
 * the server's tips and the five menu entries. With the server down, it offers Retry, which loads
 * the tip once the server is back.
 */
using NORVELOR.Host;
using Xunit;

namespace NORVELOR.Tests
{
    /// <summary>
    /// The start through the head's own setup: the side menu and the home screen with the tip of the day.
    /// </summary>
    [Collection("portal")]
    public class StartTests
    {
        private readonly PortalFixture portal;

        public StartTests(PortalFixture portal)
        {
            this.portal = portal;
        }

        [Fact]
        public void StartShowsTheMenuAndTheServersTipOfTheDay()
        {
            var screen = MainActivity.Start();

            // Passes when any tip's body is on the screen, so the check does not depend on which
            // tip the server picks.
            Assert.Contains(portal.State.Tips, tip => screen.Show().Contains("web html: " + tip.Body));
            var menu = screen.Menu();
            // Only the lines starting with "[" are compared, in order, so other menu text does not
            // affect the check.
            Assert.Equal(new[] { "[1] Home", "[2] Log In", "[3] Tariff", "[4] Check gas availability", "[5] Gas Info" },
                menu.Split('\n').Where(line => line.StartsWith("[")));
        }

        [Fact]
        public void WithoutServerRetryShowsTheTipOnceTheServerAnswers()
        {
            portal.Stop();
            string shown;
            FormsPlatform.TextScreen screen;
            try
            {
                screen = MainActivity.Start();
                shown = screen.Show();
            }
            finally
            {
                // Restarted even if Start or Show throws, so the shared portal is running for the
                // retry below and for the collection's other tests.
                portal.Start();
            }

            Assert.Contains("(Retry)", shown);
            Assert.Contains("** alert: Error\nUnable to load tips of the day, please try again later", shown);
            screen.Answer("OK");
            shown = screen.Tap(screen.Number("Retry"));
            Assert.DoesNotContain("(Retry)", shown);
            Assert.Contains(portal.State.Tips, tip => shown.Contains("web html: " + tip.Body));
        }
    }
}
