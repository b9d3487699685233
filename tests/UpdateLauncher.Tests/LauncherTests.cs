/*
 * Each test starts the built UpdateLauncher executable as a child process, with XDG_DATA_HOME set
 * to a fresh temporary directory, and reads the log it writes there. A shell script plays the host
 * and creates a marker file when run, so the tests can see whether the launcher started it. Send
 * connects to the launcher's named pipe as the host would and writes one line. Dispose kills any
 * launcher still running and deletes the temporary directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Versioning;
using System.Threading;
using Xunit;

namespace UpdateLauncher {
    // Runs the built UpdateLauncher as the sysato host does. The pipe and mutex names are
    // machine-wide, so the tests stay in this one class and run one after another.
    [SupportedOSPlatform("linux")]
    public class LauncherTests : IDisposable {
        private readonly string _dataHome = Directory.CreateTempSubdirectory().FullName;
        private readonly List<Process> _started = new List<Process>();

        private string Marker => Path.Combine(_dataHome, "host-started");

        /// <summary>
        /// The launcher puts its log under XDG_DATA_HOME, which Start sets to _dataHome.
        /// </summary>
        private string LogPath => Path.Combine(_dataHome, "sysato", "sysato.updatelauncher.log");

        private string Log => File.ReadAllText(LogPath);

        // The host is a script that leaves a marker file when started.
        private string WriteHost() {
            var host = Path.Combine(_dataHome, "host.sh");
            // The marker path is single-quoted so that spaces in the temporary path reach touch as
            // one argument.
            File.WriteAllText(host, $"#!/bin/sh\ntouch '{Marker}'\n");
            // The owner execute bit lets the launcher run the script directly, through its shebang
            // line.
            File.SetUnixFileMode(host, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return host;
        }

        private Process Start(params string[] args) {
            var info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "UpdateLauncher"), args);
            info.Environment["XDG_DATA_HOME"] = _dataHome;
            var process = Process.Start(info);
            _started.Add(process);
            return process;
        }

        private static void Send(string line) {
            using (var client = new NamedPipeClientStream(".", Settings.PipeName, PipeDirection.Out)) {
                // Blocks for up to 10 seconds until the launcher has created the pipe server, and
                // throws if it has not.
                client.Connect(10000);
                using (var writer = new StreamWriter(client))
                    writer.WriteLine(line);
            }
        }

        private static void AssertExits(Process process, int milliseconds = 10000) {
            Assert.True(process.WaitForExit(milliseconds), "UpdateLauncher did not exit");
        }

        private static bool Eventually(Func<bool> condition) {
            // Polls up to 100 times at 100 ms, about 10 seconds in all, and stops early once the
            // condition holds.
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            // Checks once more, so a condition that turned true during the last sleep still
            // counts.
            return condition();
        }

        [Fact]
        public void MagicPacketRelaunchesHost() {
            var launcher = Start(WriteHost());
            Send(Settings.MagicPacket);
            AssertExits(launcher);

            // The host runs as its own process, so the marker may appear only after the launcher
            // has exited.
            Assert.True(Eventually(() => File.Exists(Marker)), "host was not started");
            Assert.Contains("*** UpdateLauncher started ***", Log);
            Assert.Contains("Is Magic Packet? True", Log);
            Assert.Contains("sysato host successfully launched", Log);
        }

        [Fact]
        public void WrongPacketStartsNothing() {
            var launcher = Start(WriteHost());
            Send("RestartHostNow");
            AssertExits(launcher);

            Assert.Contains("Is Magic Packet? False", Log);
            Assert.Contains("Failed to wait for Magic Packet", Log);
            Assert.DoesNotContain("launching sysato host", Log);
            Assert.False(File.Exists(Marker));
        }

        [Fact]
        public void NoClientTimesOut() {
            var launcher = Start(WriteHost());
            // Gives the launcher its own IPC timeout plus 10 seconds of slack to give up and exit.
            AssertExits(launcher, Settings.IPCTimeout + 10000);

            Assert.Contains("IPC timeout occurred", Log);
            Assert.Contains("Failed to wait for Magic Packet", Log);
            Assert.False(File.Exists(Marker));
        }

        [Fact]
        public void SecondInstanceExitsWhileFirstWaits() {
            var host = WriteHost();
            var first = Start(host);
            // Waiting for this log line ensures the first instance is already running and waiting
            // before the second one starts.
            Assert.True(Eventually(() => File.Exists(LogPath) && Log.Contains("Waiting for Magic Packet")));

            var second = Start(host);
            AssertExits(second);
            Assert.Contains("Another UpdateLauncher instance is already running", Log);
            Assert.False(first.HasExited);

            Send(Settings.MagicPacket);
            AssertExits(first);
            Assert.True(Eventually(() => File.Exists(Marker)), "host was not started");
            // Both instances append to the same log, so splitting on the banner yields three
            // parts, that is two starts.
            Assert.Equal(2, Log.Split("*** UpdateLauncher started ***").Length - 1);
        }

        [Fact]
        public void NoPathExitsAtOnce() {
            var launcher = Start();
            AssertExits(launcher);

            Assert.Contains("Executable path is mandatory but it's empty", Log);
            Assert.DoesNotContain("Waiting for Magic Packet", Log);
        }

        public void Dispose() {
            // Only processes that are still running are killed, because earlier tests may leave
            // launchers waiting on the pipe.
            foreach (var process in _started)
                if (!process.HasExited)
                    process.Kill();
            Directory.Delete(_dataHome, true);
        }
    }
}
