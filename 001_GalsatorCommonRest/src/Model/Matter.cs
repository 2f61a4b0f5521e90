namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// A matter; its documents live in the folder FolderId.
    /// </summary>
    public class Matter
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string TypeId { get; set; }
        public string FolderId { get; set; }
        public string Url { get; set; }
    }
}
