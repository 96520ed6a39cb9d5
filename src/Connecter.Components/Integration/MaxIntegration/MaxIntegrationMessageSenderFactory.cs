/*
 * Creates and tracks SeperateInstanceMaxMessageSender objects, exported through MEF as a single
 * application component. Create builds each sender from the injected file system, dialogs,
 * notification queue and background process manager, records it, then initializes and starts it.
 * Senders exposes the recorded list. BeforeShutDown, ShutDown and ReleaseResources pass each
 * lifecycle call on to every recorded sender.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.ComponentModel.Composition;
    using sybelio.IO;
    using Connecter.Extensibility;
    using Connecter.IO;
    using Connecter.Services;

    /// <summary>
    /// The shared creation policy gives every import of either exported contract this same
    /// instance, so all senders created anywhere end up in one list.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IMaxIntegrationMessageSenderFactory))]
    [Export(typeof(IApplicationComponent))]
    internal class MaxIntegrationMessageSenderFactory : ApplicationComponentBase, IMaxIntegrationMessageSenderFactory
    {
        private readonly IFileSystem mFileSystem;
        private readonly IMessageDialog mMessageDialog;
        private readonly ISettingsDialog mSettingsDialog;
        private readonly IMultiButtonDialog mMultiButtonDialog;
        private readonly IFileBrowserDialog mFileBrowserDialog;
        private readonly IPopupNotificationsQueue mPopupNotificationQueue;
        private readonly IBackgroundProcessesManager mBackgroundProcessesManager;

        private readonly object mLock = new object();
        /// <summary>
        /// An immutable array swapped under mLock. Senders and the shutdown loops enumerate
        /// whatever snapshot they read, without locking, while Create replaces the reference with a
        /// copy that includes the new sender.
        /// </summary>
        private ImmutableArray<SeperateInstanceMaxMessageSender> mSenders = ImmutableArray<SeperateInstanceMaxMessageSender>.Empty;

        public IEnumerable<IMaxIntegrationMessageSender> Senders => mSenders;

        [ImportingConstructor]
        public MaxIntegrationMessageSenderFactory(IFileSystem fileSystem, IMessageDialog messageDialog, ISettingsDialog settingsDialog, IMultiButtonDialog multiButtonDialog, IFileBrowserDialog fileBrowserDialog, IPopupNotificationsQueue popupNotificationQueue, IBackgroundProcessesManager backgroundProcessesManager)
        {
            mFileSystem = fileSystem;
            mMessageDialog = messageDialog;
            mSettingsDialog = settingsDialog;
            mMultiButtonDialog = multiButtonDialog;
            mFileBrowserDialog = fileBrowserDialog;
            mPopupNotificationQueue = popupNotificationQueue;
            mBackgroundProcessesManager = backgroundProcessesManager;
        }

        public IMaxIntegrationMessageSender Create(string name, string description, AutoStopSettings autoStopSettings)
        {
            var sender = new SeperateInstanceMaxMessageSender(mFileSystem, mMessageDialog, mSettingsDialog, mMultiButtonDialog, mFileBrowserDialog, mPopupNotificationQueue, mBackgroundProcessesManager, name, description, autoStopSettings);
            lock (mLock)
            {
                mSenders = mSenders.Add(sender);
            }

            // The sender is added to the list before Initialize and Start run, so it is listed and
            // still gets lifecycle calls even if either of them throws.
            sender.Initialize();
            sender.Start();

            return sender;
        }

        /// <summary>
        /// Forwards the call to the senders in the order they were created.
        /// </summary>
        public override void BeforeShutDown()
        {
            foreach (var sender in mSenders)
            {
                sender.BeforeShutDown();
            }
        }
        public override void ShutDown()
        {
            foreach (var sender in mSenders)
            {
                sender.ShutDown();
            }
        }
        public override void ReleaseResources()
        {
            foreach (var sender in mSenders)
            {
                sender.ReleaseResources();
            }
        }
    }
}
