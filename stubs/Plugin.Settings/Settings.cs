// Replacement of the Xam.Plugins.Settings package (not served here): the settings store that AppSettings
// calls, kept in a file under the user's local application data folder so that values survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// The settings store of the platform.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);

        int GetValueOrDefault(string key, int defaultValue, string fileName = null);

        bool AddOrUpdateValue(string key, string value, string fileName = null);

        bool AddOrUpdateValue(string key, int value, string fileName = null);

        void Clear(string fileName = null);
    }
}

namespace Plugin.Settings
{
    /// <summary>
    /// Gives the settings store of this machine.
    /// </summary>
    public static class CrossSettings
    {
        private static readonly Lazy<ISettings> settings = new Lazy<ISettings>(() => new FileSettings());

        public static ISettings Current => settings.Value;
    }

    /// <summary>
    /// Settings kept as a JSON object in a file (one file per fileName, "Settings" by default); each call reads the
    /// file, so another instance or a later start sees what was written.
    /// </summary>
    internal class FileSettings : ISettings
    {
        private readonly object locker = new object();

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            return Read(fileName).TryGetValue(key, out var value) ? value : defaultValue;
        }

        public int GetValueOrDefault(string key, int defaultValue, string fileName = null)
        {
            return Read(fileName).TryGetValue(key, out var value) ? int.Parse(value) : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            lock (locker)
            {
                var values = Read(fileName);
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                Write(fileName, values);
            }
            return true;
        }

        public bool AddOrUpdateValue(string key, int value, string fileName = null)
        {
            return AddOrUpdateValue(key, value.ToString(), fileName);
        }

        public void Clear(string fileName = null)
        {
            Write(fileName, new Dictionary<string, string>());
        }

        private static string PathOf(string fileName)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "NORVELOR");
            return Path.Combine(folder, (fileName ?? "Settings") + ".json");
        }

        private static Dictionary<string, string> Read(string fileName)
        {
            var path = PathOf(fileName);
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        private static void Write(string fileName, Dictionary<string, string> values)
        {
            var path = PathOf(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(values));
        }
    }
}
