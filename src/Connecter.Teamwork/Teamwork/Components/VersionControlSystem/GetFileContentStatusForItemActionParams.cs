/*
 * Holds the item, hashing option and cancellation token that GetFileContentStatusForItemAction
 * reads. The setters are private, so the values stay fixed once the constructor assigns them.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using System.Threading;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class GetFileContentStatusForItemActionParams
    {
        public IBaseItem Item { get; private set; }

        /// <summary>
        /// Only None and ForceRefresh are accepted once hashing runs.
        /// </summary>
        public GetFileContentStatusOptions Options { get; private set; }

        public CancellationToken Cancellation { get; private set; }

        public GetFileContentStatusForItemActionParams(IBaseItem item, GetFileContentStatusOptions options, CancellationToken cancellation)
        {
            Item = item;
            Options = options;
            Cancellation = cancellation;
        }
    }
}
