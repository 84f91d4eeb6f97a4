/*
 * Registers the Exchange calendar integration with the host when the plugin is constructed, using
 * only the services injected into the constructor. It defines one timeline type that allows
 * multiple instances. It then registers a factory for ExchangeCalendarTimeline, a
 * SingleGroupActivity entity factory, the day view loader and the activity fetcher. It also
 * registers the source type shown to users and the factory for the add-timeline wizard view model.
 * Because the source and timeline type names are the same string, every registration is keyed by
 * one identifier.
 */
using System;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    [Plugin]
    public class ExchangeCalendarPlugin
    {
        private const string NameTranslationKey = "ManicTime.Plugin.ExchangeCalendar.Name";

        public ExchangeCalendarPlugin(
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            ExchangeCalendarDayViewLoader loader,
            Func<AddExchangeCalendarSourceTimelineViewModel> createAddExchangeCalendarSourceTimelineViewModel,
            ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher
        )
        {
            // The name is passed as a lambda, so the translation is looked up each time it is
            // needed instead of being fixed at registration.
            var exchangeTimelineType = new TimelineType(
                    pluginContext.Spec,
                    ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    () => translator.GetTranslation(NameTranslationKey))
                .WithAllowMultipleInstances();

            // Every timeline produced by this factory shares the exchangeTimelineType instance
            // created above.
            timelineTypeRegistry.RegisterTimelineFactory(
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => new ExchangeCalendarTimeline(
                    exchangeTimelineType,
                    "TIMELINE_KEY_PLACEHOLDER",
                    "TIMELINE_NAME_PLACEHOLDER",
                    timeline => timeline.TimelineType.GetDefaultDisplayName()));

            timelineTypeRegistry.RegisterTimeline(exchangeTimelineType);
            
            timelineTypeRegistry
                .RegisterTimelineEntityFactory(
                    ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterDayViewLoader(
                ExchangeCalendarLoaderPluginConstants.SourceTypeName, 
                loader);

            sourceTypeRegistry.RegisterActivityFetcher(
                ExchangeCalendarLoaderPluginConstants.SourceTypeName,
                exchangeCalendarActivityFetcher);
            
            // The help topic, icon path and translated description are attached to the source type
            // that users pick when adding a timeline.
            sourceTypeRegistry.RegisterSourceType(
                new SourceType(ExchangeCalendarLoaderPluginConstants.SourceTypeName,
                        () => translator.GetTranslation(NameTranslationKey))
                    .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
                    .WithIcon32Path(@"plugins\ExchangeCalendar\Exchange32.png")
                    .WithGetDescription(() => translator
                        .GetTranslation("ManicTime.Plugin.ExchangeCalendar.ConnectSourceWhatIsThis")));
            
            // The injected Func lets the registry create wizard view models on demand instead of
            // holding a single one.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(
                ExchangeCalendarLoaderPluginConstants.SourceTypeName,
                createAddExchangeCalendarSourceTimelineViewModel);
        }
    }
}
