using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Plugins.Brave;
using Microsoft.Extensions.Logging;

namespace Plugins.Brave;

/// <summary>The page address of the Brave versions that a retriever takes, read from the address bar.</summary>
[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.UntilDocumentChange, CallOrder = 3)]
public abstract class BraveVersionUrlRetreiver : IDocumentRetreiver
{
    private readonly ILogger log;
    private readonly Brave88Automation automation;

    protected BraveVersionUrlRetreiver(ILoggerFactory loggerFactory)
    {
        this.log = loggerFactory.CreateLogger(GetType());
        this.automation = new Brave88Automation(loggerFactory);
    }

    protected abstract bool IsVersionSupported(int version);

    public DocumentInfo GetDocument(ApplicationInfo application)
    {
        if (Helpers.IsApplicationSupported(application.ProcessName) && application.ProductMajorPart is { } version && IsVersionSupported(version))
        {
            try
            {
                return automation.GetDocumentFromProcess(application.WindowHandle);
            }
            catch (Exception ex)
            {
                log.LogError(ex, "Exception getting document from web page.");
            }
        }

        return null;
    }
}
