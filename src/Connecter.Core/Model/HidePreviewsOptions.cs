/*
 * Three-way choice for hiding previews, where Default is the zero value.
 */
namespace Connecter.Model
{
    public enum HidePreviewsOptions
    {
        Default,
        Hide,
        DoNotHide
    }
}
