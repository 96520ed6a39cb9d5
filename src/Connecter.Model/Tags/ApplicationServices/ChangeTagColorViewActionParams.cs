using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model.Tags.ApplicationServices
{
    /// <summary>
    /// Parameters used to initialize <see cref="ChangeTagColorViewAction"/>.
    /// </summary>
    class ChangeTagColorViewActionParams
    {
        /// <summary>
        /// Gets <see cref="ITag"/> collection to be updated.
        /// </summary>
        public IEnumerable<ITag> Tags { get; private set; }

        /// <summary>
        /// Initializes a new instance of <see cref="ChangeTagColorViewActionParams"/> for a single tag.
        /// </summary>
        /// <param name="tag">Instance of <see cref="ITag"/>- color will be changed on this tag.</param>
        public ChangeTagColorViewActionParams(ITag tag)
            :this(new[]{tag})
        {

        }

        /// <summary>
        /// Initializes a new instance of <see cref="ChangeTagColorViewActionParams"/>.
        /// </summary>
        /// <param name="tags">Instance of <see cref="ITag"/>s collection - color will be changed on this tags.</param>
        public ChangeTagColorViewActionParams(IEnumerable<ITag> tags)
        {
            // The sequence is stored as given, without copying, so the action sees any later
            // change to it.
            this.Tags = tags;
        }
    }
}
