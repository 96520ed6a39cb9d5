using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// Raised when versions are added to an item; Versions holds only the new ones.
    /// </summary>
    public class ItemVerionsAdded : IDomainEvent
    {
        public IBaseItem Item { get; private set; }
        public IEnumerable<IVersionDetails> Versions { get; private set; }

        public ItemVerionsAdded(IBaseItem item, IEnumerable<IVersionDetails> versions)
        {
            Item = item;
            Versions = versions ?? Enumerable.Empty<IVersionDetails>();
        }
    }

    /// <summary>
    /// Raised when all versions of an item are removed.
    /// </summary>
    public class ItemVersionsRemoved : IDomainEvent
    {
        public IBaseItem Item { get; private set; }

        public ItemVersionsRemoved(IBaseItem item)
        {
            Item = item;
        }
    }

    public class ItemVersionStatusesChanged : IDomainEvent
    {
        public IBaseItem Item { get; private set; }
        public IVersionDetails Version { get; private set; }
        public Status Status { get; private set; }

        public ItemVersionStatusesChanged(IBaseItem item, IVersionDetails version, Status status)
        {
            Item = item;
            Version = version;
            Status = status;
        }
    }

    /// <summary>
    /// Raised when the status of one workflow is taken off a version; Status is the removed one.
    /// </summary>
    public class ItemVersionStatusRemoved : IDomainEvent
    {
        public IBaseItem Item { get; private set; }
        public IVersionDetails Version { get; private set; }
        public Status Status { get; private set; }

        public ItemVersionStatusRemoved(IBaseItem item, IVersionDetails version, Status status)
        {
            Item = item;
            Version = version;
            Status = status;
        }
    }
}
