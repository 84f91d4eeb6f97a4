/*
 * Document retriever for Brave major versions up to 88, with results cached until the document
 * changes. It checks the process name and version first, then hands the window handle to
 * Brave88Automation. Exceptions from automation are logged and turned into a null result.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;

namespace ManicTime.Client.Plugins.Brave;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.UntilDocumentChange, CallOrder = 3)]
public class Brave88UrlRetreiver : IDocumentRetreiver
{
    private Brave88Automation automation;
    private readonly ILogger<Brave88UrlRetreiver> log;

    public Brave88UrlRetreiver(ILoggerFactory loggerFactory)
    {
        log = loggerFactory.CreateLogger<Brave88UrlRetreiver>();
        
        automation = new Brave88Automation(loggerFactory);
    }

    public DocumentInfo GetDocument(ApplicationInfo application)
    {
        if (IsApplicationSupported(application.ProcessName, application.ProductMajorPart, application.WindowTitle))
        {
            try
            {
                return automation.GetDocumentFromProcess(application.WindowHandle);
            }
            catch (Exception ex)
            {
                log.LogError(ex, "GetDocumnetFromProcess");
            }
        }

        return null;
    }

    private static bool IsApplicationSupported(string processName, int? versionNumber, string windowTitle)
    {
        if (Helpers.IsApplicationSupported(processName))
        {
            // A null version compares false with <= in C#, so a window with an unknown version is
            // rejected; for example, 88 passes and 89 does not.
            return versionNumber <= 88;
        }

        return false;
    }
}
