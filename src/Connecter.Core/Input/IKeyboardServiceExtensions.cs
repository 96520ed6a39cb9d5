/*
 * Adds shortcuts over IKeyboardService. The modifier checks test the service's ActiveModifierKeys
 * flags, the key-only register and unregister overloads pass ModifierKeys.None, and
 * RegisterHandlers registers each handler of a sequence in order.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Connecter.Input
{
    public static class IKeyboardServiceExtensions
    {
        public static bool IsModifierActive(this IKeyboardService keyboardService, ModifierKeys key)
        {
            // HasFlag tests inclusion, not equality, so IsControlActive is also true when Control
            // is held together with Shift or Alt.
            return keyboardService.ActiveModifierKeys.HasFlag(key);
        }

        public static bool IsControlActive(this IKeyboardService keyboardService)
        {
            return keyboardService.IsModifierActive(ModifierKeys.Control);
        }
        
        public static bool IsAltActive(this IKeyboardService keyboardService)
        {
            return keyboardService.IsModifierActive(ModifierKeys.Alt);
        }
        
        public static bool IsShiftActive(this IKeyboardService keyboardService)
        {
            return keyboardService.IsModifierActive(ModifierKeys.Shift);
        }

        public static void RegisterHandler(this IKeyboardService keyboardService, Key key, System.Action handler)
        {
            // Passing ModifierKeys.None ties the handler to the bare key with no modifiers.
            keyboardService.RegisterHandler(key, ModifierKeys.None, handler);
        }
        
        public static void UnregisterHandler(this IKeyboardService keyboardService, Key key, System.Action handler)
        {
            keyboardService.UnregisterHandler(key, ModifierKeys.None, handler);
        }

        public static void RegisterHandlers(this IKeyboardService keyboardService, IEnumerable<IKeyCombinationHandler> handlers)
        {
            // An empty sequence registers nothing. The sequence is enumerated exactly once.
            foreach (IKeyCombinationHandler handler in handlers)
            {
                keyboardService.RegisterHandler(handler);
            }
        }
    }
}
