namespace SolsaRio
{
    using System;
    using System.ComponentModel;
    using System.Web;
    using System.Windows.Forms;
    using AddinExpress.MSO;
    using AddinExpress.OL;
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.CompilerServices;
    using Galsator.Common.Helpers;
    using Galsator.Common.Rest.Model;
    using Galsator.Common.Rest.Service;
    using SolsaRio.Views;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Microsoft.Web.WebView2.WinForms;
    using SolsaRio.Properties;
    using Redemption;
    using System.Security.Principal;
    using SolsaRio.Manager;
    // ==========================================================================
	// FILE: CalendarItemEvents.cs
	// NAMESPACE: SolsaRio
	// ==========================================================================

	// This file is dedicated to simplifying programming of item-level events for Outlook add-ins based on Add-in Express.
	// Description of all available item-level events is available in the documentation, topics entitled 'Item-level events' and 'Explorer-level events'.
	// More information on assembly-level events is available in topics entitled 'Assembly-level events' and 'Get notification about events related to add-ins'.
	public class CalendarItemEvents : GalsatorItemEvents
	{
        private IOfficeService officeService;
        public CalendarItemEvents(ADXAddinModule module, IOfficeService service) : base(module)
		{
            officeService = service;
        }

        /// <summary>
        /// Sends a newly added appointment to the back-office system only when its EntryID is not
        /// yet indexed locally and an edit is cached for it. Any other added item is ignored.
        /// </summary>
        public override void ProcessItemAdd(object item)
        {
            if (item is Outlook.AppointmentItem)
            {
                Outlook.AppointmentItem obj = (Outlook.AppointmentItem)item;
                // A non-null index means this entry is already known, so it is not sent again.
                var indexStore = TCDataStore.getInstance().readEntryIDIndex(obj.EntryID);
                if (indexStore == null)
                {
                    // Without a cached edit the appointment is left untouched and nothing is sent.
                    if (CacheManager.getInstance().getAppointmentEdit(obj.EntryID) != null)
                    {
                        RDOSession session = SolsaRio.Integration.Session();
                        RDOAppointmentItem rdoAppointment = (RDOAppointmentItem)session.GetMessageFromID(obj.EntryID, Type.Missing, Type.Missing);
                        // Assigning the string replaces any categories the item already had with
                        // the single system name.
                        rdoAppointment.Categories = officeService.GetSettings().SystemName;
                        AppointmentManager appointmentManager = new AppointmentManager(officeService);
                        // The sender is used only in the log lines below.
                        string sender = appointmentManager.getSenderEmailAddress(rdoAppointment);

                        Global.HandleInfo($"Sending appointment to {officeService.GetSettings().SystemName}, Creator: {sender}, Subject: {rdoAppointment.Subject}, Location: {rdoAppointment.Location}");

                        var newEventID = appointmentManager.add(rdoAppointment, persist: true);

                        // A null or empty ID stores nothing and is only logged. A whitespace-only
                        // ID passes this check and is stored.
                        if (!String.IsNullOrEmpty(newEventID))
                        {
                            Global.HandleInfo($"{officeService.GetSettings().SystemName} responded with event id: {newEventID}, saving to DataStore.");
                            // The start time is stored as text in the current culture's default
                            // format, so anything reading it back has to parse it the same way.
                            TCDataStore.getInstance().writeSharedCalendarValue(newEventID, obj.EntryID, obj.StartUTC.ToString());
                            // Also maps the global appointment ID to the new event ID, giving a
                            // second lookup besides the EntryID.
                            TCDataStore.getInstance().writeGlobalAppmntEntryId(obj.GlobalAppointmentID, newEventID);
                        }
                        else
                        {
                            Global.HandleInfo($"Failed sending appointment, Creator: {sender}, Subject: {rdoAppointment.Subject}, Location: {rdoAppointment.Location}, {officeService.GetSettings().SystemName} responded with null or empty event ID.");
                        }
                    }                                       
                }
            }
        }

