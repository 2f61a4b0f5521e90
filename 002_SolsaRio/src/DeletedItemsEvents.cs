/*
 * Handles each item added to the Outlook items collection these events watch, and reflects an
 * appointment's removal on the remote service. It finds the remote appointment id through the
 * TCDataStore singleton, fetches that appointment from IOfficeService, and takes the sender from
 * the item's sending account or, failing that, its organizer. When the sender is the appointment's
 * creator, the remote appointment is deleted. Otherwise the sender is dropped from the attendees,
 * the appointment is updated and the local store mappings are removed. Errors are logged through
 * Global, and some of them are also shown to the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using AddinExpress.MSO;
using Galsator.Common.Rest.Model;
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Service;
using System.Windows.Forms;
using Exception = System.Exception;

namespace SolsaRio
{
    class DeletedItemsEvents : ADXOutlookItemsEvents
    {
        /// <summary>
        /// Shared service used here to read settings and to fetch, delete and update remote
        /// appointments.
        /// </summary>
        private IOfficeService officeService;
        
        public DeletedItemsEvents(AddinExpress.MSO.ADXAddinModule module, IOfficeService service) : base(module) 
        {
            this.officeService = service;
        }

        public override void ProcessItemAdd(Object item)
        {
            // Settings are read again on every event, so a change to the appointments setting
            // applies from the next added item.
            Galsator.Common.Utility.SettingsManager settingsmanager = new Galsator.Common.Utility.SettingsManager(officeService);
            if (item is AppointmentItem && settingsmanager.IsAppointmentsEnabled())
            {
                AppointmentItem deletedItem = item as AppointmentItem;

                // Finds the index entry whose mapped value equals the item's GlobalAppointmentID.
                // When no entry matches, the result is null and nothing further happens.
                String appmntId = TCDataStore.getInstance().readUniqueKeyIndex(deletedItem.GlobalAppointmentID);

                if (appmntId != null)
                {
                    try
                    {
                        Appointment appointment = officeService.GetAppointment(appmntId);
                        String senderEmail = "";
                        if (deletedItem.SendUsingAccount != null)
                        {
                            senderEmail = deletedItem.SendUsingAccount.SmtpAddress;
                        }
                        else if (deletedItem.Organizer != null)
                        {
                            senderEmail = deletedItem.Organizer;
                        }
                        else 
                        {
                            // The problem is only logged: senderEmail stays empty and the
                            // comparisons below still run with it.
                            Global.HandleError("Sender/Organizer is null or empty");
                        }
                        
                         
                        if (appointment != null)
                        {
                            // The short-circuit order means the delete is tried only when the
                            // sender is the creator. A false result from DeleteAppointment also
                            // falls through to the attendee removal below.
                            if (senderEmail.Equals(appointment.creator,
                                StringComparison.CurrentCultureIgnoreCase) && officeService.DeleteAppointment(appointment))
                            {
                                Global.HandleInfo(String.Format("Successfully deleted appointment item for {0}, with id: {1}", officeService.GetSettings().SystemName, appointment.Id));
                                
                            }
                            else
                            {

                                // Removals go to a copy so that the original list is not changed
                                // while the loop enumerates it. With an empty senderEmail, only
                                // attendees whose address or name is empty are removed.
                                List<AppointmentAttendee> attendees = new List<AppointmentAttendee>(appointment.Attendees);

                                foreach (AppointmentAttendee attendee in appointment.Attendees)
                                {
                                    if (senderEmail.Equals(attendee.Address, StringComparison.CurrentCultureIgnoreCase) 
                                        || senderEmail.Equals(attendee.Name, StringComparison.CurrentCultureIgnoreCase))

                                    {
                                        attendees.Remove(attendee);
                                    }
                                }
                                appointment.Attendees = attendees;

                                // Store entries are removed only after the update succeeds. If the
                                // update fails, the message is shown and both mappings stay in
                                // place.
                                try
                                {
                                    officeService.UpdateAppointment(appointment);
                                    // The first call removes the record keyed by the remote id and
                                    // the index entry for the global id. The second removes the
                                    // index entry for appmntId and any record keyed by the global
                                    // id. Each call rewrites the store file.
                                    TCDataStore.getInstance().removeDatastoreEntryId(deletedItem.GlobalAppointmentID, appointment.Id);
                                    TCDataStore.getInstance().removeDatastoreEntryId(appmntId, deletedItem.GlobalAppointmentID);
                                }
                                catch (Exception e) {
                                    Global.ShowError(e.Message);
                                }
                                
                            }
                        }
                        else
                        {
                            Global.HandleError("DeletedItemsEvents - officeService returned null for appointment id: " + appmntId);
                            Global.ShowError(String.Format("Unable to remove the Calendar event from {0}, check log for details", officeService.GetSettings().SystemName));
                        }


                        
                    }
                    catch (Exception ex)
                    {
                        // Failures from GetAppointment, DeleteAppointment and the store calls all
                        // end up here, where they are logged instead of leaving the handler.
                        Global.HandleError(String.Format("DeletedItemsEvents - Error occured while deleting the appointment item, details: {0}", ex));
                    }

                }
            }
        }
    }
}
