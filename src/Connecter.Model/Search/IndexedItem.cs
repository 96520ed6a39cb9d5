/*
 * Holds one record to be indexed: a key returned with each search hit, a list of analyzed fields
 * each with a boost, and a list of fields stored without being searched. Fields keep insertion
 * order, and the same name may be added more than once. Callers see the lists only through
 * read-only views.
 */
using System.Collections.Generic;

namespace Connecter.Model.Search
{
   public class IndexedItem
   {
      private readonly List<SearchableField> mSearchableFields;
      private readonly List<NonSearchableField> mNonSearchableFields;

      public string ItemKey { get; private set; }

      public IReadOnlyList<SearchableField> SearchableFields
      {
         get { return mSearchableFields; }
      }

      public IReadOnlyList<NonSearchableField> NonSearchableFields
      {
         get { return mNonSearchableFields; }
      }



      /// <summary>
      /// Add searchable field
      /// </summary>
      /// <param name="fieldName">field name</param> 
      /// <param name="fieldValue">field value</param>
      /// <param name="fieldBoost">specifies an importance of the field</param>
      public void AddSearchableField(string fieldName, string fieldValue, float fieldBoost = 1.0f)
      {
         mSearchableFields.Add(new SearchableField(fieldName, fieldValue, fieldBoost));
      }

      /// <summary>
      /// Add unused searchable field
      /// </summary>
      public void AddNonSearchableField(string name, string value)
      {
         mNonSearchableFields.Add(new NonSearchableField(name, value));
      }

      public IndexedItem(string itemKey)
      {
         ItemKey = itemKey;
         mSearchableFields = new List<SearchableField>();
         mNonSearchableFields = new List<NonSearchableField>();
      }
   }
}
