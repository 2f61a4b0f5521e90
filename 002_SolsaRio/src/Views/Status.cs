namespace SolsaRio.Views
{
    /// <summary>
    /// Version state of a document as Version.getVersionStatus reports it.
    /// </summary>
    internal enum Status
    {
        Unversioned,
        Versioned,
        CheckedOutByOther
    }
}
