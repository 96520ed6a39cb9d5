/*
 * Accepts or rejects a file by its creation or last-write date against a range whose bounds count
 * as included. A bound that is left out widens to DateTime.MinValue or DateTime.MaxValue.
 */
using sybelio.IO;

namespace Connecter.Components.DuplicateAssetsFinder
{
    class DuplicateAssetsFilterByDate : IDuplicateAssetsFilter
    {
        private DuplicateAssetsFilterByDateMode mFilterMode;
        private System.DateTime mFromDate, mToDate;

        public DuplicateAssetsFilterByDate(DuplicateAssetsFilterByDateMode filterMode, 
            System.DateTime? fromDate = null, System.DateTime? toDate = null)
        {
            this.mFilterMode = filterMode;
            this.mFromDate = fromDate.HasValue ? fromDate.Value : System.DateTime.MinValue;
            this.mToDate = toDate.HasValue ? toDate.Value : System.DateTime.MaxValue;
        }

        public bool IsSatisfiedBy(IFileInfo fileInfo)
        {
            // Any mode other than Created or Modified leaves this true, so the file passes.
            bool result = true;

            switch (this.mFilterMode)
            {
                case DuplicateAssetsFilterByDateMode.Created:
                    // Only the lower bound is cut to its date. The file's date (midnight) is
                    // compared to mToDate as given, so a toDate at any time of day still includes
                    // that day.
                    result = (fileInfo.CreationTime.Date >= this.mFromDate.Date && fileInfo.CreationTime.Date <= this.mToDate);
                    break;

                case DuplicateAssetsFilterByDateMode.Modified:
                    result = (fileInfo.LastWriteTime.Date >= this.mFromDate.Date && fileInfo.LastWriteTime.Date <= this.mToDate);
                    break;
            }

            return result;
        }
    }
}