        /// <summary>
        /// Sends a change of a saved appointment through AppointmentManager.update, which sends only
        /// what differs from the server copy (see GalsatorItemEvents.ProcessChange).
        /// </summary>
        public override void ProcessItemChange(object item)
        {
            if (item is Outlook.AppointmentItem obj)
            {
                ProcessChange(item, obj.EntryID, rdo => new AppointmentManager(officeService).update((RDOAppointmentItem)rdo));
            }
        }
	}
}
// ==========================================================================
namespace SolsaRio
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using AddinExpress.MSO;
    using AddinExpress.OL;
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.CompilerServices;
    using Galsator.Common.Helpers;
    using Galsator.Common.Rest.Model;
    using Galsator.Common.Rest.Service;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Redemption;
    using SolsaRio.Manager;

    // ==========================================================================
    // FILE: TaskItemEvents.cs
    // NAMESPACE: SolsaRio
    // ==========================================================================

    // This file is dedicated to simplifying programming of item-level events for Outlook add-ins based on Add-in Express.
    // Description of all available item-level events is available in the documentation, topics entitled 'Item-level events' and 'Explorer-level events'.
    // More information on assembly-level events is available in topics entitled 'Assembly-level events' and 'Get notification about events related to add-ins'.
    public class TaskItemEvents : GalsatorItemEvents
    {
        private IOfficeService officeService;

        public TaskItemEvents(ADXAddinModule module, IOfficeService officeService) : base(module)
        {
            this.officeService = officeService;
        }
        /// <summary>
        /// Follows the same flow as the calendar handler, but for tasks and without any log lines.
        /// </summary>
        public override void ProcessItemAdd(object item)
        {
            if (item is Outlook.TaskItem)
            {
                Outlook.TaskItem obj = (Outlook.TaskItem)item;
                var indexStore = TCDataStore.getInstance().readEntryIDIndex(obj.EntryID);
                if (indexStore == null)
                {
                    if (CacheManager.getInstance().getTaskEdit(obj.EntryID) != null)
                    {
                        RDOSession session = SolsaRio.Integration.Session();
                        RDOTaskItem rdoTask = (RDOTaskItem)session.GetMessageFromID(obj.EntryID, Type.Missing, Type.Missing);
                        // Falls back to the category "System" when no system name is configured.
                        rdoTask.Categories = officeService.GetSettings().SystemName ?? "System";
                        TaskManager taskManager = new TaskManager(officeService);

                        var newEventID = taskManager.add(rdoTask, persist: true);

                        // Whitespace-only IDs count as failures here. A failure stores nothing and
                        // is not logged.
                        if (!String.IsNullOrWhiteSpace(newEventID))
                        {
                            // StartDate is stored as text in the current culture's default format.
                            TCDataStore.getInstance().writeSharedTaskValue(newEventID, obj.EntryID, obj.StartDate.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same flow as the calendar handler, through TaskManager.update.
        /// </summary>
        public override void ProcessItemChange(object item)
        {
            if (item is Outlook.TaskItem obj)
            {
                ProcessChange(item, obj.EntryID, rdo => new TaskManager(officeService).update((RDOTaskItem)rdo));
            }
        }
    }
}
// ==========================================================================
namespace SolsaRio
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using AddinExpress.MSO;
    using AddinExpress.OL;
    using Outlook = Microsoft.Office.Interop.Outlook;

    // ==========================================================================
    // FILE: GalsatorItemEvents.cs
    // NAMESPACE: SolsaRio
    // ==========================================================================

    // Base class GalsatorItemEvents.
    // This is a base class for CalendarItemEvents and TaskItemEvents.
    // This file is dedicated to simplifying programming of item-level events for Outlook add-ins based on Add-in Express.
    // Description of all available item-level events is available in the documentation, topics entitled 'Item-level events' and 'Explorer-level events'.
    // More information on assembly-level events is available in topics entitled 'Assembly-level events' and 'Get notification about events related to add-ins'.
    // ADXOutlookItemsEvents Namespace Members : 
    //     https://www.add-in-express.com/docs/net-outlook-item-level-events-overview.php#items_events_members
    public class GalsatorItemEvents : ADXOutlookItemsEvents
    {
        /// <summary>
        /// EntryIDs of items the sync has just saved with the server copy. The change event of such a
        /// save is the sync's own write, so ProcessChange drops the entry and sends nothing back.
        /// </summary>
        public static readonly System.Collections.Concurrent.ConcurrentDictionary<string, bool> SyncSaves = new System.Collections.Concurrent.ConcurrentDictionary<string, bool>();

        /// <summary>
        /// Base for the calendar and task handlers. Both handlers below do nothing, so an event is
        /// ignored unless a subclass overrides it.
        /// </summary>
        public GalsatorItemEvents(ADXAddinModule module) : base(module)
        {
        }
        public override void ProcessItemAdd(object item)
        {

        }

        public override void ProcessItemChange(object item)
        {

        }

        /// <summary>
        /// A change of a saved item: a linked one (its EntryID in the data store's index) goes to
        /// update as its Redemption item; an unlinked one goes through ProcessItemAdd, which sends it
        /// only when an edit is cached for it. The change of a save by the sync is skipped.
        /// </summary>
        protected void ProcessChange(object item, string entryID, Action<object> update)
        {
            if (SyncSaves.TryRemove(entryID, out _))
            {
                return;
            }
            if (Galsator.Common.Helpers.TCDataStore.getInstance().readEntryIDIndex(entryID) == null)
            {
                ProcessItemAdd(item);
            }
            else
            {
                update(SolsaRio.Integration.Session().GetMessageFromID(entryID, Type.Missing, Type.Missing));
            }
        }
    }
}
// ==========================================================================
