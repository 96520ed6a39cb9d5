/*
 * Immutable pairing of a WPF Key with ModifierKeys. It is compared by value through the
 * ValueObject base, so two instances built from the same key and modifiers are equal. Factory
 * methods cover the common modifier sets. None marks the absence of a shortcut, and the extension
 * methods treat null and a none combination alike.
 */
using System.Windows.Input;
using sybelio;

namespace Connecter
{
    public class KeyCombination : ValueObject<KeyCombination>
    {
        public Key Key { get; private set; }
        public ModifierKeys ModifierKeys { get; private set; }
        /// <summary>
        /// None is built with Key.None, so KeyCombination.None.IsNone is true.
        /// </summary>
        public bool IsNone { get { return Key == Key.None && ModifierKeys == ModifierKeys.None; } }

        /// <summary>
        /// Any instance built from Key.None without modifiers equals this one and also reports
        /// IsNone.
        /// </summary>
        public static readonly KeyCombination None = new KeyCombination(Key.None, ModifierKeys.None);

        public static KeyCombination SingleKey(Key key)
        {
            return new KeyCombination(key, ModifierKeys.None);
        }

        public static KeyCombination ControlAnd(Key key)
        {
            return new KeyCombination(key, ModifierKeys.Control);
        }

        public static KeyCombination ShiftAnd(Key key)
        {
            return new KeyCombination(key, ModifierKeys.Shift);
        }

        public static KeyCombination ControlShiftAnd(Key key)
        {
            // The flags are combined with bitwise OR, so ControlShiftAnd(Key.S) carries both bits
            // and differs from ControlAnd(Key.S).
            return new KeyCombination(key, ModifierKeys.Control | ModifierKeys.Shift);
        }

        public KeyCombination(Key key, ModifierKeys modifierKeys)
        {
            Key = key;
            ModifierKeys = modifierKeys;
        }

        /// <summary>
        /// Both members must match, so Ctrl+S and Ctrl+Shift+S are not equal.
        /// </summary>
        protected override bool EqualsCore(KeyCombination other)
        {
            return Key == other.Key &&
                   ModifierKeys == other.ModifierKeys;
        }

        protected override int GetHashCodeCore()
        {
            // Multiplying the key hash by 397 before the XOR mixes the two members, and unchecked
            // lets the product wrap instead of throwing in a checked build.
            unchecked
            {
                return (Key.GetHashCode() * 397) ^ ModifierKeys.GetHashCode();
            }
        }

        public override string ToString()
        {
            // For example, "Key: S ModifierKeys Control, Shift".
            return string.Format("Key: {0} ModifierKeys {1}", Key, ModifierKeys);
        }
    }

    public static class KeyCombinationExtensions
    {
        /// <summary>
        /// Relies on the IsNone property, so the None instance counts as none here.
        /// </summary>
        public static bool IsNullOrNone(this KeyCombination combination)
        {
            return combination == null || combination.IsNone;
        }

        public static bool IsNotNullOrNone(this KeyCombination combination)
        {
            // Safe to call on a null reference because it is an extension method; null gives
            // false.
            return !combination.IsNullOrNone();
        }
    }
}
