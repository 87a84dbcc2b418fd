/*
 * Answers the tracker's document query from DocumentSocketServer's static lookup by process name
 * and id, passing on its result, null included. The constructor creates one server instance.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
    public class SocketDocumentRetreiver : IDocumentRetreiver
    {
        private DocumentSocketServer socketServer;

        public SocketDocumentRetreiver()
        {
            socketServer = new DocumentSocketServer();
        }

        public DocumentInfo? GetDocument(ApplicationInfo application)
        {
            return DocumentSocketServer.GetDocument(application.ProcessName, application.ProcessId);
        }
    }
}
