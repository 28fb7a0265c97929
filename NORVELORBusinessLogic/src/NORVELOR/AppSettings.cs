/*
 * Persists the signed-in session (username, token, account number and location id) in the platform
 * settings store through static properties, so every instance and caller reads the same stored
 * values. Keys come from nameof, so renaming a property changes its key and orphans any value
 * saved under the old name.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace NORVELOR
{
    public class AppSettings
    {
        private static ISettings Settings => CrossSettings.Current;

        public AppSettings() { }
        
        public static string Username
        {
            get => Settings.GetValueOrDefault(nameof(Username), string.Empty);
            set => Settings.AddOrUpdateValue(nameof(Username), value);
        }

        public static string Token
        {
            get => Settings.GetValueOrDefault(nameof(Token), string.Empty);
            set => Settings.AddOrUpdateValue(nameof(Token), value);
        }

        public static string AccountNo
        {
            get => Settings.GetValueOrDefault(nameof(AccountNo), string.Empty);
            set => Settings.AddOrUpdateValue(nameof(AccountNo), value);
        }

        public static int LocationId
        {
            // -1 is returned when nothing is stored, and UserService treats a LocationId of -1 as
            // not authenticated.
            get => Settings.GetValueOrDefault(nameof(LocationId), -1);
            set => Settings.AddOrUpdateValue(nameof(LocationId), value);
        }

        public static void ClearAllData()
        {
            Settings.Clear();
        }
    }
}
