using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.UI;

namespace Connecter.UI.Tags
{
    /// <summary>
    /// Callers may register and unregister commands either synchronously or by awaiting a task. The
    /// sync forms let callers that need nothing awaited stay synchronous.
    /// </summary>
    public interface ITagsContextMenuService
    {
        // We return consequently void instead of Task, so a caller
        // method who calls this method is not async because it does 
        // not have to be.
        void RegisterCommand(ITagsContextMenuCommand command);

        // We return consequently void instead of Task, so a caller
        // method who calls this method is not async because it does 
        // not have to be.
        void UnregisterCommand(ITagsContextMenuCommand command);

        /// <summary>
        /// Register the provided command asynchronously.
        /// </summary>
        Task RegisterCommandAsync(ITagsContextMenuCommand command);

        /// <summary>
        /// Unregister the provided command asynchronously.
        /// </summary>
        Task UnregisterCommandAsync(ITagsContextMenuCommand command);
    }
}
