using System;
using System.Collections.Generic;

namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// A task; dates are UTC, Types holds task type ids and Description is the subject.
    /// </summary>
    public class Task
    {
        public string Id { get; set; }
        public double? Version { get; set; }
        public string MatterId { get; set; }
        public string EntityId { get; set; }
        public List<string> Types { get; set; }
        public string ActivityId { get; set; }
        public string Notes { get; set; }
        public string Description { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? CompletedDate { get; set; }
        public int? ActualWork { get; set; }
        /// <summary>
        /// LOW, NORMAL or HIGH.
        /// </summary>
        public string Importance { get; set; }
        /// <summary>
        /// NOT_STARTED, DEFERRED, IN_PROGRESS, WAITING or COMPLETE.
        /// </summary>
        public string Status { get; set; }
        public int? CompletedPercent { get; set; }
        public bool? Reminder { get; set; }
        public DateTime? ReminderDate { get; set; }
        public string Url { get; set; }
    }
}
