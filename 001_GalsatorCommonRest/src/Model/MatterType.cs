namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// A matter type; HasSummary says whether its matters have a summary page.
    /// </summary>
    public class MatterType
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool? HasSummary { get; set; }
    }
}
