namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// The bytes of a file, base64 in JSON.
    /// </summary>
    public class FileContent
    {
        public string FileId { get; set; }
        public byte[] Content { get; set; }
    }
}
