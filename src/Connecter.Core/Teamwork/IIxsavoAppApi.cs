/*
 * Asynchronous calls to the app's API. One call lists the user's workspaces. The others work on
 * one hosted workspace: fetching its web catalog data store, its version control config and its
 * workflows, and refreshing the access tokens for web catalogs and for version control.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork
{
    public interface IIxsavoAppApi
    {        
        /// <summary>
        /// Returns a bare Task, so any workspaces it fetches are not handed back through the return
        /// value.
        /// </summary>
        Task GetWorkspacesForUserAsync();

        Task<WorkspaceDataStoreInfo> GetWebCatalogDataStoreAsync(IHostedTeamworkWorkspace workspace);

        /// <summary>
        /// Gets the version control config if an active version control exists.
        /// </summary>
        Task<GetVersionControlResult> GetVersionControlAsync(IHostedTeamworkWorkspace workspace);
        Task<IEnumerable<Workflow>> GetWorkflowsAsync(IHostedTeamworkWorkspace workspace);

        Task<RefreshDataStorageTokenResult> RefreshWebCatalogsAccessTokenAsync(IHostedTeamworkWorkspace workspace);

        Task<RefreshDataStorageTokenResult> RefreshVersionControlAccessTokenAsync(IHostedTeamworkWorkspace workspace);
    }
}
