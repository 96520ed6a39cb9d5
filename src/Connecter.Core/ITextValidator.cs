namespace Connecter
{
    /// <summary>
    /// Validates a text value
    /// </summary>
    public interface ITextValidator
    {
        /// <summary>
        /// Returns true when the text passes this validator's rule.
        /// </summary>
        bool IsValid(string text);
    }
}
