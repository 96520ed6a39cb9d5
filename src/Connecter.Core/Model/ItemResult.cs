/*
 * Wraps a single base item in a result object set only at construction.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public sealed class ItemResult
    {
        public IBaseItem Item { get; private set; }

        // --

        public ItemResult(IBaseItem item)
        {
            this.Item = item;
        }
    }
}
