using System;

namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// Header data of an uploaded e-mail; Attachments is the attachment count.
    /// </summary>
    public class EmailInfo
    {
        public string From { get; set; }
        public string Subject { get; set; }
        public string To { get; set; }
        public string Cc { get; set; }
        public DateTime? Date { get; set; }
        public int? Attachments { get; set; }
    }
}
