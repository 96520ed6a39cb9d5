namespace Connecter.Media
{
    /// <summary>
    /// Outcome of an image comparison.
    /// </summary>
    public enum ImageDifferencesStatus
    {
        Successful,
        Failed
    }
}
