namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// A new version of a checked-out file; Content.FileId names the file.
    /// </summary>
    public class FileCheckIn
    {
        public FileContent Content { get; set; }
        public string VersionName { get; set; }
        public string Notes { get; set; }
    }
}
