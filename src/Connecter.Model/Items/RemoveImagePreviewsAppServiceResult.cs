/*
 * Carries the outcome of removing image previews from one item: either an exception, or the item
 * with its removed previews and the data needed to restore their files. The two private
 * constructors keep the cases apart, so a failed result has a null Item, Previews and
 * PreviewsData, and a successful one has a null Exception.
 */
namespace Connecter.Model.Items
{
    using Connecter.Model.BusinessObjects;
    using System;
    using System.Collections.Generic;

    internal class RemoveImagePreviewsAppServiceResult
    {
        public readonly IBaseItem Item;
        public readonly Exception Exception;
        public readonly IEnumerable<IImagePreview> Previews;
        public readonly IEnumerable<RemovedImagePreviewData> PreviewsData;

        public static RemoveImagePreviewsAppServiceResult Failed(Exception ex)
        {
            return new RemoveImagePreviewsAppServiceResult(ex);
        }

        public static RemoveImagePreviewsAppServiceResult Successful(IBaseItem item, IEnumerable<IImagePreview> previews, IEnumerable<RemovedImagePreviewData> previewsData)
        {
            return new RemoveImagePreviewsAppServiceResult(item, previews, previewsData);
        }

        private RemoveImagePreviewsAppServiceResult(Exception ex)
        {
            this.Exception = ex;
        }

        private RemoveImagePreviewsAppServiceResult(IBaseItem item, IEnumerable<IImagePreview> previews, IEnumerable<RemovedImagePreviewData> previewsData)
        {
            this.Item = item;
            this.Previews = previews;
            this.PreviewsData = previewsData;
        }

        /// <summary>
        /// This depends only on Exception being non-null, so a result made by Failed with a null
        /// exception counts as successful.
        /// </summary>
        public bool IsFaulted
        {
            get
            {
                return this.Exception != null;
            }
        }

        public bool IsSuccessful
        {
            get
            {
                return !this.IsFaulted;
            }
        }
    }
}
