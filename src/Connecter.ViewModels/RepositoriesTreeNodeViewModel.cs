/*
 * Represents a non-root repository node in the tree and lets it handle clipboard shortcuts. It
 * always reports itself as neither a user root nor a cloud folder. When the node is selected and
 * Ctrl is held without Shift, X and C pass the node's full path to ClipboardService. V runs a
 * PasteRepositoryNodeAction that uses the container tree's copy/move service. Any other case falls
 * through to the base key handler.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Connecter.ViewModels;

using sybelio.Collections;

namespace Connecter.ViewModels
{
    public class RepositoriesTreeNodeViewModel : RepositoriesTreeNodeViewModelBase
    {
        public override Boolean IsUserRoot
        {
            get { return false; }
        }
        public override Boolean IsCloudFolder
        {
            get
            {
                return false;
            }
        }
		
#region Construction

        /// <summary>
        /// Sets the initial selection and highlight state by writing the backing fields directly,
        /// after the base constructor has stored the tree, parent, repository and adapter.
        /// </summary>
        internal RepositoriesTreeNodeViewModel(RepositoriesTreeViewModel containerTree, RepositoriesTreeNodeViewModelBase parent, Model.BusinessObjects.IRepository repo, ITreeAdapter<Model.BusinessObjects.IRepository> wrappedObjectTreeAdapter, Boolean isSelected = false, Boolean isHightlighted = false) : base(containerTree, parent, repo, wrappedObjectTreeAdapter)
        {
            this.mIsSelected = isSelected;
            this.mIsHighlighted = isHightlighted;
        }
#endregion

        public override Boolean OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Only handle key down if the node is selected and Ctrl (without Shift) is held
            if (this.CanHandleKeyDown())
            {
                if (e.Key == Key.X)
                {
                    ClipboardService.CutFile(this.FullPath);
                    // Returning true marks the key as handled, so base.OnKeyDown is skipped.
                    return true;
                }
                else if (e.Key == Key.C)
                {
                    ClipboardService.CopyFileToClipboard(this.FullPath);
                    return true;
                }
                else if (e.Key == Key.V)
                {
                    PasteRepositoryNodeAction pasteAction = new PasteRepositoryNodeAction(this, this.ContainerTree.CopyMoveFilesApplicationService);
                    // Whatever Execute returns is passed back as is, and base.OnKeyDown is skipped
                    // even when it returns false.
                    return pasteAction.Execute();
                }

            }
            // Reached for keys other than X, C or V, or when CanHandleKeyDown fails, such as
            // Ctrl+Shift+C or an unselected node.
            return base.OnKeyDown(e);
        }

        /// <summary>
        /// Returns true if the key down event can be handled and should not be followed up the tree hierarchy.
        /// </summary>
        /// <returns></returns>
        private Boolean CanHandleKeyDown()
        {
            // Modifiers are read from the static Keyboard state at the time of the call, not from
            // the event arguments.
            return IsSelected && (Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
        }
    }

}
