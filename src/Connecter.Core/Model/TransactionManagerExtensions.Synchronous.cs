/*
 * Overloads that take a synchronous Action or Func but still start the transaction asynchronously.
 * The delegate is then called directly on whatever thread resumes after that await. The steps
 * match the asynchronous variants: commit only when the options include Commit, and dispose in a
 * finally block. The exclusive, concurrent and option-less wrappers only fix the transaction type
 * or the options.
 */
using System;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.IO;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public static partial class TransactionManagerExtensions
    {
        public static Task ExecuteExclusiveTransactionAsync(this ITransactionManager transactionManager, TransactionOptions options, Action<ITransaction> action)
        {
            // Because action is typed as Action<ITransaction>, this call resolves to the Action
            // overload in this file, not the one that takes Func<ITransaction, Task>.
            return transactionManager.ExecuteTransactionAsync(TransationType.Exclusive, options, action);
        }

        public static Task<TResult> ExecuteExclusiveTransactionAsync<TResult>(this ITransactionManager transactionManager, TransactionOptions options, Func<ITransaction, TResult> action)
        {
            // A Func<ITransaction, TResult> argument resolves to the synchronous generic overload
            // at the end of this file.
            return transactionManager.ExecuteTransactionAsync<TResult>(TransationType.Exclusive, options, action);
        }

        public static Task ExecuteConcurrentTransactionAsync(this ITransactionManager transactionManager, TransactionOptions options, Action<ITransaction> action)
        {
            return transactionManager.ExecuteTransactionAsync(TransationType.Concurrent, options, action);
        }

        public static Task ExecuteTransactionAsync(this ITransactionManager transactionManager, TransationType type, Action<ITransaction> action)
        {
            return transactionManager.ExecuteTransactionAsync(type, TransactionOptions.None, action);
        }

        public static async Task ExecuteTransactionAsync(this ITransactionManager transactionManager, TransationType type, TransactionOptions options, Action<ITransaction> action)
        {
            var transaction = await transactionManager.StartTransationAsync(type).ConfigureAwait(false);

            try
            {
                // Runs after a ConfigureAwait(false) await, so the action may run on a thread-pool
                // thread instead of the caller's thread.
                action(transaction);

                if (options.HasFlag(TransactionOptions.Commit))
                {
                    transaction.Commit();
                }
            }
            finally
            {
                if (transaction != null) transaction.Dispose();
            }
        }

        public static async Task<TResult> ExecuteTransactionAsync<TResult>(this ITransactionManager transactionManager, TransationType type, TransactionOptions options, Func<ITransaction, TResult> action)
        {
            var transaction = await transactionManager.StartTransationAsync(type).ConfigureAwait(false);

            try
            {
                // If action throws, the commit is skipped, no result is returned, and the
                // transaction is still disposed.
                var result = action(transaction);

                if (options.HasFlag(TransactionOptions.Commit))
                {
                    transaction.Commit();
                }

                return result;
            }
            finally
            {
                if (transaction != null) transaction.Dispose();
            }
        }
    }
}
