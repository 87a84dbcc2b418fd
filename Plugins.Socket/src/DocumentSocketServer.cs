/*
 * Starts, on demand, the loopback WebSocket server that browser extensions connect to, serving
 * DocumentExtension sessions at the root path.
 */
using System.Net;
using WebSocketSharp.Server;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {
        /// <summary>
        /// The path under which browser extensions connect: ws://127.0.0.1:4649/
        /// </summary>
        public const string ServicePath = "/";

        private void EnsureServerRunning()
        {
            // A server that is already listening is kept. A null or stopped one is replaced by a
            // new loopback-only, non-TLS server.
            if (_socketServer is { IsListening: true })
                return;

            _socketServer = new WebSocketServer(IPAddress.Loopback, _socketPort, false);
            _socketServer.Log.Output = WriteServerLog;
            _socketServer.AddWebSocketService<DocumentExtension>(ServicePath);
            _socketServer.Start();
        }
    }
}
