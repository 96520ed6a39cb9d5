using Connecter.Model.BusinessObjects;
using System.Linq;

namespace Connecter.Teamwork.Items
{
    /// <summary>New item previews were added.</summary>
    public sealed class ItemPreviewsAddedWorkspaceEvent : IWorkspaceEvent
    {
        /// <summary>Item guid.</summary>
        public string ItemGuid { get; set; }

        /// <summary>Item full path.</summary>
        public string ItemFullPath { get; set; }

        /// <summary>Preview full paths.</summary>
        public string[] PreviewFullPaths { get; set; }

        /// <summary>Previews.</summary>
        public NewPreviewInfo[] Previews { get; set; }

        /// <summary>Initializes instance of <see cref="ItemPreviewsAddedWorkspaceEvent"/> class with default values (used when deserializing).</summary>
        public ItemPreviewsAddedWorkspaceEvent() { }

        /// <summary>Initializes instance of <see cref="ItemPreviewsAddedWorkspaceEvent"/> class.</summary>
        /// <param name="itemGuid">Item guid.</param>
        /// <param name="itemFullPath">Item full path.</param>
        /// <param name="preview">New item previews's updated information.</param>
        public ItemPreviewsAddedWorkspaceEvent(System.Guid itemGuid, string itemFullPath, NewPreviewInfo preview)
            : this(itemGuid, itemFullPath, new[] { preview })
        {
        }

        /// <summary>Initializes instance of <see cref="ItemPreviewsAddedWorkspaceEvent"/> class.</summary>
        /// <param name="itemGuid">Item guid.</param>
        /// <param name="itemFullPath">Item full path.</param>
        /// <param name="preview">New item previews's updated information.</param>
        public ItemPreviewsAddedWorkspaceEvent(string itemGuid, string itemFullPath, NewPreviewInfo preview)
            : this(itemGuid, itemFullPath, new[] { preview })
        {
        }

        /// <summary>Initializes instance of <see cref="ItemPreviewsAddedWorkspaceEvent"/> class.</summary>
        /// <param name="itemGuid">Item guid.</param>
        /// <param name="itemFullPath">Item full path.</param>
        /// <param name="previews">New item previews's updated information.</param>
        public ItemPreviewsAddedWorkspaceEvent(System.Guid itemGuid, string itemFullPath, NewPreviewInfo[] previews)
            : this(itemGuid.ToString(), itemFullPath, previews)
        {
        }

        /// <summary>Initializes instance of <see cref="ItemPreviewsAddedWorkspaceEvent"/> class.</summary>
        /// <param name="itemGuid">Item guid.</param>
        /// <param name="itemFullPath">Item full path.</param>
        /// <param name="previews">New item previews's updated information.</param>
        public ItemPreviewsAddedWorkspaceEvent(string itemGuid, string itemFullPath, NewPreviewInfo[] previews)
        {
            // PreviewFullPaths is derived from previews, so the two always match when this
            // constructor is used. A null array throws ArgumentNullException, and a null element
            // throws NullReferenceException. The single-preview constructors wrap the preview in a
            // one-element array.
            ItemGuid = itemGuid;
            ItemFullPath = itemFullPath;
            Previews = previews;
            PreviewFullPaths = previews.Select(p => p.FullPath).ToArray();
        }
    }

    /// <summary>New preview information.</summary>
    public sealed class NewPreviewInfo
    {
        /// <summary>Initializes instance of <see cref="NewPreviewInfo"/> class from a preview entity.</summary>
        /// <param name="entity">Preview.</param>
        public static NewPreviewInfo FromEntity(PreviewEntity entity)
        {
            // The full path comes from GetFullPath at creation time and is not updated afterwards.
            return new NewPreviewInfo(entity.Guid, entity.GetFullPath());
        }

        /// <summary>Initializes array of <see cref="NewPreviewInfo"/> class from preview entities.</summary>
        /// <param name="entities">Previews.</param>
        public static NewPreviewInfo[] FromEntities(System.Collections.Generic.IEnumerable<PreviewEntity> entities)
        {
            // A null sequence throws ArgumentNullException. ToArray makes the result a snapshot.
            return entities.Select(e => FromEntity(e)).ToArray();
        }

        /// <summary>Guid.</summary>
        public string Guid { get; private set; }

        /// <summary>Full path.</summary>
        public string FullPath { get; private set; }

        /// <summary>Initializes instance of <see cref="NewPreviewInfo"/> class.</summary>
        /// <param name="guid">Guid.</param>
        /// <param name="fullPath">Full path.</param>
        public NewPreviewInfo(System.Guid guid, string fullPath)
        {
            // The guid is stored in "D" format. The setters are private, so a deserializer must be
            // able to write private setters.
            Guid = guid.ToString();
            FullPath = fullPath;
        }
    }
}
