namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// The id of an item, as returned by create and copy calls.
    /// </summary>
    public class ItemIdentifier
    {
        public string Id { get; set; }
    }
}
