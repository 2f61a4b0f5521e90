namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// A task type.
    /// </summary>
    public class TaskType : AbstractType
    {
    }
}
