using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// List of ManicTime categorical groups along with mapping of classic Outlook color IDs to ManicTime colors
    /// </summary>
    public class OutlookGroups : List<Group>
    {
        private Group defaultGroup;
        /// <summary>
        /// Get Group instance that represents the default Group - Other groups (Outlook categories) don't refer to it at all
        /// </summary>
        public Group DefaultGroup { get { return defaultGroup; } }
        /// <summary>
        /// Set default group
        /// </summary>
        /// <param name="defaultGroup">Default group to use</param>
        public void SetDefaultGroup(Group defaultGroup)
        {
            // The previous default is removed before the new one is added, so repeated calls leave
            // only one default in the list. On the first call the field is null, and the lookup
            // simply finds nothing to remove.
            if (Contains(this.defaultGroup))
                Remove(this.defaultGroup);
            // A null argument is stored and added to the list as well, after which GetGroup throws
            // until a non-null default is set.
            this.defaultGroup = defaultGroup;
            Add(this.defaultGroup);
        }

        /// <summary>
        /// Get ManicTime color corresponding to classic Outlook color ID
        /// </summary>
        /// <param name="outlookColor">Classic outlook color ID</param>
        /// <returns>ManicTime color corresponding to classic Outlook color ID</returns>
        public static int MapOutlookColorToColor(int outlookColor)
        {
            // Accepted codes run from 0 to 25. Any other value, including a negative one, throws
            // instead of falling back to a color.
            switch (outlookColor)
            {
                case 0:
                    return ColorHelper.RgbValuesToColor(178, 185, 234);
                case 1:
                    return ColorHelper.RgbValuesToColor(81, 144, 249);
                case 2:
                    return ColorHelper.RgbValuesToColor(130, 211, 255);
                case 3:
                    return ColorHelper.RgbValuesToColor(51, 178, 255);
                case 4:
                    return ColorHelper.RgbValuesToColor(89, 221, 151);
                case 5:
                    return ColorHelper.RgbValuesToColor(110, 230, 183);
                case 6:
                    return ColorHelper.RgbValuesToColor(255, 191, 102);
                case 7:
                    return ColorHelper.RgbValuesToColor(255, 170, 85);
                case 8:
                    return ColorHelper.RgbValuesToColor(230, 68, 43);
                case 9:
                    return ColorHelper.RgbValuesToColor(220, 70, 255);
                case 10:
                    return ColorHelper.RgbValuesToColor(146, 71, 222);
                case 11:
                    return ColorHelper.RgbValuesToColor(146, 150, 255);
                case 12:
                    return ColorHelper.RgbValuesToColor(69, 70, 184);
                case 13:
                    return ColorHelper.RgbValuesToColor(50, 50, 50);
                case 14:
                    return ColorHelper.RgbValuesToColor(70, 70, 70);
                case 15:
                    return ColorHelper.RgbValuesToColor(90, 90, 90);
                case 16:
                    return ColorHelper.RgbValuesToColor(138, 101, 70);
                case 17:
                    return ColorHelper.RgbValuesToColor(220, 168, 130);
                case 18:
                    return ColorHelper.RgbValuesToColor(183, 183, 183);
                case 19:
                    return ColorHelper.RgbValuesToColor(49, 189, 161);
                case 20:
                    return ColorHelper.RgbValuesToColor(179, 30, 220);
                case 21:
                    return ColorHelper.RgbValuesToColor(204, 185, 249);
                case 22:
                    return ColorHelper.RgbValuesToColor(109, 200, 81);
                case 23:
                    return ColorHelper.RgbValuesToColor(100, 152, 232);
                case 24:
                    return ColorHelper.RgbValuesToColor(151, 164, 166);
                case 25:
                    return ColorHelper.RgbValuesToColor(231, 230, 100);
                default:
                    throw new ArgumentOutOfRangeException("outlookColor: " + outlookColor);
            }
        }

        /// <summary>
        /// Find a group identified by a category name or the default group if not found or categories string is not set
        /// </summary>
        /// <param name="categories">Category string where multiple (first one is used) comma-separated categories can be specified</param>
        /// <returns>Group matching the first category, or the default group</returns>
        public Group GetGroup(string categories)
        {
            // The default must be set through SetDefaultGroup before any lookup, because both the
            // empty-string path and the no-match path return it.
            if (DefaultGroup == null)
                throw new Exception("Default group was not initialized");
            Group result = null;
            // Null and "" both map straight to the default. A string of only spaces or commas
            // reaches the lookup as an empty name.
            if (string.IsNullOrEmpty(categories))
                result = DefaultGroup;
            else
            {
                // Only the text before the first comma is matched, trimmed of surrounding spaces,
                // so "Work, Travel" selects the group named "Work". A string with no comma is used
                // whole.
                string category = categories.Split(',').First().Trim();
                // Matching is exact and case-sensitive on DisplayName. If several groups share a
                // name, the earliest one in the list is returned, and the default group itself can
                // match by its own name.
                result = this.FirstOrDefault(g => g.DisplayName == category);
                if (result == null)
                    result = DefaultGroup;
            }
            return result;
        }

    }
}
