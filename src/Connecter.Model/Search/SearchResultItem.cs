/*
 * Carries one search hit: the item key, its relevance score as Weight, and stored field values
 * keyed by name. The typed getters go through GetFieldValue, which throws SearchReultException for
 * an unknown name. int.Parse and bool.Parse then throw for a value that is null or not in their
 * format, and bool.Parse accepts "true" or "false" in any letter case.
 */
using System.Collections.Generic;

namespace Connecter.Model.Search
{
   public class SearchResultItem
   {
      private readonly Dictionary<string, NonSearchableField> mFields;

      public string ItemKey { get; private set; }

      public float Weight { get; private set; }

      public IReadOnlyDictionary<string, NonSearchableField> Fields
      {
         get { return mFields; }
      }

      public SearchResultItem(string itemKey, float weight)
      {
         ItemKey = itemKey;
         Weight = weight;
         mFields = new Dictionary<string, NonSearchableField>();
      }

      public void AddField(string name, string value)
      {
         mFields.Add(name, new NonSearchableField(name, value));
      }

      public int GetFieldValueInt(string fieldName)
      {
         return int.Parse(GetFieldValue(fieldName));
      }

      public bool GetFieldValueBool(string fieldName)
      {
         return bool.Parse(GetFieldValue(fieldName));
      }

      public string GetFieldValue(string fieldName)
      {
         NonSearchableField ns = null;
         if (Fields.TryGetValue(fieldName, out ns))
         {
            return ns.Value;
         }
         else
         {
            throw new SearchReultException("Field not found! " + fieldName);
         }
      }
   }
}
