/*
 * Type test and cast helpers for telling whether an app message is also a path message; the cast
 * returns null when it is not.
 */
namespace Connecter.Components.InterUserMessaging
{
    public static class IInterUserAppMessageExtensions
    {
        public static bool IsConnecterPathMessage(this IInterUserAppMessage message)
        {
            return message is IConnecterPathMessage;
        }

        public static IConnecterPathMessage AsConnecterPathMessage(this IInterUserAppMessage message)
        {
            return message as IConnecterPathMessage;
        }
    }
}
