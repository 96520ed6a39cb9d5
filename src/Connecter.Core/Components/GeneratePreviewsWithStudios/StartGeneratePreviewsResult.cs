/*
 * Reports the counts from starting preview generation (matched items, non-matched items and all
 * processed items), stored exactly as given, with no check that they add up.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios {
    using System.Linq.Expressions;

    public class StartGeneratePreviewsResult {

        public int MachedItemsCount { get; private set; }

        public int NonMatchedItemsCount { get; private set; }

        public int AllProcessedItemsCount { get; private set; }

        public StartGeneratePreviewsResult(int machedItemsCount, int nonMatchedItemsCount, int allProcessedItemsCount) {
            this.MachedItemsCount = machedItemsCount;
            this.NonMatchedItemsCount = nonMatchedItemsCount;
            this.AllProcessedItemsCount = allProcessedItemsCount;
        }

    }

}
