/*
 * Kind of entity targeted: a tag or an asset.
 */
namespace Connecter.Components.WebCatalogsEventsDispatcher
{
    public enum TargetEntityType
    {
        Tag,
        Asset
    }
}
