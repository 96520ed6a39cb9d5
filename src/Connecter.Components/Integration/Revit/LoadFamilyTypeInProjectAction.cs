/*
 * Asks a live client session, looked up by GUID, to load named types from one family file. The
 * outcome is reported as the same LoadFamilyInProjectResult used for loading whole families.
 * ExecuteAsync returns SessionNotAvailable when no session is found. Otherwise SendMessageAsync
 * builds a request from the stored path and type names and sends it through the injected session
 * service. The reply is mapped inline: IsSuccessful is checked first, then the status decides the
 * result.
 */
using Connecter.Integration;
using Connecter.IO;
using Connecter.Model;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.Integration.Revit
{
    internal class LoadFamilyTypeInProjectAction
    {
        private readonly IClientSessionService mClientSessionService;

        private readonly System.Guid mSessionGuid;

        private readonly System.Collections.Generic.IEnumerable<string> mFamilyTypeNames;

        private readonly FilePath mFamilyFilePath;

        public LoadFamilyTypeInProjectAction(
            IClientSessionService clientSessionService,
            LoadFamilyTypeInProjectActionParams prms)
        {
            // Values are copied into fields, so the parameters object is not kept, but the
            // type-name sequence is still the same reference and is read only at send time.
            mFamilyFilePath = prms.FamilyFilePath;
            mFamilyTypeNames = prms.FamilyTypeNames;
            mSessionGuid = prms.SessionGuid;

            mClientSessionService = clientSessionService;
        }

        public async Task<LoadFamilyInProjectResult> ExecuteAsync()
        {
            LoadFamilyInProjectResult outcome = null;

            // The lookup comes first, so an unknown GUID returns SessionNotAvailable without
            // building or sending a message.
            ActiveSessionData session = await mClientSessionService
                .GetBySessiontGuidAsync(mSessionGuid, CancellationToken.None)
                .ConfigureAwait(false);

            if (session != null)
            {
                SendIntegrationMessageResult<LoadFamilyTypeInProjectResponse>
                    sendMessageResult = await SendMessageAsync(session)
                        .ConfigureAwait(false);

                if (sendMessageResult.IsSuccessful)
                {
                    outcome = LoadFamilyInProjectResult.Successful();
                }
                else
                {
                    // When IsSuccessful is false, Failed keeps the reply's error message and
                    // ServiceUnavailable is reported like a missing session.
                    switch (sendMessageResult.Status)
                    {
                        case SendIntegrationMessageStatus.Failed:
                            outcome = LoadFamilyInProjectResult.Faied(
                                sendMessageResult.ErrorResponse.ErrorMessage);
                            break;

                        case SendIntegrationMessageStatus.ServiceUnavailable:
                            outcome = LoadFamilyInProjectResult.SessionNotAvailable();
                            break;
                    }
                }
            }
            else
            {
                outcome = LoadFamilyInProjectResult.SessionNotAvailable();
            }

            return outcome;
        }

        private async Task<SendIntegrationMessageResult<LoadFamilyTypeInProjectResponse>>
            SendMessageAsync(ActiveSessionData session)
        {
            // ToArray enumerates the type names once, at send time; an empty sequence gives an
            // empty array, and a null one throws ArgumentNullException.
            var message = new LoadFamilyTypeInProject(mFamilyFilePath.FullPath,
                System.Linq.Enumerable.ToArray(mFamilyTypeNames));

            SendTcpRequestResponseResult<LoadFamilyTypeInProjectResponse> outcome =
                await mClientSessionService.SendMessageAsync<LoadFamilyTypeInProjectResponse>(
                    session, message, CancellationToken.None).ConfigureAwait(false);

            // Nothing here catches exceptions, so anything CreateFromOrThrow throws propagates out
            // of ExecuteAsync.
            return SendIntegrationMessageResult.CreateFromOrThrow(outcome);
        }
    }
}
