/*
 * Holds the groups that Outlook items can be assigned to: the category groups plus one replaceable
 * default group. It picks an item's group from its category list and converts Outlook category
 * color indices into colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar
{
  public class OutlookGroups : List<Group>
  {
    private Group defaultGroup;
    public Group DefaultGroup
    {
      get { return defaultGroup; }
    }

    /// <summary>
    /// Removes the previous default group, if present, before adding the new one, so the list holds
    /// at most one default at a time. The first call simply adds.
    /// </summary>
    public void SetDefaultGroup(Group defaultGroup)
    {
      if (Contains(this.defaultGroup))
        Remove(this.defaultGroup);
      this.defaultGroup = defaultGroup;
      Add(this.defaultGroup);
    }

    /// <summary>
    /// Maps Outlook category color indices 0 to 25 to fixed RGB colors; any other value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static int MapOutlookColorToColor(int outlookColor)
    {
      switch (outlookColor)
      {
        case 0:
          return ColorHelper.RgbValuesToColor(192, 192, 192);
        case 1:
          return ColorHelper.RgbValuesToColor(150, 123, 182);
        case 2:
          return ColorHelper.RgbValuesToColor(230, 145, 56);
        case 3:
          return ColorHelper.RgbValuesToColor(106, 168, 79);
        case 4:
          return ColorHelper.RgbValuesToColor(255, 0, 0);
        case 5:
          return ColorHelper.RgbValuesToColor(61, 133, 198);
        case 6:
          return ColorHelper.RgbValuesToColor(191, 144, 0);
        case 7:
          return ColorHelper.RgbValuesToColor(56, 118, 29);
        case 8:
          return ColorHelper.RgbValuesToColor(107, 0, 88);
        case 9:
          return ColorHelper.RgbValuesToColor(166, 77, 121);
        case 10:
          return ColorHelper.RgbValuesToColor(0, 0, 117);
        case 11:
          return ColorHelper.RgbValuesToColor(0, 50, 90);
        case 12:
          return ColorHelper.RgbValuesToColor(69, 129, 142);
        case 13:
          return ColorHelper.RgbValuesToColor(70, 70, 70);
        case 14:
          return ColorHelper.RgbValuesToColor(82, 82, 82);
        case 15:
          return ColorHelper.RgbValuesToColor(108, 108, 108);
        case 16:
          return ColorHelper.RgbValuesToColor(152, 152, 152);
        case 17:
          return ColorHelper.RgbValuesToColor(76, 132, 210);
        case 18:
          return ColorHelper.RgbValuesToColor(28, 194, 190);
        case 19:
          return ColorHelper.RgbValuesToColor(213, 174, 16);
        case 20:
          return ColorHelper.RgbValuesToColor(124, 240, 197);
        case 21:
          return ColorHelper.RgbValuesToColor(196, 156, 5);
        case 22:
          return ColorHelper.RgbValuesToColor(0, 130, 251);
        case 23:
          return ColorHelper.RgbValuesToColor(0, 243, 128);
        case 24:
          return ColorHelper.RgbValuesToColor(128, 130, 128);
        case 25:
          return ColorHelper.RgbValuesToColor(190, 202, 192);
        default:
          throw new ArgumentOutOfRangeException("outlookColor");
      }
    }

    /// <summary>
    /// SetDefaultGroup must be called first, or this throws. Null or empty categories return the
    /// default group. Otherwise only the first comma-separated entry, trimmed, is matched exactly
    /// and case-sensitively against DisplayName: "Work, Travel" looks up "Work". If nothing
    /// matches, the default group is returned.
    /// </summary>
    public Group GetGroup(string categories)
    {
      if (DefaultGroup == null)
        throw new Exception("Default group was not added.");
      if (string.IsNullOrEmpty(categories)) 
        return DefaultGroup;
      string categoriesTrim = categories.Split(',').First().Trim();
      Group group = this.FirstOrDefault(i => i.DisplayName == categoriesTrim);
      if (group == null) 
        group = DefaultGroup;
      return group;
    }
  }
}
