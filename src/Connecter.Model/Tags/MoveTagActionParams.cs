#region Using Directives

using Connecter.Model.BusinessObjects;

#endregion

namespace Connecter.Model.Tags
{
    /// <summary>
    /// Defines the <see cref="MoveTagActionParams" />
    /// </summary>
    internal class MoveTagActionParams
    {
        #region Properties

        /// <summary>
        /// Gets the TagToMove
        /// </summary>
        public Tag TagToMove { get; private set; }

        /// <summary>
        /// Gets the ReferenceTag
        /// </summary>
        public Tag ReferenceTag { get; private set; }

        /// <summary>
        /// Gets the MoveBefore
        /// </summary>
        public bool MoveBefore { get; private set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveTagActionParams"/> class.
        /// </summary>
        /// <param name="tagToMove">The tagToMove<see cref="Tag"/></param>
        /// <param name="referenceTag">The referenceTag<see cref="Tag"/></param>
        /// <param name="moveBefore">The moveBefore<see cref="bool"/></param>
        public MoveTagActionParams(Tag tagToMove, Tag referenceTag, bool moveBefore)
        {
            // Properties have private setters, so the move request cannot change after
            // construction.
            this.TagToMove = tagToMove;
            this.ReferenceTag = referenceTag;
            // Passed unchanged to MoveTag to choose the side of the reference tag where the moved
            // tag lands.
            this.MoveBefore = moveBefore;
        }
    }
}
