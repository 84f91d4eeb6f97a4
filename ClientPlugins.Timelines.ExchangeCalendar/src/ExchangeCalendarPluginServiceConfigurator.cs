/*
 * Registers this plugin's services with the dependency injection container. The loader, the
 * fetcher, the Office 365 credential, authentication and calendar services, and DataAccessApi are
 * each created once and shared. The add-timeline view model is transient, so every resolution gets
 * a fresh instance.
 */
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Plugins.Timelines;
using ManicTime;
using ManicTime.Office365Calendar;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<ExchangeCalendarDayViewLoader>();
            services.AddSingleton<ExchangeCalendarActivityFetcher>();
            services.AddSingleton<Office365Credentials>();
            services.AddSingleton<Office365Authentication>();
            services.AddSingleton<Office365CalendarService>();
            services.AddSingleton<DataAccessApi>();
            services.AddTransient<AddExchangeCalendarSourceTimelineViewModel>();
        }
    }
}
