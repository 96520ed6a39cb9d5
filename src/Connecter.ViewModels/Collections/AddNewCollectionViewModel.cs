/*
 * Acts as a placeholder entry for a collection being created: it starts in edit mode, cannot be
 * selected, refuses every drop, and hands itself to the parent once editing ends.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Windows;

namespace Connecter.ViewModels.Collections
{
	internal class AddNewCollectionViewModel : ItemCollectionViewModel
	{
		internal ItemCollectionsGroupViewModel GroupViewModel { get; private set; }

		#region Initialization

		public AddNewCollectionViewModel(ItemCollectionsViewModel parent, ItemCollectionsGroupViewModel groupViewModel, string name) : base(parent, name, String.Empty)
		{
			mIsInEditMode = true;
			mCanBeSelected = false;
			GroupViewModel = groupViewModel;
		}
        #endregion

        
        #region Drop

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
            return;
        }

        #endregion
        
		protected override void OnIsInEditModeChanged()
		{
			// This override does not call the base one, so no rename runs; instead the entry is
			// disabled and marked loading before the parent completes the add.
			if (IsInEditMode == false)
			{
                IsEnabled = false;
                IsLoading = true;

                mParent.EndAddNewCollection(this);
			}
		}	
	}
}
