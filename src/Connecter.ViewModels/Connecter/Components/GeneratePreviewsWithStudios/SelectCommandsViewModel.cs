/*
 * Supplies the "Select" drop-down of the preview generation view, which holds two commands.
 * SelectAllCommand sets IsSelected to true on every studio view model in the parent's
 * StudiosInternal, and SelectNoneCommand sets it to false. Both commands act on the shared parent
 * instance passed to them, and when that list is empty they change nothing.
 */
using Connecter.ViewModels;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal class SelectCommandsViewModel : DropDownWithTitleViewModel
    {
        /// <summary>
        /// The order of this array is the order in which the two commands are passed to the
        /// drop-down.
        /// </summary>
        public SelectCommandsViewModel(PreviewWithStudioGenerationViewModel parent)
            : base("Select", new object[] { new SelectAllCommand(parent),
                                            new SelectNoneCommand(parent) })
        {
        }
    }

    internal class SelectAllCommand : ViewModelCommand
    {
        private readonly PreviewWithStudioGenerationViewModel mPreviewWithStudioGenerationViewModel;

        public SelectAllCommand(PreviewWithStudioGenerationViewModel previewWithStudioGenerationViewModel)
            : base("Select All", true)
        {
            mPreviewWithStudioGenerationViewModel = previewWithStudioGenerationViewModel;
        }

        protected override void Execute()
        {
            // Every entry in StudiosInternal is set, whether or not it is currently shown.
            foreach (var studioViewModel in mPreviewWithStudioGenerationViewModel.StudiosInternal)
            {
                studioViewModel.IsSelected = true;
            }
        }
    }

    internal class SelectNoneCommand : ViewModelCommand
    {
        private readonly PreviewWithStudioGenerationViewModel mPreviewWithStudioGenerationViewModel;

        public SelectNoneCommand(PreviewWithStudioGenerationViewModel previewWithStudioGenerationViewModel)
            : base("Select None", true)
        {
            mPreviewWithStudioGenerationViewModel = previewWithStudioGenerationViewModel;
        }

        protected override void Execute()
        {
            // Mirrors SelectAllCommand with false, so no studio stays selected after it runs.
            foreach (var studioViewModel in mPreviewWithStudioGenerationViewModel.StudiosInternal)
            {
                studioViewModel.IsSelected = false;
            }
        }
    }
}
