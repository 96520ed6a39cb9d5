/*
 * Context-menu command that loads the currently selected families into an open Revit project. When
 * run, it copies the parent's selected families and asks the Revit service for the active
 * projects. If there are none, it shows a notice. If there is one, that project is the target; if
 * there are several, the user picks one in a multi-button dialog. The chosen project's session
 * GUID, the clicked family's asset file path and the selected families' names go to the service,
 * with notifications pushed before and after the load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Services;

namespace Connecter.ViewModels.PreviewsPanel
{
    internal class LoadFamiliesInProjectContextMenuCommand : ViewModelCommand
    {
        /// <summary>
        /// The family the menu was opened on; its Parent supplies the selection, and its Asset
        /// supplies the file path sent to the service.
        /// </summary>
        readonly RevitFamilyViewModel mFamilyViewModel;
        readonly Model.IRevitService mRevitService;
        readonly IMultiButtonDialog mMultiButtonDialog;
        readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        /// <summary>
        /// Passes the caption to the base command and starts it enabled.
        /// </summary>
        public LoadFamiliesInProjectContextMenuCommand(RevitFamilyViewModel familyViewModel,
                                                       Model.IRevitService revitService,
                                                       IMultiButtonDialog multiButtonDialog,
                                                       IPopupNotificationsQueue popupNotificationsQueue)
            : base("Load in Project", initialIsEnabled: true)
        {
            mFamilyViewModel = familyViewModel;
            mRevitService = revitService;
            mMultiButtonDialog = multiButtonDialog;
            mPopupNotificationsQueue = popupNotificationsQueue;
        }

        /// <summary>
        /// Because this is async void, every failure from the service, the dialog or the load is
        /// caught here, logged, and shown as a generic popup rather than propagated.
        /// </summary>
        protected async override void ExecuteCommand()
        {
            try
            {
                // Copied to an array before the first await, so selection changes during the
                // awaits don't change which families are loaded.
                var selectedFamilies = mFamilyViewModel.Parent.SelectedFamilies.ToArray();
                var getResult = await mRevitService.GetActiveProjectsAsync(System.Threading.CancellationToken.None).ConfigureAwait(false);
                // An empty project list never reaches LoadFamiliesIntoProjectsAsync, so that
                // method only sees one or more projects.
                if (getResult.ActiveProjects.Any())
                {
                    await LoadFamiliesIntoProjectsAsync(selectedFamilies, getResult.ActiveProjects).ConfigureAwait(false);
                }
                else
                {
                    mPopupNotificationsQueue.PushNotification("There are no active projects");
                }
            }
            catch (Exception ex)
            {
                mPopupNotificationsQueue.PushUnexpectedErrorOccured();
                sybelio.Diagnostics.Log.Error(ex, "Error while loading family in projects");
            }
        }

        async Task LoadFamiliesIntoProjectsAsync(IReadOnlyList<RevitFamilyViewModel> familiViewModels,
                                                 IEnumerable<RevitActiveProjectDetails> activeProjects)
        {
            RevitActiveProjectDetails selectedProject = null;
            // With exactly one project no dialog is shown; with two or more the user chooses.
            if (activeProjects.Count() == 1)
            {
                selectedProject = activeProjects.First();
            }
            else
            {
                selectedProject = await LetUserSelectActiveProjectAsync(activeProjects).ConfigureAwait(false);
            }

            // Null when the user closes the dialog without choosing; then nothing is loaded and no
            // notification is pushed.
            if (selectedProject != null)
            {
                mPopupNotificationsQueue.PushLoadingFamilyTypesInProjectNotification(selectedProject.ProjectName, familiViewModels.Count);
                // Only names are sent; for example, three selected families give a three-name
                // array, and the same count appears in both notifications.
                var familyfamilyTypesArray = familiViewModels.Select(s => s.Name).ToArray();

                await mRevitService.LoadFamilyTypesInProjectAsync(mFamilyViewModel.Asset.FilePath,
                                                                  familyfamilyTypesArray,
                                                                  selectedProject.SessionGuid).ConfigureAwait(false);
                // Pushed only after the service call returns; if it throws, the catch in
                // ExecuteCommand reports the error instead.
                mPopupNotificationsQueue.PushFamilyTypesLoadedInProjectNotification(selectedProject.ProjectName, familiViewModels.Count);
            }
        }

        async Task<RevitActiveProjectDetails> LetUserSelectActiveProjectAsync(IEnumerable<RevitActiveProjectDetails> activeProjects)
        {
            var options = new MultiButtonDialogOptions()
            {
                Caption = "Select project",
                CloseOnButtonClick = true
            };

            // Stays null unless a button callback runs, which is how a dismissed dialog is
            // detected.
            string selectedInstanceID = null;

            foreach (var project_ in activeProjects)
            {
                // Each iteration captures its own project_, so each button records the GUID of the
                // project it is labelled with.
                options.AddButton(project_.ProjectName, delegate { selectedInstanceID = project_.SessionGuid.ToString(); });
            }

            await mMultiButtonDialog.ShowDialogAsync(options).ConfigureAwait(false);

            if (selectedInstanceID.IsNotNullOrEmpty())
            {
                // The stored string is converted back and matched against SessionGuid; if GUIDs
                // repeat, the first match wins.
                return activeProjects.FirstOrDefault(p => p.SessionGuid == selectedInstanceID.ToGuid());
            }

            return null;
        }
    }
}
