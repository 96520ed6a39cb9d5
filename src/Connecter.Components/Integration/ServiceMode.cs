namespace Connecter.Components.Integration
{
    /// <summary>
    /// How a request to a host program's dedicated instance came about; it decides which notices
    /// the sender shows when the program is not there.
    /// Written from its callers: the message senders, the locate-and-start action and the
    /// Cinema 4D preview generator.
    /// </summary>
    internal enum ServiceMode
    {
        /// <summary>
        /// The caller has no preference; no notice is tied to it.
        /// </summary>
        DontCare,

        /// <summary>
        /// Started by the user (the process list, the start command).
        /// </summary>
        Manual,

        /// <summary>
        /// Sent by the program on its own; an unavailable program is announced by a popup.
        /// </summary>
        Automatic,

        /// <summary>
        /// A dedicated instance is started for the request; the user is told it is starting and
        /// how to set it up when the start is cancelled.
        /// </summary>
        Dedicated
    }
}
