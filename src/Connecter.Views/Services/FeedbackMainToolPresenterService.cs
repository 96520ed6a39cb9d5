namespace Connecter.Services
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Threading;
    using Connecter;
    using Connecter.Components.Feedback;
    using Connecter.IO;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using Connecter.Views;

    /// <summary>
    /// An object used to popup the Feedback Main Tool Window.
    /// </summary>
    [Export(typeof(IPreviewToolPresenterService))]
    [Export(typeof(UI.IFeedbackMainToolPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FeedbackMainToolPresenterService : PreviewToolPresenterServiceBase<UI.IFeedbackMainToolPresenterService>, UI.IFeedbackMainToolPresenterService, IFeedbackTool
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly IFeedbackToolsSuite mFeedbackToolsSuite;
        private readonly IFileContentService mFileContentService;

        /// <summary>
        /// Initializes a new instance of the Connecter.Services.FeedbackMainToolPresenterService class.
        /// </summary>
        [ImportingConstructor]
        public FeedbackMainToolPresenterService(
            IMessageDialog messageDialog,
            IItemTypeSystem itemTypeSystem,
            IDispatcherService dispatcherService,
            IPreviewsGenerator previewsGenerator,
            IFeedbackToolsSuite feedbackToolsSuite,
            IFileContentService fileContentService)
            : base(dispatcherService)
        {
            this.mMessageDialog = messageDialog;
            this.mItemTypeSystem = itemTypeSystem;
            this.mPreviewsGenerator = previewsGenerator;
            this.mFeedbackToolsSuite = feedbackToolsSuite;
            this.mFileContentService = fileContentService;

            // Registration happens once, because the part is Shared and MEF builds a single
            // instance.
            feedbackToolsSuite.RegisterTool(this);
        }

        /// <summary>
        /// Gets the type of this feedback tool.
        /// </summary>
        public FeedbackToolType Type
        {
            // Marks this tool as the main feedback tool in the suite.
            get { return FeedbackToolType.Main; }
        }

        /// <summary>
        /// Gets the priority of this feedback tool.
        /// </summary>
        public RelativePriority Priority
        {
            get { return RelativePriority.Mid; }
        }

        /// <summary>
        /// Determines if the FeedbackMainToolWindow can provide feedback for the specified image format.
        /// </summary>
        /// <param name="format">
        /// A Connecter.IO.FileExtension object references to the image format that will be tested.
        /// </param>
        /// <returns>
        /// True if the FeebackMainToolWindow can provide feedback for the
        /// specified image format; otherwise false.
        /// </returns>
        public bool CanShow(FileExtension format)
        {
            // This check goes to the previews generator, while IFeedbackTool.Supports asks the
            // item type system, so the two answers can differ for a format.
            return this.mPreviewsGenerator.IsImageFormatSupported(format);
        }

        /// <summary>
        /// Shows the Feedback Main Tool Window as a dialog owned by the current main window
        /// for the specified asset.
        /// </summary>
        /// <param name="item">
        /// A Connecter.Model.BusinessObjects.IBaseItem object that references
        /// the asset to be used to provide feedback.
        /// </param>
        public void Show(IBaseItem item)
        {
            // No saved state is passed, so the window starts without restored feedback.
            this.ShowCore(FeedbackTarget.ForItem(item), feedbackState: null);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "This is a private interface member.")]
        bool IFeedbackTool.Supports(FileExtension format)
        {
            return this.mItemTypeSystem.IsImage(format);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "This is a private interface member.")]
        bool IFeedbackTool.Supports(FeedbackState feedbackState)
        {
            // Any state whose context is Entity is accepted regardless of format. An ExternalImage
            // context is accepted only when the file it produces for the target has an image
            // extension. Any other context type is rejected.
            return feedbackState.CurrentContext.Type == FeedbackContextType.Entity || (feedbackState.CurrentContext.Type == FeedbackContextType.ExternalImage && this.mItemTypeSystem.IsImage(feedbackState.CurrentContext.ContextSource.GetTargetFileName(feedbackState.Target).Extension));
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "This is a private interface member.")]
        System.Threading.Tasks.Task IFeedbackTool.OpenAsync(FeedbackTarget target)
        {
            // Window creation and ShowDialog must run on the UI thread, so the work is marshalled
            // through the dispatcher rather than run on the caller's thread.
            return this.mDispatcher.SendWorkAsync(
                delegate { this.ShowCore(target); }, 
                DispatcherPriority.Normal);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "This is a private interface member.")]
        System.Threading.Tasks.Task IFeedbackTool.OpenAsync(FeedbackState feedbackState)
        {
            // The target is taken from the state itself, so the window opens on the same target
            // the saved state refers to.
            return this.mDispatcher.SendWorkAsync(
                delegate { this.ShowCore(feedbackState.Target, feedbackState); },
                DispatcherPriority.Normal);
        }

        private void ShowCore(FeedbackTarget target, FeedbackState feedbackState = null)
        {
            if (this.IsContentAvailableOnDisk(target))
            {
                // The window receives the same services this presenter holds, plus the target and
                // the optional state, which is null for a fresh session.
                FeedbackMainToolWindow feedbackMainToolWindow = new FeedbackMainToolWindow(this.mMessageDialog, this.mItemTypeSystem, this.mPreviewsGenerator, this.mFeedbackToolsSuite, target, feedbackState);
                // Owning the dialog by the main window keeps it above that window and ties its
                // lifetime to it.
                feedbackMainToolWindow.Owner = Application.Current.MainWindow;

                // Dimensions are set and listeners are notified before ShowDialog, because
                // ShowDialog blocks until the window closes.
                feedbackMainToolWindow.InitDimensions();
                this.OnToolOpened(feedbackMainToolWindow);

                feedbackMainToolWindow.ShowDialog();
            }
            else
            {
                this.mMessageDialog.ShowErrorAsync("The content of the asset is not available on disk");
            }
        }

        private bool IsContentAvailableOnDisk(FeedbackTarget target)
        {
            FilePath targetFilePath = target.GetTargetFilePath();

            return targetFilePath.IsNotNullOrEmpty() && this.mFileContentService.IsContentAvailableOnDisk(targetFilePath);
        }
    }
}
