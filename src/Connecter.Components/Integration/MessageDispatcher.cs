/*
 * Routes an integration message to every registered handler that accepts its metadata, one
 * dispatch at a time. DispatchAsync holds an async lock and raises progress events around a
 * filtering step. That step either yields a single not-found error result or awaits each matching
 * handler in turn. Each handler gets a message built from the shared metadata and a payload
 * deserialized to the type it expects, and an exception there becomes a failed result instead of
 * ending the dispatch.
 */
namespace Connecter.Components.Integration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Connecter.Integration;
    using Connecter.Threading;

    using sybelio.Diagnostics;

    internal class MessageDispatcher
    {
        #region fields

        /// <summary>
        /// Enumerated anew on every dispatch, so a lazily evaluated sequence is re-run each time.
        /// </summary>
        private readonly IEnumerable<IMessageHandler> mMessageHandlers;
        /// <summary>
        /// Held for the whole of each DispatchAsync call, so concurrent callers wait and their
        /// handlers never run interleaved.
        /// </summary>
        private readonly AsyncLock mLock = new AsyncLock();

        #endregion

        #region constructors

        public MessageDispatcher(IEnumerable<IMessageHandler> messageHandlers)
        {
            this.mMessageHandlers = messageHandlers;
        }

        #endregion

        #region public methods

        public async Task<IReadOnlyList<HandleMessageResult>> DispatchAsync(IntegrationMessageData messageData)
        {
            IReadOnlyList<HandleMessageResult> result = null;
            // Disposing the acquired lock releases it even if dispatching throws, though the
            // completion progress message is then not raised.
            using (await mLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                this.ReportProgress("Dispatching message to handlers...");

                    result = await DispatchMessageToHandlersAsync(messageData).ConfigureAwait(continueOnCapturedContext: false);

                this.ReportProgress($"Message dispatched to handlers");
            }
            return result;
        }

        #endregion

        #region events

        public event EventHandler<string> Progress;
        public event EventHandler<string> ErrorOccurred;

        private void ReportError(string error)
        {
            ErrorOccurred?.Invoke(sender: this, e: error);
        }

        private void ReportProgress(string message)
        {
            Progress?.Invoke(sender: this, e: message);
        }
        #endregion

        #region private methods

        private async Task<IReadOnlyList<HandleMessageResult>> DispatchMessageToHandlersAsync(IntegrationMessageData messageData)
        {
            var result = new List<HandleMessageResult>();

            // ToArray takes a snapshot, so CanHandle runs once per handler per dispatch.
            var suitableHandlers = this.mMessageHandlers.Where(h => h.CanHandle(messageData.Metadata)).ToArray();

            // The returned list is never empty: with no match it holds exactly one HandlerNotFound
            // error response.
            if (suitableHandlers.Length == 0)
            {
                string errorMessage = $"No appropriate message handlers were found for message of type - {messageData.Metadata.Type}";
                this.ReportError(errorMessage);
                Log.Warn(errorMessage);
                result.Add(Connecter.Integration.HandleMessageResult.WithResponse(new ErrorResponse(CommonErrorCodes.HandlerNotFound, errorMessage)));
            }
            else
            {
                    // Handlers run one after another in enumeration order, and results keep that
                    // order; two matching handlers give a two-item list.
                    for (int i = 0; i < suitableHandlers.Length; i++)
                    {
                        result.Add(item: await DispatchMessageToHandlerAsync(suitableHandlers[i], messageData: messageData).ConfigureAwait(false));
                    }
            }
            return result;
        }

        private async Task<HandleMessageResult> DispatchMessageToHandlerAsync(IMessageHandler handler, IntegrationMessageData messageData)
        {
            HandleMessageResult result = null;
            try
            {
                object body = null;
                // A null type means the handler needs metadata only, so the payload is not
                // deserialized and the body stays null.
                var contentBodyType = handler.ExpectedContentBodyType(messageData.Metadata);
                if (contentBodyType != null)
                {
                    body = messageData.DeserializePayload(contentBodyType);
                }
                var message = new Message(messageData.Metadata, body);

                result = await handler.HandleAsync(message).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (System.Exception ex)
            {
                // Deserialization failures land here too, so one handler's fault becomes a failed
                // result and later handlers still run.
                Log.Error(ex, "Error while dispatching message to handler");
                result = HandleMessageResult.Failed(ex);
            }
            return result;
        }

        #endregion
    }
}
