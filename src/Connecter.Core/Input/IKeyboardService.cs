using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Connecter.Input
{
    /// <summary>
    /// Central keyboard hub. Unregister must be given the same key, modifiers and delegate that
    /// were used to register.
    /// </summary>
    public interface IKeyboardService
    {
        event EventHandler<Key> KeyPressed;

        event EventHandler<Key> KeyReleased;

        event EventHandler<ModifierKeys> ModifierKeyPressed;

        event EventHandler<ModifierKeys> ModifierKeyReleased;

        /// <summary>
        /// Modifier keys held down at the moment of the call.
        /// </summary>
        ModifierKeys ActiveModifierKeys { get; }

        void RegisterHandler(IKeyCombinationHandler handler);

        void UnregisterHandler(IKeyCombinationHandler handler);

        /// <summary>
        /// Overload that takes a KeyCombination instead of a key and modifiers.
        /// </summary>
        void RegisterHandler(KeyCombination keyCombination, Action handler);

        void UnregisterHandler(KeyCombination keyCombination, Action handler);

        void RegisterHandler(Key key, ModifierKeys modifierKeys, Action handler);

        void UnregisterHandler(Key key, ModifierKeys modifierKeys, Action handler);

        Task RegisterHandlerAsync(Key key, ModifierKeys modifierKeys, Action handler);

        Task RegisterHandlerAsync(KeyCombination keyCombination, Action handler);

        Task UnregisterHandlerAsync(KeyCombination keyCombination, Action handler);

        Task UnregisterHandlerAsync(Key key, ModifierKeys modifierKeys, Action handler);
    }
}
