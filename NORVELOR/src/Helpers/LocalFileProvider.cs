using System;
using System.IO;
using NLog;

namespace NORVELOR.Helpers
{
    /// <summary>
    /// Keeps downloaded files in the app's local data folder.
    /// </summary>
    public static class LocalFileProvider
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Copies the stream into fileName (replacing an earlier copy) and returns the file's full
        /// path, or "" when it could not be saved.
        /// </summary>
        public static string SaveFileToDisk(Stream stream, string fileName)
        {
            try
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "NORVELOR");
                Directory.CreateDirectory(folder);

                var path = Path.Combine(folder, fileName);
                using (var file = File.Create(path))
                {
                    stream.CopyTo(file);
                }

                Log.Info($"Saved {fileName} to {path}");
                return path;
            }
            catch (Exception e)
            {
                Log.Error(e, $"Unable to save {fileName}");
                return "";
            }
        }
    }
}
