// Stand-in for the .msg and .eml file formats: both are written and read as RFC 822 text (UTF-8, a MIME part per attachment).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace OfficeStandIns
{
    internal static class MessageFile
    {
        public static void Write(StoreItem item, string path)
        {
            StringBuilder text = new StringBuilder();
            if (item.SenderEmailAddress != null)
                text.Append("From: ").Append(Mailbox(item.SenderName, item.SenderEmailAddress)).Append("\r\n");
            AppendRecipients(text, "To", item, 1);
            AppendRecipients(text, "Cc", item, 2);
            text.Append("Subject: ").Append(item.Subject).Append("\r\n");
            DateTimeOffset date = new DateTimeOffset(item.SentOn == default(DateTime) ? DateTime.Now : item.SentOn);
            text.Append("Date: ").Append(date.ToString("ddd, dd MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture)).Append(date.ToString("zzz").Replace(":", "")).Append("\r\n");
            text.Append("MIME-Version: 1.0\r\n");
            // Only one body is written: with HTMLBody set, the plain Body is dropped, while a real
            // .msg stores both and mail programs usually send both as multipart/alternative.
            string body = "Content-Type: " + (item.HTMLBody != null ? "text/html" : "text/plain") + "; charset=utf-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\n" + (item.HTMLBody ?? item.Body);
            if (item.AttachmentList.Count == 0)
                text.Append(body);
            else
            {
                string boundary = "----=_Part_" + Guid.NewGuid().ToString("N");
                text.Append("Content-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n");
                text.Append("--").Append(boundary).Append("\r\n").Append(body).Append("\r\n");
                foreach (FileAttachment a in item.AttachmentList)
                {
                    text.Append("--").Append(boundary).Append("\r\nContent-Type: application/octet-stream; name=\"").Append(a.Name).Append("\"\r\n");
                    text.Append("Content-Disposition: attachment; filename=\"").Append(a.Name).Append("\"\r\nContent-Transfer-Encoding: base64\r\n\r\n");
                    text.Append(Convert.ToBase64String(a.Data, Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
                }
                text.Append("--").Append(boundary).Append("--\r\n");
            }
            File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
        }

        /// <summary>
        /// A .msg saved by Outlook itself is a binary compound file, which this stub does not parse
        /// into fields.
        /// </summary>
        public static void Read(StoreItem item, string path)
        {
            Dictionary<string, string> headers;
            string body = Split(File.ReadAllText(path), out headers);
            item.Subject = Header(headers, "Subject");
            item.Body = item.HTMLBody = null;
            item.AttachmentList.Clear();
            item.RecipientList.Clear();
            Recipient from = Addresses(Header(headers, "From")).FirstOrDefault();
            item.SenderName = from?.Name;
            item.SenderEmailAddress = from?.Address;
            foreach (Recipient r in Addresses(Header(headers, "To")))
                item.RecipientList.AddEx(r.Name, r.Address, "SMTP", 1);
            foreach (Recipient r in Addresses(Header(headers, "Cc")))
                item.RecipientList.AddEx(r.Name, r.Address, "SMTP", 2);
            DateTimeOffset date;
            string dateText = Regex.Replace(Header(headers, "Date") ?? "", @"^\w+,\s*|\s*\(.*\)$|([+-]\d\d)(\d\d)$", m => m.Groups[1].Success ? m.Groups[1].Value + ":" + m.Groups[2].Value : "");
            // SentOn and ReceivedTime both come from the Date header here, whereas a real .msg
            // keeps the delivery time as a separate property.
            if (DateTimeOffset.TryParse(dateText, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                item.SentOn = item.ReceivedTime = date.LocalDateTime;
            ReadPart(item, headers, body);
        }

        private static void ReadPart(StoreItem item, Dictionary<string, string> headers, string body)
        {
            string type = Header(headers, "Content-Type") ?? "text/plain";
            if (type.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
            {
                string boundary = "--" + Regex.Match(type, "boundary=\"?([^\";]+)", RegexOptions.IgnoreCase).Groups[1].Value;
                foreach (string part in body.Split(new[] { boundary }, StringSplitOptions.None).Skip(1))
                {
                    if (part.StartsWith("--"))
                        break;
                    Dictionary<string, string> partHeaders;
                    string partBody = Split(part.Substring(part.IndexOf('\n') + 1), out partHeaders);
                    ReadPart(item, partHeaders, partBody.EndsWith("\r\n") ? partBody.Substring(0, partBody.Length - 2) : partBody);
                }
                return;
            }
            bool base64 = string.Equals(Header(headers, "Content-Transfer-Encoding"), "base64", StringComparison.OrdinalIgnoreCase);
            // Only base64 is decoded here; quoted-printable and any other transfer encoding are
            // kept as their encoded text, where real mail readers decode them.
            byte[] data = base64 ? Convert.FromBase64String(Regex.Replace(body, @"\s", "")) : Encoding.UTF8.GetBytes(body);
            Match name = Regex.Match((Header(headers, "Content-Disposition") ?? "") + ";" + type, "name=\"?([^\";]+)", RegexOptions.IgnoreCase);
            if (name.Success)
                item.AttachmentList.Add(new FileAttachment(name.Groups[1].Value, data));
            else if (type.StartsWith("text/html", StringComparison.OrdinalIgnoreCase))
                item.HTMLBody = Encoding.UTF8.GetString(data);
            else
                item.Body = Encoding.UTF8.GetString(data);
        }

        // Header fields (folded lines joined) and the body after the first blank line.
        private static string Split(string text, out Dictionary<string, string> headers)
        {
            headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Match blank = Regex.Match(text, @"\r?\n\r?\n");
            string last = null;
            foreach (string line in (blank.Success ? text.Substring(0, blank.Index) : text).Split('\n'))
            {
                string l = line.TrimEnd('\r');
                int colon = l.IndexOf(':');
                if (l.Length > 0 && char.IsWhiteSpace(l[0]) && last != null)
                    headers[last] += " " + l.Trim();
                else if (colon > 0)
                    headers[last = l.Substring(0, colon).Trim()] = l.Substring(colon + 1).Trim();
            }
            return blank.Success ? text.Substring(blank.Index + blank.Length) : "";
        }

        private static string Header(Dictionary<string, string> headers, string name)
        {
            string value;
            return headers.TryGetValue(name, out value) ? value : null;
        }

        private static IEnumerable<Recipient> Addresses(string list)
        {
            // Splitting at every comma cuts a quoted display name that holds a comma, such as
            // "Sales, North" <address>, into two entries, where RFC 5322 parsers keep one mailbox.
            foreach (string entry in (list ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Match m = Regex.Match(entry, "^\\s*\"?([^\"<]*?)\"?\\s*<([^>]+)>");
                if (m.Success)
                    yield return new Recipient { Name = m.Groups[1].Value.Length > 0 ? m.Groups[1].Value : m.Groups[2].Value, Address = m.Groups[2].Value };
                else if (entry.Trim().Length > 0)
                    yield return new Recipient { Name = entry.Trim(), Address = entry.Trim() };
            }
        }

        private static void AppendRecipients(StringBuilder text, string field, StoreItem item, int type)
        {
            string[] list = item.RecipientList.Items.Where(r => r.Type == type).Select(r => Mailbox(r.Name, r.Address)).ToArray();
            if (list.Length > 0)
                text.Append(field).Append(": ").Append(string.Join(", ", list)).Append("\r\n");
        }

        private static string Mailbox(string name, string address)
        {
            return name == null || name == address ? address : "\"" + name + "\" <" + address + ">";
        }
    }
}
