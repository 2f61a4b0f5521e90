/*
 * Converts Outlook appointment items, read through Redemption, into the REST Appointment model and
 * sends them to the office service. It creates new records, or updates existing ones only when a
 * field differs from the server copy. translate builds the model from the item, the EntryID-to-id
 * index and any pending edit held in CacheManager. add and addIfMatterOrEntityAdded then add the
 * sender as a recipient, convert times to UTC and create the record, while update merges in server
 * values, compares them with hasChanged and sends the change. Errors go to Global.HandleError, so
 * callers get the id or flag reached so far rather than an exception.
 */
using Microsoft.Office.Interop.Outlook;
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Model;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Windows.Forms;
using Redemption;
using Galsator.Common.Rest.Service;

namespace SolsaRio.Manager
{
    /// <summary>
    /// The base class supplies officeService. The three type arguments are the model, the
    /// Redemption item taken by add, update and translate, and the Outlook item taken by remove and
    /// attendeesAddedOrRemoved.
    /// </summary>
    class AppointmentManager : Manager<Appointment, RDOAppointmentItem, Microsoft.Office.Interop.Outlook.AppointmentItem>
    {
        public AppointmentManager(IOfficeService officeService) : base(officeService)
        {
        }

        /// <summary>
        /// Creates the server record for an item and returns its id, or null when an error occurs
        /// before an id is set. The persist flag only decides whether the pending edit stays cached
        /// afterwards.
        /// </summary>
        public override string add(RDOAppointmentItem apptItem, bool persist)
        {
            string id = null;
            try
            {
                Appointment appointment = translate(apptItem, false);
                // getSenderEmailAddress returns "" when no sender field holds a valid address, so
                // the whitespace test below skips that case.
                string senderEmail = getSenderEmailAddress(apptItem);
                if (apptItem.Sender != null && !string.IsNullOrWhiteSpace(senderEmail))
                {
                    // With no recipients the sender is always added; otherwise it is added only
                    // when no recipient address matches it.
                    var includeToRecipient = false;
                    if (apptItem.Recipients.Count > 0)
                    {
                        var recipients = apptItem.Recipients.Cast<RDORecipient>().ToList();
                        // Addresses are compared ignoring case; a recipient without an address
                        // does not match.
                        if (!recipients.Exists(x => senderEmail.Equals(x.Address, StringComparison.OrdinalIgnoreCase)))
                        {
                            includeToRecipient = true;
                        }
                    }
                    else
                    {
                        includeToRecipient = true;
                    }
                    if (includeToRecipient)
                    {
                        // AddEx changes the Outlook item itself. The model's attendee list is not
                        // touched here, because translate already added the sender as an attendee
                        // when it was missing.
                        apptItem.Recipients.AddEx(senderEmail, senderEmail, "SMTP", OlMailRecipientType.olTo);
                        appointment.creator = senderEmail;
                    }
                }

                // translate leaves timed items in local time and all-day items as local dates, and
                // both are sent as UTC. translate sets both times in every branch, so .Value is
                // present.
                appointment.StartTime = appointment.StartTime.Value.ToUniversalTime();
                appointment.EndTime = appointment.EndTime.Value.ToUniversalTime();
                // translate stores response states in lower case ("accepted", "declined",
                // "tentative"), and the service receives them in upper case. Attendees with an
                // unmapped status keep null.
                appointment.Attendees.ForEach(attendee => { if (attendee.ResponseStatus != null) { attendee.ResponseStatus = attendee.ResponseStatus.ToUpper(); } });
                id = officeService.CreateAppointment(appointment);
                // An empty or null id counts as failure. The throw lands in the catch below, so
                // the method returns that empty or null value.
                if (string.IsNullOrEmpty(id))
                {
                    throw new System.Exception("Appointment  could not be created.");
                }

                // Without persist, the pending edit for this EntryID is discarded once the record
                // exists; with persist it stays in the cache.
                if (!persist)
                {
                    CacheManager.getInstance().removeAppointmentEdit(apptItem.EntryID);
                }
            }
            catch (System.Exception e)
            {
                Global.HandleError(e);
            }
            return id;
        }

