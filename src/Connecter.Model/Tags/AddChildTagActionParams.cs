/*
 * Carries the child tag and its new parent to AddChildTagAction; note that the constructor takes
 * the parent before the child.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Tags
{
    internal class AddChildTagActionParams
    {
        #region Properties

        public Tag Child { get; private set; }

        public Tag Parent { get; private set; }

        #endregion

        #region Constructor

        public AddChildTagActionParams(Tag parent, Tag child)
        {
            Child = child;
            Parent = parent;
        }

        #endregion
    }
}
