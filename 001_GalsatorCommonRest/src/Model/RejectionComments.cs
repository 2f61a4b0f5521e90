namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// The reason given when an invoice is rejected.
    /// </summary>
    public class RejectionComments
    {
        public string Comments { get; set; }
    }
}
