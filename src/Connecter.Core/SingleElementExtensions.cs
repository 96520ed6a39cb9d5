namespace Connecter
{
    /// <summary>
    /// Written from its callers (no part holds it): wraps one value in a one-element array, for
    /// APIs that take a sequence.
    /// </summary>
    public static class SingleElementExtensions
    {
        public static T[] ToArrayWithSingleElement<T>(this T element)
        {
            return new[] { element };
        }
    }
}
