/*
 * Groups workspace event entries into transactions, each keeping the entries that share one
 * transaction Guid as an immutable array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;

namespace Connecter.Teamwork.DataAccess
{
  public class WorkspaceTransaction
  {
    /// <summary>
    /// Only consecutive entries are grouped, so input order matters: Guids A, A, B, A give three
    /// transactions, [A, A], [B] and [A]. Empty input gives an empty list.
    /// </summary>
    public static IEnumerable<WorkspaceTransaction> CreateTransactionsFromEntries(IEnumerable<WorkspaceEventEntry> eventEntries)
    {
      var transactions = new List<WorkspaceTransaction>();
      Guid transactionGuid = Guid.Empty;
      var currentTransactionEntries = new List<WorkspaceEventEntry>();
      foreach (var eventEntry in eventEntries)
      {
        if (eventEntry.TransationGuid != transactionGuid)
        {
          // Prevents an empty transaction when the first entry arrives, since the list is still
          // empty then.
          if (currentTransactionEntries.Any())
          {
            // ToImmutableArray copies the entries, so clearing the working list afterwards does
            // not affect the stored transaction.
            transactions.Add(new WorkspaceTransaction(transactionGuid, currentTransactionEntries.ToImmutableArray()));
            currentTransactionEntries.Clear();
          }
          transactionGuid = eventEntry.TransationGuid;
        }
        currentTransactionEntries.Add(eventEntry);
      }
      // Flushes the final run, which the loop never emits because no later Guid change follows it.
      if (currentTransactionEntries.Any())
      {
        transactions.Add(new WorkspaceTransaction(transactionGuid, currentTransactionEntries.ToImmutableArray()));
      }
      return transactions;
    }

    public Guid Guid { get; private set; }
    public ImmutableArray<WorkspaceEventEntry> EventEntries { get; private set; }

    public WorkspaceTransaction(Guid guid, ImmutableArray<WorkspaceEventEntry> events)
    {
      Guid = guid;
      EventEntries = events;
    }
  }
}
