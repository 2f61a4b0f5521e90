using System;

namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// A document and its metadata; Content is only filled when asked for. Size is in bytes.
    /// </summary>
    public class FileObject : IDisposable
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string FolderId { get; set; }
        public string ContentType { get; set; }
        public int? Size { get; set; }
        public FileContent Content { get; set; }
        public EmailInfo EmailInfo { get; set; }
        public DateTime? AuthoredDate { get; set; }
        public string AuthorName { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }
        public bool? CheckedOut { get; set; }
        public string CheckedOutBy { get; set; }

        /// <summary>
        /// Drops the content so its bytes can be collected.
        /// </summary>
        public void Dispose()
        {
            Content = null;
        }
    }
}
