using Plugins.AffinitySuite.Products.Affinity3;
using Plugins.AffinitySuite.Products.Designer;
using Plugins.AffinitySuite.Products.Publisher;
using Plugins.AffinitySuite.Products.Photo;
using Microsoft.Extensions.DependencyInjection;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.AffinitySuite
{
    public class AffinitySuitePluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IDocumentRetreiver, AffinityPublisher2Retriever>();
            services.AddSingleton<IDocumentRetreiver, AffinityDesigner2Retriever>();
            services.AddSingleton<IDocumentRetreiver, Affinity3Retriever>();
            services.AddSingleton<IDocumentRetreiver, AffinityPhoto2Retriever>();
        }
    }
}
