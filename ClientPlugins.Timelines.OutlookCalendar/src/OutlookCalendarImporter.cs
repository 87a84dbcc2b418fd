/*
 * Reads Outlook calendar items through late-bound COM calls and turns them into host activities,
 * and also lists the calendar folders a user can pick from. GetEvents attaches to a running
 * Outlook or starts one, builds groups from Outlook categories, then filters each configured
 * calendar's items to the from..to range. Each kept item becomes an activity with a group, a
 * description and times clamped to the range. GetAllCalendarFolders walks the folder tree
 * recursively through AddCalendarFolders. Every Outlook member is reached through Invoke, and COM
 * objects are released with Marshal.ReleaseComObject as the code finishes with them.
 */
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Common;

namespace ClientPlugins.Timelines.OutlookCalendar;

public static class OutlookCalendarImporter
{
    /// <summary>
    /// A folder whose DefaultItemType equals this value is listed by AddCalendarFolders, and its
    /// subfolders are always searched.
    /// </summary>
    private const int AppointmentItemType = 1;

    /// <summary>
    /// Returns activities for the items of every given calendar that survive the range checks.
    /// getNewGroup and getNewActivity create host objects that this method fills in. dayStartShift
    /// only affects which all-day events are kept.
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
        object? outlookApplication = null;

