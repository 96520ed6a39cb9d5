/*
 * Builds the context menu for one tag tree node and carries out its commands. The constructor
 * registers Rename, Delete Tag and Create New Subtag with ordering values 1 to 3. Each command
 * acts on the node and reaches the tree view and its services through the node. Deleting checks a
 * permission, asks for confirmation worded by whether the tag's hierarchy has items, and only then
 * asks the tree view to delete the node.
 */
using System;
using System.Linq;
using Connecter;
using Connecter.Services;
using Connecter.ViewModels;
using sybelio.Collections;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.ItemTagsManagementComponent
{
    internal class TagTreeNodeContextMenuViewModel : CommonContextMenuViewModel
    {
        /// <summary>
        /// Permission identifier that is checked before any delete is attempted.
        /// </summary>
        private const string DeleteTagPermission = "10572539-a3ab-44c4-9e62-c97e822ca3a9";

        private readonly TagTreeNodeViewModel mTreeNodeViewModel;

        /// <summary>
        /// Resolved through the node on every access, so the menu follows whichever tree view the
        /// node currently reports.
        /// </summary>
        private TagsTreeViewModel TreeView
        {
            get { return this.mTreeNodeViewModel.TreeView; }
        }

        private ItemsManagemenetComponentServices Services
        {
            get { return this.TreeView.Services; }
        }

        public TagTreeNodeContextMenuViewModel(TagTreeNodeViewModel tagTreeNodeViewModel)
        {
            this.mTreeNodeViewModel = tagTreeNodeViewModel;

            this.mContextMenuCommands.Add
            (
                new ViewModelCommand("Rename", this.GoIntoEditMode, 1)
            );
            this.mContextMenuCommands.Add
            (
                new ViewModelCommand("Delete Tag", this.DeleteTag, 2)
            );
            this.mContextMenuCommands.Add
            (
                new ViewModelCommand("Create New Subtag", this.CreateNewSubtag, 3)
            );
        }

        internal async void DeleteTag()
        {
            try
            {
                // Without the permission, the user gets an error and no question is asked.
                if
                (
                    !this.Services.PermissionsManager.HasPermissionsFor
                    (
                        DeleteTagPermission
                    )
                )
                {
                    this.Services.MessageDialog.ShowErrorAsync
                    (
                        "You don't have permissions to perform this action"
                    );
                    return;
                }

                // The check uses the item count for the tag's whole hierarchy, so items held only
                // in subtags still trigger the stronger warning.
                bool tagIsNotEmpty = this.mTreeNodeViewModel.Tag.ItemsCountInHierarchy > 0;

                string question = null;

                if (tagIsNotEmpty)
                {
                    question =
                    "There are some files associated with this tag, \n" +
                    "if you delete it, they will be removed from it.\n" +
                    "\n" +
                    "Delete anyway?";
                }
                else
                {
                    question = "Delete tag?";
                }

                MessageDialogResult result = await this.Services.MessageDialog
                    .ShowQuestionWithWarningAsync(question, "Yes", "No");

                // Any answer other than Yes leaves the tag in place.
                if (result == MessageDialogResult.Yes)
                    this.TreeView.DeleteTag(this.mTreeNodeViewModel);
            }
            catch (Exception ex)
            {
                // The catch keeps exceptions from leaving this async void method. The error is
                // logged on a thread-pool task, and nothing is shown to the user.
                System.Threading.Tasks.Task.Run
                (
                    () => Log.Error(ex, "Error while deleting tag")
                );
            }
        }

        internal void CreateNewSubtag()
        {
            this.TreeView.BeginAddNewTag(this.mTreeNodeViewModel);
        }

        internal void GoIntoEditMode()
        {
            this.mTreeNodeViewModel.IsInEditMode = true;
        }
    }
}
