/*
 * Queue row for one preview generation action. On top of the generic queue row built from the
 * parent and the action, it adds only the file name of the action's item path.
 */
using Connecter.ViewModels;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// This view model represents the action that is logged in Preview generation queue
    /// </summary>
    internal class GeneratePreviewsActionViewModel : ActionInQueueViewModel<IGeneratePreviewsAction>
    {
        #region Constants
        #endregion

        #region Instance fields
        #endregion

        #region Properties
        public string FileName
        {
            // The name is read from the action on every get and is not cached. No change
            // notification for it is raised here.
            get { return Action.ItemFilePath.FileName.Value; }
        }
        #endregion

        #region Creation and initialization

        public GeneratePreviewsActionViewModel(PreviewWithStudioGenerationActionsQueueViewModel parent, IGeneratePreviewsAction action)
            : base(parent, action)
        {
        }
        #endregion

        #region Overridden members

        #endregion

        #region Instance members

        #endregion
    }
}
