namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// A task activity.
    /// </summary>
    public class Activity
    {
        public string Id { get; set; }
        public string Description { get; set; }
    }
}
