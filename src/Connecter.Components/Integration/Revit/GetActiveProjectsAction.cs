/*
 * Asks every Revit client session which document it has open and collects the ones that are
 * projects, each with its name and session GUID. ExecuteAsync fetches the sessions, then starts
 * one query per session at once and waits for all of them. Each query adds its result to one
 * shared list under a lock. A session that fails is logged and left out, so one bad session
 * doesn't fail the whole result. The name comes from the project name, then the file name, then a
 * fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using Connecter.Integration;
using Connecter.Model;

namespace Connecter.Components.Integration.Revit
{
    class GetActiveProjectsAction
    {
        readonly IClientSessionService mClientSessionService;
        /// <summary>
        /// Copied from the param object and passed to both the session lookup and every message
        /// send.
        /// </summary>
        readonly CancellationToken mCancellation;

        public GetActiveProjectsAction(IClientSessionService clientSessionService, GetActiveProjectsActionParam prms)
        {
            mClientSessionService = clientSessionService;
            mCancellation = prms.Cancellation;
        }

        public async Task<GetActiveProjectsResult> ExecuteAsync()
        {
            var activeProjectDetails = new List<RevitActiveProjectDetails>();

            var sessions = await mClientSessionService.GetClientSessionsAsync(RevitSettings.CliendGuid, mCancellation).ConfigureAwait(false);

            // Tasks are started before any is awaited, so sessions are queried concurrently, and
            // the list order follows which responses finish first, not the session order.
            var tasks = new List<Task>();
            foreach (var session in sessions)
            {
                var task = GetProjectDetailsForSessionsAsync(session, activeProjectDetails);
                tasks.Add(task);
            }

            // With no sessions, WhenAll on the empty list completes at once and the result holds
            // an empty list.
            await Task.WhenAll(tasks).ConfigureAwait(false);

            return new GetActiveProjectsResult(activeProjectDetails);
        }

        private async Task GetProjectDetailsForSessionsAsync(ActiveSessionData session, List<RevitActiveProjectDetails> activeProjectDetails)
        {
            // Any exception from sending, converting or reading the response is caught here, so
            // this task never faults and WhenAll can't fail because of one session.
            try
            {
                var result = await SendGetACtiveProjectMessageAsync(session).ConfigureAwait(false);
                if (result.IsSuccessful)
                {
                    var response = result.Response;
                    // Sessions with no open document, or with a document type other than Project,
                    // add nothing.
                    if (response.HasOpenedDocument && response.DocumentInfo.Type == RevitDocumentType.Project)
                    {
                        var documentInfo = response.DocumentInfo;
                        var activeProjectDetail = new RevitActiveProjectDetails(GetDocumentName(documentInfo), session.SessionGuid);

                        // Continuations from several sessions may run on different threads at
                        // once, and List<T> is not thread-safe, so adds are serialised.
                        lock (activeProjectDetails)
                        {
                            activeProjectDetails.Add(activeProjectDetail);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while getting active project for session");
            }
        }

        private async Task<SendIntegrationMessageResult<GetActiveDocumentInfoResponse>> SendGetACtiveProjectMessageAsync(ActiveSessionData session)
        {
            var request = new GetActiveDocumentInfo();
            var response = await mClientSessionService.SendMessageAsync<GetActiveDocumentInfoResponse>(session, request, mCancellation).ConfigureAwait(false);

            // If the conversion throws, the exception reaches the catch in
            // GetProjectDetailsForSessionsAsync.
            return SendIntegrationMessageResult.CreateFromOrThrow(response);
        }

        /// <summary>
        /// Falls back in order, for example ProjectName empty and FileFullPath
        /// "C:\Models\Tower.rvt" gives "Tower.rvt", and both empty gives "Unnamed project".
        /// </summary>
        private string GetDocumentName(RevitDocumentInfo documentInfo)
        {
            if (StringUtil.IsNotNullOrEmpty(documentInfo.ProjectName))
            {
                return documentInfo.ProjectName;
            }

            if (StringUtil.IsNotNullOrEmpty(documentInfo.FileFullPath))
            {
                return Path.GetFileName(documentInfo.FileFullPath);
            }

            return "Unnamed project";
        }
    }
}
