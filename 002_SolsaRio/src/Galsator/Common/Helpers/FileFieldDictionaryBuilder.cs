/*
 * Maps each list column's header text to the text one document shows in that column. Build walks
 * the columns in order and asks valueOf for each header. Null or empty values are dropped, so a
 * missing key means a blank cell.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Galsator.Common.Rest.Model;

namespace Galsator.Common.Helpers
{
    /// <summary>
    /// Cell text of a document for each list column, keyed by header text. Columns without a
    /// value are left out.
    /// </summary>
    public class FileFieldDictionaryBuilder
    {
        private FileObject file;
        private ListView.ColumnHeaderCollection columns;

        public FileFieldDictionaryBuilder(FileObject file, ListView.ColumnHeaderCollection columns)
        {
            this.file = file;
            this.columns = columns;
        }

        public Dictionary<string, string> Build()
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (ColumnHeader column in columns)
            {
                string value = valueOf(column.Text);
                // Two columns with the same header get the same value, so the repeat only
                // overwrites it.
                if (!string.IsNullOrEmpty(value)) fields[column.Text] = value;
            }
            return fields;
        }

        /// <summary>
        /// The model has no category field, so "Category" stays empty.
        /// </summary>
        private string valueOf(string header)
        {
            // Headers are matched exactly and case-sensitively, and any other header gives no
            // entry.
            switch (header)
            {
                case "File Name": return file.Name;
                case "Author": return file.AuthorName;
                // Stored times are converted to local time and shown in the current culture's
                // short date and time pattern.
                case "Date Created": return file.CreatedOn?.ToLocalTime().ToString("g");
                case "Date Modified": return file.ModifiedOn?.ToLocalTime().ToString("g");
                // Bytes are rounded up to whole kilobytes: 1 gives 1 KB, 1025 gives 2 KB, and
                // 2,000,000 gives "1,954 KB". ListViewItemComparer strips " KB" so these sort as
                // numbers.
                case "File Size": return file.Size == null ? null : ((file.Size.Value + 1023) / 1024).ToString("N0") + " KB";
                case "File Type": return file.ContentType;
                // A file with no EmailInfo gives no entry for the mail columns.
                case "CC": return file.EmailInfo?.Cc;
                case "To": return file.EmailInfo?.To;
                case "Subject": return file.EmailInfo?.Subject;
                default: return null;
            }
        }
    }
}
