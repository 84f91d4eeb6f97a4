// Stand-in for the host application's plug-in API: the document and the status of the active window.
namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;

    public interface IDocumentRetreiver
    {
        DocumentInfo? GetDocument(ApplicationInfo application);
    }

    public enum DocumentCacheOption
    {
        None,
        UntilDocumentChange,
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

    public interface IApplicationStatusProvider
    {
        ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle);
    }

    public class ActiveProcess
    {
        public string ProcessName { get; set; } = "";

        public int? ProductMajorPart { get; set; }
    }

    /// <summary>The document of an application window, kept for as long as its cache option says.</summary>
    public class DocumentCache
    {
        private readonly ApplicationInfo application;
        private readonly DocumentCacheOption cacheOption;

        public DocumentCache(ApplicationInfo applicationInfo, DocumentInfo documentInfo, DocumentCacheOption cacheOption)
        {
            application = applicationInfo;
            Document = documentInfo;
            this.cacheOption = cacheOption;
        }

        public DocumentInfo Document { get; }

        /// <summary>Whether the document may still be used: not with <see cref="DocumentCacheOption.None"/>.</summary>
        public bool IsUpToDate() => cacheOption != DocumentCacheOption.None;

        /// <summary>Whether the window is still that of the document: the same process and title.</summary>
        public bool IsMatch(ApplicationInfo applicationInfo) =>
            applicationInfo.ProcessName == application.ProcessName && applicationInfo.WindowTitle == application.WindowTitle;
    }

    public class ApplicationInfo
    {
        public string ProcessName { get; set; } = "";

        public int? ProcessId { get; set; }

        public string? Product { get; set; }

        public int? ProductMajorPart { get; set; }

        public nint WindowHandle { get; set; }

        public string WindowTitle { get; set; } = "";
    }
}

namespace ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking
{
    public enum ApplicationStatus
    {
        Active,
        Private,
    }

    public enum ApplicationStatusCacheOption
    {
        OncePerProcess,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationStatusProviderAttribute : Attribute
    {
        public ApplicationStatusCacheOption ApplicationStatusCacheOption { get; set; }
    }
}

namespace ManicTime.Client.Tracker.Win
{
    using System.Text;
    using UIAComWrapper;

    /// <summary>The window calls of the system, over the in-memory desktop.</summary>
    public static class WindowsFunctions
    {
        public static int GetWindowTextLength(nint hWnd) => Desktop.GetWindowText(hWnd)?.Length ?? 0;

        public static int GetWindowText(nint hWnd, StringBuilder text, int maxCount)
        {
            var windowText = Desktop.GetWindowText(hWnd) ?? "";
            text.Clear().Append(windowText, 0, Math.Min(windowText.Length, Math.Max(maxCount - 1, 0)));
            return text.Length;
        }
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    /// <summary>A retriever that answers only for the processes it checks for.</summary>
    public interface IAutomationDocumentRetreiver
    {
        bool TestRules(nint windowHandle);

        DocumentInfo GetDocumentFromProcess(nint windowHandle);
    }

    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        public DocumentInfo? GetDocument(ApplicationInfo application) =>
            CheckForProcess(application) ? GetDocumentInfo(application) : null;

        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected abstract DocumentInfo? GetDocumentInfo(ApplicationInfo application);
    }
}
