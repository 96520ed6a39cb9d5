/*
 * Data-set keys for a tag event snapshot and the last tag event index in it.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    static class SendingTagsStepDataSetKeys
    {
        public const string TagEventsSnapshot = nameof(TagEventsSnapshot);
        public const string LastTagEventIndexInSnapshot = nameof(LastTagEventIndexInSnapshot);
    }
}
