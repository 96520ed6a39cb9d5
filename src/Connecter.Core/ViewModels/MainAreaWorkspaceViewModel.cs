/*
 * Presents a workspace's type as a title and an icon, and offers a command that asks the message
 * mediator to show the workspace management view. The icon geometry is looked up once, in the
 * constructor, from application resources.
 */
using sybelio.Presentation.WPF.Commands;
using System.Windows.Media;
using Connecter.Messaging;

namespace Connecter.ViewModels
{
	public class MainAreaWorkspaceViewModel : BaseViewModel
	{
		private readonly IMessageMediator mMessageMediator;
		private readonly IWorkspace mWorkspace;

		private DelegateCommand mCommand;

		/// <summary>
		/// Types other than Personal and Teamwork (shown as "Shared") are shown as "Unknown".
		/// </summary>
		public string Title
		{
			get
			{
				if ( mWorkspace.WorkspaceType == WorkspaceType.Personal )
					return "Personal";
				if ( mWorkspace.WorkspaceType == WorkspaceType.Teamwork )
					return "Shared";
				return "Unknown";
			}
		}

		public Geometry Icon
		{
			get;
			private set;
		}

		public System.Windows.Input.ICommand Command
		{
			get { return mCommand; }
		}

		private void CommandAction()
		{
			mMessageMediator.SendMessage( ViewMessages.ShowWorkspaceManagementView );
		}

		public MainAreaWorkspaceViewModel( IMessageMediator messageMediator, IWorkspace workspace )
		{
			mMessageMediator = messageMediator;
			mWorkspace = workspace;
			mCommand = new DelegateCommand( CommandAction );

			// Every type other than Personal gets the shared icon, so a workspace titled "Unknown"
			// still shows the shared geometry.
			var key = workspace.WorkspaceType == WorkspaceType.Personal ? "PersonalWorkspaceIconGeometry" : "SharedWorkspaceIconGeometry";
			this.Icon = System.Windows.Application.Current.TryFindResource( key ) as Geometry;
		}
	}
}
