using Connecter.Teamwork.DataAccess;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    /// <summary>
    /// A group of sequential or non sequential (based on usage) workspace events that need to be processed in a single transaction.
    /// This simplifies managing events processing state as a single entity.
    /// 
    /// In case an exception occurs, the workspace can be rolled back to a consistent state as a whole, including events that
    /// came in between a series of normal events.
    /// 
    /// The processing of this transaction can later be batched to reduce the number of round trips to the database.
    /// </summary>
    internal class WorkspaceTransaction
    {
        /// <summary>
        /// Immutable, so the batch of events cannot be changed once it is grouped; only the private
        /// setter can replace it.
        /// </summary>
        public ImmutableArray<WorkspaceEventEntry> EventEntries { get; private set; }

        /// <summary>
        /// A default ImmutableArray is not an empty array: using it, for example enumerating it,
        /// throws, so callers should pass an initialised array.
        /// </summary>
        public WorkspaceTransaction(ImmutableArray<WorkspaceEventEntry> events)
        {
            EventEntries = events;
        }

        /// <summary>
        /// Consecutive entries with the same TransationGuid form one transaction; the entries keep
        /// their order (by ID) within and across the transactions.
        /// </summary>
        public static IEnumerable<WorkspaceTransaction> CreateTransactionsFromEntries(IEnumerable<WorkspaceEventEntry> entries)
        {
            var transactions = new List<WorkspaceTransaction>();
            var current = ImmutableArray.CreateBuilder<WorkspaceEventEntry>();
            foreach (var entry in entries)
            {
                if (current.Count > 0 && current[current.Count - 1].TransationGuid != entry.TransationGuid)
                {
                    transactions.Add(new WorkspaceTransaction(current.ToImmutable()));
                    current.Clear();
                }
                current.Add(entry);
            }
            if (current.Count > 0)
                transactions.Add(new WorkspaceTransaction(current.ToImmutable()));
            return transactions;
        }
    }
}
