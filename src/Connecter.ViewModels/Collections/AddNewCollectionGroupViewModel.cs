/*
 * A placeholder group used while a new group is being named: it starts in edit mode, cannot be
 * selected and refuses every drop. Leaving edit mode disables it, marks it loading and hands it to
 * the parent's EndAddNewGroup.
 */
using System.Linq;
using System.Windows;

namespace Connecter.ViewModels.Collections
{
	internal class AddNewCollectionGroupViewModel : ItemCollectionsGroupViewModel
	{
		protected override bool CanEnterDropMode(DataObject data)
		{
			return false;
		}

		protected override bool CanCompleteDrop(DataObject data)
		{
			return false;
		}

		protected override void CompleteDrop(DataObject data)
		{
			
		}

		public AddNewCollectionGroupViewModel(ItemCollectionsViewModel parent, string name)
			: base(parent, name, true, Enumerable.Empty<ItemCollectionViewModel>())
		{
			mIsInEditMode = true;
			mCanBeSelected = false;
		}

		protected override void OnIsInEditModeChanged()
		{
			if(IsInEditMode == false)
			{
				IsEnabled = false;
				IsLoading = true;
				mParent.EndAddNewGroup(this);
			}
		}
	}
}
