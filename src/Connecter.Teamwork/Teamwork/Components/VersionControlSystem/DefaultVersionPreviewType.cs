/*
 * Default preview choices for a version; None is zero, the default.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
    enum DefaultVersionPreviewType
    {
        None,
        Item,
        NativePreview,
        CustomPreview
    }
}
