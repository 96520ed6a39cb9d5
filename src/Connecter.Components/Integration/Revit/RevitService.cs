/*
 * Forwards Revit requests to client sessions through one shared session service. Most calls build
 * an action object from that service and a parameter object and return whatever its ExecuteAsync
 * yields. Asset import and element dumping instead look up sessions and send messages themselves.
 * Single-item overloads wrap their argument in a one-element array and forward to the list
 * version. Every await uses ConfigureAwait(false), so continuations do not resume on the caller's
 * synchronization context.
 */
using Connecter.IO;
using Connecter.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Integration;
using Connecter.Components.Integration;

namespace Connecter.Components.Integration.Revit
{
    /// <summary>
    /// MEF exports this as IRevitService with the Shared policy, so one container hands every
    /// importer the same instance.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(IRevitService))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal class RevitService : IRevitService
    {
        private readonly IClientSessionService mClientSessionService;

        [System.ComponentModel.Composition.ImportingConstructor]
        public RevitService(IClientSessionService cliendSessionService)
        {
            this.mClientSessionService = cliendSessionService;
        }

        public async Task<GetActiveProjectsResult> GetActiveProjectsAsync(CancellationToken cancellation)
        {
            GetActiveProjectsAction action = new GetActiveProjectsAction(mClientSessionService, new GetActiveProjectsActionParam(cancellation));
            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task<GetActiveRevitDocumentsResult> GetActiveDocumentsAsync(CancellationToken cancellation)
        {
            GetActiveDocumentsAction action = new GetActiveDocumentsAction(mClientSessionService, new GetActiveDocumentsActionParams(cancellation));
            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task ImportAssetsAsync(IEnumerable<FilePath> filePaths, Guid sessionGuid)
        {
            // The lookup takes CancellationToken.None, so it cannot be cancelled; when no session
            // matches the guid, the method returns without sending anything or reporting an error.
            ActiveSessionData data = await mClientSessionService.GetBySessiontGuidAsync(sessionGuid, CancellationToken.None).ConfigureAwait(false);
            if (data != null)
            {
                // Each FilePath becomes its full path string, and the message carries them as an
                // array.
                ImportAssets action = new ImportAssets(filePaths.Select(f => f.FullPath).ToArray());
                // The send result is awaited but discarded, so a failed import is not reported
                // here.
                await mClientSessionService.SendMessageAsync<ImportAssetsResponse>(data, action, CancellationToken.None).ConfigureAwait(false);
            }
        }

        public Task<LoadFamilyInProjectResult> LoadFamilyInProjectAsync(FilePath familyFilePath, Guid sessionGuid)
        {
            return LoadFamiliesInProjectAsync(new[] { familyFilePath }, sessionGuid);
        }

        public async Task<LoadFamilyInProjectResult> LoadFamiliesInProjectAsync(IEnumerable<FilePath> familyFilePaths, Guid sessionGuid)
        {
            LoadFamilyInProjectAction action = new LoadFamilyInProjectAction(mClientSessionService, new LoadFamilyInProjectActionParams(familyFilePaths, sessionGuid));
            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        public Task<LoadFamilyInProjectResult> LoadFamilyTypeInProjectAsync(FilePath familyFilePath, string familyTypeName, Guid sessionGuid)
        {
            // The single type name becomes a one-element array, for example "Type A" becomes
            // ["Type A"].
            return LoadFamilyTypesInProjectAsync(familyFilePath, new[] { familyTypeName }, sessionGuid);
        }

        public async Task<LoadFamilyInProjectResult> LoadFamilyTypesInProjectAsync(FilePath familyFilePath, IEnumerable<string> familyTypeNames, Guid sessionGuid)
        {
            LoadFamilyTypeInProjectAction action = new LoadFamilyTypeInProjectAction(mClientSessionService, new LoadFamilyTypeInProjectActionParams(familyFilePath, familyTypeNames, sessionGuid));
            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task DumpElementsFromDocumentAsync(DumpRevitElementsSettings settings)
        {

            // Fetches every active session registered under the Revit client guid; the dump goes
            // to all of them.
            IReadOnlyList<ActiveSessionData> revitSessions = await mClientSessionService.GetClientSessionsAsync(RevitSettings.CliendGuid, CancellationToken.None).ConfigureAwait(false);

            List<Task> tasks = new List<Task>();

            foreach (ActiveSessionData revitSession in revitSessions)
            {

                // The sends start without being awaited one by one, so all sessions are contacted
                // concurrently.
                Task<SendTcpRequestResponseResult<DumpDocumentResponse>> task = mClientSessionService.SendMessageAsync<DumpDocumentResponse>(revitSession, new DumpDocument(settings), CancellationToken.None);
                tasks.Add(task);
            }

            // Waits for every send to finish; the responses are dropped, and if any send faults,
            // WhenAll rethrows after all of them complete.
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }
    }
}
