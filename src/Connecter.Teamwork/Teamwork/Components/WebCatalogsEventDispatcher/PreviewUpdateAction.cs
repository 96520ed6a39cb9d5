/*
 * Update to apply to a preview: none, full, or updated-at attribute only.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    enum PreviewUpdateAction
    {
        None,
        FullUpdate,
        UpdatedAtAttributeOnly
    }
}
