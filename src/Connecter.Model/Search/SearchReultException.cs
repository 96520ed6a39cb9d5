/*
 * Thrown by SearchResultItem when a requested field is missing.
 */
using System;

namespace Connecter.Model.Search
{
   public class SearchReultException : Exception
   {
      public SearchReultException(string message)
         : base(message)
      {
      }
   }
}
