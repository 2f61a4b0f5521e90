/*
 * Keeps Outlook tasks and a remote task service in step. It translates a Redemption task item into
 * the REST Task model, then creates, updates or deletes the remote copy through IOfficeService.
 * translate builds the task from three sources: the remote task found through the entry-ID index
 * in TCDataStore, a pending edit cached by CacheManager under the item's EntryID, and the fields
 * of the Outlook item itself. Outlook dates are handled as local wall-clock values and remote
 * dates are read as UTC, so comparisons cut remote dates to local calendar days and outgoing dates
 * are converted back to UTC. After a create with persist false, or after an update that sends
 * changes, the cached edit for the item is removed.
 */
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using Redemption;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SolsaRio.Manager
{
    /// <summary>
    /// In this class the interop TaskItem appears only as the parameter of remove; the other
    /// operations work on the Redemption item.
    /// </summary>
    class TaskManager : Manager<Galsator.Common.Rest.Model.Task, RDOTaskItem, Microsoft.Office.Interop.Outlook.TaskItem>
    {
        /// <summary>
        /// Sentinel that translate compares, through ToString, against item dates so that a
        /// matching date counts as unset; setDatesForSuite also sends it, converted to UTC, when an
        /// Outlook start or due date has been cleared.
        /// </summary>
        private DateTime defaultDate = new DateTime(4501, 1, 1, 0, 0, 0); //olDateTime

        public TaskManager(IOfficeService officeService) : base(officeService) { }

        /// <summary>
        /// Creates the remote task for an Outlook item and returns the new Id; on failure the error
        /// is shown to the user and null is returned instead of an exception.
        /// </summary>
        public override string add(RDOTaskItem item, bool persist)
        {
            string taskId = null;
            try
            {
                // Clearing the cached zone data makes the local-to-UTC conversions below use the
                // current system time zone, even if it changed while the add-in was running.
                TimeZoneInfo.ClearCachedData();
                Galsator.Common.Rest.Model.Task task = translate(item, true);

                // translate leaves dates as local wall-clock values. Example: at UTC+2, a start of
                // 10:00 local is sent as 08:00 UTC.
                task = setTimezonedDates(task);
                taskId = officeService.CreateTask(task);

                // An empty Id is routed to the catch, so the cached edit is not removed and the
                // user sees the error.
                if (string.IsNullOrEmpty(taskId))
                {
                    throw new Exception("Task Id was not created properly, check logs for more Information");
                }

                //remove edit from cache
                if (!persist)
                {
                    // With persist false the cached edit has been used by this create and is
                    // dropped; with persist true it stays in the cache.
                    CacheManager.getInstance().removeTaskEdit(item.EntryID);
                }
            }
            catch (Exception e)
            {
                Global.ShowError(e.Message, e);
            }

            return taskId;
        }

        /// <summary>
        /// Works like add, but creates nothing and returns null when the translated task links to
        /// neither a matter nor an entity; errors go to Global.HandleError instead of ShowError.
        /// </summary>
        public override string addIfMatterOrEntityAdded(RDOTaskItem item, bool persist)
        {
            string taskId = null;
            try
            {
                TimeZoneInfo.ClearCachedData();
                Galsator.Common.Rest.Model.Task task = translate(item, true);

                // This early return skips the create and leaves any cached edit for the item
                // untouched.
                if (string.IsNullOrEmpty(task.MatterId) && string.IsNullOrEmpty(task.EntityId))
                {
                    return null;
                }

                task = setTimezonedDates(task);
                taskId = officeService.CreateTask(task);

                if (string.IsNullOrEmpty(taskId))
                {
                    throw new Exception("officeService.CreateTask() taskId is null, MatterID: " + task.MatterId
                        + ", Description: " + task.Description);
                }

                //remove edit from cache
                if (!persist)
                {
                    CacheManager.getInstance().removeTaskEdit(item.EntryID);
                }
            }
            catch (Exception e)
            {
                Global.HandleError(e);
            }

            return taskId;
        }

        /// <summary>
        /// Finds the remote Id through the entry-ID index and deletes the remote task only when the
        /// service still returns it; otherwise nothing happens.
        /// </summary>
        public override void remove(Microsoft.Office.Interop.Outlook.TaskItem item)
        {
            RDOSession session = Integration.Session();

            Galsator.Common.Rest.Model.Task task = officeService.GetTask(TCDataStore.getInstance().readEntryIDIndex(item.EntryID));

            if (task != null)
            {
                officeService.DeleteTask(task);
            }
        }

        /// <summary>
        /// Sends local changes to an existing remote task and returns true only when an update was
        /// sent; it returns false when nothing changed, the remote task is gone, or any step
        /// throws.
        /// </summary>
        public override bool update(RDOTaskItem item)
        {
            bool modified = false;

            try
            {
                TimeZoneInfo.ClearCachedData();
                // translate sets newTask.Id only when the remote task already exists, so for a new
                // item Id is null here.
                Galsator.Common.Rest.Model.Task newTask = translate(item, true);

                Galsator.Common.Rest.Model.Task suiteTask = officeService.GetTask(newTask.Id);

                if (suiteTask != null)
                {
                    //to preserve data in case of task being updated outside of Outlook
                    //and since translate() doesn't know about tasks in suite prior to comparing
                    //versions, that will be the case when user either doesn't have the matter in context
                    //or is updating a task on a matter that doesn't has it assigned, the old logic would
                    //nullify the values and update the task by mistake

                    newTask.MatterId = (newTask.MatterId == null) ? suiteTask.MatterId : newTask.MatterId;
                    newTask.EntityId = (newTask.EntityId == null) ? suiteTask.EntityId : newTask.EntityId;
                    // Types is tested by count rather than for null, because translate puts an
                    // empty list there when the cached edit has no types or when there is no
                    // remote copy.
                    newTask.Types = (newTask.Types.Count == 0) ? suiteTask.Types : newTask.Types;
                    newTask.ActivityId = (newTask.ActivityId == null) ? suiteTask.ActivityId : newTask.ActivityId;

                    // Only a real difference, with remote dates reduced to local calendar days,
                    // leads to setDatesForSuite and the service call.
                    if (hasChanged(suiteTask, newTask))
                    {
                        // Dates whose local day is unchanged keep their remote UTC value, time of
                        // day included; only changed dates are converted from the Outlook side.
                        newTask = setDatesForSuite(suiteTask, newTask);
                        officeService.UpdateTask(newTask);

                        //removes task from cache
                        if (CacheManager.getInstance().getTaskEdit(item.EntryID) != null)
                        {
                            // The cached edit is dropped only after its values have been sent in
                            // an update.
                            CacheManager.getInstance().removeTaskEdit(item.EntryID);
                        }

                        modified = true;
                    }
                }
                else
                {
                    // showMessage lets this notice appear once; it stays off until something sets
                    // the flag back to true.
                    if (CacheManager.getInstance().showMessage) {
                        MessageBox.Show("Changes were not synced because this event is no longer available. Check the source application to verify if the event has been deleted or you are no longer an invitee.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        CacheManager.getInstance().showMessage = false;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, whether in translate, the comparison or the service call, ends with
                // false.
                Global.ShowError("Error updating the task");
                modified = false;
            }

            return modified;
        }

        /*
            Map an item from an Outlook TaskItem to a 360 Task Object
        */
        public override Galsator.Common.Rest.Model.Task translate(RDOTaskItem item, bool setModifiedFlag)
        {
            // Builds the task in layers: Id and Version come from the remote copy, links and types
            // come from the cached edit or, when none is cached, from the remote copy, and the
            // remaining fields come from the Outlook item. edit ends up true only when the service
            // actually returned the remote copy.
            bool edit = true;

            Galsator.Common.Rest.Model.Task suiteTask = null;
            TaskDataItem newTask = null;
            Galsator.Common.Rest.Model.Task task = new Galsator.Common.Rest.Model.Task();

            //Verify of this is an edit or new item by checking the internal ID's
            string v1Id = TCDataStore.getInstance().readEntryIDIndex(item.EntryID);

            //Create a 360 Task object from the modifiable data found in the TaskDataItem
            newTask = (TaskDataItem)CacheManager.getInstance().getTaskEdit(item.EntryID);

            //Create this old V1 task if it exists
            if (v1Id != null && v1Id.Length > 0)
            {
                // An index entry whose remote task no longer exists leaves Id unset, so the result
                // is handled like a new task with Version 0.
                suiteTask = officeService.GetTask(v1Id);

                if (suiteTask != null)
                {
                    task.Id = v1Id;
                }
            }

            if (suiteTask == null)
            {
                edit = false;
                task.Version = 0;
            }
            else
            {
                task.Version = suiteTask.Version;
            }

            // A cached edit overrides the remote copy, but only for the fields it sets; a null
            // matter or entity stays unset here, and update fills it from the remote task later.
            if (newTask != null)
            {
                if (newTask.MatterId != null)
                {
                    task.MatterId = newTask.MatterId;
                }

                if (newTask.EntityId != null)
                {
                    task.EntityId = newTask.EntityId;
                }

                if (newTask.Types != null && newTask.Types.Count > 0)
                {
                    // Only type Ids are sent, in the same order; cached types with Ids "a" and "b"
                    // become ["a","b"], and hasChanged compares this list in sequence.
                    task.Types = newTask.Types.Select(t => t.Id).ToList<string>();
                }
                else
                {
                    task.Types = new List<string>();
                }

                if (newTask.Activity != null)
                {
                    task.ActivityId = newTask.Activity.Id;
                }
            }
            else
            {
                if (edit)
                {
                    task.MatterId = (suiteTask.MatterId != null) ? suiteTask.MatterId : null;
                    task.EntityId = (suiteTask.EntityId != null) ? suiteTask.EntityId : null;
                    task.Types = suiteTask.Types;

                    if (suiteTask.ActivityId != null) task.ActivityId = suiteTask.ActivityId;
                }
                else
                {
                    task.Types = new List<string>();
                }
            }

            // If any item property throws, the rest of the mapping is skipped and the partly
            // filled task is still returned.
            try
            {
                //Notes
                if (!string.IsNullOrEmpty(item.Body))
                {
                    task.Notes = item.Body;
                }else
                {
                    task.Notes = "";
                }
                //Subject
                if (!string.IsNullOrEmpty(item.Subject))
                {
                    // An empty subject leaves Description null rather than "", unlike Notes.
                    task.Description = item.Subject;
                }

                //StartDate
                if (item.StartDate != DateTime.MinValue && !item.StartDate.ToString().Equals(defaultDate.ToString()))
                {
                    // If the remote task has no start date, the item's due date, when set, is sent
                    // as the start date. The due date below follows the same rule in reverse.
                    if (edit && !suiteTask.StartDate.HasValue && item.DueDate != DateTime.MinValue && !item.DueDate.ToString().Equals(defaultDate.ToString()))
                    {
                        // Example: the remote task has a due date but no start date; an Outlook
                        // start of day 3 with a due of day 5 sends start day 5, and due stays day
                        // 5 because the remote due exists.
                        task.StartDate = item.DueDate;
                    }
                    else
                    {
                        task.StartDate = item.StartDate;
                    }

                }

                //DueDate
                if (item.DueDate != DateTime.MinValue && !item.DueDate.ToString().Equals(defaultDate.ToString()))
                {
                    if (edit && !suiteTask.DueDate.HasValue && item.StartDate != DateTime.MinValue && !item.StartDate.ToString().Equals(defaultDate.ToString()))
                    {
                        // Mirror case: a remote task with a start but no due date receives the
                        // item's start date as its due date.
                        task.DueDate = item.StartDate;
                    }
                    else
                    {
                        task.DueDate = item.DueDate;
                    }   
                   
                }

                //ActualWork
                if (item.ActualWork > 0)
                {
                    // Zero or negative actual work leaves ActualWork at its default.
                    task.ActualWork = item.ActualWork;
                }

                //Importance
                switch (item.Importance)
                {
                    // Importance 0, 1 and 2 map to LOW, NORMAL and HIGH; any other value leaves
                    // Importance unset.
                    case 0:
                        task.Importance = "LOW";
                        break;
                    case 1:
                        task.Importance = "NORMAL";
                        break;
                    case 2:
                        task.Importance = "HIGH";
                        break;
                    default:
                        break;
                }

                //Status
                switch (item.Status)
                {
                    // Each listed status maps to the service's string; an unlisted one leaves
                    // Status null, which hasChanged counts as different from a set remote status.
                    case rdoTaskStatus.olTaskNotStarted:
                        task.Status = "NOT_STARTED";
                        break;
                    case rdoTaskStatus.olTaskDeferred:
                        task.Status = "DEFERRED";
                        break;
                    case rdoTaskStatus.olTaskInProgress:
                        task.Status = "IN_PROGRESS";
                        break;
                    case rdoTaskStatus.olTaskWaiting:
                        task.Status = "WAITING";
                        break;
                    case rdoTaskStatus.olTaskComplete:
                        task.Status = "COMPLETE";
                        break;
                    default:
                        break;
                }

                //CompletedDate
                if (item.DateCompleted != DateTime.MinValue && !item.DateCompleted.ToString().Equals(defaultDate.ToString()))
                {
                    // A completion date is sent only while the item is complete, so for a reopened
                    // task CompletedDate stays null and hasChanged skips the completion
                    // comparison.
                    if (item.Status == rdoTaskStatus.olTaskComplete)
                    {
                        task.CompletedDate = item.DateCompleted;
                    }
                }

                //PercentComplete
                if (item.PercentComplete >= 0)
                {
                    task.CompletedPercent = item.PercentComplete;
                }

                // Reminder is copied even when false; the reminder time is added only when a
                // reminder is set and its time is not the sentinel.
                task.Reminder = item.ReminderSet;

                if (item.ReminderSet && !item.ReminderTime.ToString().Equals(defaultDate.ToString()))
                {
                    // This is the only date that translate converts to UTC itself;
                    // setTimezonedDates and setDatesForSuite leave ReminderDate alone, and
                    // hasChanged compares it directly with the remote value.
                    task.ReminderDate = item.ReminderTime.ToUniversalTime();
                }

            }
            catch (Exception e)
            {

            }


            return task;
        }

        /*
            Determines if a task in Outlook is different from the copy of Task in V1 Suite.
        */
        public bool isModified(RDOTaskItem taskItem)
        {
            // Translates the item and compares it with the remote copy; when GetTask returns null
            // the item counts as modified, so new items report true.
            bool modified = false;
            Galsator.Common.Rest.Model.Task suiteTask = null;

            Galsator.Common.Rest.Model.Task outlookTask = translate(taskItem, false);
            suiteTask = officeService.GetTask(outlookTask.Id);

            if (suiteTask != null)
            {
                modified = hasChanged(suiteTask, outlookTask);
            }
            else
            {
                modified = true;
            }

            return modified;
        }

        /*
            Determines if a Task's Fields have been changed between an existing copy in 360 and 
            a new locally modified copy from Outlook
        */
        public override bool hasChanged(Galsator.Common.Rest.Model.Task originalTask, Galsator.Common.Rest.Model.Task newTask)
        {
            // Remote start, due and completed dates are taken as UTC, shifted to the local zone
            // and cut to the calendar day, while the translated values keep their time. Example:
            // at UTC+3 a remote start of 22:00 UTC on day 1 becomes day 2 at 00:00, which equals
            // an Outlook start only if that start is midnight on day 2.
            bool modified = false;
            DateTime? originalStartDate = null;
            DateTime? originalDueDate = null;

            if (originalTask.StartDate != null)
            {
                // SpecifyKind marks the stored value as UTC whatever Kind it carries, so the
                // conversion reads it as UTC.
                originalStartDate = DateTime.SpecifyKind((DateTime)originalTask.StartDate, DateTimeKind.Utc);
                originalStartDate = TimeZoneInfo.ConvertTimeFromUtc((DateTime)originalStartDate, TimeZoneInfo.Local);
                originalStartDate = ((DateTime)originalStartDate).Date;
            }

            if (originalTask.DueDate != null)
            {
                originalDueDate = DateTime.SpecifyKind((DateTime)originalTask.DueDate, DateTimeKind.Utc);
                originalDueDate = TimeZoneInfo.ConvertTimeFromUtc((DateTime)originalDueDate, TimeZoneInfo.Local);
                originalDueDate = ((DateTime)originalDueDate).Date;
            }



            // string.Compare treats null and "" as different. An empty Outlook body is always sent
            // as "", so a remote null Notes counts as a change. Types are compared in order.
            if (
                (originalTask == null) ||
                (originalStartDate != newTask.StartDate) ||
                (originalDueDate != newTask.DueDate) ||
                (newTask.CompletedPercent != originalTask.CompletedPercent) ||
                (string.Compare(originalTask.Notes, newTask.Notes) != 0) ||
                (string.Compare(originalTask.Description, newTask.Description) != 0) ||
                (newTask.Reminder != originalTask.Reminder) ||
                (originalTask.ReminderDate != newTask.ReminderDate) ||
                (string.Compare(originalTask.ActivityId, newTask.ActivityId) != 0) ||
                !originalTask.Types.SequenceEqual(newTask.Types) ||
                (string.Compare(originalTask.MatterId, newTask.MatterId) != 0) ||
                (string.Compare(originalTask.EntityId, newTask.EntityId) != 0) ||
                (string.Compare(originalTask.Importance, newTask.Importance) != 0) ||
                (string.Compare(originalTask.Status, newTask.Status) != 0)
                )
            {
                modified = true;
            }

            //We use a Nullable<DateTime> so we must compare both the HasValue and the GetValueOrDefault to be sure
            //if we include this in the original @if we get an error
            if (newTask.CompletedDate != null)
            {
                // A local completion date with no remote one counts as a change; when the local
                // one is null, completion dates are not compared at all.
                if (originalTask.CompletedDate != null)
                {
                    DateTime originalCompleteDate = DateTime.SpecifyKind((DateTime)originalTask.CompletedDate, DateTimeKind.Utc);
                    originalCompleteDate = TimeZoneInfo.ConvertTimeFromUtc(originalCompleteDate, TimeZoneInfo.Local);
                    originalCompleteDate = originalCompleteDate.Date;
                    if (originalCompleteDate != newTask.CompletedDate)
                    {
                        modified = true;
                    }
                }
                else
                {
                    modified = true;
                }
            }

            return modified;
        }

        /// <summary>
        /// Called by both create paths: each start, due and completed date that is set is treated
        /// as local wall-clock time and converted to UTC in place, and the same task is returned;
        /// null dates stay null.
        /// </summary>
        private Galsator.Common.Rest.Model.Task setTimezonedDates(Galsator.Common.Rest.Model.Task newTask)
        {
            if (newTask.StartDate != null)
            {
                // Marking the value Local is needed because ConvertTimeToUtc with the local zone
                // as source rejects a value whose Kind is Utc.
                newTask.StartDate = DateTime.SpecifyKind((DateTime)newTask.StartDate, DateTimeKind.Local);
                newTask.StartDate = TimeZoneInfo.ConvertTimeToUtc((DateTime)newTask.StartDate, TimeZoneInfo.Local);
            }

            if (newTask.DueDate != null)
            {
                newTask.DueDate = DateTime.SpecifyKind((DateTime)newTask.DueDate, DateTimeKind.Local);
                newTask.DueDate = TimeZoneInfo.ConvertTimeToUtc((DateTime)newTask.DueDate, TimeZoneInfo.Local);
            }

            if (newTask.CompletedDate != null)
            {
                newTask.CompletedDate = DateTime.SpecifyKind((DateTime)newTask.CompletedDate, DateTimeKind.Local);
                newTask.CompletedDate = TimeZoneInfo.ConvertTimeToUtc((DateTime)newTask.CompletedDate, TimeZoneInfo.Local);
            }

            return newTask;
        }

        /// <summary>
        /// Prepares dates for an update. Start, due and completed dates are each compared with the
        /// remote value as a local calendar day: a match keeps the remote UTC value, and a
        /// difference converts the Outlook value from local time to UTC. returnTask is the same
        /// object as outlookVersion, and the remote task's dates are re-marked as UTC in place.
        /// </summary>
        private Galsator.Common.Rest.Model.Task setDatesForSuite(Galsator.Common.Rest.Model.Task suiteVersion, Galsator.Common.Rest.Model.Task outlookVersion)
        {
            DateTime? originalStartDate = null;
            DateTime? originalDueDate = null;

            if (suiteVersion.DueDate != null)
            {
                originalDueDate = DateTime.SpecifyKind((DateTime)suiteVersion.DueDate, DateTimeKind.Utc);
                originalDueDate = TimeZoneInfo.ConvertTimeFromUtc((DateTime)originalDueDate, TimeZoneInfo.Local);
                originalDueDate = ((DateTime)originalDueDate).Date;
            }
            if (suiteVersion.StartDate != null)
            {
                originalStartDate = DateTime.SpecifyKind((DateTime)suiteVersion.StartDate, DateTimeKind.Utc);
                originalStartDate = TimeZoneInfo.ConvertTimeFromUtc((DateTime)originalStartDate, TimeZoneInfo.Local);
                originalStartDate = ((DateTime)originalStartDate).Date;
            }

            Galsator.Common.Rest.Model.Task returnTask = outlookVersion;

            if (outlookVersion.StartDate != originalStartDate)
            {
                if (outlookVersion.StartDate != null)
                {
                    returnTask.StartDate = DateTime.SpecifyKind((DateTime)outlookVersion.StartDate, DateTimeKind.Local);
                    returnTask.StartDate = TimeZoneInfo.ConvertTimeToUtc((DateTime)returnTask.StartDate, TimeZoneInfo.Local);

                }
                else
                {
                    // An Outlook start cleared while the remote one was set is sent as the
                    // sentinel converted to UTC, not as null; when both are null, neither branch
                    // changes anything.
                    returnTask.StartDate = DateTime.SpecifyKind(defaultDate, DateTimeKind.Local);
                    returnTask.StartDate = TimeZoneInfo.ConvertTimeToUtc((DateTime)returnTask.StartDate, TimeZoneInfo.Local);
                }
            }
            else
            {
                if (suiteVersion.StartDate != null)
                {
                    suiteVersion.StartDate = DateTime.SpecifyKind((DateTime)suiteVersion.StartDate, DateTimeKind.Utc);
                    returnTask.StartDate = suiteVersion.StartDate;
                }
            }

            if (outlookVersion.DueDate != originalDueDate)
            {
                // When the remote task has a start but no due date and the Outlook due differs,
                // the remote start, still in UTC, becomes the due date instead of the Outlook
                // value.
                if (suiteVersion.DueDate == null && suiteVersion.StartDate != null)
                {
                    returnTask.DueDate = DateTime.SpecifyKind((DateTime)suiteVersion.StartDate, DateTimeKind.Utc);
                }
                else
                {
                    if (outlookVersion.DueDate != null)
                    {
                        returnTask.DueDate = DateTime.SpecifyKind((DateTime)outlookVersion.DueDate, DateTimeKind.Local);
                        returnTask.DueDate = TimeZoneInfo.ConvertTimeToUtc((DateTime)returnTask.DueDate, TimeZoneInfo.Local);
                    }
                    else
                    {
                        // A cleared Outlook due date, like a cleared start, is sent as the
                        // sentinel in UTC.
                        returnTask.DueDate = DateTime.SpecifyKind(defaultDate, DateTimeKind.Local);
                        returnTask.DueDate = TimeZoneInfo.ConvertTimeToUtc((DateTime)returnTask.DueDate, TimeZoneInfo.Local);
                    }
                }


            }
            else
            {
                if (suiteVersion.DueDate != null)
                {
                    suiteVersion.DueDate = DateTime.SpecifyKind((DateTime)suiteVersion.DueDate, DateTimeKind.Utc);
                    returnTask.DueDate = suiteVersion.DueDate;
                }
            }

            // The completion date follows the same keep-or-convert rule, except that a null
            // Outlook value leaves CompletedDate null instead of sending the sentinel.
            if (outlookVersion.CompletedDate != null)
            {
                if (suiteVersion.CompletedDate != null)
                {
                    DateTime originalCompleteDate = DateTime.SpecifyKind((DateTime)suiteVersion.CompletedDate, DateTimeKind.Utc);
                    originalCompleteDate = TimeZoneInfo.ConvertTimeFromUtc(originalCompleteDate, TimeZoneInfo.Local);
                    originalCompleteDate = originalCompleteDate.Date;
                    if ((DateTime)outlookVersion.CompletedDate != originalCompleteDate)
                    {
                        returnTask.CompletedDate = DateTime.SpecifyKind((DateTime)outlookVersion.CompletedDate, DateTimeKind.Local);
                        returnTask.CompletedDate = TimeZoneInfo.ConvertTimeToUtc((DateTime)returnTask.CompletedDate, TimeZoneInfo.Local);

                    }
                    else
                    {
                        suiteVersion.CompletedDate = DateTime.SpecifyKind((DateTime)suiteVersion.CompletedDate, DateTimeKind.Utc);
                        returnTask.CompletedDate = suiteVersion.CompletedDate;
                    }
                }
                else
                {
                    returnTask.CompletedDate = DateTime.SpecifyKind((DateTime)outlookVersion.CompletedDate, DateTimeKind.Local);
                    returnTask.CompletedDate = TimeZoneInfo.ConvertTimeToUtc((DateTime)returnTask.CompletedDate, TimeZoneInfo.Local);
                }
            }

            // The caller gets outlookVersion itself, now holding the UTC dates that UpdateTask
            // sends.
            return returnTask;
        }
    }
}
