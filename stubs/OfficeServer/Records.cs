// Stands in for the back office's REST server: matters, entities, their filters, invoices and summaries.
using System;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace OfficeServer
{
    public partial class BackOfficeServer
    {
        private void MapRecords()
        {
            Map("GET", "matters/types", (a, r) => new JArray(List("matterTypes").Select(t => Public(t, "filters"))));
            Map("POST", "matters/search", (a, r) => Search(List("matters"), r));
            Map("GET", "matters/{}/summary", (a, r) => Summary(Find("matters", a[0], "matter"), "folderId", "url"));
            Map("GET", "matters/{}/filters", (a, r) => new JArray(Find("matterTypes", a[0], "matter type")["filters"].Select(f => Public(f, "items"))));
            Map("GET", "matters/{}/filters/{}", (a, r) => Page(Members(MatterFilter(a[0], a[1]), "matters"), r));
            Map("POST", "matters/{}/filters/{}/add", (a, r) => AddMember(MatterFilter(a[0], a[1]), "matters", "matter", r));
            Map("POST", "matters/{}/filters/{}/purge/{}", (a, r) => Purge(MatterFilter(a[0], a[1]), a[2]));
            Map("GET", "matters/{}", (a, r) => Find("matters", a[0], "matter"));
            Map("GET", "entities/filters", (a, r) => new JArray(List("entityFilters").Select(f => Public(f, "items"))));
            Map("POST", "entities/search", (a, r) => Search(List("entities"), r));
            Map("GET", "entities/filters/{}", (a, r) => Page(Members(Find("entityFilters", a[0], "entity filter"), "entities"), r));
            Map("POST", "entities/filters/{}/add", (a, r) => AddMember(Find("entityFilters", a[0], "entity filter"), "entities", "entity", r));
            Map("POST", "entities/filters/{}/purge/{}", (a, r) => Purge(Find("entityFilters", a[0], "entity filter"), a[1]));
            Map("GET", "entities/{}", (a, r) => Find("entities", a[0], "entity"));
            Map("GET", "invoices/filters", (a, r) => new JArray(List("invoiceFilters").Select(f => Public(f, "status"))));
            Map("GET", "invoices/{}", (a, r) => Page(Invoices(Find("invoiceFilters", a[0], "invoice filter")), r));
            Map("GET", "invoices/{}/summary", (a, r) => Summary(Find("invoices", a[0], "invoice"), "id", "matterId", "url"));
            Map("POST", "invoices/{}/approval", (a, r) => SetStatus(a[0], "APPROVED", null));
            Map("POST", "invoices/{}/rejection", (a, r) => SetStatus(a[0], "REJECTED", Comments(r.Json())));
            Map("POST", "invoices/{}/onHold", (a, r) => SetStatus(a[0], "ON_HOLD", null));
        }

        private static JObject Public(JToken record, string hidden)
        {
            var copy = (JObject)record.DeepClone();
            copy.Remove(hidden);
            return copy;
        }

        private JObject MatterFilter(string typeId, string filterId)
        {
            var filter = Find("matterTypes", typeId, "matter type")["filters"].FirstOrDefault(f => (string)f["id"] == filterId);
            if (filter == null)
            {
                throw new HttpError(404, "No such matter filter: " + filterId);
            }
            return (JObject)filter;
        }

        private JToken[] Members(JObject filter, string list)
        {
            var ids = filter["items"].Select(i => (string)i).ToList();
            return List(list).Where(x => ids.Contains((string)x["id"])).ToArray();
        }

        private JObject AddMember(JObject filter, string list, string what, Request r)
        {
            var body = r.Json();
            Require(body, "id");
            var id = (string)Find(list, (string)body["id"], what)["id"];
            if (!filter["items"].Any(i => (string)i == id))
            {
                ((JArray)filter["items"]).Add(id);
            }
            return Id(id);
        }

        private JObject Purge(JObject filter, string id)
        {
            var item = filter["items"].FirstOrDefault(i => (string)i == id);
            if (item == null)
            {
                throw new HttpError(404, "The filter " + filter["name"] + " does not hold " + id);
            }
            item.Remove();
            return Id(id);
        }

        /// <summary>
        /// Each text field of the search body must occur in the record's field of that name, or in any of its text fields
        /// when the record has no such field.
        /// </summary>
        private static JArray Search(JArray records, Request r)
        {
            var terms = r.Json().Properties().Where(p => p.Value.Type == JTokenType.String && (string)p.Value != "").ToList();
            return Page(records.Where(x => terms.All(t => (x[t.Name] != null ? new[] { x[t.Name] } : x.Values().ToArray()).Any(v =>
                v.Type == JTokenType.String && ((string)v).IndexOf((string)t.Value, StringComparison.OrdinalIgnoreCase) >= 0))), r);
        }

        private JToken[] Invoices(JToken filter)
        {
            return List("invoices").Where(i => filter["status"].Type == JTokenType.Null || (string)i["status"] == (string)filter["status"]).ToArray();
        }

        private static string Comments(JObject body)
        {
            var text = string.Join("\n", body.Values().Where(v => v.Type == JTokenType.String && (string)v != "").Select(v => (string)v));
            if (text == "")
            {
                throw new HttpError(400, "Rejection comments are required");
            }
            return text;
        }

        private JObject SetStatus(string id, string status, string comments)
        {
            var invoice = Find("invoices", id, "invoice");
            invoice["status"] = status;
            invoice["rejectionComments"] = comments;
            return Id(id);
        }

        private static string Summary(JObject record, params string[] hidden)
        {
            var html = new StringBuilder("<html><body><h2>" + WebUtility.HtmlEncode((string)record["name"]) + "</h2><table>");
            foreach (var p in record.Properties().Where(p => p.Value is JValue && p.Value.Type != JTokenType.Null && !hidden.Contains(p.Name)))
            {
                html.Append("<tr><th>" + p.Name + "</th><td>" + WebUtility.HtmlEncode(p.Value.ToString()) + "</td></tr>");
            }
            return html.Append("</table></body></html>").ToString();
        }
    }
}
