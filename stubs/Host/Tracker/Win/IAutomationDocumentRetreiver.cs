// Stand-in for the host's automation document retriever contract: a window's document read through
// UI Automation.
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    public interface IAutomationDocumentRetreiver
    {
        bool TestRules(nint windowHandle);

        DocumentInfo GetDocumentFromProcess(nint windowHandle);
    }
}
