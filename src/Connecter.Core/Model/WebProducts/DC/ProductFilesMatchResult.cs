/*
 * Holds two counts from a product file match; the constructor sets both once and they are
 * read-only afterward.
 */
namespace Connecter.Model.WebProducts.DC
{
    public class ProductFilesMatchResult
    {

        public int MatchedProductFilesCount { get; private set; }
        public int UserAddedFilesCount { get; private set; }
        public ProductFilesMatchResult(int matchedProductFilesCount, int userAddedFilesCount)
        {
            MatchedProductFilesCount = matchedProductFilesCount;
            UserAddedFilesCount = userAddedFilesCount;
        }
    }
}
