using System.Linq;
using Connecter.IO;
using Connecter.Model.Search;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// Search by name through the Model's Lucene index (in memory: no index directory).
    /// </summary>
    public class SearchTests
    {
        private static LuceneSearchService IndexNames(params string[] names)
        {
            var service = new LuceneSearchService(null);
            service.StartIndex();
            for (int i = 0; i < names.Length; i++)
            {
                var item = new IndexedItem("key" + i);
                item.AddSearchableField(IndexFactory.PhysicalDirectoryName, names[i], 1.0f);
                service.AddToIndex(item);
            }
            service.FinalizeIndex();
            return service;
        }

        private static string[] Find(LuceneSearchService service, string term)
        {
            return service.Search(term, IndexFactory.PhysicalDirectoriesFields).Select(r => r.ItemKey).OrderBy(k => k).ToArray();
        }

        [Fact]
        public void NamePart_FindsEveryNameContainingIt_IgnoringCase()
        {
            using (var service = IndexNames("Chair", "Armchair", "Table", "chairs_old"))
            {
                Assert.Equal(new[] { "key0", "key1", "key3" }, Find(service, "CHAIR"));
                Assert.Equal(new[] { "key2" }, Find(service, "abl"));
                Assert.Empty(Find(service, "sofa"));
            }
        }

        [Fact]
        public void TermThatIsNoQuerySyntax_IsSearchedAsText()
        {
            using (var service = IndexNames("lamp(1)", "lamp"))
            {
                Assert.Equal(new[] { "key0" }, Find(service, "lamp(1"));
            }
        }
    }
}
