/*
 * Tag factory contract that turns TagEntity records into TagCreationResult values, with a
 * performFSChecks switch.
 */
using System.Collections.Generic;

using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface ITagFactory
    {
        IEnumerable<TagCreationResult> CreateTags( IEnumerable<TagEntity> entities, bool performFSChecks );
    }
}
