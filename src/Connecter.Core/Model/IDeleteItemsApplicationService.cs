/*
 * Declares deletion of catalogued items or of bare file paths, each returning one result per call,
 * plus a variant that also removes the items' previews.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface IDeleteItemsApplicationService
    {
        Task<IEnumerable<DeleteItemResult>> DeleteAsync(IEnumerable<IBaseItem> items);
        Task<IEnumerable<DeleteFileResult>> DeleteAsync(IEnumerable<FilePath> itemFilePaths);
        /// <summary>
        /// Returns a bare Task, so no per-item outcome comes back to the caller, unlike the two
        /// DeleteAsync overloads.
        /// </summary>
        Task DeleteItemsAndPreviewsAsync(IEnumerable<IBaseItem> items);
    }
}
