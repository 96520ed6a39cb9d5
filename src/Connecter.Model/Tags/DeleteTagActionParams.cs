/*
 * Carries the tag that DeleteTagAction deletes with its descendants; it is set only by the
 * constructor.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Tags
{
    internal class DeleteTagActionParams
    {
        public Tag Tag { get; private set; }

        public DeleteTagActionParams(Tag tag)
        {
            Tag = tag;
        }
    }
}
