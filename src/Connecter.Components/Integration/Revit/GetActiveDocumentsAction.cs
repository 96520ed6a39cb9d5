/*
 * Collects the document currently open in each active Revit client session. ExecuteAsync gets the
 * sessions registered under the Revit client id, then queries every session concurrently with a
 * GetActiveDocumentInfo message. Each per-session task appends a RevitDocumentDetails to one
 * shared list, and ExecuteAsync waits for all of them before wrapping that list in the result. A
 * session that fails or has no open document adds nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Integration;
using Connecter.Model;
using sybelio.Diagnostics;


namespace Connecter.Components.Integration.Revit {

    internal class GetActiveDocumentsAction {

        private readonly IClientSessionService mClientSessionService;
        /// <summary>
        /// The same token is passed to the session lookup and to every per-session message.
        /// </summary>
        private readonly CancellationToken mCancellation;


        public GetActiveDocumentsAction(
            IClientSessionService clientSessionService,
            GetActiveDocumentsActionParams prms)
        {
            mClientSessionService = clientSessionService;
            mCancellation = prms.Cancellation;
        }


        public async Task<GetActiveRevitDocumentsResult> ExecuteAsync()
        {
            var activeProjectDetails = new List<RevitDocumentDetails>();

            var activeSessions = await mClientSessionService
                .GetClientSessionsAsync(RevitSettings.CliendGuid, mCancellation).ConfigureAwait(continueOnCapturedContext: false);

            var taskList = new List<Task>();
            foreach (var session in activeSessions)
            {
                // Tasks start here without being awaited, so sessions are queried in parallel and
                // the list fills in completion order, not session order.
                Task t = GetDocumentDetailsForSessionsAsync(session, activeProjectDetails);
                taskList.Add(t);
            }

            // With no sessions this completes at once, and the result holds an empty list.
            await Task.WhenAll(taskList).ConfigureAwait(continueOnCapturedContext:false);
            return new GetActiveRevitDocumentsResult(activeProjectDetails);
        }


        private async Task GetDocumentDetailsForSessionsAsync(
            ActiveSessionData session,
            List<RevitDocumentDetails> activeProjectDetails)
        {
            // Errors, including one thrown by CreateFromOrThrow, are logged and swallowed here, so
            // one failing session cannot fault WhenAll or drop the other sessions' results.
            try
            {
                SendIntegrationMessageResult<GetActiveDocumentInfoResponse> result = await SendGetActiveDocumentInfoMessageAsync(session).ConfigureAwait(continueOnCapturedContext:false);

                if (result.IsSuccessful)
                {
                    var response = result.Response;

                    if (response.HasOpenedDocument)
                    {
                        var info = response.DocumentInfo;
                        var detail = new RevitDocumentDetails(info.FileFullPath.ToFilePath(), GetDocumentName(info), info.Type, session.SessionGuid);
                        // Concurrent tasks share this List, which is not thread-safe, so additions
                        // are serialized on the list itself.
                        lock (activeProjectDetails)
                        {
                            activeProjectDetails.Add(detail);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while getting active document for session");
            }
        }


        private async Task<SendIntegrationMessageResult<GetActiveDocumentInfoResponse>> SendGetActiveDocumentInfoMessageAsync(ActiveSessionData session)
        {
            var msg = new GetActiveDocumentInfo();

            SendTcpRequestResponseResult<GetActiveDocumentInfoResponse> repsonse = await mClientSessionService
                .SendMessageAsync<GetActiveDocumentInfoResponse>(session, msg, mCancellation).ConfigureAwait(continueOnCapturedContext:false);

            return SendIntegrationMessageResult.CreateFromOrThrow(repsonse);
        }


        /// <summary>
        /// Falls back from the project name to the file name of the path, e.g. an empty ProjectName
        /// with path "/p/a.rvt" gives "a.rvt", and to "Unnamed project" when both are missing.
        /// </summary>
        private string GetDocumentName(RevitDocumentInfo documentInfo)
            => documentInfo.ProjectName.IsNotNullOrEmpty()
            ? documentInfo.ProjectName
            : documentInfo.FileFullPath.IsNotNullOrEmpty()
             ? Path.GetFileName(documentInfo.FileFullPath)
             : "Unnamed project";
    }
}
