using System;
using System.IO;

namespace DORVITRO.Util
{
    public static class Trace
    {
        private static readonly object fileLock = new object();

        /// <summary>
        /// Appends the exception to Log/yyyyMMdd.log under the program's folder and writes the
        /// same entry to the console. Never throws.
        /// </summary>
        public static void OnException(Exception ex, string where)
        {
            try
            {
                var now = DateTime.Now;
                var entry = $"{now:yyyy-MM-dd HH:mm:ss.fff} {where} {ex?.GetType().FullName}: {ex?.Message}{Environment.NewLine}{ex?.StackTrace}{Environment.NewLine}";
                Console.Write(entry);
                var dir = Path.Combine(DirectoryUtil.AppDir, "Log");
                lock (fileLock)
                {
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, now.ToString("yyyyMMdd") + ".log"), entry);
                }
            }
            catch
            {
            }
        }
    }
}
