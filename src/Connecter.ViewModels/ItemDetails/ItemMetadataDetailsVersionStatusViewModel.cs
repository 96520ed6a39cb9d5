/*
 * Wraps one workflow status of an item's version for display as "Workflow > Status" in the
 * status's color, for example "Review > Approved". Its select command passes the status to the
 * current-state service's status selection. That service is reached through the version-control
 * view model's Parent, so the parent chain must stay set while the command can run.
 */
namespace Connecter.ViewModels.ItemDetails
{
	using System.Windows.Media;
	using sybelio.Presentation.WPF.Commands;
	using Model;
	using Model.BusinessObjects;

	internal class ItemMetadataDetailsVersionStatusViewModel : BaseViewModel
	{
		#region Fields

		private readonly ItemMetadataDetailsVersionControlViewModel mParent;

		#endregion

		#region Properties

		private ICurrentStateService CurrentStateService
		{
			get { return mParent.Parent.CurrentStateService; }
		}

		internal Status Status { get; private set; }

		public string Name
		{
			get { return string.Format("{0} > {1}", Status.WorkflowName, Status.Name); }
		}

		public Color Color
		{
			get { return Status.Color; }
		}

		#endregion

		#region Commands

		public DelegateCommand SelectStatusCommand { get; private set; }

		private void SelectStatusCommandAction()
		{
			CurrentStateService.StatusesSelection.SetSelection(Status);
		}

		#endregion  

		#region Constructors

		public ItemMetadataDetailsVersionStatusViewModel(ItemMetadataDetailsVersionControlViewModel parent, Status status)
		{
			mParent = parent;
			Status = status;

			SelectStatusCommand = new DelegateCommand(SelectStatusCommandAction);
		}

		#endregion  
	}
}
