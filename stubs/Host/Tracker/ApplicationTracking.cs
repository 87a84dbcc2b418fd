// Stand-in for the host's application tracking types: the active window a part is asked about and
// the document it answers.
namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public class ApplicationInfo
    {
        public string ProcessName { get; set; } = "";
        public int? ProcessId { get; set; }
        public int? ProductMajorPart { get; set; }
        public nint WindowHandle { get; set; }
        public string WindowTitle { get; set; } = "";
    }

    public class ActiveProcess
    {
        public string ProcessName { get; set; } = "";
        public int? ProcessId { get; set; }
        public int? ProductMajorPart { get; set; }
    }

    public class DocumentInfo
    {
        public string? DocumentGroupName { get; set; }
        public string? DocumentName { get; set; }
        public string? DocumentType { get; set; }
        public string? Title { get; set; }
    }

    public interface IDocumentRetreiver
    {
        DocumentInfo? GetDocument(ApplicationInfo application);
    }

    public interface IApplicationStatusProvider
    {
        Handlers.StatusTracking.ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle);
    }

    public enum DocumentCacheOption
    {
        None,
        SpecificWindow,
        ClearOnWindowChanged
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public int CallOrder { get; set; }
        public DocumentCacheOption DocumentCacheOption { get; set; }
    }
}

namespace ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking
{
    using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    public enum ApplicationStatus
    {
        Undefined,
        Running,
        Busy,
        Anonymous
    }

    public enum ApplicationStatusPriority
    {
        Normal,
        Extended
    }

    public enum ApplicationStatusCacheOption
    {
        Default,
        None
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationStatusProviderAttribute : Attribute
    {
        public ApplicationStatusPriority ApplicationStatusPriority { get; set; }
        public ApplicationStatusCacheOption ApplicationStatusCacheOption { get; set; }
    }
}