        /// <summary>
        /// Works like add, but creates nothing and returns null unless the pending edit supplies a
        /// matter or entity id. translate takes both ids only from a pending edit, so an item with
        /// no cached edit always returns null.
        /// </summary>
        public override string addIfMatterOrEntityAdded(RDOAppointmentItem apptItem, bool persist)
        {
            string id = null;
            try
            {
                Appointment appointment = translate(apptItem, false);
                if (string.IsNullOrEmpty(appointment.MatterId) && string.IsNullOrEmpty(appointment.EntityId))
                {
                    return null; 
                }                    

                string senderEmail = getSenderEmailAddress(apptItem);
                // As in add, the sender is added and recorded as the creator only when it is not
                // already a recipient.
                if (apptItem.Sender != null && !string.IsNullOrWhiteSpace(senderEmail) && !apptItem.Recipients.Cast<RDORecipient>().Any(x => senderEmail.Equals(x.Address, StringComparison.OrdinalIgnoreCase)))
                {
                    apptItem.Recipients.AddEx(senderEmail, senderEmail, "SMTP", OlMailRecipientType.olTo);
                    appointment.creator = senderEmail;
                }

                appointment.StartTime = appointment.StartTime.Value.ToUniversalTime();
                appointment.EndTime = appointment.EndTime.Value.ToUniversalTime();
                appointment.Attendees.ForEach(attendee => { if (attendee.ResponseStatus != null) { attendee.ResponseStatus = attendee.ResponseStatus.ToUpper(); } });
                id = officeService.CreateAppointment(appointment);
                if (string.IsNullOrEmpty(id))
                {
                    throw new System.Exception("Appointment  could not be created.");
                }

                if (!persist)
                {
                    CacheManager.getInstance().removeAppointmentEdit(apptItem.EntryID);
                }
            }
            catch (System.Exception e)
            {
                Global.HandleError(e);
            }
            return id;
        }

