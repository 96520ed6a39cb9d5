/*
 * Declares three named image-fitting modes as a plain enum, with no attached logic.
 */
namespace Connecter.Controls
{
    public enum ImageFitMode
    {
        DoNotFit,
        Fit,
        FitOnlyLarge
    }
}
