/*
 * Declares tag operations: a default icon and color, dummy tag creation, loading root tags, and
 * lookups by Guid. It also offers asynchronous add, delete, nest, move and rename operations and
 * color, icon and subtag-display updates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Windows.Media;

namespace Connecter.Model
{
    public interface ITagsManager
    {
        string DefaultIconID { get; }

        Color DefaultTagColor { get; }

        /// <summary>
        /// orderingPriority is a double, the same type ITagsTree uses for root ordering.
        /// </summary>
        ITag CreateDummyTag(string name, double orderingPriority);

        Task LoadRootTagsAsync();

        Task<ITag> GetTagByGuidAsync(Guid guid);

        Task<IEnumerable<ITag>> GetTagsByGuidsAsync(IEnumerable<Guid> tagGuids);

        Task<ITag> AddTagAsync(Guid guid, string name, ITag parent);

        Task DeleteTagAsync(ITag tag);

        Task AddChildTagAsync(ITag parent, ITag child);

        Task MoveTagAsync(ITag tagToMove, ITag targetTag, bool moveBefore);

        Task RenameTagAsync(ITag tag, string newName);

        /// <summary>
        /// The bool flag here and in UpdateTagIconAsync is named for removing the same setting from
        /// children.
        /// </summary>
        Task UpdateTagColorAsync(ITag tag, TagColor tagColor, bool removeColorsFromChildren);

        Task UpdateTagIconAsync(ITag tag, TagIcon tagIcon, bool removeIconsFromChildren);

        Task UpdateShowFilesInSubtagsAsync(ITag tag, ShowFilesInSubtagsData value);
    }
}
