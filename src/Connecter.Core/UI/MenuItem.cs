/*
 * A menu item with a display name and three observable flags: checked, visible and enabled. Each
 * setter returns early when the value is unchanged, so no event fires then. Changing IsChecked has
 * two phases: IsCheckedChanging handlers, and then the OnIsCheckedChanging override, may veto
 * through CancelChange before the field changes and IsCheckedChanged fires. Each Changed event
 * reaches subscribers before the matching protected override runs.
 */
using JetBrains.Annotations;
using System;
using System.ComponentModel;

namespace Connecter.UI
{
	public class MenuItem : IMenuItem
	{
		private bool mIsChecked;

		/// <summary>
		/// Sets the fields directly, so the initial values raise no events.
		/// </summary>
		public MenuItem(string displayName, bool isVisible = true, bool isChecked = false, bool isEnabled = true)
		{
			DisplayName = displayName;
			this.mIsVisible = isVisible;
			this.mIsEnabled = isEnabled;
			mIsChecked = isChecked;
		}

		public string DisplayName { get; private set; }

		public bool IsChecked
		{
			get
			{
				return mIsChecked;
			}

			set
			{
				if (mIsChecked == value)
				{
					return;
				}
				// On a veto the stored value stays as it was and no Changed event fires.
				var swichable = RaiseIsCheckedChanging();
				if (swichable == true)
				{
					mIsChecked = value;
					RiaseIsCheckedChanged();
				}
			}
		}

		private bool mIsVisible;

		public bool IsVisible
		{
			get { return mIsVisible; }
			set
			{
				if (mIsVisible == value)
				{
					return;
				}

				mIsVisible = value;
				RaiseIsVisibleChanged();
			}
		}

		private bool mIsEnabled;

		public bool IsEnabled
		{
			get { return mIsEnabled; }
			set
			{
				if (mIsEnabled == value)
				{
					return;
				}

				mIsEnabled = value;
				RaiseIsEnabledChanged();
			}
		}

		public event EventHandler<IsCheckedChangingEventArgs> IsCheckedChanging;
		public event EventHandler IsCheckedChanged;
		public event EventHandler IsVisibleChanged;
		public event EventHandler IsEnabledChanged;

		protected virtual	 void OnIsCheckedChanging(IsCheckedChangingEventArgs e)
		{
		}

		protected virtual	 void OnIsCheckedChanged()
		{
		}

		protected virtual	 void OnIsVisibleChanged()
		{
		}

		protected virtual void OnIsEnabledChanged()
		{
		}

		/// <summary>
		/// With no subscribers this returns true at once, so OnIsCheckedChanging is not called and
		/// cannot veto. For example, if one handler leaves CancelChange false and the override sets
		/// it to true, the method returns false and IsChecked keeps its old value. If a handler
		/// sets it to true, the override is skipped.
		/// </summary>
		private bool RaiseIsCheckedChanging()
		{
			// Copying the delegate to a local means the null check and the call use the same
			// handler list.
			var handler = IsCheckedChanging;
			if (handler != null)
			{
				var eventArgs = new IsCheckedChangingEventArgs();
				handler(this, eventArgs);
				if (eventArgs.CancelChange == true)
				{
					return false;
				}

				OnIsCheckedChanging(eventArgs);
				return !eventArgs.CancelChange;
			}
			else
			{
				return true;
			}
		}

		private void RiaseIsCheckedChanged()
		{
			var handler = IsCheckedChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}

			OnIsCheckedChanged();
		}

		private void RaiseIsVisibleChanged()
		{
			var handler = IsVisibleChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}

			OnIsVisibleChanged();
		}

		private void RaiseIsEnabledChanged()
		{
			var handler = IsEnabledChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}

			OnIsEnabledChanged();
		}
	}

	/// <summary>
	/// CancelChange starts false. A handler or override sets it to true to keep IsChecked
	/// unchanged.
	/// </summary>
	public	class IsCheckedChangingEventArgs
	{
		public bool CancelChange { get; set; }
	}
}
