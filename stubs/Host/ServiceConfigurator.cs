// Stand-in for the host application's plug-in API: how a plug-in adds its services to the host's container.
using Microsoft.Extensions.DependencyInjection;

namespace ManicTime;

public interface IServiceConfigurator
{
    void ConfigureServices(IServiceCollection services);
}
