/*
 * Base row view model that raises change notifications for IsSelected and IsViewLoaded and calls
 * overridable hooks only when a value actually changes.
 */
namespace Connecter.ViewModels
{
	internal class VirtualizedDataGridRowViewModelBase : BaseViewModel, IVirtualizedDataGridRowViewModel
	{
		public bool IsSelected
		{
			get { return mIsSelected; }
			set
			{
				if (mIsSelected == value)
					return;

				mIsSelected = value;
				OnPropertyChanged("IsSelected");
				OnIsSelectedChanged();
			}
		}

		protected virtual void OnIsSelectedChanged()
		{
		}

		public bool IsViewLoaded
		{
			get { return mIsViewLoaded; }
			set
			{
				if (mIsViewLoaded == value)
					return;

				mIsViewLoaded = value;
				OnPropertyChanged("IsViewLoaded");
				// Setting true calls OnViewLoaded and setting false calls OnViewUnoaded; both are
				// empty here for subclasses to override.
				OnViewLoadedChanged(mIsViewLoaded);
			}
		}

		private void OnViewLoadedChanged(bool isLoaded)
		{
			if (isLoaded)
				OnViewLoaded();
			else
				OnViewUnoaded();
		}

		protected virtual void OnViewLoaded()
		{
		}

		protected virtual void OnViewUnoaded()
		{
		}

		private bool mIsSelected;
		private bool mIsViewLoaded;
	}
}
