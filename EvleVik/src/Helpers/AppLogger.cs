/*
 * Appends exception reports to a text file under a settable folder, which starts as the app's
 * cache directory; if writing fails, the error goes only to the console.
 */
using System;
using System.IO;
using System.Text;
using Xamarin.Essentials;

namespace EvleVik.Helpers
{
    public static class AppLogger
    {
        private static string _localFolder = FileSystem.CacheDirectory;
        public static string LocalFolder 
        {
            get => _localFolder;
            set => _localFolder = value;
        }

        public static string LocalFilePath => Path.Combine(LocalFolder, "exceptions.txt");

        public static void LogException(string context, object exception)
        {
            try
            {
                var sb = new StringBuilder();

                sb.AppendLine($"##### Time: {DateTime.Now} {context} #####");
                sb.AppendLine(exception.ToString());
                sb.AppendLine();

                // AppendAllText creates the file on first use and appends after that, so entries
                // build up across runs.
                File.AppendAllText(LocalFilePath, sb.ToString());
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }
}
