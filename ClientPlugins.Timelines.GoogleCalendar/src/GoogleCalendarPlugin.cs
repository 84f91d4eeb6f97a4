/*
 * Registers the Google Calendar source and timeline with the host's registries when the plugin is
 * constructed. All the registration work happens in the constructor. The same type-name string
 * keys both the timeline registry and the source registry. The name is passed as a translator
 * lambda, so the translation is looked up each time it is requested rather than fixed at startup.
 */
using System;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarPlugin
    {
        private const string NameKey = "ManicTime.Plugin.GoogleCalendar.Name";

        public const string SourceTypeName = "ManicTime/GoogleCalendar";

        public const string TimelineTypeName = "ManicTime/GoogleCalendar";

        public GoogleCalendarPlugin(
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            GoogleCalendarDayViewLoader loader,
            Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel,
            GoogleCalendarActivityFetcher googleCalendarActivityFetcher
        )
        {
            // Marking the type as allowing multiple instances permits several Google Calendar
            // timelines to exist side by side.
            var googleTimelineType = new TimelineType(
                    pluginContext.Spec,
                    TimelineTypeName,
                    () => translator.GetTranslation(NameKey))
                .WithAllowMultipleInstances();

            // Every call to the factory builds a new timeline using these fixed key and name
            // strings. The display-name callback returns the timeline type's default display name.
            timelineTypeRegistry.RegisterTimelineFactory(
                TimelineTypeName,
                () => new GoogleCalendarTimeline(
                    googleTimelineType,
                    "TIMELINE_KEY_PLACEHOLDER",
                    "TIMELINE_NAME_PLACEHOLDER",
                    timeline => timeline.TimelineType.GetDefaultDisplayName()));

            timelineTypeRegistry.RegisterTimeline(googleTimelineType);

            // The activities on this timeline are created as SingleGroupActivity instances.
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);

            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, googleCalendarActivityFetcher);

            sourceTypeRegistry.RegisterSourceType(
                new SourceType(SourceTypeName, () => translator.GetTranslation(NameKey))
                    .WithHelpTopic(WebTopics.HelpAddGoogleTimeline));

            // The view model factory comes from the container, so each call it makes produces
            // whatever instance the container supplies.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddGoogleCalendarTimelineViewModel);
        }
    }
}