        try
        {
            // The inner tries attach to an Outlook that is already running. A new instance is
            // created only when one of these attempts throws COMException.
            try
            {
                try
                {
                    outlookApplication = MarshalEx.GetActiveObject("Outlook.Application");
                }
                catch (FileNotFoundException e)
                {
                    // Only this registration error gets one logged retry. Any other
                    // FileNotFoundException, or one thrown by the retry itself, leaves the method.
                    if (!e.Message.Contains("0x800401E3"))//Application OLE is not registered.
                        throw;

                    ApplicationLog.WriteError(e);
                    outlookApplication = MarshalEx.GetActiveObject("Outlook.Application");
                }
            }
            catch (COMException ex)
            {
                // Reached when either the first attempt or the retry throws COMException.
                ApplicationLog.WriteError(ex);
                // Start new instance of Outlook if not already running.
                outlookApplication = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application")!);
            }

            // Two session handles are kept. The Session property serves GetFolderFromID, while the
            // MAPI namespace serves categories and the default folder. Both are released only
            // after all calendars are read.
            object outlookSession = Invoke(outlookApplication!, "Session", BindingFlags.GetProperty);
            object session = Invoke(outlookApplication!, "GetNamespace", BindingFlags.InvokeMethod, ["MAPI"]);

            var allEntries = new List<Activity>();
            var outlookGroups = new OutlookGroups();

            // Category groups are optional. A COMException while reading them is swallowed, and
            // the import continues with whatever groups were added before the failure.
            try
            {
                var categories = (IEnumerable)Invoke(session, "Categories", BindingFlags.GetProperty);
                foreach (var category in categories)
                {
                    var group = getNewGroup();
                    group.DisplayName = Invoke(category, "Name", BindingFlags.GetProperty).ToString();
                    // DisplayKey and SourceId both reuse the category name, so category groups are
                    // identified by name alone.
                    group.DisplayKey = group.DisplayName;
                    group.Color = OutlookGroups.MapOutlookColorToColor((int)Invoke(category, "Color", BindingFlags.GetProperty));
                    group.SourceId = group.DisplayName;
                    outlookGroups.Add(group);
                }

                Marshal.ReleaseComObject(categories);
            }
            catch (COMException)
            {
            }

            // This is the overlap filter passed to Restrict: an item passes when it starts no
            // later than to and ends no earlier than from. For example, with from 09:00 and to
            // 17:00, an item from 08:00 to 09:30 passes. Dates are formatted with the current
            // culture's "f" pattern.
            string dateFilter = "[Start] <= '" + to.ToString("f") + "' AND [End] >= '" + from.ToString("f") + "'";
            foreach (OutlookCalendar outlookCalendar in outlookCalendars)
            {
                // A null OutlookCalendarId selects GetDefaultFolder(9) on the MAPI session.
                // Otherwise the stored id is resolved through the Session object.
                object folder = outlookCalendar.OutlookCalendarId == null ? Invoke(session, "GetDefaultFolder", BindingFlags.InvokeMethod, [9]) : Invoke(outlookSession, "GetFolderFromID", BindingFlags.InvokeMethod, [outlookCalendar.OutlookCalendarId]);
                object items = Invoke(folder, "Items", BindingFlags.InvokeMethod, null);

                // This group is built from the calendar's own name, color and id. It replaces the
                // previous calendar's default on outlookGroups before this calendar's items are
                // read.
                var defaultGroup = getNewGroup();
                defaultGroup.SourceId = outlookCalendar.OutlookCalendarId;
                defaultGroup.DisplayName = outlookCalendar.Name;
                defaultGroup.DisplayKey = defaultGroup.DisplayName;
                defaultGroup.Color = outlookCalendar.Color;
                outlookGroups.SetDefaultGroup(defaultGroup);

                // Items are sorted ascending by [Start] before IncludeRecurrences is set, the
                // order Outlook needs to expand recurring events into occurrences. Restrict then
                // applies the range filter.
                Invoke(items, "Sort", BindingFlags.InvokeMethod, ["[Start]", false]);
                Invoke(items, "IncludeRecurrences", BindingFlags.SetProperty, [true]);
                object restrictedItems = Invoke(items, "Restrict", BindingFlags.InvokeMethod, [dateFilter]);

                // Subject groups are cached per calendar, keyed by the lower-cased subject.
                var categoryGroups = new Dictionary<string, Group>();

                // Items are walked with GetFirst/GetNext until null comes back. Each item is
                // released before the next one is fetched.
                object? item = Invoke(restrictedItems, "GetFirst", BindingFlags.InvokeMethod, null);
                while (item != null)
                {
                    // Start and End are the item's local times, which the range checks compare with
                    // from/to.
                    var start = (DateTime)Invoke(item, "Start", BindingFlags.GetProperty, null);
                    var end = (DateTime)Invoke(item, "End", BindingFlags.GetProperty, null);
                    var allDayEvent = (bool)Invoke(item, "AllDayEvent", BindingFlags.GetProperty, null);

                    //Because of errors with all day events, this check is for ensure add all day events
                    if (!(!allDayEvent && start <= to && end >= from && start < end) && (!allDayEvent || DateTimeHelper.FromUnshiftedDateTime(start) > from.AsStartDate(dayStartShift)))
                    {
                        // Reached for skipped items. A timed item is kept only when it overlaps
                        // from..to and has a positive length, so a 10:00–10:00 item lands here. An
                        // all-day item is kept only when its start, passed through
                        // FromUnshiftedDateTime, is not later than
                        // from.AsStartDate(dayStartShift).
                        Marshal.ReleaseComObject(item);
                        item = Invoke(restrictedItems, "GetNext", BindingFlags.InvokeMethod, null);
                        continue;
                    }

                    string subject = Invoke(item, "Subject", BindingFlags.GetProperty, null).ToString();
                    string? location = Invoke(item, "Location", BindingFlags.GetProperty, null)?.ToString();
                    string? body = Invoke(item, "Body", BindingFlags.GetProperty, null)?.ToString();
                    string categories = Invoke(item, "Categories", BindingFlags.GetProperty, null).ToString();
                    string entryId = Invoke(item, "EntryID", BindingFlags.GetProperty, null).ToString();

                    var activity = getNewActivity();
                    activity.SourceId = entryId;
                    // The location is appended in parentheses when present. For example, subject
                    // Review with location Room 4 gives "Review (Room 4)".
                    activity.DisplayName = subject + (!string.IsNullOrEmpty(location) ? $" ({location})" : "");

                    if (useCategories)
                    {
                        // The group is picked by outlookGroups from the item's raw Categories
                        // text.
                        activity.Group = outlookGroups.GetGroup(categories);
                    }
                    else
                    {
                        // Without categories, items are grouped by subject, ignoring case.
                        // "Standup" and "standup" share one group, which is named after whichever
                        // spelling came first in start order.
                        var categoryName = subject;

                        if (!categoryGroups.ContainsKey(categoryName.ToLower()))
                        {
                            var categoryGroup = getNewGroup();
                            categoryGroup.DisplayName = categoryName;
                            categoryGroup.DisplayKey = categoryGroup.DisplayName;
                            categoryGroup.Color = RandomColorGenerator.GetRandomColor(categoryName);
                            categoryGroup.SourceId = categoryName;
                            categoryGroups.Add(categoryName.ToLower(), categoryGroup);
                        }

                        activity.Group = categoryGroups[categoryName.ToLower()];
                    }

                    // With both parts the result is "Location: X", a newline, then the body.
                    // Location alone gives "Location: X", body alone gives the body, and neither
                    // gives an empty string.
                    var eventDescription = (!string.IsNullOrEmpty(location) || !string.IsNullOrEmpty(body))
                        ? (!string.IsNullOrEmpty(location)
                            ? (!string.IsNullOrEmpty(body)
                                ? $"Location: {location}{Environment.NewLine}{body}"
                                : $"Location: {location}")
                            : body)
                        : "";
                    activity.TooltipDescription = eventDescription;
                    activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(eventDescription);
                    activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(eventDescription);

                    if (allDayEvent)
                    {
                        // All-day items span the whole requested range and are marked inactive,
                        // instead of using their own times.
                        activity.StartTime = from;
                        activity.EndTime = to;
                        activity.IsActive = false;
                    }
                    else
                    {
                        // Timed items are clamped to the range. An item from 08:00 to 10:00, with
                        // from at 09:00, becomes 09:00–10:00.
                        activity.StartTime = from > start ? from : start;
                        activity.EndTime = to < end ? to : end;
                    }

                    allEntries.Add(activity);

                    Marshal.ReleaseComObject(item);
                    item = Invoke(restrictedItems, "GetNext", BindingFlags.InvokeMethod, null);
                }

                // The calendar's COM objects are released in reverse order of acquisition once its
                // loop ends.
                Marshal.ReleaseComObject(restrictedItems);
                Marshal.ReleaseComObject(items);
                Marshal.ReleaseComObject(folder);
            }

            Marshal.ReleaseComObject(session);
            Marshal.ReleaseComObject(outlookSession);

            return allEntries.ToArray();
        }
        finally
        {
            // Runs on success and on any exception, so the Outlook application reference is
            // released either way.
            if (outlookApplication != null)
                Marshal.ReleaseComObject(outlookApplication);
        }
    }

    /// <summary>
    /// Gets all calendar folders from Outlook.
    /// Outlook must be installed for this to work properly
    /// </summary>
    /// <returns>The calendar folders</returns>
    /// <exception cref="InvalidOperationException">if Outlook was not properly installed</exception>
    public static List<OutlookCalendarFolder> GetAllCalendarFolders()
    {
        object? outlookApplication = null;

        try
        {
            Type? type = Type.GetTypeFromProgID("Outlook.Application");
            if (type == null)
            {
                throw new InvalidOperationException("Unable to find Outlook. Is Outlook really installed?");
            }

            // Unlike GetEvents, this always creates the instance by ProgID instead of first
            // attaching to a running one.
            outlookApplication = Activator.CreateInstance(type);
            object session = Invoke(outlookApplication!, "Session", BindingFlags.GetProperty);
            object rootFolders = Invoke(session, "Folders", BindingFlags.GetProperty);
            var list = new List<OutlookCalendarFolder>();

            // Depth 0 starts at the session's top-level folders. The empty prefix leaves their
            // names unprefixed.
            AddCalendarFolders(list, "", rootFolders, 0);

            Marshal.ReleaseComObject(session);
            Marshal.ReleaseComObject(rootFolders);

            return list;
        }
        finally
        {
            if (outlookApplication != null)
                Marshal.ReleaseComObject(outlookApplication);
        }
    }

    /// <summary>
    /// Appends each calendar folder under parent to folderList, named by its slash-joined path such
    /// as "Mailbox/Calendar/Team". Calendar folders are searched at any depth. Other folders are
    /// searched only while recursiveDepth is 0 or 1, which reaches two levels below the top
    /// folders. A folder that throws is logged and skipped.
    /// </summary>
    private static void AddCalendarFolders(List<OutlookCalendarFolder> folderList, string prefix, object parent, int recursiveDepth)
    {
        object? subFolder = Invoke(parent, "GetFirst", BindingFlags.InvokeMethod, null);

        while (subFolder != null)
        {
            try
            {
                var type = (int)Invoke(subFolder, "DefaultItemType", BindingFlags.GetProperty);

                object name = Invoke(subFolder, "Name", BindingFlags.GetProperty);

                if (type == AppointmentItemType)
                {
                    object entryId = Invoke(subFolder, "EntryID", BindingFlags.GetProperty);

                    folderList.Add(new OutlookCalendarFolder
                    {
                        Name = string.IsNullOrEmpty(prefix)
                                  ? name.ToString()
                                  : prefix + "/" + name?.ToString(),
                        Id = entryId.ToString(),
                    });
                }

                object next = Invoke(subFolder, "Folders", BindingFlags.GetProperty);

                if (type == AppointmentItemType || recursiveDepth <= 1)
                {
                    AddCalendarFolders(
                        folderList,
                        string.IsNullOrEmpty(prefix) ? name.ToString() : prefix + "/" + name?.ToString(),
                        next,
                        recursiveDepth + 1);
                }

                Marshal.ReleaseComObject(next);
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
            }
            finally
            {
                // Releasing and advancing in finally keeps the loop moving past a folder that
                // failed.
                Marshal.ReleaseComObject(subFolder);
                subFolder = Invoke(parent, "GetNext", BindingFlags.InvokeMethod, null);
            }
        }
    }

    /// <summary>
    /// Makes a late-bound call by member name on the object's runtime type, which for COM objects
    /// dispatches by name. Calls that give no arguments pass an empty array, while an explicit null
    /// is passed as null.
    /// </summary>
    private static object Invoke(object obj, string name, BindingFlags bindingFlags, params object[] args)
    {
        return obj.GetType().InvokeMember(name, bindingFlags, null, obj, args);
    }
}
