using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;

namespace Plugins.Brave
{
    /// <summary>
    /// Retrieves the page address only for Brave 142; versions 89 to 141 and 143 onward are handled
    /// by sibling retrievers, so the version ranges must stay disjoint.
    /// </summary>
    [DocumentRetreiver(CallOrder = 3, DocumentCacheOption = DocumentCacheOption.None)]
    public class Brave142UrlRetreiver : IDocumentRetreiver
    {
        private readonly ILogger<Brave142UrlRetreiver> _logger;

        private readonly Brave142Automation _brave142Automation;

        public Brave142UrlRetreiver(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<Brave142UrlRetreiver>();
            _brave142Automation = new Brave142Automation(loggerFactory);
        }

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            if (IsBrave142(application.ProcessName, application.ProductMajorPart))
            {
                try
                {
                    // Any automation failure is logged and turned into a null result, so a broken
                    // tree never stops tracking.
                    return _brave142Automation.GetDocumentFromProcess(application.WindowHandle);
                }
                catch (Exception exception)
                {
                    _logger.LogError(exception, "Error in obtaining Brave document name.");
                }
            }

            return null;
        }

        private static bool IsBrave142(string name, int? majorVersion)
        {
            // Upper bound excludes 143, which has its own retriever with a deeper path.
            return BraveHelpers.IsBraveProcess(name) && majorVersion is >= 142 and < 143;
        }
    }
}
