/*
 * Runs the integration message loop. A listener watches the integration buffer directory, each
 * arriving message is dispatched to the registered handlers, and the first response produced is
 * sent back. Initialize registers a background process entry and prepares the listener. Listening
 * only starts, on a thread-pool task, once the catalogued-data-fully-loaded event arrives.
 * Progress and error events from the listener and the dispatcher feed the background process
 * reporter, whose status moves between Running, Errored and Stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.Integration;

namespace Connecter.Components.Integration
{
    internal class MessagingManager : IDisposable
    {
        private readonly sybelio.IO.IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly ResponseSender mResponseSender;
        private readonly MessageListener mMessageListener;
        private readonly MessageDispatcher mMessageDispathcer;
        private readonly BackgroundProcessReporter mBackgroundProcessReporter;

        /// <summary>
        /// Set only after the listener's Start succeeds and cleared by Dispose. Dispose uses it to
        /// decide whether there is anything to tear down.
        /// </summary>
        private bool mIsListening;

        public MessagingManager(sybelio.IO.IFileSystem fileSystem,
            ISettingsManager settingsManager,
            IEnumerable<IMessageHandler> messageHandlers,
            IIntegrationMessageLogger integrationMessageLogger)
        {
            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;

            mBackgroundProcessReporter = new BackgroundProcessReporter(
                "Integration Manager",
                "Provides integration with external application",
                BackgroundProcessStartupType.Automatic);

            mMessageDispathcer = new MessageDispatcher(messageHandlers);
            mMessageDispathcer.Progress += this.OnProgressEventHandler;
            mMessageDispathcer.ErrorOccurred += this.OnErrorOccurredEventHandler;

            mResponseSender = new ResponseSender(mFileSystem);

            // The buffer directory is read from the settings manager once, at construction.
            mMessageListener = new MessageListener(mFileSystem, integrationMessageLogger, mSettingsManager.IntegrationBufferDirectory);
            mMessageListener.Progress += this.OnProgressEventHandler;
            mMessageListener.ErrorOccurred += this.OnErrorOccurredEventHandler;
            mMessageListener.MessageAvailable += this.OnListenerMessageAvailableEventHandler;
        }

        public void Initialize(IBackgroundProcessesManager backgroundProcessesManager)
        {
            backgroundProcessesManager.RegisterProcess(mBackgroundProcessReporter);

            try
            {
                mMessageListener.Initialize();
                // The start trigger is registered inside the try, after the listener is
                // initialized. If listener initialization throws, the manager never subscribes,
                // never starts, and stays Errored.
                MessageBus.RegisterEventHandler<Model.CataloguedDataFullyLoadedDomainEvent>(OnCataloguedDataFullyLoadedDomainEventHandler, EventRegistrationOptions.ReplayLastEvent);
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while initializing");
                SetStatusToErrored();
            }
        }

        public void Dispose()
        {
            // Dispose does nothing unless Start succeeded. Because the flag is reset at the end, a
            // second call also returns early.
            if (!mIsListening)
                return;

            //Clear status
            mBackgroundProcessReporter.UpdateMessageWithDelay(string.Empty);
            mBackgroundProcessReporter.Status = BackgroundProcessStatus.Stopped;

            mMessageDispathcer.Progress -= this.OnProgressEventHandler;
            mMessageDispathcer.ErrorOccurred -= this.OnErrorOccurredEventHandler;

            mMessageListener.MessageAvailable -= this.OnListenerMessageAvailableEventHandler;
            mMessageListener.Dispose();
            mIsListening = false;
        }

        private void Start()
        {
            mBackgroundProcessReporter.UpdateMessageWithDelay("Starting...");
            try
            {
                mMessageListener.Start();
                // The flag is set only after Start returns, so a failed start leaves it false and
                // a later Dispose skips teardown.
                mIsListening = true;

                mBackgroundProcessReporter.Status = BackgroundProcessStatus.Running;
                mBackgroundProcessReporter.UpdateMessageWithDelay("Waiting for messages...");
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while starting");
                SetStatusToErrored();
            }
        }

        /// <summary>
        /// Shared by the Initialize and Start failure paths, so both show the same status text.
        /// </summary>
        private void SetStatusToErrored()
        {
            mBackgroundProcessReporter.Status = BackgroundProcessStatus.Errored;
            mBackgroundProcessReporter.UpdateMessageWithDelay("Error while staring");
        }

        /// <summary>
        /// Takes the first handler result that carries a response, so when several handlers reply
        /// only that one is sent. If none replies, nothing is sent. A dispatch exception is logged
        /// and replaced with an ErrorResponse with code 1, so the sender still gets an answer.
        /// </summary>
        private async void ProcessMessage(IntegrationMessageData integrationMessageData)
        {
            HandleMessageResult handlerResult = null;

            try
            {
                var handlersResults = await mMessageDispathcer.DispatchAsync(integrationMessageData).ConfigureAwait(false);
                handlerResult = handlersResults.FirstOrDefault(r => r.HasResponse);
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while dispatching message");
                handlerResult = HandleMessageResult.WithResponse(new ErrorResponse(1, "Sorry... something went wrong"));
            }

            if (handlerResult != null)
                await mResponseSender.SendResponseAsync(integrationMessageData, handlerResult.Response, handlerResult.Encoding).ConfigureAwait(false);
        }

        private void OnProgressEventHandler(object sender, string message)
        {
            // Progress text is both shown as the current status message and recorded as activity.
            mBackgroundProcessReporter.UpdateMessageWithDelay(message);
            mBackgroundProcessReporter.RegisterActivity(message);
        }

        private void OnErrorOccurredEventHandler(object sender, string error)
        {
            mBackgroundProcessReporter.AddError(error);
        }

        private void OnListenerMessageAvailableEventHandler(object sender, sybelio.SingleValueEventArgs<IntegrationMessageData> e)
        {
            this.ProcessMessage(e.Value);
        }

        private void OnCataloguedDataFullyLoadedDomainEventHandler(Model.CataloguedDataFullyLoadedDomainEvent evnt)
        {
            // Start runs on the thread pool, so the thread publishing the event does not wait for
            // the listener to start.
            Task.Run(() =>
            {
                this.Start();
            });
        }
    }
}
