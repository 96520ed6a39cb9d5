/*
 * Presents a version's activity history or its comments, both read from the injected version
 * control system. ShowAsync fetches the history and comments and hands them to a new
 * ShowActivityHistoryService when there is any history; otherwise it shows an info message.
 * ShowCommentsAsync turns the comments into a ParameterSet, shows it in the settings dialog, and
 * writes the edits back through a WorkflowsParameterUpdater only when the user confirms. The
 * dialog state and events seen through IDialogPresenterService come from the base class.
 */
using Connecter.Services;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System;
using System.Linq;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.UI.Items
{
	[Export(typeof(IVersionActivityHistoryPresenterService))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class VersionActivityHistoryPresenterService : DialogPresenterServiceBase<IVersionActivityHistoryPresenterService, VersionActivityHistoryOptions>, IVersionActivityHistoryPresenterService
	{
		readonly IMessageDialog mMessageDialog;
		readonly ISettingsDialog mSettingsDialog;
		readonly Model.Items.IWorkflowsContainer mWorkflowsContainer;
		readonly Model.Items.IVersionControlSystem mVersionControlSystem;

		[ImportingConstructor]
		public VersionActivityHistoryPresenterService(IMessageDialog messageDialog, IDispatcherService dispatcher, ISettingsDialog settingsDialog, Model.Items.IWorkflowsContainer workflowsContainer, Model.Items.IVersionControlSystem versionControlSystem)
			: base(dispatcher)
		{
			mMessageDialog = messageDialog;
			mSettingsDialog = settingsDialog;
			mWorkflowsContainer = workflowsContainer;
			mVersionControlSystem = versionControlSystem;
		}

		public async Task ShowAsync(VersionActivityHistoryOptions options)
		{
			var version = options.Version;
			// The two fetches run one after the other, and comments are fetched even when the
			// history turns out to be empty.
			var history = await mVersionControlSystem.GetActivityHistoryAsync(version).ConfigureAwait(false);
			var comments = await mVersionControlSystem.GetCommentsAsync(version).ConfigureAwait(false);
			
			if (history.Any()){
				// Comments are keyed by Guid, so two comments sharing a Guid make ToDictionary
				// throw before the history dialog opens.
				await new ShowActivityHistoryService(mSettingsDialog, mWorkflowsContainer, mVersionControlSystem).ShowActivityHistoryAsync(options.Item, version, history, comments.ToDictionary(c => c.Guid)).ConfigureAwait(false);
			}else{
				await mMessageDialog.ShowInfoAsync("No activity for the selected version").ConfigureAwait(false);
			}
		}
		
		public async Task ShowCommentsAsync(VersionActivityHistoryOptions options)
		{
			var version = options.Version;
			var comments = await mVersionControlSystem.GetCommentsAsync(version).ConfigureAwait(false);

			// An empty comment list never reaches the dialog; the user only gets the info message.
			if (comments.Any()){
				await ShowCommentsAsync(options.Item, version, comments).ConfigureAwait(false);
			}else{
				await mMessageDialog.ShowInfoAsync("No comments available").ConfigureAwait(false);
			}
		}

		async Task ShowCommentsAsync(IBaseItem item, IVersionDetails version, IEnumerable<IComment> comments)
		{
			var parameterSet = new ParameterSet();
			var count = 0;
			var hideButtons = false;
			
			// Comments go in newest first, and count gives each one its position: 0, 1, 2 and so
			// on.
			foreach(var comment in comments.OrderByDescending(c => c.Timestamp)){
				// Buttons stay hidden unless at least one AddCommentParams call returns true. For
				// example, with three comments where only the second returns true, hideButtons
				// becomes true and HideButtons is false.
				if(ParameterService.AddCommentParams(parameterSet, comment, count++, mVersionControlSystem.Publisher, mVersionControlSystem.CommentsUpdateInterval, false)){
					hideButtons = true;
				}
			}
			
			// The updater is built before the dialog opens and holds the same parameterSet the
			// dialog edits. The using block disposes it whether or not the user saves.
			using(var updater = CreateUpdater(item, version, parameterSet, comments)){	
				var result = await mSettingsDialog.ShowDialogAsync(
									new SettingsDialogOptions(parameterSet){	Title				= "Comments",
																				OKButtonCaption		= "SAVE",
																				HideButtons			= !hideButtons,
																				IconID				= (IconID)"UploadingContentIconGeometry"
									}).ConfigureAwait(false);
				// Any result other than OK throws away the edits made in the dialog.
				if(result.UserChoice == DialogUserChoice.OK){
					await updater.ApplyChangesAsync().ConfigureAwait(false);
				}
			}	
		}

		WorkflowsParameterUpdater CreateUpdater(IBaseItem item, IVersionDetails version, ParameterSet parameterSet, IEnumerable<IComment> comments)
		{
			// Building this dictionary throws if two comments share a Guid.
			var commentsDictionary = comments.ToDictionary(c => c.Guid);
			return new WorkflowsParameterUpdater(mWorkflowsContainer, mVersionControlSystem, item, version, parameterSet, commentsDictionary);
		}
		
		 /// <summary>
		 /// These explicit interface members pass straight through to the base class, so callers
		 /// using IDialogPresenterService see the base class's open state and events.
		 /// </summary>
		 bool IDialogPresenterService.IsDialogOpened { get { return base.IsDialogOpened; } }

        event EventHandler IDialogPresenterService.DialogOpened
        {
            add { base.DialogOpened += value; }
            remove { base.DialogOpened -= value; }
        }

        event EventHandler IDialogPresenterService.DialogClosed
        {
            add { base.DialogClosed += value; }
            remove { base.DialogClosed -= value; }
        }
        
	}
}
