using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;

namespace Plugins.Brave
{
    /// <summary>
    /// Covers Brave 89 to 141; 142 and 143 onward use other retrievers.
    /// </summary>
    [DocumentRetreiver(CallOrder = 3, DocumentCacheOption = DocumentCacheOption.None)]
    public class Brave89UrlRetreiver : IDocumentRetreiver
    {
        private Brave89Automation _brave89Automation;

        private readonly ILogger<Brave89UrlRetreiver> _logger;

        public Brave89UrlRetreiver(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<Brave89UrlRetreiver>();
            _brave89Automation = new Brave89Automation(loggerFactory);
        }

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            if (IsBrave89(application.ProcessName, application.ProductMajorPart, application.WindowTitle))
            {
                try
                {
                    return _brave89Automation.GetDocumentFromProcess(application.WindowHandle);
                }
                catch (Exception exception)
                {
                    // Failures go to the application log and the method returns null.
                    ApplicationLog.WriteError(exception);
                }
            }

            return null;
        }

        /// <summary>
        /// The title argument is accepted but not used in the decision.
        /// </summary>
        private static bool IsBrave89(string name, int? majorVersion, string windowTitle)
        {
            if (!BraveHelpers.IsBraveProcess(name))
            {
                return false;
            }

            // The upper bound stops at 142 so this range never overlaps the Brave 142 retriever.
            return majorVersion is >= 89 and < 142;
        }
    }
}
