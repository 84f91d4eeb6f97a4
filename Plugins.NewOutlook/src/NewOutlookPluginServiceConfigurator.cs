using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.NewOutlook;

/// <summary>
/// Registers the New Outlook document retriever with ManicTime’s dependency‑injection container.
/// </summary>
public class NewOutlookPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IDocumentRetreiver, NewOutlookRetreiver>();
    }
}
