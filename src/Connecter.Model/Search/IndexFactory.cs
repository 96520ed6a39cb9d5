/*
 * Turns products, file system directories and repositories into IndexedItem records for the search
 * index. Each record is keyed by a value that identifies its source object in search results. The
 * static arrays group these field names for the search call's field lists.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Model.BusinessObjects.WebProducts;
using System.IO;

namespace Connecter.Model.Search
{
   public static class IndexFactory
   {
      public static readonly string ProductName = "ProductName";
      public static readonly string IsSampleProduct = "IsSampleProduct";
      public static readonly string PhysicalDirectoryName = "PhysicalDirectoryName";

      public static readonly string[] ProductSearchFields = new string[] { ProductName };
      public static readonly string[] ProductNonSearchableFields = new string[] { IsSampleProduct };
      public static readonly string[] PhysicalDirectoriesFields = new string[] { PhysicalDirectoryName };



      public static IndexedItem CreateIndex(Product product)
      {
         var item = new IndexedItem(product.ID.ToString());
         item.AddSearchableField(ProductName, product.Name, 1.0f);
         return item;
      }

      public static IndexedItem CreateIndex(DirectoryInfo directoryInfo)
      {
         // Directories and repositories both store their name under PhysicalDirectoryName and are
         // keyed by full path, so one search over PhysicalDirectoriesFields covers both kinds.
         var item = new IndexedItem(directoryInfo.FullName);
         item.AddSearchableField(PhysicalDirectoryName, directoryInfo.Name, 1.0f);
         return item;
      }

      public static IndexedItem CreateIndex(IRepository repository)
      {
         var item = new IndexedItem(repository.DirectoryPath.FullPath);
         item.AddSearchableField(PhysicalDirectoryName, repository.Name.Value, 1.0f);
         return item;
      }
   }
}
