/*
 * Tokenizes text on whitespace, lowercases it and passes it through StandardFilter, and for
 * indexing also splits each word into every substring of 1 to 200 characters. For example, "Shoe"
 * is indexed as the ten grams s, h, o, e, sh, ho, oe, sho, hoe and shoe. A query keeps "shoe"
 * whole, which turns any query word into a substring match.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.NGram;
using Lucene.Net.Util;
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

      protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
      {
         var tokenizer = new WhitespaceTokenizer(LuceneVersion.LUCENE_48, reader);
         TokenStream ts = new Lucene.Net.Analysis.Standard.StandardFilter(LuceneVersion.LUCENE_48, new LowerCaseFilter(LuceneVersion.LUCENE_48, tokenizer));
         if (mIsForIndexing)
         {
            ts = new NGramTokenFilter(LuceneVersion.LUCENE_48, ts, MinNGram, MaxNGram);
         }
         return new TokenStreamComponents(tokenizer, ts);
      }

      public TokenStream ReusableTokenStream(string fieldName, TextReader reader)
      {
         return GetTokenStream(fieldName, reader);
      }
   }
}
