using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// Turns stored preview entities into the previews items hold.
    /// </summary>
    public static class PreviewEntityExtensions
    {
        public static CustomImagePreview ToPreview(this PreviewEntity entity)
        {
            return new CustomImagePreview(entity.ID, entity.Guid, entity.GetFilePath(), entity.LocalFileNameEnc, entity.Width, entity.Height, entity.Index);
        }

        public static ImmutableArray<CustomImagePreview> ToPreviews(this IEnumerable<PreviewEntity> entities)
        {
            return entities.Select(e => e.ToPreview()).ToImmutableArray();
        }
    }
}
