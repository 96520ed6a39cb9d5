/*
 * Runs an asynchronous action inside a transaction from the manager. It awaits the start of a
 * transaction of the given type, then awaits the action. It commits only when the options include
 * Commit, and it disposes the transaction in a finally block whether the action finished or threw.
 * The exclusive, concurrent and option-less overloads only fix the type or pass
 * TransactionOptions.None. The generic overload returns the action's result after the same steps.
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
        public static Task ExecuteTransactionAsync(this ITransactionManager transactionManager, TransationType type, Func<ITransaction, Task> asyncAction)
        {
            return transactionManager.ExecuteTransactionAsync(type, TransactionOptions.None, asyncAction);
        }

        public static async Task ExecuteTransactionAsync(this ITransactionManager transactionManager, TransationType type, TransactionOptions options, Func<ITransaction, Task> asyncAction)
        {
            // ConfigureAwait(false) lets the code after this await continue on any thread. The
            // action and the commit therefore need not run on the caller's context.
            var transaction = await transactionManager.StartTransationAsync(type).ConfigureAwait(false);

            try
            {
                await asyncAction(transaction).ConfigureAwait(false);

                // If the action throws, control leaves the try before this check. The commit is
                // then skipped and the transaction is only disposed.
                if (options.HasFlag(TransactionOptions.Commit))
                {
                    transaction.Commit();
                }
            }
            finally
            {
                // Guards Dispose against a null transaction coming back from StartTransationAsync.
                if (transaction != null) transaction.Dispose();
            }
        }

        public static Task ExecuteExclusiveTransactionAsync(this ITransactionManager transactionManager, TransactionOptions options, Func<ITransaction, Task> asyncAction)
        {
            return transactionManager.ExecuteTransactionAsync(TransationType.Exclusive, options, asyncAction);
        }

        public static Task<TResult> ExecuteExclusiveTransactionAsync<TResult>(this ITransactionManager transactionManager, TransactionOptions options, Func<ITransaction, Task<TResult>> asyncAction)
        {
            // The generic type argument sends this call to the result-returning overload below, so
            // the action's result reaches the caller.
            return transactionManager.ExecuteTransactionAsync<TResult>(TransationType.Exclusive, options, asyncAction);
        }

        public static Task ExecuteConcurrentTransactionAsync(this ITransactionManager transactionManager, TransactionOptions options, Func<ITransaction, Task> asyncAction)
        {
            return transactionManager.ExecuteTransactionAsync(TransationType.Concurrent, options, asyncAction);
        }

        public static async Task<TResult> ExecuteTransactionAsync<TResult>(this ITransactionManager transactionManager, TransationType type, TransactionOptions options, Func<ITransaction, Task<TResult>> asyncAction)
        {
            var transaction = await transactionManager.StartTransationAsync(type).ConfigureAwait(false);

            try
            {
                var result = await asyncAction.Invoke(transaction).ConfigureAwait(false);

                if (options.HasFlag(TransactionOptions.Commit))
                {
                    transaction.Commit();
                }

                // The result is returned only after the commit step, so a Commit that throws
                // replaces the result with the exception.
                return result;
            }
            finally
            {
                if (transaction != null) transaction.Dispose();
            }
        }
    }
}
