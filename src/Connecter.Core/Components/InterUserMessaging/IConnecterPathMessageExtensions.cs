using Connecter.IO;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.InterUserMessaging
{
    public static class IConnecterPathMessageExtensions
    {
        /// <summary>
        /// Returns true if the message can provide a repository path.
        /// </summary>
        public static bool HasRepositoryPath(this IConnecterPathMessage message)
        {
            return message is SelectRepositoryMessage;
        }

        /// <summary>
        /// Gets the path to a repository if the message is a repository path type of message.
        /// </summary>
        public static DirectoryPath GetRepositoryPath(this IConnecterPathMessage message)
        {
            if (message is SelectRepositoryMessage selectRepositoryMessage)
                return selectRepositoryMessage.RepositoryFullPath;
            else
                return null;
        }

        /// <summary>
        /// Returns true if the message can provide repository item references.
        /// </summary>
        public static bool HasItemReferences(this IConnecterPathMessage message)
        {
            return message is IsolateViewMessage;
        }

        /// <summary>
        /// Gets the repository item references if the message is a message that contains repository items.
        /// </summary>
        public static IEnumerable<IsolateViewItemReference> GetItemReferences(this IConnecterPathMessage message)
        {
            if (message is IsolateViewMessage isolateViewMessage)
                return isolateViewMessage.Items;
            else
                return Enumerable.Empty<IsolateViewItemReference>();
        }

        /// <summary>
        /// Performs a cast to an IsolateViewMessage instance of the specified <see cref="IConnecterPathMessage"/>
        /// </summary>
        public static IsolateViewMessage AsIsolateViewMessage(this IConnecterPathMessage message)
        {
            return message as IsolateViewMessage;
        }
    }
}
