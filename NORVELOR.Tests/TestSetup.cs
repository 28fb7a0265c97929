using System.Runtime.CompilerServices;

namespace NORVELOR.Tests
{
    /// <summary>
    /// Runs before any test: the app's settings file (Plugin.Settings replacement, under the local application data
    /// folder) goes to a fresh folder of this test run, so tests start logged out and leave the user's own alone.
    /// </summary>
    internal static class TestSetup
    {
        [ModuleInitializer]
        internal static void Initialize()
        {
            var folder = Path.Combine(Path.GetTempPath(), "norvelor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }
    }
}
