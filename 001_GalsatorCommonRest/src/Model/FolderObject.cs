namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// A document folder.
    /// </summary>
    public class FolderObject
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
    }
}
