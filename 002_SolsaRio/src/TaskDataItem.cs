/*
 * Holds a task's matter and entity ids, task types, activity and task, on top of the id and
 * version kept by TCDataItem.
 */
using System;
using System.Collections.Generic;
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Model;

namespace SolsaRio
{
    public class TaskDataItem : TCDataItem
    {
        public TaskDataItem(String id, int version) : base(id, version){ }
        public String MatterId { get; set; }
        public String EntityId { get; set; }
        public List<TaskType> Types { get; set; }
        public Activity Activity { get; set; }
        public Task Task { get; set; }
    }
}
