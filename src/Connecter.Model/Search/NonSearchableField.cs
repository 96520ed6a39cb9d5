namespace Connecter.Model.Search
{
   /// <summary>
   /// A plain name and value pair. SearchableField adds a boost, and the indexer treats the two
   /// classes differently.
   /// </summary>
   public class NonSearchableField
   {
      /// <summary>
      /// field name.
      /// </summary>
      public string Name { get; private set; }

      /// <summary>
      /// field value
      /// </summary>
      public string Value { get; private set; }

      public NonSearchableField(string name, string value)
      {
         Name = name;
         Value = value;
      }
   }

   public class SearchableField : NonSearchableField
   {
      /// <summary>
      /// specifies an importance of the field
      /// </summary>
      public float Boost { get; private set; }

      public SearchableField(string name, string value, float boost)
         : base(name, value)
      {
         Boost = boost;
      }
   }
}
