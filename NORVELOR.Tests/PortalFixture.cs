using FormsPlatform;
using Microsoft.AspNetCore.Builder;
using NORVELOR.BusinessLogic.SettingsAccess;
using NORVELOR.Host;
using UtilityPortal;
using Xunit;

namespace NORVELOR.Tests
{
    /// <summary>
    /// The tests that need the server: one collection, so they run one after another (NORVELOR_SERVER is
    /// process-wide) on one shared server.
    /// </summary>
    [CollectionDefinition("portal")]
    public class PortalCollection : ICollectionFixture<PortalFixture>
    {
    }

    /// <summary>
    /// The replacement of the utility's portal and the ArcGIS services (stubs/UtilityPortal), started in the test
    /// process on a free loopback port, with NORVELOR_SERVER pointing the app at it. Stop and Start take it down and
    /// bring it back on the same port with the same state (sessions and changes kept).
    /// </summary>
    public class PortalFixture : IDisposable
    {
        private WebApplication app;

        /// <summary>
        /// The server's state, loaded from its data.json (comments and service orders it stored are in it).
        /// </summary>
        public PortalState State { get; } = Portal.LoadState();

        /// <summary>
        /// e.g. http://127.0.0.1:41234
        /// </summary>
        public string BaseUrl { get; }

        public PortalFixture()
        {
            app = Portal.Start("http://127.0.0.1:0", State);
            BaseUrl = new Uri(app.Urls.First()).GetLeftPart(UriPartial.Authority);
            Environment.SetEnvironmentVariable(ServerSetting.VariableName, BaseUrl);
        }

        public bool IsRunning => app != null;

        /// <summary>
        /// Stops answering: the app's calls then fail as with no connection.
        /// </summary>
        public void Stop()
        {
            if (app != null)
            {
                app.StopAsync().GetAwaiter().GetResult();
                app.DisposeAsync().AsTask().GetAwaiter().GetResult();
                app = null;
            }
        }

        /// <summary>
        /// Answers again, on the same port and state.
        /// </summary>
        public void Start()
        {
            app ??= Portal.Start(BaseUrl, State);
            Environment.SetEnvironmentVariable(ServerSetting.VariableName, BaseUrl);
        }

        public void Dispose()
        {
            Stop();
        }
    }

    /// <summary>
    /// The app driven as a customer would: a fresh app logged in through the menu (a session left by another test
    /// is logged out first; the app then shows My Account), and logging out.
    /// </summary>
    public static class AppSession
    {
        public static TextScreen LogIn(string username = "jdoe", string password = "Welcome123")
        {
            var screen = MainActivity.Start();
            if (screen.Menu().Contains("Log Out"))
            {
                screen.Tap(screen.Number("Log Out"));
                screen.Menu();
            }
            screen.Tap(screen.Number("Log In"));
            screen.Type(screen.Number("Username"), username);
            screen.Type(screen.Number("Password"), password);
            screen.Tap(screen.Number("(Log In)"));
            return screen;
        }

        public static void LogOut(TextScreen screen)
        {
            screen.Menu();
            screen.Tap(screen.Number("Log Out"));
        }
    }
}
