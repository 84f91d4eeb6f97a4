/*
 * Document retriever for Brave versions 116 through 145, with results cached until the document
 * changes. It checks the process name and version, then passes the window handle to
 * Brave116Automation. Any exception from automation is logged and yields null, so the tracker
 * receives no document rather than an error.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Plugins.Brave;
using Microsoft.Extensions.Logging;
using UIAComWrapper;
using Plugins.Common;

namespace Plugins.Brave;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.UntilDocumentChange, CallOrder = 3)]
public class Brave116UrlRetreiver : IDocumentRetreiver
{
    private readonly ILogger<Brave116UrlRetreiver> log;
    private readonly Brave116Automation automation;

    public Brave116UrlRetreiver(ILoggerFactory loggerFactory)
    {
        this.log = loggerFactory.CreateLogger<Brave116UrlRetreiver>();
        this.automation = new Brave116Automation(loggerFactory);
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
                // Swallowing the exception lets other retrievers and later polls continue
                // normally.
                log.LogError(ex, "Exception getting document from web page.");
            }
        }

        return null;
    }

    private static bool IsApplicationSupported(string processName, int? versionNumber, string windowTitle)
    {
        // A null version is rejected explicitly before the range test.
        if (Helpers.IsApplicationSupported(processName) && versionNumber != null)
        {
            // The lower bound is inclusive and the upper bound exclusive; for example, 116 and 145
            // are handled here, while 146 is not.
            return versionNumber >= 116 && versionNumber < 146;
        }

        return false;
    }
}
