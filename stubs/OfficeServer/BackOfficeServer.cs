// Stands in for the back office's REST server: HTTP listener, routing, sign-in and tokens.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OfficeServer
{
    public class HttpError : Exception
    {
        public int Status;

        public HttpError(int status, string message) : base(message)
        {
            Status = status;
        }
    }

    public class Request
    {
        public string Method;
        public NameValueCollection Query;
        public string Body;
        public string User;

        public JObject Json()
        {
            var token = string.IsNullOrWhiteSpace(Body) ? null : BackOfficeServer.Parse(Body);
            if (!(token is JObject))
            {
                throw new HttpError(400, "The request body must be a JSON object");
            }
            return (JObject)BackOfficeServer.CamelCase(token);
        }
    }

    public partial class BackOfficeServer
    {
        private static readonly string[] Roots = { "ping", "oauth", "settings", "matters", "entities", "folders", "files", "appointments", "tasks", "invoices" };
        private class Route
        {
            public string Method;
            public string[] Parts;
            public Func<string[], Request, object> Handler;
        }
        private readonly List<Route> routes = new List<Route>();
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private HttpListener listener;
        private JObject data;
        private int sequence = 1000;

        public BackOfficeServer(string seedFile = null)
        {
            data = (JObject)Parse(File.ReadAllText(seedFile ?? Path.Combine(Path.GetDirectoryName(typeof(BackOfficeServer).Assembly.Location), "seed.json")));
            Map("GET", "ping", (a, r) => new JObject { ["status"] = "ok" });
            Map("POST", "oauth/token", (a, r) => SignIn(HttpUtility.ParseQueryString(r.Body)));
            Map("GET", "settings", (a, r) => data["settings"]);
            MapRecords();
            MapDocuments();
            MapEvents();
        }

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Map(string method, string path, Func<string[], Request, object> handler)
        {
            routes.Add(new Route { Method = method, Parts = path.Split('/'), Handler = handler });
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            int status = 200;
            string text, type = "application/json";
            try
            {
                var result = Dispatch(context.Request);
                if (result is string)
                {
                    text = (string)result;
                    type = "text/html";
                }
                else text = ((JToken)result).ToString(Formatting.None);
            }
            catch (Exception ex)
            {
                status = ex is HttpError ? ((HttpError)ex).Status : ex is JsonException || ex is FormatException ? 400 : 500;
                text = new JObject { ["message"] = ex.Message }.ToString(Formatting.None);
            }
            var bytes = Encoding.UTF8.GetBytes(text);
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = type + "; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client has gone, or the listener already answered the request itself.
            }
        }

        private object Dispatch(HttpListenerRequest http)
        {
            var parts = http.Url.AbsolutePath.Split('/').Select(Uri.UnescapeDataString).ToList();
            int start = parts.FindIndex(p => Roots.Contains(p));
            if (start < 0)
            {
                throw new HttpError(404, "No such resource: " + http.Url.AbsolutePath);
            }
            parts = parts.Skip(start).ToList();
            if (parts.Count > 1 && parts[parts.Count - 1] == "")
            {
                parts.RemoveAt(parts.Count - 1);
            }
            var request = new Request { Method = http.HttpMethod, Query = http.QueryString };
            using (var reader = new StreamReader(http.InputStream, Encoding.UTF8))
            {
                request.Body = reader.ReadToEnd();
            }
            if (parts[0] != "ping" && parts[0] != "oauth")
            {
                var header = http.Headers["Authorization"] ?? "";
                if (!header.StartsWith("Bearer ") || !tokens.TryGetValue(header.Substring(7).Trim(), out request.User))
                {
                    throw new HttpError(401, "A valid access token is required");
                }
            }
            var found = routes.Where(r => r.Parts.Length == parts.Count && r.Parts.Select((p, i) => p == "{}" || p == parts[i]).All(m => m)).ToList();
            if (found.Count == 0)
            {
                throw new HttpError(404, "No such resource: " + string.Join("/", parts));
            }
            var route = found.FirstOrDefault(r => r.Method == request.Method);
            if (route == null)
            {
                throw new HttpError(405, request.Method + " is not allowed on " + string.Join("/", parts));
            }
            var args = parts.Where((p, i) => route.Parts[i] == "{}").ToArray();
            return route.Handler(args, request);
        }

        private JObject SignIn(NameValueCollection form)
        {
            var user = data["users"].FirstOrDefault(u => (string)u["username"] == form["username"] && (string)u["password"] == form["password"]);
            if (form["grant_type"] != "password" || user == null)
            {
                throw new HttpError(400, "Invalid user name or password");
            }
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = (string)user["username"];
            return new JObject { ["access_token"] = token, ["token_type"] = "bearer" };
        }

        public static JToken Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.ReadFrom(reader);
            }
        }

        public static JToken CamelCase(JToken token)
        {
            if (token is JObject)
            {
                return new JObject(((JObject)token).Properties().Select(p => new JProperty(char.ToLowerInvariant(p.Name[0]) + p.Name.Substring(1), CamelCase(p.Value))));
            }
            if (token is JArray)
            {
                return new JArray(token.Select(CamelCase));
            }
            return token;
        }

        private JArray List(string name)
        {
            return (JArray)data[name];
        }

        private JObject Find(string list, string id, string what)
        {
            var found = List(list).FirstOrDefault(x => (string)x["id"] == id);
            if (found == null)
            {
                throw new HttpError(404, "No such " + what + ": " + id);
            }
            return (JObject)found;
        }

        private string NewId(string prefix)
        {
            return prefix + (++sequence);
        }

        private static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
        }

        private static JObject Id(string id)
        {
            return new JObject { ["id"] = id };
        }

        private static JArray Page(IEnumerable<JToken> items, Request r)
        {
            int page, size;
            int.TryParse(r.Query["page"], out page);
            int.TryParse(r.Query["pageSize"], out size);
            return new JArray(size > 0 ? items.Skip((Math.Max(page, 1) - 1) * size).Take(size) : items);
        }

        private static void Require(JObject body, params string[] names)
        {
            foreach (var name in names)
            {
                if (string.IsNullOrWhiteSpace((string)body[name]))
                {
                    throw new HttpError(400, "The field " + name + " is required");
                }
            }
        }

        /// <summary>
        /// Copies every non-null field of the body onto the record, except the ones named; null means "keep".
        /// </summary>
        private static void Merge(JObject record, JObject body, params string[] keep)
        {
            foreach (var p in body.Properties().Where(p => p.Value.Type != JTokenType.Null && !keep.Contains(p.Name)))
            {
                record[p.Name] = p.Value.DeepClone();
            }
        }
    }
}
