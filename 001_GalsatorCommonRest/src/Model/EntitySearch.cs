namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// Entity search criteria.
    /// </summary>
    public class EntitySearch
    {
        public string SearchText { get; set; }
    }
}
