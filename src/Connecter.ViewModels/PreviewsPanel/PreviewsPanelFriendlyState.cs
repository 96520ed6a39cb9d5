using System.Windows;
using System.Windows.Media;

using sybelio.Diagnostics;

namespace Connecter.ViewModels.PreviewsPanel
{
	/// <summary>
	/// A specialized view model that managing the friendly state of a single tab in the previews panel.
	/// </summary>
	internal class PreviewsPanelFriendlyStateViewModel : BaseViewModel
	{
		#region Private data members

		private string mFriendlyStateText;
		private Geometry mFriendlyStateIcon;
		private bool mShowFriendlyState;

		#endregion // Private data members

		#region Public properties

		/// <summary>
		/// Gets or sets the friendly state text. Usually depicts a reason why the <see cref="PreviewsPanelTabViewModel"/> is in this state.
		/// </summary>
		public string FriendlyStateText
		{
			get { return mFriendlyStateText; }
			set
			{
				if (string.Equals(mFriendlyStateText, value)) return;
				mFriendlyStateText = value;
				OnPropertyChanged(nameof(FriendlyStateText));
			}
		}

		/// <summary>
		/// Gets or sets a <see cref="Geometry"/> instance that contains the visual information about a friendly state that combined with
		/// <see cref="FriendlyStateText"/> represents a unique state for a <see cref="PreviewsPanelTabViewModel"/> instance.
		/// </summary>
		public Geometry FriendlyStateIcon
		{
			get { return mFriendlyStateIcon; }
			set
			{
				// Unlike the text and flag setters, this one raises PropertyChanged even when the
				// same geometry is assigned.
				mFriendlyStateIcon = value;
				OnPropertyChanged(nameof(FriendlyStateIcon));
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the friendly state is to be shown or not.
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

		#endregion // Public properties

		/// <summary>
		/// Initializes this instance of the view model.
		/// </summary>
		/// <param name="iconID">Identifier of the icon defined in the current context.</param>
		/// <param name="text">Text that is associated with the friendly state.</param>
		public void Show(string iconID, string text)
		{
			FriendlyStateText = text;
			// An unknown or null key yields null rather than throwing, and a resource that is not
			// a Geometry also becomes null.
			FriendlyStateIcon = Application.Current.TryFindResource(iconID) as Geometry;
			ShowFriendlyState = true;
		}

		/// <summary>
		/// Resets the properties of this instance of the view model.
		/// </summary>
		public void Hide()
		{
			// Only clears when shown, so calling Hide twice raises no extra change notifications.
			if (ShowFriendlyState)
			{
				// The flag is cleared first so the view hides the state before its icon and text
				// turn null.
				ShowFriendlyState = false;
				FriendlyStateIcon = null;
				FriendlyStateText = null;
			}
		}
	}

	/// <summary>
	/// Domain event raised when the active tab in the multi previews panel has changed.
	/// </summary>
	internal class MultiPreviewsPanelActiveTabChanged : IDomainEvent
	{
		/// <summary>
		/// Gets the reference of new <see cref="IPreviewsPanelTabViewModel"/>.
		/// </summary>
		public IPreviewsPanelTabViewModel ActiveTabViewModel { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="MultiPreviewsPanelActiveTabChanged"/> class.
		/// </summary>
		/// <param name="activeTabViewModel">The new active tab view model.</param>
		public MultiPreviewsPanelActiveTabChanged(IPreviewsPanelTabViewModel activeTabViewModel)
		{
			ActiveTabViewModel = activeTabViewModel;
		}
	}
}
