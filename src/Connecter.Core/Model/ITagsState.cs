using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    /// <summary>
    /// Immutable snapshot of tags state.
    /// </summary>
    public interface ITagsState
    {
        /// <summary>
        /// Together with the search string, this tells how the tags list is supplied.
        /// </summary>
        SupplyMode TagsMode { get; }

        string TagsSearchString { get; }

        IEnumerable<ITag> SelectedTags { get; }

    }
}
