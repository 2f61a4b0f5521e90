namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// An entity; its documents live in the folder FolderId.
    /// </summary>
    public class Entity
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string FolderId { get; set; }
        public string Url { get; set; }
    }
}
