using System.Windows;
using System.Windows.Media;
using sybelio.Diagnostics;

using Connecter.Extensibility;

namespace Connecter.ViewModels.PreviewsPanel
{
	/// <summary>
	/// A view model that provides the information about external file friendly state view.
	/// </summary>
	internal class ExternalFileFriendlyStateViewModel : BaseViewModel
	{
		#region Private data members

		private IIconsProvider mIconsProvider;

		private bool mShowFriendlyState;
		private string mMessage;
		private Geometry mIcon;

		#endregion // Private data members

		#region Public properties

		/// <summary>
		/// Gets or sets a value indicating whether to show the friendly state or not.
		/// </summary>
		public bool ShowFriendlyState
		{
			get { return mShowFriendlyState; }
			set
			{
				if (mShowFriendlyState == value) return;
				mShowFriendlyState = value;
				OnPropertyChanged(nameof(ShowFriendlyState));
			}
		}

		/// <summary>
		/// Gets or sets the message to be displayed with the friendly state. Describes why user can't interact with the model data.
		/// </summary>
		public string Message
		{
			get { return mMessage; }
			set
			{
				if (string.Equals(mMessage, value)) return;
				mMessage = value;
				OnPropertyChanged(nameof(Message));
			}
		}

		/// <summary>
		/// Gets or sets the icon representing the friendly state view.
		/// </summary>
		public Geometry Icon
		{
			get { return mIcon; }
			set
			{
				// Assigning the same geometry still raises PropertyChanged, unlike Message and
				// ShowFriendlyState.
				mIcon = value;
				OnPropertyChanged(nameof(Icon));
			}
		}
		#endregion // Public properties

		/// <summary>
		/// Initializes a new instance of the <see cref="ExternalFileFriendlyStateViewModel"/> class.
		/// </summary>
		/// <param name="iconsProvider">An instance of <see cref="IIconsProvider"/> that will provide the look of the associated view.</param>
		public ExternalFileFriendlyStateViewModel(IIconsProvider iconsProvider)
		{
			mIconsProvider = iconsProvider;
		}

		/// <summary>
		/// Prepares this view model and shows the friendly state to the user.
		/// </summary>
		/// <param name="message">The message to be displayed.</param>
		/// <param name="iconID">An identifier to retrieve the icon geometry via <see cref="IIconsProvider"/>.</param>
		public void Show(string message, string iconID)
		{
			Message = message;
			// The lookup result is stored as is; an identifier the provider does not know leaves
			// Icon as whatever the provider returns for it.
			Icon = mIconsProvider.TryGetIconByID(iconID);
			ShowFriendlyState = true;
		}

		/// <summary>
		/// Hides the friendly state.
		/// </summary>
		public void Hide()
		{
			// Repeated Hide calls are no-ops; a Show call always sets all three values again, so
			// nothing stale survives.
			if (ShowFriendlyState)
			{
				ShowFriendlyState = false;
				Message = null;
				Icon = null;
			}
		}
	}
}
