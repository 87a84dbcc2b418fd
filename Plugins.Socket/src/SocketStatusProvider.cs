/*
 * At extended priority, reports whether the active process is private, using
 * DocumentSocketServer.IsPrivate for that process's name and id.
 */
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
    [ApplicationStatusProvider(ApplicationStatusPriority = ApplicationStatusPriority.Extended)]
    public class SocketStatusProvider : IApplicationStatusProvider
    {
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
        {
                bool? isPrivate = DocumentSocketServer.IsPrivate(process.ProcessName, process.ProcessId);
                
                // True maps to Anonymous and false to Undefined. A null answer is passed on as
                // null, so this provider then sets no status.
                if (isPrivate is not null)
                    return (bool)isPrivate ? ApplicationStatus.Anonymous : ApplicationStatus.Undefined;
                else
                    return null;
        }
    }
}
