using System;
using System.Collections.Generic;

namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// A calendar appointment; times are UTC and Types holds appointment type ids.
    /// </summary>
    public class Appointment
    {
        public string Id { get; set; }
        public string MatterId { get; set; }
        public string EntityId { get; set; }
        public List<string> Types { get; set; }
        public double? Version { get; set; }
        public string Notes { get; set; }
        public string Location { get; set; }
        public bool? AllDay { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public bool? Reminder { get; set; }
        public int ReminderMinutesBefore { get; set; }
        public List<AppointmentAttendee> Attendees { get; set; }
        public string Subject { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// SMTP address of the organiser, set only when the organiser is not also a recipient.
        /// </summary>
        public string creator { get; set; }
    }
}
