// Stand-in for the host's document cache entry: a document kept for the window it was found in.
namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public class DocumentCache
    {
        private readonly ApplicationInfo _application;
        private readonly DocumentCacheOption _option;

        public DocumentCache(ApplicationInfo application, DocumentInfo document, DocumentCacheOption option)
        {
            _application = application;
            _option = option;
            Document = document;
        }

        public DocumentInfo Document { get; }

        /// <summary>The stand-in's entries do not age.</summary>
        public bool IsUpToDate() => true;

        /// <summary>The same window of the same process showing the same title.</summary>
        public bool IsMatch(ApplicationInfo application) =>
            _option != DocumentCacheOption.None
            && application.WindowHandle == _application.WindowHandle
            && application.ProcessName == _application.ProcessName
            && application.WindowTitle == _application.WindowTitle;
    }
}
