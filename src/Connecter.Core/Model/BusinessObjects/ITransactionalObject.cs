/*
 * Declares an object that can undo a list of recorded changes.
 */
namespace Connecter.Model.BusinessObjects
{
    public interface ITransactionalObject
    {
        void RevertChanges(System.Collections.Generic.IReadOnlyList<object> changes);
    }
}
