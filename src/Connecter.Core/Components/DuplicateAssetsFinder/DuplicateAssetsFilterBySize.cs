/*
 * Accepts or rejects a file by comparing its length in megabytes against a limit, as a minimum or
 * a maximum.
 */
using sybelio.IO;

namespace Connecter.Components.DuplicateAssetsFinder
{
    class DuplicateAssetsFilterBySize : IDuplicateAssetsFilter
    {
        private DuplicateAssetsFilterBySizeMode mFilterMode;
        private float mSize;

        public DuplicateAssetsFilterBySize(DuplicateAssetsFilterBySizeMode filterMode, float size = 0.0f)
        {
            this.mFilterMode = filterMode;
            this.mSize = size;
        }

        public bool IsSatisfiedBy(IFileInfo fileInfo)
        {
            bool result = true;

            switch (this.mFilterMode)
            {
                case DuplicateAssetsFilterBySizeMode.Min:
                    // Bytes are divided by 1024 twice. A file of 3145728 bytes is 3.0, so with a
                    // limit of 3 both Min and Max reject it because the comparisons are strict.
                    result = ((fileInfo.Length / 1024f / 1024f) > this.mSize);
                    break;

                case DuplicateAssetsFilterBySizeMode.Max:
                    result = ((fileInfo.Length / 1024f / 1024f) < this.mSize);
                    break;
            }

            return result;
        }
    }
}
