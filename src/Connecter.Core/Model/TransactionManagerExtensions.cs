/*
 * Records a new property value on a transaction. It wraps the target, the property name and the
 * value in a PropertyChange and registers that change against the target.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.Model
{
    public static partial class TransactionManagerExtensions
    {
        public static void RegisterPropertyChange<T>(this ITransaction transaction, ITransactionalObject target, string propertyName, T value)
        {
            transaction.RegisterChange(target, PropertyChange.Create(target, propertyName, value));
        }
    }
}
