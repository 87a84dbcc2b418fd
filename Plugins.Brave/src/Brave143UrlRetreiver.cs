using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;

namespace Plugins.Brave
{
    /// <summary>
    /// Retrieves the page address for Brave 143 and every later version, since the range has no
    /// upper bound.
    /// </summary>
    [DocumentRetreiver(CallOrder = 3, DocumentCacheOption = DocumentCacheOption.None)]
    public class Brave143UrlRetreiver : IDocumentRetreiver
    {
        private readonly ILogger<Brave143UrlRetreiver> _logger;

        private readonly Brave143Automation _brave143Automation;

        public Brave143UrlRetreiver(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<Brave143UrlRetreiver>();
            _brave143Automation = new Brave143Automation(loggerFactory);
        }

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            if (IsBrave143(application.ProcessName, application.ProductMajorPart))
            {
                try
                {
                    // Exceptions from automation are logged and yield null instead of propagating
                    // to the tracker.
                    return _brave143Automation.GetDocumentFromProcess(application.WindowHandle);
                }
                catch (Exception exception)
                {
                    _logger.LogError(exception, "Error in obtaining Brave document name.");
                }
            }

            return null;
        }

        private static bool IsBrave143(string name, int? majorVersion)
        {
            // Open-ended range: any future major version also uses the 143 path until a newer
            // retriever takes over.
            return BraveHelpers.IsBraveProcess(name) && majorVersion is >= 143;
        }
    }
}
