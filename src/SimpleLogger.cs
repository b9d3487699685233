/*
 * Appends timestamped lines, tagged with severity and the category given at construction, to the
 * shared log file, opening and closing the file for every message.
 */
using System;
using System.IO;

namespace UpdateLauncher {
    class SimpleLogger {
        private readonly string _category;
        private readonly string _logPath = Settings.LogFilePath;

        public SimpleLogger(string category) {
            _category = category;
        }

        public void WriteLog(string severity, string message)
        {
            try {
                // Creates the log folder on first use; does nothing if it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(_logPath));

                using (var fileStream = File.OpenWrite(_logPath)) {
                    // OpenWrite does not truncate, so seeking to the end makes each write append
                    // instead of overwriting earlier lines.
                    fileStream.Seek(fileStream.Length, SeekOrigin.Begin);
                    using (var writer = new StreamWriter(fileStream))
                        writer.WriteLine("{0:yyyy-MM-dd-H:mm:ss} - {1,-8} - {2,-10} - {3}",
                            DateTime.UtcNow, severity, _category, message);
                }
            }
            catch(Exception e) {
                // Logging failures go to the console and are swallowed so they do not stop the
                // caller.
                Console.WriteLine("Failed to write log. Error: {0}", e.Message);
            }
        }

        public void Debug(string message) {
            WriteLog("Debug", message);
        }

        public void Info(string message) {
            WriteLog("Info", message);
        }

        public void Warning(string message) {
            WriteLog("Warning", message);
        }

        public void Error(string message) {
            WriteLog("Error", message);
        }
    }
}
