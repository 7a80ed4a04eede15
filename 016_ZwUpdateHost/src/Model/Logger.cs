using System;
using System.IO;

namespace ZwUpdateHost.Model {
    /// <summary>
    /// Appends the update program's log lines to ZwUpdHost.log in the temp folder.
    /// </summary>
    public static class Logger {
        private static readonly object sync = new object();

        public static void Log(string message) {
            lock(sync) {
                try {
                    File.AppendAllText(Path.Combine(Path.GetTempPath(), "ZwUpdHost.log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
                }
                catch(IOException) {
                }
            }
        }
    }
}
