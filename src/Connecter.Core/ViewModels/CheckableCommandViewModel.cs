/*
 * Adds a checked state to a command view-model: setting IsChecked to a new value stores it, raises
 * the IsChecked change notification, then calls the OnIsCheckedChanged hook for subclasses.
 */
using Connecter.Model;

namespace Connecter.ViewModels
{
	public class CheckableCommandViewModel : CommonCommandViewModelBase
	{
		protected bool mIsChecked;

		public bool IsChecked
		{
			get { return mIsChecked; }
			set
			{
				if( mIsChecked == value )
					return;
				mIsChecked = value;
				OnPropertyChanged( "IsChecked" );
				OnIsCheckedChanged();
			}
		}

		protected virtual void OnIsCheckedChanged() { }

		protected CheckableCommandViewModel( ElementType commandType )
			: base( commandType )
		{
		}
	}
}
