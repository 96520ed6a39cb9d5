/*
 * Holds the text and optional icon geometry for a status message, plus a flag saying whether it is
 * shown. Show sets the text and icon before turning the flag on; Hide turns the flag off before
 * clearing them.
 */
namespace Connecter.ViewModels
{
	using System;
	using System.Windows;
	using System.Windows.Media;

	public class FriendlyStateViewModel : BaseViewModel
	{
		string mFriendlyStateText;
		public string FriendlyStateText
		{
			get
			{
				return mFriendlyStateText;
			}
			set
			{
				if (String.Equals(mFriendlyStateText, value))
				{
					return;
				}

				mFriendlyStateText = value;
				OnPropertyChanged("FriendlyStateText");
			}
		}

		Geometry mFriendlyStateIcon;
		public Geometry FriendlyStateIcon
		{
			get
			{
				return mFriendlyStateIcon;
			}
			set
			{
				// Unlike the other setters, this one raises the change notification even when the
				// value is unchanged.
				mFriendlyStateIcon = value;
				OnPropertyChanged("FriendlyStateIcon");
			}
		}

		bool mShowFriendlyState;
		public bool ShowFriendlyState
		{
			get
			{
				return mShowFriendlyState;
			}

			set
			{
				if (mShowFriendlyState == value)
				{
					return;
				}

				mShowFriendlyState = value;
				OnPropertyChanged("ShowFriendlyState");
			}
		}

		public void Show(string text)
		{
			FriendlyStateText = text;
			FriendlyStateIcon = null;
			ShowFriendlyState = true;
		}

		public void Show(string iconID, string text)
		{
			FriendlyStateText = text;
			// TryFindResource gives null when the key is missing, and the as cast gives null for a
			// resource that is not a Geometry. Either way the message shows without an icon.
			FriendlyStateIcon = Application.Current.TryFindResource(iconID) as Geometry;
			ShowFriendlyState = true;
		}

		public void Hide()
		{
			// Acts only while shown, so repeated Hide calls raise no notifications.
			if (ShowFriendlyState)
			{
				ShowFriendlyState = false;
				FriendlyStateIcon = null;
				FriendlyStateText = null;
			}
		}
	}
}
