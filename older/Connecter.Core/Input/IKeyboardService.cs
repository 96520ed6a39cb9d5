/*
 * Keyboard contract raising events for key and modifier presses and releases, and answering
 * whether a modifier is active. Handlers are registered per key and modifier combination in sync
 * and async forms, and unregistration takes the same key, modifiers and handler.
 */
using System.Windows.Input;
using System.Threading.Tasks;
using System;

namespace Connecter.Input
{
    public interface IKeyboardService
    {
        event EventHandler<Key> KeyPressed;

        event EventHandler<Key> KeyReleased;

        event EventHandler<ModifierKeys> ModifierKeyPressed;

        event EventHandler<ModifierKeys> ModifierKeyReleased;

        bool IsModifierActive(ModifierKeys key);

        void RegisterHandler(Key key, ModifierKeys modifierKeys, Action handler);

        void UnregisterHandler(Key key, ModifierKeys modifierKeys, Action handler);

        Task RegisterHandlerAsync(Key key, ModifierKeys modifierKeys, Action handler);

        Task UnregisterHandlerAsync(Key key, ModifierKeys modifierKeys, Action handler);
    }
}
