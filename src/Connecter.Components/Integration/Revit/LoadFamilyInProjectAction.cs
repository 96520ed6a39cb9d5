/*
 * Asks a live client session, looked up by GUID, to load one or more family files, and turns the
 * reply into a LoadFamilyInProjectResult. ExecuteAsync looks up the session first. If no session
 * is found, it returns SessionNotAvailable and sends nothing. Otherwise SendMessageAsync builds
 * the request from the parameters' file paths, and ProcessResult maps the reply status to a
 * result. Both calls go through the injected session service with no cancellation.
 */
using Connecter.Integration;
using Connecter.IO;
using Connecter.Model;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.Integration.Revit
{
    internal class LoadFamilyInProjectAction
    {
        private readonly IClientSessionService mClientSessionService;
        private readonly LoadFamilyInProjectActionParams mParams;

        public LoadFamilyInProjectAction(IClientSessionService clientSessionService, LoadFamilyInProjectActionParams prms)
        {
            mClientSessionService = clientSessionService;
            mParams = prms;
        }

        public async Task<LoadFamilyInProjectResult> ExecuteAsync()
        {
            LoadFamilyInProjectResult outcome = null;

            // The lookup runs before any message is built, so an unknown GUID never reaches
            // SendMessageAsync; ConfigureAwait(false) lets the continuation run without the
            // caller's synchronization context.
            ActiveSessionData session = await mClientSessionService
                .GetBySessiontGuidAsync(mParams.SessionGuid, CancellationToken.None)
                .ConfigureAwait(false);

            if (session != null)
            {
                SendIntegrationMessageResult<LoadFamilyInProjectResponse>
                    sendMessageResult = await SendMessageAsync(session)
                        .ConfigureAwait(false);
                outcome = ProcessResult(sendMessageResult);
            }
            else
            {
                outcome = LoadFamilyInProjectResult.SessionNotAvailable();
            }

            return outcome;
        }

        private async Task<SendIntegrationMessageResult<LoadFamilyInProjectResponse>>
            SendMessageAsync(ActiveSessionData session)
        {
            // Paths become full path strings in their given order, so two FilePath entries give a
            // two-element array; the parameters' sequence is enumerated here, at send time.
            var message = new LoadFamilyInProject(mParams.FamilyFilePaths
                .Select(p => p.FullPath)
                .ToArray());

            SendTcpRequestResponseResult<LoadFamilyInProjectResponse> outcome =
                await mClientSessionService.SendMessageAsync<LoadFamilyInProjectResponse>(
                    session, message, CancellationToken.None).ConfigureAwait(false);

            // Nothing here catches exceptions, so anything CreateFromOrThrow throws propagates out
            // of ExecuteAsync.
            return SendIntegrationMessageResult.CreateFromOrThrow(outcome);
        }

        private LoadFamilyInProjectResult ProcessResult(
            SendIntegrationMessageResult<LoadFamilyInProjectResponse> sendMessageResult)
        {
            LoadFamilyInProjectResult outcome = null;

            // ServiceUnavailable maps to the same SessionNotAvailable result as a session that was
            // never found, so callers cannot tell these cases apart; Failed carries the
            // ErrorResponse message.
            switch (sendMessageResult.Status)
            {
                case SendIntegrationMessageStatus.Successful:
                    outcome = LoadFamilyInProjectResult.Successful();
                    break;

                case SendIntegrationMessageStatus.Failed:
                    outcome = LoadFamilyInProjectResult.Faied(
                        sendMessageResult.ErrorResponse.ErrorMessage);
                    break;

                case SendIntegrationMessageStatus.ServiceUnavailable:
                    outcome = LoadFamilyInProjectResult
                        .SessionNotAvailable();
                    break;
            }

            return outcome;
        }
    }
}
