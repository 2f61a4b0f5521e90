// Stands in for the back office's REST server: appointments and tasks, changes since a time, deleted-id checks.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace OfficeServer
{
    public partial class BackOfficeServer
    {
        private void MapEvents()
        {
            foreach (var item in List("appointments").Concat(List("tasks")))
            {
                item["modifiedOn"] = Now();
            }
            MapEvents("appointments", "appointment", "appointmentTypes", "subject", "startTime", "endTime");
            Map("GET", "tasks/activities", (a, r) => data["activities"]);
            MapEvents("tasks", "task", "taskTypes", "description");
        }

        private void MapEvents(string list, string what, string types, params string[] required)
        {
            Map("GET", list + "/types", (a, r) => data[types]);
            Map("GET", list, (a, r) => r.Query["validate"] == "true" ? Deleted(list, r.Query["idList"]) : Changed(list, r.Query["asOf"]));
            Map("POST", list, (a, r) => CreateEvent(list, types, r.Json(), required));
            Map("GET", list + "/{}", (a, r) => Find(list, a[0], what));
            Map("PUT", list + "/{}", (a, r) => UpdateEvent(Find(list, a[0], what), types, r.Json()));
            Map("DELETE", list + "/{}", (a, r) =>
            {
                Find(list, a[0], what).Remove();
                return Id(a[0]);
            });
        }

        private JArray Changed(string list, string asOf)
        {
            var since = string.IsNullOrEmpty(asOf) ? DateTimeOffset.MinValue : DateTimeOffset.Parse(asOf);
            return new JArray(List(list).Where(x => DateTimeOffset.Parse((string)x["modifiedOn"]) >= since));
        }

        /// <summary>
        /// The ids of the list that no longer exist.
        /// </summary>
        private JArray Deleted(string list, string idList)
        {
            var ids = (idList ?? "").Split(',').Select(i => i.Trim()).Where(i => i != "");
            return new JArray(ids.Where(id => List(list).All(x => (string)x["id"] != id)));
        }

        private JObject CreateEvent(string list, string types, JObject body, string[] required)
        {
            Require(body, required);
            var item = new JObject { ["id"] = NewId(list.Substring(0, 1).ToUpper()), ["types"] = new JArray(), ["reminder"] = false };
            if (list == "appointments")
            {
                item["allDay"] = false;
                item["reminderMinutesBefore"] = 0;
                item["attendees"] = new JArray();
                item["creator"] = body["creator"];
            }
            item["url"] = data["webUrl"] + "/" + list + "/" + item["id"];
            item["version"] = 0;
            UpdateEvent(item, types, body);
            List(list).Add(item);
            return Id((string)item["id"]);
        }

        /// <summary>
        /// Merges the body (null keeps the stored value), after checking that what it refers to exists.
        /// </summary>
        private JObject UpdateEvent(JObject item, string types, JObject body)
        {
            Reference(body["matterId"], "matters", "matter");
            Reference(body["entityId"], "entities", "entity");
            Reference(body["activityId"], "activities", "activity");
            foreach (var type in body["types"] ?? new JArray())
            {
                Reference(type, types, "type");
            }
            Merge(item, body, "id", "version", "url", "creator", "modifiedOn");
            item["version"] = (int)item["version"] + 1;
            item["modifiedOn"] = Now();
            return item;
        }

        private void Reference(JToken id, string list, string what)
        {
            if (id != null && id.Type != JTokenType.Null && List(list).All(x => (string)x["id"] != (string)id))
            {
                throw new HttpError(400, "No such " + what + ": " + id);
            }
        }
    }
}
