/*
 * A named action with a flag for whether executing it removes its notification.
 */
namespace Connecter
{
    public interface INotificationAction
    {
        string Name { get; }
        bool RemoveNotificationOnExecute { get; }
        void Execute();
    }
}
