// Stand-in for the host application's plug-in API: the document of the active window.
namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public interface IDocumentRetreiver
    {
        DocumentInfo? GetDocument(ApplicationInfo application);
    }

    public enum DocumentCacheOption
    {
        None,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }

        public int CallOrder { get; set; }
    }

    public class DocumentInfo
    {
        public string? DocumentGroupName { get; set; }

        public string? DocumentName { get; set; }

        public string? DocumentType { get; set; }
    }

    public class ApplicationInfo
    {
        public string ProcessName { get; set; } = "";

        public int? ProcessId { get; set; }

        public string? Product { get; set; }

        public nint WindowHandle { get; set; }

        public string WindowTitle { get; set; } = "";
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    /// <summary>A retriever that answers only for the processes it checks for.</summary>
    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        public DocumentInfo? GetDocument(ApplicationInfo application) =>
            CheckForProcess(application) ? GetDocumentInfo(application) : null;

        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected abstract DocumentInfo? GetDocumentInfo(ApplicationInfo application);
    }
}
