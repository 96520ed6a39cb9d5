/*
 * Holds the result of a preview cache lookup as a success flag plus the previews. Each preview
 * type has one shared failed instance, whose sequence is empty rather than null. The non-generic
 * class only forwards Successful, so the preview type can be inferred from the argument.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Integration
{
    internal class GetPreviewsFromCacheResult
    {
        public static GetPreviewsFromCacheResult<TPreview> Successful<TPreview>(
            IEnumerable<TPreview> previews)
        {
            return GetPreviewsFromCacheResult<TPreview>.Successful(previews);
        }
    }

    internal class GetPreviewsFromCacheResult<TPreview>
    {
        public static readonly GetPreviewsFromCacheResult<TPreview> Failed =
            new GetPreviewsFromCacheResult<TPreview>(false, Enumerable.Empty<TPreview>());

        public static GetPreviewsFromCacheResult<TPreview> Successful(IEnumerable<TPreview> previews)
        {
            return new GetPreviewsFromCacheResult<TPreview>(true, previews);
        }

        public bool IsSuccessful { get; private set; }

        public IEnumerable<TPreview> Previews { get; private set; }

        private GetPreviewsFromCacheResult(bool isSuccessful, IEnumerable<TPreview> previews)
        {
            IsSuccessful = isSuccessful;
            Previews = previews;
        }
    }
}
