using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// Written from the callers of IVersionControlSystem.IsContentForVersionAvailablAsync: asks the
    /// active storage provider whether the revision's content is stored there.
    /// </summary>
    internal partial class VersionControlSystem
    {
        public async Task<bool> IsContentForVersionAvailablAsync(IBaseItem item, IRevisionDetails revision, CancellationToken cancellation)
        {
            var storageProvider = mStorageProvider;
            if (storageProvider == null)
                return false;

            cancellation.ThrowIfCancellationRequested();
            return await storageProvider.IsContentAvailableAsync(item.Guid, revision.Hash, revision.StorageLocation).ConfigureAwait(false);
        }
    }
}
