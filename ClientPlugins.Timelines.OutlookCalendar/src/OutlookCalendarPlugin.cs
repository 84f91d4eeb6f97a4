/*
 * Registers the calendar timeline and its source type with the host when the host constructs the
 * plugin, using the registries and collaborators passed to the constructor. One timeline type
 * object is built and shared by both the timeline factory and the registry, so every created
 * timeline refers to the same type. Display names are fetched through the translator each time one
 * is needed.
 */
using System;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar;

[Plugin]
public class OutlookCalendarPlugin
{
    /// <summary>
    /// Both constants hold the same string, so source and timeline registrations use one key.
    /// </summary>
    public const string SourceTypeName = "ManicTime/OutlookCalendar";

    public const string TimelineTypeName = "ManicTime/OutlookCalendar";

    internal const string TimelineTypeDisplayNameKey = "ManicTime.Plugin.OutlookCalendar.Name";

    public OutlookCalendarPlugin(
        ITranslator translator,
        ITimelineTypeRegistry timelineTypeRegistry,
        ISourceTypeRegistry sourceTypeRegistry,
        PluginContext pluginContext,
        OutlookCalendarDayViewLoader loader,
        Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel,
        OutlookCalendarActivityFetcher outlookCalendarActivityFetcher)
    {
        // Allows several timelines of this type to exist side by side.
        var outlookTimelineType = new TimelineType(
                pluginContext.Spec,
                TimelineTypeName,
                () => translator.GetTranslation(TimelineTypeDisplayNameKey))
            .WithAllowMultipleInstances();

        // Each call creates a new timeline with fixed placeholder type names; its default display
        // name comes from the shared type.
        timelineTypeRegistry.RegisterTimelineFactory(
            TimelineTypeName,
            () => new OutlookCalendarTimeline(
                outlookTimelineType,
                "TIMELINE_KEY_PLACEHOLDER",
                "TIMELINE_NAME_PLACEHOLDER",
                timeline => timeline.TimelineType.GetDefaultDisplayName()));

        timelineTypeRegistry.RegisterTimeline(outlookTimelineType);

        // Entities for this timeline type are created as single-group activities.
        timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity());

        sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);

        sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, outlookCalendarActivityFetcher);

        sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(TimelineTypeDisplayNameKey)));

        // A factory delegate is registered rather than one view model, so the host decides when to
        // create one.
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddOutlookCalendarSourceTimelineViewModel);
    }
}
