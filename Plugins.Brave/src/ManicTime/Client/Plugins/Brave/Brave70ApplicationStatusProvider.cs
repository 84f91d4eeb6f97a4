using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;

namespace ManicTime.Client.Plugins.Brave;

/// <summary>The private-window status of the Brave versions that <see cref="BraveApplicationStatusProvider"/> leaves to it (142 and later).</summary>
[ApplicationStatusProvider(ApplicationStatusCacheOption = ApplicationStatusCacheOption.OncePerProcess)]
public class Brave70ApplicationStatusProvider : IApplicationStatusProvider
{
    private readonly BraveApplicationStatusProvider provider;

    public Brave70ApplicationStatusProvider(ILoggerFactory loggerFactory)
    {
        provider = new BraveApplicationStatusProvider(loggerFactory);
    }

    public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
    {
        if (Helpers.IsApplicationSupported(process.ProcessName) && process.ProductMajorPart >= 142)
        {
            return provider.IsIncognitoMode(windowHandle) ? ApplicationStatus.Private : ApplicationStatus.Active;
        }

        return null;
    }
}
