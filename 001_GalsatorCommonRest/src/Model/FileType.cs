namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// A document type.
    /// </summary>
    public class FileType : AbstractType
    {
    }
}
