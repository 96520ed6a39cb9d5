/*
 * Declares a web product with previews, flags, files and categories. Changes to ProductFiles raise
 * ProductFilesChanged. IsFromCategory answers whether the product belongs to a category and can
 * optionally count that category's subcategories.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Connecter.Model.BusinessObjects.WebProducts
{
    public interface IWebProduct : IContainsPreviews, INotifyPropertyChanging, INotifyPropertyChanged, System.IEquatable<IWebProduct>
    {
        long ID { get; }
        string Name { get; }
        string Link { get; }

        bool IsNew { get; }
        bool IsSample { get; }
        bool IsStarred { get; }

        IEnumerable<IWebProductFile> ProductFiles { get; }

        IEnumerable<IWebCategory> Categories { get; }

        event NotifyCollectionChangedEventHandler ProductFilesChanged;

        bool IsFromCategory(long categoryID, bool includeSubcategories);
    }
}
