using Connecter.Components.Lightbox;
namespace Connecter.ViewModels
{
    using System.Windows.Input;

    using Connecter.IO;
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Items;

    /// <summary>
    /// Data context of the Lightbox - Used for Preview of the objects, aka Previewer.
    /// </summary>
    public interface ILightboxViewModel : IDropHandlingViewModel
    {
        /// <summary>
        /// Gets a value indicating whether the <see cref="Asset" /> context menu can open or not.
        /// </summary>
        bool CanOpenAssetContextMenu
        {
            // Controls whether the asset context menu may be shown for the current preview.
            get;
        }

        /// <summary>
        /// Initializes the instance
        /// </summary>
        /// <param name="obj">An <see cref="IContainsPreviews"/> obj</param>
        void Initialize(IContainsPreviews obj);

        /// <summary>
        /// Initializes with an <see cref="ILightboxSequence"/>.
        /// </summary>
        /// <param name="sequence">An <see cref="ILightboxSequence"/></param>
        void Initialize(ILightboxSequence sequence);

        /// <summary>
        /// Initializes with a <see cref="FilePath"/>.
        /// </summary>
        /// <param name="filePath">A <see cref="FilePath"/></param>
        void Initialize(FilePath filePath);

        /// <summary>
        /// Initializes with a <see cref="LightboxFilesSequence"/>.
        /// </summary>
        /// <param name="sequence">A <see cref="LightboxFilesSequence"/></param>
        void Initialize(LightboxFilesSequence sequence);

        /// <summary>
        /// Moves the <see cref="LightboxViewModel.CurrentPreviewViewModel"/> to the one located at the specified index in <see cref="LightboxViewModel.PreviewViewModels"/>.
        /// </summary>
        /// <param name="index">Index of the <see cref="PreviewViewModelBase"/> in <see cref="LightboxViewModel.PreviewViewModels"/> to move to.</param>
        /// <returns>true if the current preview selection has been modified, false if the position is unchanged.</returns>
        bool MoveCurrentPreviewTo(int index);

        /// <summary>
        /// Gets the <see cref="ItemsContextMenuCommandsData"/> for the selected asset(s) of this <see cref="ILightboxViewModel"/>.
        /// </summary>
        /// <param name="executionContext">The <see cref="ItemsContextMenuCommandExecutionContext"/>.</param>
        /// <returns>The <see cref="ItemsContextMenuCommandsData"/>.</returns>
        ItemsContextMenuCommandsData GetContextMenuCommandsData(ItemsContextMenuCommandExecutionContext executionContext);

        /// <summary>
        /// Implementation to handle <see cref="Key"/> events..
        /// </summary>
        /// <param name="e">Arguments from the <see cref="Key"/> event..</param>
        /// <returns>True if event was handled; otherwise false.</returns>
        bool OnKeyDown(KeyEventArgs e);
    }
}
