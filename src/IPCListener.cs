/*
 * Blocks on a one-way, inbound named pipe until a client connects, reads one line, and reports
 * whether it equals the expected trigger text; pipe I/O failures are logged and count as no match.
 */
using System.IO;
using System.IO.Pipes;

namespace UpdateLauncher {
    class IPCListener {
        private static readonly SimpleLogger _logger = new SimpleLogger("Listener");

        public static bool WaitForMagicPacket()
        {
            try {
                using (var pipeServer = new NamedPipeServerStream(Settings.PipeName, PipeDirection.In)) {
                    pipeServer.WaitForConnection();                
                    
                    using (var reader = new StreamReader(pipeServer)) {
                        // Only the first line matters; ReadLine returns null if the client closes
                        // without sending, which compares unequal and yields false.
                        var received = reader.ReadLine();                        
                        _logger.Info($"Received data: '{received}'");

                        var result = received == Settings.MagicPacket;
                        _logger.Info($"Is Magic Packet? {result}");
                        return result;
                    }
                }
            }
            catch (IOException e) {
                _logger.Error($"I/O Error: {e.Message}");
                return false;
            }
        }
    }
}
