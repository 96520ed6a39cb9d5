using Lucene.Net.Analysis;
using Lucene.Net.Analysis.NGram;
using System.IO;

namespace Connecter.Model.Search
{
   /// <summary>
   /// Substring analyzer using lucene.net
   /// </summary>
   public class SubStrAnalyzer : Analyzer
   {
      private const int MinNGram = 1;
      private const int MaxNGram = 200;
      private readonly bool mIsForIndexing;

      public SubStrAnalyzer(bool isForIndexing)
      {
         mIsForIndexing = isForIndexing;
      }

      /// <summary>
      /// Splits on whitespace and lowercases. For indexing, each token is expanded into every
      /// n-gram of 1 to 200 characters, so "Chair" yields "c", "ch" and so on up to "chair".
      /// </summary>
      public override TokenStream TokenStream(string fieldName, TextReader reader)
      {
         TokenStream ts = new Lucene.Net.Analysis.Standard.StandardFilter(new LowerCaseFilter(new WhitespaceTokenizer(reader)));
         if (mIsForIndexing)
         {
            ts = new NGramTokenFilter(ts, MinNGram, MaxNGram);
         }
         return ts;
      }

      public override TokenStream ReusableTokenStream(string fieldName, TextReader reader)
      {
         return TokenStream(fieldName, reader);
      }
   }
}
