/*
 * Turns a failed GenerateStudioPreviews reply, and the warnings that come with a reply, into text
 * for GeneratePreviewsWithStudioResult. A static table built once maps the codes 401 to 405 to
 * fixed messages. Both ProcessErrorResponse and GetWarnings prefer the message text sent by the
 * other side and fall back to this table by code.
 */
using Connecter.Components.GeneratePreviewsWithStudios;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Integration
{
    internal static class PreviewWithStudioRenderingErrorHandler
    {

        /// <summary>
        /// Filled once in the static constructor and only read afterwards.
        /// </summary>
        static readonly Dictionary<int, string> mErrorCodeToMessageDictionary;

        static PreviewWithStudioRenderingErrorHandler()
        {
            mErrorCodeToMessageDictionary = new Dictionary<int, string>();

            mErrorCodeToMessageDictionary.Add(401, "The asset has missing external files");
            mErrorCodeToMessageDictionary.Add(402, "The asset has a version newer than the dedicated instance");
            mErrorCodeToMessageDictionary.Add(403, "Missing plugins");
            mErrorCodeToMessageDictionary.Add(404, "The asset is corrupted");
            mErrorCodeToMessageDictionary.Add(405, "Render engines mismatch");
        }

        public static GeneratePreviewsWithStudioResult ProcessErrorResponse(string applicationName, SendIntegrationMessageResult<GenerateStudioPreviewsResponse> sendMessageResponse)
        {

            // Failed gives a failure with a message, ServiceUnavailable gives a result naming the
            // application, and every other status gives a generic "Unsupported status" failure.
            switch (sendMessageResponse.Status)
            {
                case SendIntegrationMessageStatus.Failed:

                    string errorMessage = null;

                    if (sendMessageResponse.ErrorResponse.ErrorMessage.IsNotNullOrEmpty())
                    {
                        errorMessage = sendMessageResponse.ErrorResponse.ErrorMessage;
                    }
                    else if (!mErrorCodeToMessageDictionary.TryGetValue(sendMessageResponse.ErrorResponse.ErrorCode, out errorMessage))
                    {
                        errorMessage = sendMessageResponse.ErrorResponse.ErrorMessage;
                    }

                    return Components.GeneratePreviewsWithStudios.GeneratePreviewsWithStudioResult.Failed(errorMessage);

                case SendIntegrationMessageStatus.ServiceUnavailable:
                    return Components.GeneratePreviewsWithStudios.GeneratePreviewsWithStudioResult.ServiceNotAvailable(applicationName);
                default:
                    return Components.GeneratePreviewsWithStudios.GeneratePreviewsWithStudioResult.Failed("Unsupported status");
            }
        }

        public static IEnumerable<string> GetWarnings(IEnumerable<Warning> warnings)
        {
            // A null warnings list is treated as having no warnings.
            if (warnings == null)
            {
                return Enumerable.Empty<string>();
            }

            // Each warning maps to its own text or to the table text by code, warnings with
            // neither are dropped, and ToArray evaluates the query once.
            return (from w in warnings
                    select TryGetWarningMessage(w)
                    into m
                    where m.IsNotNullOrEmpty()
                    select m).ToArray();
        }

        private static string TryGetWarningMessage(Warning warning)
        {
            if (warning.Message.IsNotNullOrEmpty())
            {
                return warning.Message;
            }

            string msg = null;
            if (mErrorCodeToMessageDictionary.TryGetValue(warning.Code, out msg))
            {
                return msg;
            }

            return null;
        }
    }
}
