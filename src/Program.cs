/*
 * Starts a single-instance launcher that takes an executable path as its first argument, waits for
 * a trigger message over a named pipe, and starts that executable if the message arrives in time.
 * A named mutex rejects a second instance; a background thread runs the pipe listener while a
 * one-shot timer bounds the wait, and whichever finishes first wakes Main through a shared lock
 * and flag.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace UpdateLauncher {
    class Program {
        static readonly SimpleLogger _logger = new SimpleLogger("Main");

        static bool LaunchHost() {
            using (var process = new Process()) {
                process.StartInfo = new ProcessStartInfo {
                    FileName = Settings.ExecutablePath
                };

                // Start's result is returned as is; the started child is not waited on.
                return process.Start();
            }
        }

        static void Main(string[] args) {
            _logger.Info("*** UpdateLauncher started ***");
            _logger.Info("Checking if there is another instance");
            _logger.Debug($"Mutex: {Settings.MutexName}");

            if (args.Length == 0) {
                _logger.Error("Executable path is mandatory but it's empty");
                return;
            }

            // Requests initial ownership; createdNew is false when another process already created
            // a mutex with this name.
            var mutex = new Mutex(true, Settings.MutexName, out var createdNew);
            _logger.Debug($"Mutex created: {createdNew}");

            if (!createdNew) {
                _logger.Warning("Another UpdateLauncher instance is already running");
                return;
            }

            Settings.ExecutablePath = args[0];
            _logger.Info($"Executable path: '{Settings.ExecutablePath}'");

            _logger.Info("Waiting for Magic Packet");

            var syncObject = new object();
            var ipcResult = false;
            var signalled = false;

            var ipcThread = new Thread(() => {
                ipcResult = IPCListener.WaitForMagicPacket();

                lock (syncObject) {
                    signalled = true;
                    Monitor.Pulse(syncObject);
                }
            });
            // Background so that a listener still blocked in WaitForConnection does not keep the
            // process alive after Main returns on timeout.
            ipcThread.IsBackground = true;
            ipcThread.Start();

            // Kept alive until the wait ends: an unreferenced Timer can be collected and never fire.
            var timer = new Timer(_ => {
                _logger.Error("IPC timeout occurred");

                lock (syncObject) {
                    signalled = true;
                    Monitor.Pulse(syncObject);
                }
            }, null, Settings.IPCTimeout, Timeout.Infinite);

            // Pulse without a waiter is lost, so Main waits only while nothing has signalled yet.
            lock (syncObject) {
                if (!signalled)
                    Monitor.Wait(syncObject);
            }
            GC.KeepAlive(timer);

            // After a timeout ipcResult is normally still false, so timing out and receiving a
            // wrong message both end here.
            if (!ipcResult) {
                _logger.Error("Failed to wait for Magic Packet");
                return;
            }

            _logger.Info("Magic Packet received, launching sysato host");

            if (!LaunchHost()) {
                _logger.Error("Launch failed");
                return;
            }

            _logger.Info("sysato host successfully launched");

            mutex.ReleaseMutex();
        }
    }
}
