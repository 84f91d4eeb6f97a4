/*
 * Stores the calendar selection and a category flag in the base class's Properties dictionary,
 * keyed by property name. Both getters write a default back on first read, so the value is stored
 * from then on.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Timeline
    {
        public List<OutlookCalendar> OutlookCalendars
        {
            // When no list is stored, a new empty list is stored and returned, so items added to
            // the result persist.
            get => GetPropertyValueOrDefault<List<OutlookCalendar>>(nameof(OutlookCalendars)) ??
                   (OutlookCalendars = new());
            set => Properties[nameof(OutlookCalendars)] = value;
        }

        public bool UseCategories
        {
            // A missing value defaults to true and is written back, while a stored false is kept.
            get => GetPropertyValueOrDefault<bool?>(nameof(UseCategories)) is { } useCategories
                ? useCategories
                : UseCategories = true;
            set => Properties[nameof(UseCategories)] = value;
        }

        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName,
            Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
