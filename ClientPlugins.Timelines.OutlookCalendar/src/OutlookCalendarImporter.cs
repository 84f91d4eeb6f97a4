/*
 * Reads appointments from a running or newly started Outlook instance through late-bound COM calls
 * and turns them into timeline activities, and lists the calendar folders a user can choose from.
 * GetEvents binds to Outlook and builds groups from the Outlook categories. Then, for each
 * configured calendar, it restricts the items to the requested range, expands recurrences, walks
 * them with GetFirst/GetNext and clips each one to the range. GetAllCalendarFolders walks the
 * folder tree recursively to collect appointment folders with slash-joined path names. Every COM
 * call goes through InvokeMember.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using ManicTime.Api;

namespace ClientPlugins.Timelines.OutlookCalendar
{
  public static class OutlookCalendarImporter
  {
    /// <summary>
    /// Returns the activities that overlap from..to across all given calendars, using getNewGroup
    /// and getNewActivity to create every group and activity. With useCategories, an item's first
    /// Outlook category picks its group; otherwise there is one group per subject within each
    /// calendar.
    /// </summary>
    public static Activity[] GetEvents(
      List<OutlookCalendar> outlookCalendars,
      bool useCategories,
      Func<Group> getNewGroup,
      Func<Activity> getNewActivity,
      DateTime from,
      DateTime to,
      TimeSpan dayStartShift)
    {
      List<Activity> activities = new List<Activity>();

      object outlook = null;
      try
      {
        // Attaching to a running Outlook is tried first. A FileNotFoundException whose message
        // carries the expected marker is logged and the attach is retried once; any other
        // FileNotFoundException propagates.
        try
        {
          try
          {
            outlook = MarshalEx.GetActiveObject("Outlook.Application");
          }
          catch (FileNotFoundException e)
          {
            if (!e.Message.Contains("file-no-found"))
              throw;
            ApplicationLog.WriteError(e);
            outlook = MarshalEx.GetActiveObject("Outlook.Application");
          }
        }
        catch (COMException e)
        {
          // When no running instance can be reached, a new Outlook instance is created; the ProgID
          // lookup throws if Outlook is not registered.
          ApplicationLog.WriteError(e);
          outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application", true)!);
        }
        var session = InvokeMember(outlook, "Session", BindingFlags.GetProperty);
        OutlookGroups groups = new OutlookGroups();
        var mapi = InvokeMember(outlook, "GetNamespace", BindingFlags.InvokeMethod, "MAPI");
        // Categories are optional: a COMException while reading them leaves only the per-calendar
        // default groups, and items then fall back to those.
        try
        {
          IEnumerable myCategories = (IEnumerable)InvokeMember(mapi, "Categories", BindingFlags.GetProperty);
          foreach (var myCategory in myCategories)
          {
            Group group = getNewGroup();
            // A Color index outside MapOutlookColorToColor's table throws
            // ArgumentOutOfRangeException, which this handler does not catch.
            group.Color = OutlookGroups.MapOutlookColorToColor((int)InvokeMember(myCategory, "Color", BindingFlags.GetProperty));
            group.DisplayName = InvokeMember(myCategory, "Name", BindingFlags.GetProperty).ToString();
            group.DisplayKey = group.DisplayName;
            // SourceId and DisplayKey reuse the category name, which is also what GetGroup matches
            // against.
            group.SourceId = group.DisplayName;
            groups.Add(group);
          }
          Marshal.ReleaseComObject(myCategories);
        }
        catch (COMException)
        {
        }

        // Outlook Restrict filter that keeps items overlapping the range: starting no later than
        // to and ending no earlier than from. Dates use the current culture's general short
        // pattern ("g").
        var filter = "[Start] <= \"" + to.ToString("g") + "\" AND [End] >= \"" + from.ToString("g") + "\"";
        foreach (OutlookCalendar outlookCalendar in outlookCalendars)
        {
          // A null OutlookCalendarId selects the default calendar folder; otherwise the folder is
          // resolved by its entry ID.
          var calendarFolder = outlookCalendar.OutlookCalendarId != null
            ? InvokeMember(session, "GetFolderFromID", BindingFlags.InvokeMethod, outlookCalendar.OutlookCalendarId)
            : InvokeMember(mapi, "GetDefaultFolder", BindingFlags.InvokeMethod, (int)OlDefaultFolders.olFolderCalendar);
          var calendarItems = InvokeMember(calendarFolder, "Items", BindingFlags.InvokeMethod);
          Group defaultGroup = getNewGroup();
          defaultGroup.Color = outlookCalendar.Color;
          defaultGroup.DisplayName = outlookCalendar.Name;
          defaultGroup.DisplayKey = defaultGroup.DisplayName;
          defaultGroup.SourceId = outlookCalendar.OutlookCalendarId;
          // SetDefaultGroup replaces the previous calendar's default group in the shared list, so
          // uncategorised items of this calendar fall into this calendar's group.
          groups.SetDefaultGroup(defaultGroup);
          // Sorting by start and setting IncludeRecurrences before Restrict makes the restricted
          // collection return individual occurrences of recurring appointments.
          InvokeMember(calendarItems, "Sort", BindingFlags.InvokeMethod, "[Start]", false);
          InvokeMember(calendarItems, "IncludeRecurrences", BindingFlags.SetProperty, true);
          var filteredCalendarItems = InvokeMember(calendarItems, "Restrict", BindingFlags.InvokeMethod, filter);
          var calendarItem = InvokeMember(filteredCalendarItems, "GetFirst", BindingFlags.InvokeMethod);
          Group calendarGroup = null;
          // The dictionary is rebuilt for each calendar, so the same subject in two calendars
          // yields two separate groups.
          var calendarGroups = new Dictionary<String, Group>();

          while (calendarItem != null)
          {
            var start = (DateTime)InvokeMember(calendarItem, "Start", BindingFlags.GetProperty);
            var end = (DateTime)InvokeMember(calendarItem, "End", BindingFlags.GetProperty);
            var isAllDay = (Boolean)InvokeMember(calendarItem, "AllDayEvent", BindingFlags.GetProperty);
            // The range is checked again in code. Timed items must overlap from..to and have a
            // positive length, so a 9:00–9:00 item is skipped. All-day items pass when
            // start.FromUnshiftedDateTime() is not after from.AsStartDate(dayStartShift).
            if (isAllDay
              ? start.FromUnshiftedDateTime() <= from.AsStartDate(dayStartShift)
              : start <= to && end >= from && start < end)
            {
              var subject = InvokeMember(calendarItem, "Subject", BindingFlags.GetProperty).ToString();
              var entry = InvokeMember(calendarItem, "EntryID", BindingFlags.GetProperty).ToString();
              var location = InvokeMember(calendarItem, "Location", BindingFlags.GetProperty).ToString();
              var body = InvokeMember(calendarItem, "Body", BindingFlags.GetProperty).ToString();
              var author = InvokeMember(calendarItem, "Organizer", BindingFlags.GetProperty).ToString();

              var activity = getNewActivity();
              activity.SourceId = entry;
              // The subject is followed by the location in parentheses when one is set, e.g.
              // "Standup (Room 2)".
              activity.DisplayName = subject + string.Concat(!string.IsNullOrEmpty(location) ? " (" + location + ")" : "");
              var categories = InvokeMember(calendarItem, "Categories", BindingFlags.GetProperty).ToString();
              // GetGroup uses only the first comma-separated category and falls back to the
              // calendar's default group.
              if (useCategories)
                activity.Group = groups.GetGroup(categories);
              else
              {
                var name = subject;
                // Keys are lowercased so "Standup" and "standup" share one group, which keeps the
                // casing of the first subject seen.
                if (!calendarGroups.ContainsKey(name.ToLower()))
                { 
                  calendarGroup = getNewGroup();
                  calendarGroup.DisplayName = name;
                  calendarGroup.DisplayKey = calendarGroup.DisplayName;
                  calendarGroup.Color = RandomColorGenerator.GetRandomColor(name);
                  calendarGroup.SourceId = name;
                  calendarGroups.Add(name.ToLower(), calendarGroup);
                }
                activity.Group = calendarGroups[name.ToLower()];
              }
              // The text is "By " plus the organizer, then a newline only when both organizer and
              // body are present, then the body.
              var tooltipDescription = string.Concat(!string.IsNullOrEmpty(author) ? "By " + author : "", !string.IsNullOrEmpty(author) && !string.IsNullOrEmpty(body) ? Environment.NewLine : "", body);
              activity.TooltipDescription = tooltipDescription;
              // DetailsDescription is derived from the raw text before TooltipDescription is
              // overwritten with its formatted form on the next line. Swapping the two lines would
              // feed the formatted text into the details.
              activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(tooltipDescription);
              activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(tooltipDescription);
              // All-day items span the whole requested range and are marked inactive. Timed items
              // are clipped to it: 8:00–10:00 with from at 9:00 becomes 9:00–10:00.
              if (isAllDay)
              {
                activity.StartTime = from;
                activity.EndTime = to;
                activity.IsActive = false;
              }
              else
              {
                activity.StartTime = from > start ? from : start;
                activity.EndTime = to < end ? to : end;
              }
              activities.Add(activity);
            }
            // Each item is released before GetNext fetches the next one, so only one item
            // reference is held per iteration.
            Marshal.ReleaseComObject(calendarItem);
            calendarItem = InvokeMember(filteredCalendarItems, "GetNext", BindingFlags.InvokeMethod);
          }
          Marshal.ReleaseComObject(calendarItems);
          Marshal.ReleaseComObject(calendarFolder);
        }

        Marshal.ReleaseComObject(mapi);
        Marshal.ReleaseComObject(session);
        return activities.ToArray();
      }
      finally
      {
        // The Outlook reference is released even when a call above throws.
        if (outlook != null)
          Marshal.ReleaseComObject(outlook);
      }
    }

    /// <summary>
    /// Creates an Outlook instance through its ProgID and returns every appointment folder
    /// reachable from the session's root folders. Each folder is named by its path, e.g.
    /// "Mailbox/Calendar/Team".
    /// </summary>
    public static List<OutlookCalendarFolder> GetAllCalendarFolders()
    {
      object outlook = null;
      try
      {
        Type type = Type.GetTypeFromProgID("Outlook.Application");
        if (type == null)
          throw new InvalidOperationException("Outlook Application type is not registered.");

        outlook = Activator.CreateInstance(type);

        var session = InvokeMember(outlook, "Session", BindingFlags.GetProperty);
        var rootFolders = InvokeMember(session, "Folders", BindingFlags.GetProperty);
        var calendarFolders = new List<OutlookCalendarFolder>();
        GetCalendarFolders(calendarFolders, "", rootFolders, 0);
        Marshal.ReleaseComObject(session);
        Marshal.ReleaseComObject(rootFolders);
        return calendarFolders;
      }
      finally
      {
        if (outlook != null)
          Marshal.ReleaseComObject(outlook);
      }
    }

    /// <summary>
    /// Depth-first walk over a Folders collection. Appointment folders are added with parent/child
    /// path names. Recursion continues into appointment folders at any depth, but into other
    /// folders only while depth is 0 or 1.
    /// </summary>
    private static void GetCalendarFolders(List<OutlookCalendarFolder> folders, string parentFolderName, object parentFolders, int depth)
    {
      object childFolder = InvokeMember(parentFolders, "GetFirst", BindingFlags.InvokeMethod);
      while (childFolder != null)
      {
        // A failure on one folder is logged and the walk moves on. The finally block releases the
        // folder and advances to the next sibling either way.
        try
        {
          var defaultItemType = InvokeMember(childFolder, "DefaultItemType", BindingFlags.GetProperty);
          var name = InvokeMember(childFolder, "Name", BindingFlags.GetProperty);
          if ((int) defaultItemType == (int) OlItemType.olAppointmentItem)
          {
            var entryId = InvokeMember(childFolder, "EntryID", BindingFlags.GetProperty);
            folders.Add(new OutlookCalendarFolder
                        {
                          Name = String.IsNullOrEmpty(parentFolderName) ? name.ToString() : parentFolderName + "/" + (name != null ? name.ToString() : null),
                          Id = entryId.ToString()
                        });
          }

          var subFolder = InvokeMember(childFolder, "Folders", BindingFlags.GetProperty);
          if ((int) defaultItemType == (int) OlItemType.olAppointmentItem || depth <= 1)
            GetCalendarFolders(folders, String.IsNullOrEmpty(parentFolderName) ? name.ToString() : parentFolderName + "/" + (name != null ? name.ToString() : null), subFolder, depth + 1);
          Marshal.ReleaseComObject(subFolder);
        }
        catch (Exception e)
        {
          ApplicationLog.WriteError(e);
        }
        finally
        {
          Marshal.ReleaseComObject(childFolder);
          childFolder = InvokeMember(parentFolders, "GetNext", BindingFlags.InvokeMethod);
        }
      }
    }

    /// <summary>
    /// Late-bound call through reflection on the COM object's runtime type; pars become the
    /// member's arguments, or the value assigned for SetProperty.
    /// </summary>
    private static object InvokeMember(object obj, string name, BindingFlags bindingFlags, params object[] pars)
    {
      return obj.GetType().InvokeMember(name, bindingFlags, null, obj, pars);
    }
  }
}
