namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// Matter search criteria: the text to find, optionally within one matter type.
    /// </summary>
    public class MatterSearch
    {
        public string SearchText { get; set; }
        public string TypeId { get; set; }
    }
}
