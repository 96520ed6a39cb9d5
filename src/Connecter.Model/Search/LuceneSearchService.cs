/*
 * Builds a Lucene.Net index of IndexedItem records in memory or on disk and answers substring
 * searches against it, returning each hit's item key, score and requested stored fields. Indexing
 * uses a SubStrAnalyzer that splits words into n-grams, while queries use one that does not, so a
 * query word matches any indexed word containing it. The expected order is StartIndex, AddToIndex
 * for each item, FinalizeIndex, then any number of Search calls. The writer and its analyzer exist
 * only between StartIndex and FinalizeIndex.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using System;
using System.Collections.Generic;
using System.IO;

namespace Connecter.Model.Search
{
   /// <summary>
   /// SubStr Search using Luecene.Net
   /// </summary>
   public class LuceneSearchService : IDisposable
   {
      private const string ItemKey = "DC_ItemKey";

      private readonly bool mIsRamDir;
      private readonly Lucene.Net.Store.Directory mIndexDirectory;
      private Analyzer mAnalyzer;
      private IndexWriter mIndexWriter;

      /// <summary>
      /// Create LuceneSearchService.
      /// </summary>
      /// <param name="indexDirectoryPath">when no directory path is specified, the service data will be written in the ram.</param>
      public LuceneSearchService(IO.DirectoryPath indexDirectoryPath)
      {
         // When IsNullOrEmpty holds, the index lives in a RAMDirectory in memory; otherwise it is
         // opened on disk at the given path.
         if (indexDirectoryPath.IsNullOrEmpty())
         {
            mIndexDirectory = new RAMDirectory();
            mIsRamDir = true;
         }
         else
         {
            mIndexDirectory = FSDirectory.Open(new DirectoryInfo(indexDirectoryPath.FullPath));
            mIsRamDir = false;
         }
      }

      public void StartIndex()
      {
         mAnalyzer = new SubStrAnalyzer(true);
         // OpenMode.CREATE starts a fresh index each time, replacing whatever the directory held
         // before.
         mIndexWriter = new IndexWriter(mIndexDirectory, new IndexWriterConfig(LuceneVersion.LUCENE_48, mAnalyzer) { OpenMode = OpenMode.CREATE });
      }

      public void AddToIndex(IndexedItem item)
      {
         Document document = new Document();

         //Add ItemKey - used for considering duplicate indexed
         document.Add(new Field(ItemKey, item.ItemKey, Field.Store.YES, Field.Index.NO));

         //Add searchable field
         foreach (var sf in item.SearchableFields)
         {
            // ANALYZED runs the value through the indexing SubStrAnalyzer, so every n-gram of each
            // word becomes a searchable term.
            var field = new Field(sf.Name, sf.Value, Field.Store.YES, Field.Index.ANALYZED);
            field.Boost = sf.Boost;
            document.Add(field);
         }

         // Add unused searchable fields.
         foreach (var nsf in item.NonSearchableFields)
         {
            // Index.NO stores the value without making it searchable; Search reads such values
            // back by name.
            var field = new Field(nsf.Name, nsf.Value, Field.Store.YES, Field.Index.NO);
            document.Add(field);
         }

         mIndexWriter.AddDocument(document);
      }

      public void AddToIndex(IEnumerable<IndexedItem> items)
      {
         foreach (var item in items)
         {
            AddToIndex(item);
         }
      }

      public void FinalizeIndex()
      {
         if (!mIsRamDir)
         {
            // On disk the segments are merged into one and committed; a RAMDirectory skips both
            // steps.
            mIndexWriter.ForceMerge(1);
            mIndexWriter.Commit();
         }
         
         mAnalyzer.Dispose();
         mIndexWriter.Dispose();
      }

      /// <summary>
      /// Search SubStrResults.
      /// </summary>
      public IEnumerable<SearchResultItem> Search(string searchTerm, string[] searchFields, string[] nonSearchableFields = null)
      {
         using (DirectoryReader reader = DirectoryReader.Open(mIndexDirectory))
         {
            IndexSearcher searcher = new IndexSearcher(reader);
            using (SubStrAnalyzer analyzer = new SubStrAnalyzer(false))
            {
               // The query analyzer has no n-gram step, so "prod" stays whole and matches the
               // indexed gram "prod" of "product".
               var query = GetQuery(analyzer, searchTerm, searchFields);
               
               // Asks for as many hits as the index holds documents, so every matching document is
               // returned and sorted by relevance, with scores.
               TopDocs hits = searcher.Search(query, null, Math.Max(1, reader.MaxDoc), Sort.RELEVANCE, true, true);
               ScoreDoc[] scoreDocs = hits.ScoreDocs;

               List<SearchResultItem> results = new List<SearchResultItem>();
               foreach (ScoreDoc scoreDoc in scoreDocs)
               {
                  Document doc = searcher.Doc(scoreDoc.Doc);
                  SearchResultItem result = new SearchResultItem(doc.Get(ItemKey), scoreDoc.Score);

                  if (nonSearchableFields != null)
                  {
                     foreach (string nonsf in nonSearchableFields)
                     {
                        // Document.Get returns null for a name the document lacks, and AddField
                        // throws if the same name appears twice in nonSearchableFields.
                        string val = doc.Get(nonsf);
                        result.AddField(nonsf, val);
                     }
                  }
                  results.Add(result);
               }

               return results;
            }
         }
      }

      private Query GetQuery(Analyzer analyzer, string searchTerm, string[] searchFields)
      {
         // The term is searched in every listed field, and AllowLeadingWildcard lets a query such
         // as "*ler" parse.
         var parser = new MultiFieldQueryParser(LuceneVersion.LUCENE_48, searchFields, analyzer) { AllowLeadingWildcard = true };
         return ParseQuery(searchTerm, parser);
      }

      private Query ParseQuery(string searchQuery, QueryParser parser)
      {
         try
         {
            return parser.Parse(searchQuery.Trim());
         }
         catch (ParseException)
         {
            // Input that is not valid query syntax, such as "a(b", is parsed again with its
            // special characters escaped, so it is searched as literal text.
            return parser.Parse(QueryParser.Escape(searchQuery.Trim()));
         }
      }

      /// <summary>
      /// Release memory used by lucene.
      /// </summary>
      public void Dispose()
      {
         mIndexDirectory.Dispose();
         GC.SuppressFinalize(this);
      }
   }
}
