/*
 * Holds the fixed names, trigger text, timeout and paths shared by the launcher; ExecutablePath
 * keeps its default only until Main overwrites it from the first argument.
 */
using System;
using System.IO;

namespace UpdateLauncher {
    class Settings {
        public const string MutexName = @"UpdateLauncher-{04519E0B-2EDF-4C9C-9793-904BFC91F025}";
        public const string PipeName = @"UpdateLauncher-{B74558E5-EBD1-4867-8EA6-B517A3202B11}";
        public const string MagicPacket = "RestartHost";

        /// <summary>
        /// Milliseconds, used as the timer's due time.
        /// </summary>
        public const int IPCTimeout = 120 * 1000; // 120 seconds

        public static readonly string LogFilePath =
            $@"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}{Path.DirectorySeparatorChar}sysato{Path.DirectorySeparatorChar}sysato.updatelauncher.log";
        public static string ExecutablePath = "sysato.exe";
    }
}
