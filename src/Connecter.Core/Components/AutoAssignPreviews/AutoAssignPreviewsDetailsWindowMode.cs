/*
 * Lists the views the auto-assign previews details window can show.
 */
namespace Connecter.Components.AutoAssignPreviews
{
    public enum AutoAssignPreviewsDetailsWindowMode
    {
        Main,
        ImageFiles,
        ModelFiles,
        Folders,
        Previews,
        Processing
    }
}
