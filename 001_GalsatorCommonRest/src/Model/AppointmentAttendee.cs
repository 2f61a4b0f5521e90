namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// An attendee; ResponseStatus is ACCEPTED, DECLINED, TENTATIVE or null.
    /// </summary>
    public class AppointmentAttendee
    {
        public string Address { get; set; }
        public string Name { get; set; }
        public string ResponseStatus { get; set; }
    }
}
