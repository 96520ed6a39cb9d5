/*
 * Tracks which keys, modifier flags and mouse button are held, as the caller reports them through
 * KeyDown and KeyUp. Alt and Ctrl keys set or clear their modifier flag and also enter or leave
 * the key set. Reset clears the keys and flags, and the derived class also clears the mouse
 * button.
 */
namespace Connecter.Input
{
	using System.Collections.Generic;
	using System.Windows.Input;

	public class KeyboardInputState
	{
		private readonly HashSet<Key> mActiveKeys = new HashSet<Key>();

		/// <summary>
		/// The setter is public, so callers can change the flags without KeyDown or KeyUp; KeyDown
		/// sets no modifier other than Alt and Ctrl.
		/// </summary>
		public ModifierKeys ActiveModifierKeys { get; set; }
		public IEnumerable<Key> ActiveKeys		{ get { return mActiveKeys; } }

		public bool IsCtrlActive				{ get { return IsModifierActive(ModifierKeys.Control); } }
		public bool IsAltActive					{ get { return IsModifierActive(ModifierKeys.Alt); } }
		public bool HasActiveModifiers			{ get { return ActiveModifierKeys != ModifierKeys.None; } }

		public void KeyDown(Key key)
		{
			if(key == Key.LeftAlt || key == Key.RightAlt)
			{
				ActiveModifierKeys |= ModifierKeys.Alt;
			}
			else if(key == Key.LeftCtrl || key == Key.RightCtrl)
			{
				ActiveModifierKeys |= ModifierKeys.Control;
			}

			mActiveKeys.Add(key);
		}

		public void KeyUp(Key key)
		{
			if(key == Key.LeftAlt || key == Key.RightAlt)
			{
				// Releasing either Alt key clears the Alt flag even while the other Alt key is
				// still down, though that key stays in the key set.
				ActiveModifierKeys &= ~ModifierKeys.Alt;
			}
			else if(key == Key.LeftCtrl || key == Key.RightCtrl)
			{
				ActiveModifierKeys &= ~ModifierKeys.Control;
			}

			mActiveKeys.Remove(key);
		}
		
		public bool IsModifierActive(ModifierKeys key)
		{
			// HasFlag with ModifierKeys.None returns true whatever flags are set.
			return ActiveModifierKeys.HasFlag(key);
		}

		public virtual void Reset()
		{
			mActiveKeys.Clear();
			ActiveModifierKeys = ModifierKeys.None;
		}
	}

	public class InputState : KeyboardInputState
	{
		public MouseButton? ActiveMouseButton { get; set; }
		public bool HasActiveMouseButton	  { get { return ActiveMouseButton.HasValue; } }

		public override void Reset()
		{
			base.Reset();

			ActiveMouseButton = null;
		}
	}
}
