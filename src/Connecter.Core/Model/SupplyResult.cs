/*
 * Pairs a supplied value with a weight and specializes it for items as a supply element. An item
 * result can carry a web product file or an external reference type, each set by its own factory
 * method. It also gathers the items that reference it. As a supply element it reports the
 * SupplyResult type and yields only itself as its items.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.BusinessObjects;
using Connecter.Model.BusinessObjects.WebProducts;

namespace Connecter.Model
{
    public class SupplyResult<T>
    {
        public T Result { get; private set; }
        public float Weight { get; private set; }
		
        public SupplyResult(T result, float weight = 0)
        {
            this.Result = result;
            this.Weight = weight;
        }
    }

    public class ItemSupplyResult
        : SupplyResult<IBaseItem>
        , Model.IItemsSupplyElement
    {
        public static ItemSupplyResult ForWebProductFile(IBaseItem item, IWebProductFile productFile)
        {
            return new ItemSupplyResult(item, productFile);
        }

        public static ItemSupplyResult ForExternalReferenceFile(IBaseItem externalReferenceItem, ExternalReferenceType externalReferenceType)
        {
            return new ItemSupplyResult(externalReferenceItem)
            {
                ExternalReferenceType = externalReferenceType
            };
        }

        // --

        public IWebProductFile WebProductFile { get; private set; }
        public IEnumerable<IBaseItem> ReferencingItems { get; private set; }
        public ExternalReferenceType ExternalReferenceType { get; private set; }

        // --

        Model.ItemsSupplyElementType IItemsSupplyElement.Type => Model.ItemsSupplyElementType.SupplyResult;

        IEnumerable<ItemSupplyResult> IItemsSupplyElement.Items
        {
            get
            {
                // A single result exposes itself as a one-element item sequence.
                yield return this;
            }
        }

        // --

        public ItemSupplyResult(IBaseItem item)
          : this(item, null, 0) { }
        public ItemSupplyResult(IBaseItem item, float weight)
          : this(item, null, weight) { }

        public ItemSupplyResult(IBaseItem item, IWebProductFile productFile)
          : this(item, productFile, 0) { }
        public ItemSupplyResult(IBaseItem item, IWebProductFile productFile, float weight)
          : base(item, weight)
        {
            this.WebProductFile = productFile;
            // Starts as an empty sequence rather than null, so AddReferencingItem and readers can
            // enumerate it at once.
            this.ReferencingItems = Enumerable.Empty<IBaseItem>();
        }

        // --

        public void AddReferencingItem(IBaseItem referencingItem)
        {
            // Union drops duplicates under the items' default equality, so adding the same item
            // twice keeps one copy. ToArray builds a new array on each call instead of stacking
            // lazy unions.
            this.ReferencingItems = this.ReferencingItems.Union(new[] { referencingItem }).ToArray();
        }

        public override string ToString()
        {
            // Delegates to the wrapped item's own text.
            return this.Result.ToString();
        }
    }
}
