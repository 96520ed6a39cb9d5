using System;

namespace Connecter
{
    /// <summary>
    /// Raises an event with empty arguments if it has handlers.
    /// </summary>
    internal static class EventHelper
    {
        public static void Raise(this EventHandler handler, object sender)
        {
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }
    }
}
