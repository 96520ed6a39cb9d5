/*
 * Command of the version history view that reverts the history's item to one selected version. The
 * item, the version control system and the selection are read from the parent each time, so the
 * command acts on the parent's current state. It is enabled only while exactly one version is
 * selected. Execute checks that same condition again before calling the version control system.
 */
using Connecter.Model.Items;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.ViewModels.VersionControl
{
	internal class RevertFileContentToVersionCommand : ViewModelCommand
	{
		// --------------------------------------------------------------------
		#region Read-Only Variables
		// --------------------------------------------------------------------

		private readonly VersionControlVersionHistoryViewModel mParent;

		#endregion Read-Only Variables


		// --------------------------------------------------------------------
		#region Properties
		// --------------------------------------------------------------------

		private Model.BusinessObjects.IBaseItem Item {
			get { return mParent.Item; }
		}

		IVersionControlSystem VersionControlSystem {
			get { return mParent.VersionControlSystem; }
		}

		#endregion Properties


		// --------------------------------------------------------------------
		#region Constructor
		// --------------------------------------------------------------------

		public RevertFileContentToVersionCommand(VersionControlVersionHistoryViewModel parent) : base ("Update to Version", true)
		{
			// The parent supplies the item, the selection and the version control system through
			// the properties above.
			mParent = parent;
		}

		#endregion Constructor

		// --------------------------------------------------------------------
		#region Public Properties
		// --------------------------------------------------------------------

		protected override void OnRefreshProperties()
		{
			// Recomputed on refresh; zero or several selected versions disable the command.
			IsEnabled = mParent.SelectedVersions.Count == 1;
		}

		protected override async void Execute()
		{
			// Repeats the enable condition, so a selection that changed since the last refresh
			// does not start a revert.
			if (mParent.SelectedVersions.Count == 1)
			{
				var versionViewModel = mParent.SelectedVersions.First();
				try
				{
					// ConfigureAwait(false) lets the code after the await continue off the
					// captured context, which is why the catch block does not touch the UI.
					await VersionControlSystem.RevertFileContentToVersionAsync (
						Item, versionViewModel.VersionDetails).ConfigureAwait (false);
				} catch (Exception ex) {
					// A failure is only logged, from a thread pool task; this command shows no
					// notification to the user.
					var capturedException = ex;
					Task.Run(()=> {
						sybelio.Diagnostics.Log.Error(capturedException, "Error while reverting file content to version");
					});
				}
			}
		}

		#endregion Public Properties
	}
}
