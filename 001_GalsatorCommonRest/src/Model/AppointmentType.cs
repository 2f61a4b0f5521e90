namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// An appointment type.
    /// </summary>
    public class AppointmentType : AbstractType
    {
    }
}
