/*
 * Declares application-level tag actions: adding a named tag under a parent, deleting a tag, and
 * changing the icon or color of a group of tags.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public interface ITagsApplicationService
    {
        Task<AddTagResult> AddTagAsync(string name, ITag parent);
        
        Task DeleteTagAsync(ITag tag);
        
        Task ChangeIconAsync(IEnumerable<ITag> tags);
        
        Task ChangeColorAsync(IEnumerable<ITag> tags);
    }
}
