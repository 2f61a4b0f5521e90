namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// Base of the task, appointment and file types.
    /// </summary>
    public abstract class AbstractType
    {
        public string Id { get; set; }
        public string Description { get; set; }
    }
}
