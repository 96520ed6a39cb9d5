/*
 * Option values with explicit numbers: None is 0 and SkipAlreadyAddedErrors is 1.
 */
namespace Connecter.Model
{
    public enum FailedPreviewResultErrorMessageOptions
    {
        None = 0,
        SkipAlreadyAddedErrors = 1
    }
}
