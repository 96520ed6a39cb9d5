/*
 * Accepts or rejects a file by whether its name contains any of the given characters, in Include
 * or Exclude mode.
 */
using sybelio.IO;

namespace Connecter.Components.DuplicateAssetsFinder
{
    class DuplicateAssetsFilterByName : IDuplicateAssetsFilter
    {
        private DuplicateAssetsFilterByNameMode mFilterMode;
        private char[] mSymbols;

        public DuplicateAssetsFilterByName(DuplicateAssetsFilterByNameMode filterMode, string symbols)
        {
            this.mFilterMode = filterMode;
            // Null becomes an empty array. IndexOfAny then always returns -1, so Exclude accepts
            // every name and Include rejects every name.
            this.mSymbols = symbols != null ? symbols.ToCharArray() : new char[0];
        }

        public bool IsSatisfiedBy(IFileInfo fileInfo)
        {
            // Any other mode leaves this true, so the file passes.
            bool result = true;

            switch (this.mFilterMode)
            {
                case DuplicateAssetsFilterByNameMode.Exclude:
                    result = (fileInfo.Name.IndexOfAny(this.mSymbols) == -1);
                    break;

                case DuplicateAssetsFilterByNameMode.Include:
                    result = (fileInfo.Name.IndexOfAny(this.mSymbols) != -1);
                    break;
            }

            return result;
        }
    }
}
