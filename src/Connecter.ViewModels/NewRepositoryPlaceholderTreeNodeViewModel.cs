/*
 * A placeholder tree node stands for a folder that is about to be created under its parent node.
 * It wraps a dummy repository, starts in edit mode with a free name, and keeps the typed name
 * trimmed and never empty. Leaving edit mode disables the node and hands it to the container tree
 * to confirm the new repository. If the node is not disposed within half a second, it then shows
 * itself as busy.
 */
using System.Linq;
using System.Threading;

using Connecter.IO;
using Connecter.Model.BusinessObjects;

using sybelio.Collections;
using sybelio.Linq;

namespace Connecter.ViewModels
{
	public class NewRepositoryPlaceholderTreeNodeViewModel : RepositoriesTreeNodeViewModelBase
	{
		#region Data
		private const double LoadingDelayInSeconds = 0.5;
		private readonly CancellationTokenSource mShowLoadingCTS;
		#endregion
		
		#region Properties
		protected override bool LoadChildReposWhenCreated
		{
			get
			{
				return false;
			}
		}

		public override string Name
		{
			get
			{
				return mName;
			}
			set
			{
				// Trimming and then falling back to a generated name means a blank or all-space
				// entry turns back into "New Folder", or the next free numbered form.
				mName = value.Trim();
				if ( string.IsNullOrEmpty( mName ) )
				{
					mName = GetInitialName();
				}
			}
		}

		public override bool IsUserRoot
		{
			get
			{
				return false;
			}
		}

		public override bool IsCloudFolder
		{
			get
			{
				return false;
			}
		}

		public override bool CanBeSelected
		{
			get
			{
				return false;
			}
		}

		public override bool IsOnNetwork
		{
			get
			{
				return TypedParent.IsOnNetwork;
			}
		}

		public DirectoryPath NewRepositoryPath
		{
			get
			{
				// The wrapped dummy sits at the parent's path plus "New Folder", so its Parent is
				// the parent node's folder. For example, a parent folder "Work" and Name "Docs"
				// give "Work/Docs".
				return WrappedObject.DirectoryPath.Parent.GetChildDirectoryPath( Name );
			}
		}
		#endregion
		
		#region Constructors
		public NewRepositoryPlaceholderTreeNodeViewModel( RepositoriesTreeViewModel containerTree, RepositoriesTreeNodeViewModelBase parent, ITreeAdapter<IRepository> wrappedObjectTreeAdapter ) : base( containerTree, parent, containerTree.RepositoriesManager.CreateDummyRepository( parent.Repository.DirectoryPath.GetChildDirectoryPath( "New Folder" ) ), wrappedObjectTreeAdapter )
		{
			mName = GetInitialName();
			// The node opens ready for typing; the later switch out of edit mode is what commits
			// the new folder.
			IsInEditMode = true;
			mShowLoadingCTS = new CancellationTokenSource();
		}
		#endregion
		
		/// <summary>
		/// The loop tries "New Folder", then "New Folder (1)", "New Folder (2)" and so on, and
		/// stops at the first name that no sibling uses.
		/// </summary>
		private string GetInitialName()
		{
			var name = "New Folder";
			
			int i = 0;
			while ( ExistsSublingWithName( name ) )
			{
				name = string.Format( "{0} ({1})", "New Folder", ++i );
			}
			
			return name;
		}
		
		
		private bool ExistsSublingWithName( string name )
		{
			// The node itself is skipped, so its own current name never counts as a clash.
			return mParent.Children.Where( c => ! ReferenceEquals( this, c ) ).OfType<RepositoriesTreeNodeViewModelBase>().Any( c => string.Equals( c.Name, name ) );
		}

		protected override void OnIsExpandedChanged()
		{
		}

		protected override void OnIsInEditModeChanged()
		{
			base.OnIsInEditModeChanged();
			
			if ( IsInEditMode == false )
			{
				IsEnabled = false;
				ContainerTree.ConfirmAddNewRepository( this );
				// The busy state is delayed by LoadingDelayInSeconds. If the node is disposed
				// first, the cancelled token makes the callback return without setting IsBusy.
				Connecter.TaskExtensions.CaptureContext( System.Threading.Tasks.Task.Delay( System.TimeSpan.FromSeconds( LoadingDelayInSeconds ), mShowLoadingCTS.Token ) ).WhenFinishes( () =>
				{
					if ( mShowLoadingCTS.IsCancellationRequested )
					{
						return;
					}
					IsBusy = true;
				} );
			}
		}

		protected override void OnDispose()
		{
			base.OnDispose();
			// Cancelling here keeps a pending delayed callback from marking a disposed node busy.
			mShowLoadingCTS.Cancel();
			IsBusy = false;
		}
	}
}
