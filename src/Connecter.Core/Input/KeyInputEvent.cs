/*
 * Represents a keyboard press or release as an InputEvent that carries a KeyCombination of the key
 * and the active modifiers. Instances come only from the static KeyDown and KeyUp factories, and
 * the WPF overloads read the key and modifiers from KeyEventArgs. Dispatch routes the event to
 * KeyDown or KeyUp on a handler according to Type. TryDispatch picks whichever dispatch fits the
 * handler interface an arbitrary object implements.
 */
using System;
using System.Windows.Input;

namespace Connecter.Input
{
    public class KeyInputEvent : InputEvent
    {
        #region Static

        public static KeyInputEvent KeyDown(KeyEventArgs e)
        {
            // When Alt is involved, WPF reports Key.System and puts the real key in SystemKey, so
            // that key is used instead. For example, Alt+F arrives as Key.System with SystemKey F.
            return KeyDown(e.Key == Key.System ? e.SystemKey : e.Key, e.KeyboardDevice.Modifiers);
        }

        public static KeyInputEvent KeyUp(KeyEventArgs e)
        {
            return KeyUp(e.Key == Key.System ? e.SystemKey : e.Key, e.KeyboardDevice.Modifiers);
        }

        public static KeyInputEvent KeyDown(Key key, ModifierKeys activeModifierKeys)
        {
            return new KeyInputEvent(InputEventType.KeyDown, key, activeModifierKeys);
        }

        public static KeyInputEvent KeyUp(Key key, ModifierKeys activeModifierKeys)
        {
            return new KeyInputEvent(InputEventType.KeyUp, key, activeModifierKeys);
        }

        #endregion

        public Key Key => KeyCombination.Key;

        public ModifierKeys ActiveModifierKeys => KeyCombination.ModifierKeys;

        public KeyCombination KeyCombination { get; private set; }

        /// <summary>
        /// Requires exactly Control, so Ctrl+Shift+V gives false.
        /// </summary>
        public bool IsControlV => Key == Key.V && ActiveModifierKeys == ModifierKeys.Control;

        KeyInputEvent(InputEventType type, Key key, ModifierKeys activeModifierKeys)
            : base(type)
        {
            KeyCombination = new KeyCombination(key, activeModifierKeys);
        }

        public bool Dispatch(IKeyInputHandler inputHandler)
        {
            switch (Type)
            {
                case InputEventType.KeyDown:
                    return inputHandler.KeyDown(this);

                case InputEventType.KeyUp:
                    return inputHandler.KeyUp(this);

                default:
                    return false;
            }
        }

        public bool Dispatch(IKeyDownInputHandler inputHandler)
        {
            // The type check short-circuits, so a KeyUp event never reaches a down-only handler
            // and the call returns false.
            return Type == InputEventType.KeyDown && inputHandler.KeyDown(this); 
        }

        public bool Dispatch(IKeyUpInputHandler inputHandler)
        {
            return Type == InputEventType.KeyUp && inputHandler.KeyUp(this);
        }

        public override bool Dispatch(IInputHandler inputHandler)
        {
            switch (Type)
            {
                case InputEventType.KeyDown:
                    return inputHandler.KeyDown(this);

                case InputEventType.KeyUp:
                    return inputHandler.KeyUp(this);

                default:
                    return false;
            }
        }

        public override bool TryDispatch(object obj)
        {
            // The combined handler interface is checked first. A down-only handler is used only
            // for KeyDown events. In any other case the object is tried as an up-only handler,
            // whose Dispatch returns false for a KeyDown.
            if (obj is IKeyInputHandler)
            {
                return Dispatch((IKeyInputHandler)obj);
            }
            else if (obj is IKeyDownInputHandler && Type == InputEventType.KeyDown)
            {
                return Dispatch((IKeyDownInputHandler)obj);
            }
            return obj is IKeyUpInputHandler && Dispatch((IKeyUpInputHandler)obj);
        }
    }
}
