/*
 * Registers every Brave document retriever and both status providers as singletons under their
 * interfaces, so the host can resolve all implementations of each. Each retriever checks its own
 * version range and returns null outside it, so these registrations do not overlap in effect.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using Plugins.Brave;

namespace ManicTime.Client.Plugins.Brave;

public class BravePluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(Microsoft.Extensions.DependencyInjection.IServiceCollection services)
    {
        services.AddSingleton<IDocumentRetreiver, Brave88UrlRetreiver>();
        services.AddSingleton<IDocumentRetreiver, Brave89UrlRetreiver>();
        services.AddSingleton<IDocumentRetreiver, Brave92UrlRetreiver>();
        services.AddSingleton<IDocumentRetreiver, Brave116UrlRetreiver>();
        services.AddSingleton<IDocumentRetreiver, Brave142UrlRetreiver>();
        services.AddSingleton<IDocumentRetreiver, Brave143UrlRetreiver>();
        services.AddSingleton<IDocumentRetreiver, Brave144UrlRetreiver>();
        services.AddSingleton<IDocumentRetreiver, Brave146UrlRetreiver>();

        // BraveApplicationStatusProvider answers only for versions below 142 or unknown and
        // returns null otherwise.
        services.AddSingleton<IApplicationStatusProvider, BraveApplicationStatusProvider>();
        services.AddSingleton<IApplicationStatusProvider, Brave70ApplicationStatusProvider>();
    }
}
