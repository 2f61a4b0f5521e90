namespace Galsator.Common.Rest.Model
{
    /// <summary>
    /// An invoice. Two invoices are equal when their ids are, so a cache can skip duplicates.
    /// </summary>
    public class Invoice
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string MatterName { get; set; }
        public string Url { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Invoice other && Id == other.Id;
        }

        public override int GetHashCode()
        {
            return Id == null ? 0 : Id.GetHashCode();
        }
    }
}
