using System.Collections.Generic;

namespace Connecter
{
    /// <summary>
    /// A message with its actions and a callback for when the user closes it.
    /// </summary>
    public interface INotification
    {
        string Message { get; }
        IEnumerable<INotificationAction> Actions { get; }

        void OnClosedByUser();
    }
}
