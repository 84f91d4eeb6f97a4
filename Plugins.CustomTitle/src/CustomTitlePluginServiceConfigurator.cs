/*
 * Builds the jump list retriever and a custom title retriever that is handed that same instance,
 * then registers both instances as singletons. The title retriever is registered as
 * IDocumentRetreiver and as its concrete type, so both resolve to one shared object, which the
 * plugin constructor receives and later disposes.
 */
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.CustomTitle;

public class CustomTitlePluginServiceConfigurator : ManicTime.IServiceConfigurator
{
    private readonly PluginContext _pluginContext;

    public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
    {
        _pluginContext = pluginContext;
    }

    public void ConfigureServices(IServiceCollection services)
    {
        var jumpListRecentFileRetriever = new JumpListRecentFileRetriever();
        var customTitleRetriever = new CustomTitleRetreiver(_pluginContext.AssemblyDir, _pluginContext.ContentDir, jumpListRecentFileRetriever);

        //register services
        services.AddSingleton(jumpListRecentFileRetriever);
        services.AddSingleton<IDocumentRetreiver>(customTitleRetriever);
        services.AddSingleton<CustomTitleRetreiver>(customTitleRetriever);
    }
}
