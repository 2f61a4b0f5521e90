namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// A matter, entity or invoice filter.
    /// </summary>
    public class Filter
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
