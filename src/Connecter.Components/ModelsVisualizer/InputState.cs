/*
 * Tracks which of Ctrl and Alt are currently held, plus an optional mouse button, by setting and
 * clearing bits in a ModifierKeys flag value as key events arrive.
 */
using System.Windows.Input;

namespace Connecter.Components.ModelsVisualizer
{
	internal class InputState
	{
		#region Public Properties

		public ModifierKeys ActiveModifierKeys { get; private set; }
		/// <summary>
		/// Callers set this themselves; null means no button is held.
		/// </summary>
		public MouseButton? ActiveMouseButton { get; set; }

		#region Computed

		public bool HasActiveModifiers { get { return (this.ActiveModifierKeys != ModifierKeys.None); } }
		public bool HasActiveMouseButton { get { return this.ActiveMouseButton.HasValue; } }

		public bool IsCtrlActive { get { return IsModifierActive(ModifierKeys.Control); } }
		public bool IsAltActive { get { return IsModifierActive(ModifierKeys.Alt); } }

		#endregion

		#endregion

		#region Public Methods

		/// <summary>
		/// Left and right variants map to the same flag, and any other key leaves the flags
		/// unchanged.
		/// </summary>
		public void KeyDown (Key key)
		{
			if (key == Key.LeftAlt || key == Key.RightAlt)
			{
				this.ActiveModifierKeys |= ModifierKeys.Alt;
			}

			else if (key == Key.LeftCtrl || key == Key.RightCtrl)
			{
				this.ActiveModifierKeys |= ModifierKeys.Control;
			}
		}
		public void KeyUp (Key key)
		{
			if (key == Key.LeftAlt || key == Key.RightAlt)
			{
				// Clearing uses AND with the complement so other held modifiers survive, e.g.
				// Control|Alt becomes Control.
				this.ActiveModifierKeys &= ~ModifierKeys.Alt;
			}

			else if (key == Key.LeftCtrl || key == Key.RightCtrl)
			{
				this.ActiveModifierKeys &= ~ModifierKeys.Control;
			}
		}

		#endregion

		#region Private Methods

		private bool IsModifierActive (ModifierKeys key)
		{
			return this.ActiveModifierKeys.HasFlag(key);
		}

		#endregion
	}
}
