using System.ComponentModel.Composition;
using Connecter.Components;

namespace Connecter.Teamwork.Components.InterUserMessagingComponent
{
    /// <summary>
    /// Defines the types of messages that are broadcast for the component.
    /// </summary>
    public static class MessageTypes
    {
        /// <summary>
        /// Message type names are compared as exact strings, so renaming a value breaks senders and
        /// receivers that still use the old text.
        /// </summary>
        public const string IsolateViewMessage = "IsolateViewMessage";
        public const string SelectRepositoryMessage = "SelectRepositoryMessage";
    }
}