        public override void remove(Microsoft.Office.Interop.Outlook.AppointmentItem item)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns true only when the server still has the appointment, a compared field differs,
        /// and the update call completes. The server id comes from the EntryID index inside
        /// translate.
        /// </summary>
        public override bool update(RDOAppointmentItem apptItem)
        {
            var updated = false;
            try
            {
                Appointment appointment = translate(apptItem, true);
                var matchingAppointment = officeService.GetAppointment(appointment.Id);
                if (matchingAppointment != null)
                {                    
                    // Missing matter, entity or types in the cached edit fall back to the server
                    // values, so an Outlook-side save never clears them; the url and version,
                    // which Outlook does not hold, are the server's.
                    appointment.MatterId = appointment.MatterId == null ? matchingAppointment.MatterId : appointment.MatterId;
                    appointment.EntityId = appointment.EntityId == null ? matchingAppointment.EntityId : appointment.EntityId;
                    // translate never leaves Types null, so an empty list means no types were
                    // picked and the server's types are kept.
                    appointment.Types = (appointment.Types.Count == 0) ? matchingAppointment.Types : appointment.Types;   
                    appointment.Url = matchingAppointment.Url;
                    appointment.Version = matchingAppointment.Version;
                    
                    // The comparison runs on local times; hasChanged converts them itself, so
                    // setDatesToSuite must come after it, not before.
                    if (hasChanged(matchingAppointment, appointment))
                    {
                        appointment = setDatesToSuite(appointment, matchingAppointment);
                        appointment.Attendees.ForEach(attendee => { if (attendee.ResponseStatus != null) { attendee.ResponseStatus = attendee.ResponseStatus.ToUpper(); } });
                        officeService.UpdateAppointment(appointment);
                        // The pending edit is dropped only after a changed appointment was sent;
                        // when nothing differs, the edit stays cached.
                        var appointmentEdit = CacheManager.getInstance().getAppointmentEdit(apptItem.EntryID);
                        if (appointmentEdit != null)
                        {
                            CacheManager.getInstance().removeAppointmentEdit(apptItem.EntryID);
                        }
                        updated = true;
                    };
                }
                else
                {
                    // showMessage starts true and is set false right after the notice, so this
                    // code shows it at most once while the flag stays false.
                    if (CacheManager.getInstance().showMessage)
                    {
                        MessageBox.Show("Changes were not synced because this event is no longer available. Check the source application to verify if the event has been deleted or you are no longer an invitee.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        CacheManager.getInstance().showMessage = false;
                    }
                }
            }
            catch (System.Exception e)
            {
                Global.HandleError(e);
            }
            return updated;
        }

        /// <summary>
        /// Builds the model from the Outlook item plus cached state: the server id from the EntryID
        /// index, and the matter, entity, type ids and version from a pending edit. Times are left
        /// local, and callers convert them.
        /// </summary>
        public override Appointment translate(RDOAppointmentItem appointmentItem, bool setModifiedFlag)
        {

            AppointmentDataItem appointmentEdit = null;
            Appointment appointment = new Appointment();

            // Null when the EntryID has no indexed server id; Id then stays unset.
            string entryIDId = TCDataStore.getInstance().readEntryIDIndex(appointmentItem.EntryID);
            appointmentEdit = (AppointmentDataItem)CacheManager.getInstance().getAppointmentEdit(appointmentItem.EntryID);
            if (entryIDId != null)
            {
                appointment.Id = entryIDId;
            }

            if (appointmentEdit != null)
            {
                appointment.MatterId = appointmentEdit.MatterId;
                appointment.EntityId = appointmentEdit.EntityId;
                if (appointmentEdit.Types != null)
                {
                    // Only the ids of the cached types are kept, matching the string list sent to
                    // the server.
                    appointment.Types = appointmentEdit.Types.Select(t => t.Id).ToList();
                }
                else
                {
                    appointment.Types = new List<string>();
                }
                // The cached edit's Version is an int (0 for an edit made in the pane).
                appointment.Version = appointmentEdit.Version;
            }
            else
            {
                // Types is never null on return, which compareFields' SequenceEqual and update's
                // Count check rely on.
                appointment.Types = new List<string>();
            }
            appointment.Notes = appointmentItem.Body;
            appointment.Location = appointmentItem.Location;
            appointment.AllDay = appointmentItem.AllDayEvent;
            if ((bool)appointment.AllDay)
            {
                CacheManager cacheManager = CacheManager.getInstance();
                // An all-day item with a server id and a cached UTC pair starts from that pair,
                // converted to local dates. Index 0 is the start and index 1 the end, as written
                // by setDatesToSuite.
                if (entryIDId != null && cacheManager.allDayUTCDates.ContainsKey(entryIDId))
                {
                    List<DateTime> allDayDates;
                    cacheManager.allDayUTCDates.TryGetValue(entryIDId, out allDayDates);
                    appointment.StartTime = allDayDates.ToArray()[0].ToLocalTime().Date;
                    appointment.EndTime = allDayDates.ToArray()[1].ToLocalTime().Date;

                    //If the dates differ from the cached ones (user changed the dates) use the item's dates.
                    if (appointment.StartTime != appointmentItem.Start.ToUniversalTime().Date)
                    {
                        appointment.StartTime = appointmentItem.Start.Date;
                    }

                    if (appointment.EndTime != appointmentItem.End.ToUniversalTime().Date)
                    {
                        appointment.EndTime = appointmentItem.End.Date;
                    }
                    
                }
                else
                {
                    // Without cached dates the item's local dates are used, as when the user
                    // changed them above.
                    appointment.StartTime = appointmentItem.Start.Date;
                    appointment.EndTime = appointmentItem.End.Date;
                }
            }
            else
            {
                // Timed items read the UTC fields and convert them, so StartTime and EndTime hold
                // local time here.
                appointment.StartTime = appointmentItem.StartUTC.ToLocalTime();
                appointment.EndTime = appointmentItem.EndUTC.ToLocalTime();
            }
            appointment.Reminder = appointmentItem.ReminderSet;
            appointment.ReminderMinutesBefore = appointmentItem.ReminderMinutesBeforeStart;
            appointment.Attendees = new List<AppointmentAttendee>();
            foreach (RDORecipient recipient in appointmentItem.Recipients)
            {
                AppointmentAttendee attendee = new AppointmentAttendee();
                attendee.Address = recipient.Address;
                attendee.Name = recipient.Name;
                // MeetingResponseStatus values 3, 4 and 2 map to lower-case names. Any other value
                // leaves ResponseStatus null, which both add and update skip when upper-casing.
                switch (recipient.MeetingResponseStatus)
                {
                    case 3: attendee.ResponseStatus = "accepted";
                        break;
                    case 4: attendee.ResponseStatus = "declined";
                        break;
                    case 2: attendee.ResponseStatus = "tentative";
                        break;
                }
                appointment.Attendees.Add(attendee);
            }
            string senderEmail = getSenderEmailAddress(appointmentItem);
            // A sender with an address is always present as an attendee (addresses compared
            // ignoring case), using the address as the name when missing.
            if (senderEmail != "" && !appointment.Attendees.Exists(x => senderEmail.Equals(x.Address, StringComparison.OrdinalIgnoreCase)))
            {
                AppointmentAttendee attendee = new AppointmentAttendee();
                attendee.Address = senderEmail;
                attendee.Name = senderEmail;
                appointment.Attendees.Add(attendee);
            }

            appointment.Subject = appointmentItem.Subject;
            return appointment;
        }

        /// <summary>
        /// Returns true when the dates or any field checked by compareFields differ. The original
        /// is the server copy, already in UTC; the updated model holds local times, so only it is
        /// converted. All-day items compare date parts only.
        /// </summary>
        public override bool hasChanged(Appointment originalAppointment, Appointment updatedAppointment)
        {
            var hasChanged = false;
            DateTime originalStartDate;
            DateTime originalEndDate;

            if (originalAppointment.AllDay.Value)
            {
                originalStartDate = originalAppointment.StartTime.Value.Date;
                originalEndDate = originalAppointment.EndTime.Value.Date;
                // For all-day items the time of day is dropped on both sides after the updated
                // dates are converted to UTC. Two values that fall on the same UTC date count as
                // unchanged even if their times differ.
                if (originalAppointment == null || originalEndDate != updatedAppointment.EndTime.Value.ToUniversalTime().Date || originalStartDate != updatedAppointment.StartTime.Value.ToUniversalTime().Date || compareFields(originalAppointment, updatedAppointment))
                {
                  hasChanged = true;
                }
            }
            else
            {
                if (originalAppointment == null || originalAppointment.EndTime != updatedAppointment.EndTime.Value.ToUniversalTime() || originalAppointment.StartTime != updatedAppointment.StartTime.Value.ToUniversalTime() || compareFields(originalAppointment, updatedAppointment))
                {
                    hasChanged = true;
                }
            }
            return hasChanged;
        }

        /// <summary>
        /// Returns true when any field differs. Attendees (address, name, and response state in
        /// either letter case) and Types are compared item by item, in order.
        /// </summary>
        private bool compareFields(Appointment originalAppointment, Appointment updatedAppointment)
        {
            // When called from update, Url and Version on the updated model were just copied from
            // the server copy, so those two checks are equal there.
            if (!(originalAppointment.AllDay == updatedAppointment.AllDay &&
                originalAppointment.Attendees.Select(a => (a.Address, a.Name, a.ResponseStatus?.ToUpper())).SequenceEqual(updatedAppointment.Attendees.Select(a => (a.Address, a.Name, a.ResponseStatus?.ToUpper()))) &&
                originalAppointment.EntityId == updatedAppointment.EntityId &&
                originalAppointment.Location == updatedAppointment.Location &&
                originalAppointment.MatterId == updatedAppointment.MatterId &&
                originalAppointment.Notes == updatedAppointment.Notes &&
                originalAppointment.Reminder == updatedAppointment.Reminder &&
                originalAppointment.ReminderMinutesBefore == updatedAppointment.ReminderMinutesBefore &&
                originalAppointment.Subject == updatedAppointment.Subject &&
                originalAppointment.Types.SequenceEqual(updatedAppointment.Types) &&
                originalAppointment.Url == updatedAppointment.Url &&
                originalAppointment.Version == updatedAppointment.Version))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns true when any model attendee has no address, or when its address is not an
        /// ordinal, case-sensitive substring of the RequiredAttendees text. Only this one direction
        /// is checked, and an empty attendee list gives false.
        /// </summary>
        public bool attendeesAddedOrRemoved(Appointment appointment, Microsoft.Office.Interop.Outlook.AppointmentItem outlookAppointment)
        {
            var attendeesChanged = false;
            var attendees = appointment.Attendees;
            foreach (AppointmentAttendee attendee in attendees)
            {
                var found = false;
                if (attendee.Address != null)
                {
                    if (outlookAppointment.RequiredAttendees != null && outlookAppointment.RequiredAttendees.Contains(attendee.Address))
                        found = true;
                }
                if (!found)
                {
                    attendeesChanged = true;
                    break;
                }
            }

            return attendeesChanged;
        }


        /// <summary>
        /// Puts the updated model's dates into the form sent to the server, using the server copy.
        /// For an all-day item whose local dates differ from the server dates, the local dates are
        /// sent as UTC and that pair is cached under the server id for translate to read next time.
        /// Otherwise the server's own values are reused. Timed items are always converted to UTC.
        /// </summary>
        private Appointment setDatesToSuite(Appointment updatedAppointment, Appointment suiteVersion)
        {
            // The same object, not a copy: the caller's model is changed in place and also
            // returned.
            var appointment = updatedAppointment;
            if ((bool)appointment.AllDay)
            {
                if (updatedAppointment.StartTime.Value != suiteVersion.StartTime.Value.ToLocalTime().Date || updatedAppointment.EndTime.Value != suiteVersion.EndTime.Value.ToLocalTime().Date)
                {
                    appointment.StartTime = updatedAppointment.StartTime.Value.ToUniversalTime();
                    appointment.EndTime = updatedAppointment.EndTime.Value.ToUniversalTime();
                    var cache = CacheManager.getInstance();
                    // Removing first lets Add replace the pair, since Dictionary.Add throws on an
                    // existing key.
                    if (cache.allDayUTCDates.ContainsKey(suiteVersion.Id))
                    {
                        cache.allDayUTCDates.Remove(suiteVersion.Id);
                    }
                    List<DateTime> dates = new List<DateTime>();
                    dates.Add((DateTime)appointment.StartTime);
                    dates.Add((DateTime)appointment.EndTime);
                    cache.allDayUTCDates.Add(suiteVersion.Id, dates);
                }
                else
                {
                    // Reusing the server values sends back the exact stored instants instead of
                    // re-deriving them from local midnight.
                    appointment.StartTime = suiteVersion.StartTime.Value;
                    appointment.EndTime = suiteVersion.EndTime.Value;
                }              
            }
            else
            {
                appointment.StartTime = updatedAppointment.StartTime.Value.ToUniversalTime();
                appointment.EndTime = updatedAppointment.EndTime.Value.ToUniversalTime();
            }

            return appointment;
        }

        /// <summary>
        /// Matches against Global.REGEX_EMAIL_PATTERN, ignoring case, with a 250 ms limit. A
        /// timeout, an invalid pattern or any other error gives false, as does null, empty or
        /// whitespace input.
        /// </summary>
        public static bool isValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }
            try
            {
                return Regex.IsMatch(email,
                    Global.REGEX_EMAIL_PATTERN,
                    RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tries the sender's SMTPAddress, its Address, the item's SenderEmailAddress and then
        /// SenderName, returning the first that passes isValidEmail. Returns "" when there is no
        /// sender or no candidate passes, and callers test for that empty value.
        /// </summary>
        public string getSenderEmailAddress(RDOAppointmentItem apptItem)
        {

            if (apptItem.Sender == null)
            {
                return "";
            }
            else if (isValidEmail(apptItem.Sender.SMTPAddress))
            {
                return apptItem.Sender.SMTPAddress;
            }
            else if (isValidEmail(apptItem.Sender.Address))
            {
                return apptItem.Sender.Address;
            }
            else if (isValidEmail(apptItem.SenderEmailAddress))
            {
                return apptItem.SenderEmailAddress;
            }
            else if (isValidEmail(apptItem.SenderName))
            {
                return apptItem.SenderName;
            }
            else
            {
                return "";
            }
        }

    }
}
