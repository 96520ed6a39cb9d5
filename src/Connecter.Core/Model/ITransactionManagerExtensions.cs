using System;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    /// <summary>
    /// These extensions only pick a transaction type and default options, and all of them route
    /// into the four ExecuteTransactionAsync overloads at the end of this class. Behavior such as
    /// commit and dispose is decided there, so changing those overloads changes every wrapper.
    /// </summary>
    public static class ITransactionManagerExtensions
    {
        /// <summary>
        /// Executes the given action in a asynchronous exclusive transaction context.
        /// <para>
        /// The return values indicates whether the transaction was successfully (it is committed only when TransactionOptions.Commit is given) or if an error occured.
        /// In the latter case the exception is stored inside of the task object, if any.
        /// </para>
        /// </summary>
        /// <param name="options">Additional information and instructions on how to handle the transaction.</param>
        /// <param name="action">The action that will be executed. The instance of the created <see cref="ITransaction"/>-transaction object that this method operates on is passed as the only argument.</param>
        /// <exception cref="InvalidOperationException">Thrown if the state of this transaction manager is disposed, if there is already an exclusive in non-nested mode or if there has been a pending concurrent transaction before the call of this method.</exception>
        public static Task ExecuteExclusiveTransactionAsync(this ITransactionManager transactionManager, TransactionOptions options, Action<ITransaction> action)
        {
            // The void action runs synchronously inside the transaction, but the exclusive
            // transaction is still started asynchronously, so the returned task completes only
            // after the start, the action and any commit.
            return transactionManager.ExecuteTransactionAsync(TransationType.Exclusive, options, action);
        }

        /// <summary>
        /// Executes the given action in a asynchronous exclusive transaction context.
        /// <para>
        /// The return values indicates whether the transaction was successfully (it is committed only when TransactionOptions.Commit is given) or if an error occured.
        /// In the latter case the exception is stored inside of the task object, if any.
        /// </para>
        /// </summary>
        /// <param name="options">Additional information and instructions on how to handle the transaction.</param>
        /// <param name="asyncAction">The action that will be executed. The instance of the created <see cref="ITransaction"/>-transaction object that this method operates on is passed as the only argument.</param>
        /// <exception cref="InvalidOperationException">Thrown if the state of this transaction manager is disposed, if there is already an exclusive in non-nested mode or if there has been a pending concurrent transaction before the call of this method.</exception>
        public static Task ExecuteExclusiveTransactionAsync(this ITransactionManager transactionManager, TransactionOptions options, Func<ITransaction, Task> asyncAction)
        {
            // The transaction stays open until the returned task of asyncAction completes, because
            // the core overload awaits it before committing and disposing.
            return transactionManager.ExecuteTransactionAsync(TransationType.Exclusive, options, asyncAction);
        }

        /// <summary>
        /// Executes the given action in a synchronous exclusive transaction context.
        /// <para>
        /// The return value indicates whether the transac tion was successfully (it is committed only when TransactionOptions.Commit is given) or if an error occured.
        /// In the latter case the exception is stored inside of the task object, if any.
        /// </para>
        /// </summary>
        /// <typeparam name="TResult">The type of value returned by the <paramref name="action"/>.</typeparam>
        /// <param name="options">Additional information and instructions on how to handle the transaction.</param>
        /// <param name="action">The action that will be executed. The instance of the created <see cref="ITransaction"/>-transaction object that this method operates on is passed as the only argument.</param>
        /// <returns>The return value is the result of the execution of the passed delegate.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the state of this transaction manager is disposed, if there is already an exclusive in non-nested mode or if there has been a pending concurrent transaction before the call of this method.</exception>
        public static Task<TResult> ExecuteExclusiveTransactionAsync<TResult>(this ITransactionManager transactionManager, TransactionOptions options, Func<ITransaction, TResult> action)
        {
            // The result of the delegate is returned even when the Commit flag is not set. In that
            // case the changes are left uncommitted when the transaction is disposed.
            return transactionManager.ExecuteTransactionAsync(TransationType.Exclusive, options, action);
        }

        /// <summary>
        /// Executes the given asynchronous action in an exclusive transaction context.
        /// <para>
        /// The return value indicates whether the transaction was successfully (it is committed only when TransactionOptions.Commit is given) or if an error occured.
        /// In the latter case the exception is stored inside of the task object, if any.
        /// </para>
        /// </summary>
        /// <typeparam name="TResult">The type of value returned by the <paramref name="asyncAction"/>.</typeparam>
        /// <param name="options">Additional information and instructions on how to handle the transaction.</param>
        /// <param name="asyncAction">The action that will be executed. The instance of the created <see cref="ITransaction"/>-transaction object that this method operates on is passed as the only argument.</param>
        /// <returns>The return value is the result of the execution of the passed delegate.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the state of this transaction manager is disposed, if there is already an exclusive in non-nested mode or if there has been a pending concurrent transaction before the call of this method.</exception>
        public static Task<TResult> ExecuteExclusiveTransactionAsync<TResult>(this ITransactionManager transactionManager, TransactionOptions options, Func<ITransaction, Task<TResult>> asyncAction)
        {
            // Commit happens only after the awaited asyncAction has finished, so the result is
            // handed back only once any requested commit has run.
            return transactionManager.ExecuteTransactionAsync(TransationType.Exclusive, options, asyncAction);
        }

        /// <summary>
        /// Executes the given action in a concurrent transaction context.
        /// A concurrent transaction can be performed at the same time than other transactions.
        /// <para>
        /// The transaction changes are stored in memory and represent a draft version of the existing data and process models until the written so into the storage.
        /// On commit these changes will be permanent and written into the storage at once.
        /// On exit, any uncommitted changes are automatically rolleded back by discarding the concurrently created copy of the data.
        /// </para>
        /// <para>
        /// The return value indicates whether the transaction was successfully (it is committed only when TransactionOptions.Commit is given) or if an error occured.
        /// In the latter case the exception is stored inside of the task object, if any.
        /// </para>
        /// </summary>
        /// <param name="options">Additional information and instructions on how to handle the transaction.</param>
        /// <param name="action">The action that will be executed. The instance of the created <see cref="ITransaction"/>-transaction object that this method operates on is passed as the only argument.</param>
        /// <exception cref="InvalidOperationException">Thrown if the state of this transaction manager is disposed, if there is already an exclusive in non-nested mode or if there has been a pending concurrent transaction before the call of this method.</exception>
        public static Task ExecuteConcurrentTransactionAsync(this ITransactionManager transactionManager, TransactionOptions options, Action<ITransaction> action)
        {
            // Apart from the transaction type, this behaves exactly like the exclusive variant, so
            // any difference between the two modes comes from StartTransationAsync.
            return transactionManager.ExecuteTransactionAsync(TransationType.Concurrent, options, action);
        }

        /// <summary>
        /// Executes the given action in a concurrent transaction context.
        /// A concurrent transaction can be performed at the same time than other transactions.
        /// <para>
        /// The transaction changes are stored in memory and represent a draft version of the existing data and process models until the written so into the storage.
        /// On commit these changes will be permanent and written into the storage at once.
        /// On exit, any uncommitted changes are automatically rolleded back by discarding the concurrently created copy of the data.
        /// </para>
        /// <para>
        /// The return value indicates whether the transaction was successfully (it is committed only when TransactionOptions.Commit is given) or if an error occured.
        /// In the latter case the exception is stored inside of the task object, if any.
        /// </para>
        /// </summary>
        /// <param name="options">Additional information and instructions on how to handle the transaction.</param>
        /// <param name="asyncAction">The action that will be executed. The instance of the created <see cref="ITransaction"/>-transaction object that this method operates on is passed as the only argument.</param>
        /// <exception cref="InvalidOperationException">Thrown if the state of this transaction manager is disposed, if there is already an exclusive in non-nested mode or if there has been a pending concurrent transaction before the call of this method.</exception>
        public static Task ExecuteConcurrentTransactionAsync(this ITransactionManager transactionManager, TransactionOptions options, Func<ITransaction, Task> asyncAction)
        {
            // This uses the Func<ITransaction, Task> overload, so the asynchronous work is awaited
            // before the concurrent transaction is committed or disposed.
            return transactionManager.ExecuteTransactionAsync(TransationType.Concurrent, options, asyncAction);
        }

        /// <summary>
        /// Executes the given action in a concurrent transaction context.
        /// A concurrent transaction can be performed at the same time than other transactions.
        /// <para>
        /// The transaction changes are stored in memory and represent a draft version of the existing data and process models until the written so into the storage.
        /// On commit these changes will be permanent and written into the storage at once.
        /// On exit, any uncommitted changes are automatically rolleded back by discarding the concurrently created copy of the data.
        /// </para>
        /// <para>
        /// The return values indicates whether the transaction was successfully (it is committed only when TransactionOptions.Commit is given) or if an error occured.
        /// In the latter case the exception is stored inside of the task object, if any.
        /// </para>
        /// </summary>
        /// <typeparam name="TResult">The type of value returned by the <paramref name="action"/>.</typeparam>
        /// <param name="options">Additional information and instructions on how to handle the transaction.</param>
        /// <param name="action">The action that will be executed. The instance of the created <see cref="ITransaction"/>-transaction object that this method operates on is passed as the only argument.</param>
        /// <returns>The return value is the result of the execution of the passed delegate.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the state of this transaction manager is disposed, if there is already an exclusive in non-nested mode or if there has been a pending concurrent transaction before the call of this method.</exception>
        public static Task<TResult> ExecuteConcurrentTransactionAsync<TResult>(this ITransactionManager transactionManager, TransactionOptions options, Func<ITransaction, Task<TResult>> action)
        {
            // There is no concurrent overload for a synchronous Func<ITransaction, TResult>. A
            // caller with such a delegate must use the general ExecuteTransactionAsync with
            // TransationType.Concurrent.
            return transactionManager.ExecuteTransactionAsync(TransationType.Concurrent, options, action);
        }

        /// <summary>
        /// Executes the given action in a transaction context.
        /// <para>
        /// The return values indicates whether the transaction was successfully (it is committed only when TransactionOptions.Commit is given) or if an error occured.
        /// In the latter case the exception is stored inside of the task object, if any.
        /// </para>
        /// </summary>
        /// <param name="type">The type of transaction to start.</param>
        /// <param name="action">The action that will be executed. The instance of the created <see cref="ITransaction"/>-transaction object that this method operates on is passed as the only argument.</param>
        /// <exception cref="InvalidOperationException">Thrown if the state of this transaction manager is disposed, if there is already an exclusive in non-nested mode or if there has been a pending concurrent transaction before the call of this method.</exception>
        public static Task ExecuteTransactionAsync(this ITransactionManager transactionManager, TransationType type, Action<ITransaction> action)
        {
            // Passing TransactionOptions.None means Commit is never called here. Any changes stay
            // uncommitted when the transaction is disposed unless the action commits them itself.
            return transactionManager.ExecuteTransactionAsync(type, TransactionOptions.None, action);
        }

        /// <summary>
        /// Executes the given action in a synchronous transaction context.
        /// <para>
        /// The return values indicates whether the transaction was successfully (it is committed only when TransactionOptions.Commit is given) or if an error occured.
        /// In the latter case the exception is stored inside of the task object, if any.
        /// </para>
        /// </summary>
        /// <param name="type">The type of transaction to start.</param>
        /// <param name="options">Additional information and instructions on how to handle the transaction.</param>
        /// <param name="action">The action that will be executed. The instance of the created <see cref="ITransaction"/>-transaction object that this method operates on is passed as the only argument.</param>
        /// <exception cref="InvalidOperationException">Thrown if the state of this transaction manager is disposed, if there is already an exclusive in non-nested mode or if there has been a pending concurrent transaction before the call of this method.</exception>
        public static async Task ExecuteTransactionAsync(this ITransactionManager transactionManager, TransationType type, TransactionOptions options, Action<ITransaction> action)
        {
            // ConfigureAwait(false) lets the action and the commit run on a thread-pool thread
            // instead of the caller's context, so the action must not depend on a UI
            // synchronization context.
            var transaction = await transactionManager.StartTransationAsync(type).ConfigureAwait(false);

            // The using block disposes the transaction on every path. If the action throws, Commit
            // is skipped, and the exception ends up in the returned task after disposal.
            using (transaction)
            {
                action(transaction);
                // The commit is opt-in. Without the Commit flag the work is only done inside the
                // transaction and is never committed by this method.
                if (options.HasFlag(TransactionOptions.Commit))
                {
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// This is the synchronous-result counterpart of the overload above, with the same commit
        /// and dispose order.
        /// </summary>
        public static async Task<TResult> ExecuteTransactionAsync<TResult>(this ITransactionManager transactionManager, TransationType type, TransactionOptions options, Func<ITransaction, TResult> action)
        {
            var transaction = await transactionManager.StartTransationAsync(type).ConfigureAwait(false);

            using (transaction)
            {
                // The result is captured before the commit. If Commit then throws, that exception
                // replaces the result in the returned task.
                var result = action(transaction);

                if (options.HasFlag(TransactionOptions.Commit))
                {
                    transaction.Commit();
                }

                return result;
            }
        }

        /// <summary>
        /// Executes the given action in a transaction context.
        /// <para>
        /// The return values indicates whether the transaction was successfully (it is committed only when TransactionOptions.Commit is given) or if an error occured.
        /// In the latter case the exception is stored inside of the task object, if any.
        /// </para>
        /// </summary>
        /// <param name="type">The type of transaction to start.</param>
        /// <param name="asyncAction">The action that will be executed. The instance of the created <see cref="ITransaction"/>-transaction object that this method operates on is passed as the only argument.</param>
        /// <exception cref="InvalidOperationException">Thrown if the state of this transaction manager is disposed, if there is already an exclusive in non-nested mode or if there has been a pending concurrent transaction before the call of this method.</exception>
        public static Task ExecuteTransactionAsync(this ITransactionManager transactionManager, TransationType type, Func<ITransaction, Task> asyncAction)
        {
            return transactionManager.ExecuteTransactionAsync(type, TransactionOptions.None, asyncAction);
        }

        /// <summary>
        /// Executes the given action in a synchronous transaction context.
        /// <para>
        /// The return values indicates whether the transaction was successfully (it is committed only when TransactionOptions.Commit is given) or if an error occured.
        /// In the latter case the exception is stored inside of the task object, if any.
        /// </para>
        /// </summary>
        /// <param name="type">The type of transaction to start.</param>
        /// <param name="options">Additional information and instructions on how to handle the transaction.</param>
        /// <param name="asyncAction">The action that will be executed. The instance of the created <see cref="ITransaction"/>-transaction object that this method operates on is passed as the only argument.</param>
        /// <exception cref="InvalidOperationException">Thrown if the state of this transaction manager is disposed, if there is already an exclusive in non-nested mode or if there has been a pending concurrent transaction before the call of this method.</exception>
        public static async Task ExecuteTransactionAsync(this ITransactionManager transactionManager, TransationType type, TransactionOptions options, Func<ITransaction, Task> asyncAction)
        {
            // The start of the transaction is awaited first, so an InvalidOperationException from
            // StartTransationAsync faults the returned task before asyncAction is ever invoked.
            var transaction = await transactionManager.StartTransationAsync(type).ConfigureAwait(false);

            using (transaction)
            {
                // Awaiting here keeps the using scope open for the whole asynchronous action.
                // Returning the task without awaiting it would dispose the transaction while the
                // action is still running.
                await asyncAction(transaction).ConfigureAwait(false);

                if (options.HasFlag(TransactionOptions.Commit))
                {
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// This is the asynchronous-result overload that the exclusive and concurrent TResult
        /// wrappers delegate to.
        /// </summary>
        public static async Task<TResult> ExecuteTransactionAsync<TResult>(this ITransactionManager transactionManager, TransationType type, TransactionOptions options, Func<ITransaction, Task<TResult>> asyncAction)
        {
            var transaction = await transactionManager.StartTransationAsync(type).ConfigureAwait(false);

            using (transaction)
            {
                // If asyncAction faults, the exception is rethrown here, so Commit is skipped and
                // the transaction is still disposed.
                var result = await asyncAction(transaction).ConfigureAwait(false);

                if (options.HasFlag(TransactionOptions.Commit))
                {
                    transaction.Commit();
                }

                return result;
            }
        }

        /// <summary>
        /// This is a shorthand that wraps a single property value into a PropertyChange and
        /// registers it against the same target object.
        /// </summary>
        public static void RegisterPropertyChange<T>(this ITransaction transaction, ITransactionalObject target, string propertyName, T value)
        {
            var propertyChange = PropertyChange.Create(target, propertyName, value);
            transaction.RegisterChange(target, propertyChange);
        }
    }
}
