using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Galsator.Common.Utility
{
    /// <summary>
    /// The From, To, Cc, Subject and Date headers of an RFC 822 (.eml) file. Missing headers stay
    /// null.
    /// </summary>
    public class EmailInfo
    {
        public string from;
        public string subject;
        public DateTime? date;
        private string to;
        private string cc;

        /// <summary>
        /// Reads the header lines up to the first blank line; folded lines are joined.
        /// </summary>
        public EmailInfo(string emlFilePath)
        {
            string name = null;
            foreach (string line in File.ReadLines(emlFilePath))
            {
                if (line.Length == 0) break;
                if (char.IsWhiteSpace(line[0]) && name != null)
                {
                    set(name, get(name) + " " + line.Trim());
                    continue;
                }
                int colon = line.IndexOf(':');
                if (colon <= 0) continue;
                name = line.Substring(0, colon).Trim().ToLower();
                set(name, line.Substring(colon + 1).Trim());
            }
        }

        public string getToAsString()
        {
            return to;
        }

        public string getCcAsString()
        {
            return cc;
        }

        private string get(string name)
        {
            switch (name)
            {
                case "from": return from;
                case "to": return to;
                case "cc": return cc;
                case "subject": return subject;
                default: return null;
            }
        }

        /// <summary>
        /// A date such as "Tue, 3 Nov 2026 14:00:00 +0000 (UTC)" loses its comment and gets a
        /// colon in the offset so it parses.
        /// </summary>
        private void set(string name, string value)
        {
            switch (name)
            {
                case "from": from = value; break;
                case "to": to = value; break;
                case "cc": cc = value; break;
                case "subject": subject = value; break;
                case "date":
                    DateTimeOffset parsed;
                    string text = Regex.Replace(Regex.Replace(value, @"\s*\(.*\)\s*$", ""), @"([+-]\d\d)(\d\d)$", "$1:$2");
                    if (DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed)) date = parsed.LocalDateTime;
                    break;
            }
        }
    }
}
