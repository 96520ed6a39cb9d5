/*
 * Step type codes; None is zero, then SendTags, SendItems, SyncFromEvents.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    enum StepTypeCode
    {
        None,
        SendTags,
        SendItems,
        SyncFromEvents
    }
}
