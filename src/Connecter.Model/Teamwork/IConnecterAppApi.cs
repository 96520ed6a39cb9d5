using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork
{
    /// <summary>
    /// Calls to the application's server API for hosted workspaces (the later form of
    /// 012's IIxsavoAppApi, with the members its callers use).
    /// </summary>
    public interface IConnecterAppApi
    {
        Task<WorkspaceDataStoreInfo> GetWebCatalogDataStoreAsync(IHostedTeamworkWorkspace workspace);

        /// <summary>
        /// Gets the version control config if an active version control exists.
        /// </summary>
        Task<GetVersionControlResult> GetVersionControlAsync(IHostedTeamworkWorkspace workspace);

        Task<IEnumerable<Workflow>> GetWorkflowsAsync(IHostedTeamworkWorkspace workspace);

        /// <summary>
        /// Both token refreshes return a RefreshDataStorageTokenResult, and InvalidGrant is
        /// reported separately from other failures.
        /// </summary>
        Task<RefreshDataStorageTokenResult> RefreshWebCatalogsAccessTokenAsync(IHostedTeamworkWorkspace workspace);

        Task<RefreshDataStorageTokenResult> RefreshVersionControlAccessTokenAsync(IHostedTeamworkWorkspace workspace);

        /// <summary>
        /// Opens the page where the user gets a Dropbox token to paste back into the program.
        /// </summary>
        Task OpenDropboxDisplayTokenUrlAsync();
    }
}
