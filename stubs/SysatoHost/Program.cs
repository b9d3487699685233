// Stand-in for the sysato host program, which is not part of this project. It does only the host's
// part of an update: started with the path of UpdateLauncher, it starts it with its own executable
// path, sends the magic packet over the pipe and exits; started with no argument, as UpdateLauncher
// starts it again, it says so and exits.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;

namespace UpdateLauncher {
    class SysatoHost {
        static void Main(string[] args) {
            if (args.Length == 0) {
                Console.WriteLine("sysato host started");
                return;
            }

            Process.Start(args[0], new[] { Environment.ProcessPath }).Dispose();

            using (var pipeClient = new NamedPipeClientStream(".", Settings.PipeName, PipeDirection.Out)) {
                pipeClient.Connect(Settings.IPCTimeout);

                using (var writer = new StreamWriter(pipeClient))
                    writer.WriteLine(Settings.MagicPacket);
            }
        }
    }
}
