// Stands in for the back office's REST server: folders, files, check-out/check-in with versions, recent files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;

namespace OfficeServer
{
    public partial class BackOfficeServer
    {
        private readonly Dictionary<string, byte[]> contents = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, JArray> versions = new Dictionary<string, JArray>();
        private readonly List<string> recent = new List<string>();

        private void MapDocuments()
        {
            foreach (JObject file in List("files"))
            {
                contents[(string)file["id"]] = Bytes(file["content"]);
                file.Remove("content");
            }
            Map("GET", "folders/{}", (a, r) => Find("folders", a[0], "folder"));
            Map("GET", "folders/{}/children", (a, r) => new JArray(List("folders").Where(f => (string)f["parentId"] == (string)Find("folders", a[0], "folder")["id"])));
            Map("POST", "folders", (a, r) => CreateFolder(r.Json()));
            Map("GET", "files", (a, r) => new JArray(List("files").Where(f => (string)f["folderId"] == (string)Find("folders", r.Query["folderId"], "folder")["id"])));
            Map("POST", "files", (a, r) => CreateFile(r.Json(), r.User));
            Map("GET", "files/types", (a, r) => data["fileTypes"]);
            Map("GET", "files/recent", (a, r) => new JArray(recent.SelectMany(id => List("files").Where(f => (string)f["id"] == id))));
            Map("GET", "files/{}", (a, r) => GetFile(a[0], r.Query["includeContent"] == "true"));
            Map("PUT", "files/{}", (a, r) => UpdateFile(Writable(a[0], r.User), r.Json(), r.User));
            Map("DELETE", "files/{}", (a, r) => DeleteFile(Writable(a[0], r.User)));
            Map("POST", "files/{}/copy", (a, r) => CopyFile(Find("files", a[0], "file"), Target(r), r.User));
            Map("POST", "files/{}/move", (a, r) => Move(Writable(a[0], r.User), Target(r)));
            Map("POST", "files/{}/checkOut", (a, r) => CheckOut(Writable(a[0], r.User), r.User));
            Map("POST", "files/{}/checkIn", (a, r) => CheckIn(Writable(a[0], r.User), r.Json(), r.User));
            Map("DELETE", "files/{}/checkOut", (a, r) => CheckOut(Writable(a[0], r.User), null));
            Map("GET", "files/{}/versions", (a, r) => History((string)Find("files", a[0], "file")["id"]));
        }

        private static byte[] Bytes(JToken content)
        {
            if (content is JObject)
            {
                content = content["content"];
            }
            if (content == null || content.Type == JTokenType.Null)
            {
                throw new HttpError(400, "The file content is required");
            }
            return Convert.FromBase64String((string)content);
        }

        private JArray History(string fileId)
        {
            if (!versions.ContainsKey(fileId))
            {
                versions[fileId] = new JArray();
            }
            return versions[fileId];
        }

        private JObject CreateFolder(JObject body)
        {
            Require(body, "name", "parentId");
            Find("folders", (string)body["parentId"], "folder");
            var folder = new JObject { ["id"] = NewId("FD-"), ["name"] = body["name"], ["parentId"] = body["parentId"] };
            List("folders").Add(folder);
            return Id((string)folder["id"]);
        }

        private JObject CreateFile(JObject body, string user)
        {
            Require(body, "name", "folderId");
            Find("folders", (string)body["folderId"], "folder");
            var file = new JObject { ["id"] = NewId("D-"), ["authorName"] = Name(user), ["createdOn"] = Now(), ["checkedOut"] = false, ["checkedOutBy"] = null, ["version"] = 1 };
            Merge(file, body, "id", "content", "checkedOut", "checkedOutBy", "version");
            Store(file, Bytes(body["content"]), user);
            List("files").Add(file);
            return Id((string)file["id"]);
        }

        private void Store(JObject file, byte[] bytes, string user)
        {
            contents[(string)file["id"]] = bytes;
            file["size"] = bytes.Length;
            file["modifiedOn"] = Now();
            file["modifiedBy"] = user;
        }

        private string Name(string user)
        {
            return (string)List("users").First(u => (string)u["username"] == user)["name"];
        }

        private JObject GetFile(string id, bool includeContent)
        {
            var file = (JObject)versions.Values.SelectMany(v => v).FirstOrDefault(v => (string)v["id"] == id) ?? Find("files", id, "file");
            if (!includeContent)
            {
                return file;
            }
            recent.Remove(id);
            recent.Insert(0, id);
            var copy = (JObject)file.DeepClone();
            copy["content"] = Convert.ToBase64String(contents[id]);
            return copy;
        }

        /// <summary>
        /// The file, unless someone else has it checked out.
        /// </summary>
        private JObject Writable(string id, string user)
        {
            var file = Find("files", id, "file");
            if ((bool)file["checkedOut"] && (string)file["checkedOutBy"] != user)
            {
                throw new HttpError(403, "The file " + file["name"] + " is checked out by " + file["checkedOutBy"]);
            }
            return file;
        }

        private JObject UpdateFile(JObject file, JObject body, string user)
        {
            Merge(file, body, "id", "content", "folderId", "size", "checkedOut", "checkedOutBy", "version", "createdOn", "modifiedOn", "modifiedBy");
            file["modifiedOn"] = Now();
            file["modifiedBy"] = user;
            return file;
        }

        private JObject DeleteFile(JObject file)
        {
            var id = (string)file["id"];
            file.Remove();
            contents.Remove(id);
            versions.Remove(id);
            recent.Remove(id);
            return Id(id);
        }

        private JObject Target(Request r)
        {
            return Find("folders", r.Query["folderId"] ?? HttpUtility.ParseQueryString(r.Body)["folderId"], "folder");
        }

        private JObject CopyFile(JObject file, JObject folder, string user)
        {
            var copy = (JObject)file.DeepClone();
            copy["id"] = NewId("D-");
            copy["folderId"] = folder["id"];
            copy["createdOn"] = Now();
            copy["checkedOut"] = false;
            copy["checkedOutBy"] = null;
            copy["version"] = 1;
            Store(copy, contents[(string)file["id"]], user);
            List("files").Add(copy);
            return Id((string)copy["id"]);
        }

        private JObject Move(JObject file, JObject folder)
        {
            file["folderId"] = folder["id"];
            return Id((string)file["id"]);
        }

        /// <summary>
        /// Checks the file out to the user, or with a null user undoes the check-out.
        /// </summary>
        private JObject CheckOut(JObject file, string user)
        {
            file["checkedOut"] = user != null;
            file["checkedOutBy"] = user;
            file["checkedOutOn"] = user != null ? Now() : null;
            return Id((string)file["id"]);
        }

        /// <summary>
        /// Keeps the current state as a previous version under an id of its own, stores the new content and ends the check-out.
        /// </summary>
        private JObject CheckIn(JObject file, JObject body, string user)
        {
            var id = (string)file["id"];
            if (!(bool)file["checkedOut"])
            {
                throw new HttpError(400, "The file " + file["name"] + " is not checked out");
            }
            var bytes = Bytes(body["content"]);
            var previous = Public(file, "checkedOutOn");
            previous["id"] = id + "-v" + file["version"];
            previous["checkedOut"] = false;
            previous["checkedOutBy"] = null;
            contents[(string)previous["id"]] = contents[id];
            History(id).Insert(0, previous);
            Merge(file, body, "id", "content", "folderId", "size", "checkedOut", "checkedOutBy", "version");
            Store(file, bytes, user);
            file["version"] = (int)file["version"] + 1;
            file["checkedInBy"] = user;
            file["checkedInOn"] = Now();
            return CheckOut(file, null);
        }
    }
}
