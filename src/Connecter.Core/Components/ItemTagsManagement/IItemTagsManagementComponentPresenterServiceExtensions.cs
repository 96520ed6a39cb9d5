using Connecter.Model.BusinessObjects;
using System.Linq;

namespace Connecter.Components.ItemTagsManagement
{
    /// <summary>
    /// Service that allows another component to request showing the UI of the item tags 
    /// management components.
    /// </summary>
    public static class IItemTagsManagementComponentPresenterServiceExtensions
    {
        /// <summary>
        /// Shows the popup that allows adding or removing tags from the given item. If any changes are made,
        /// the changed item and its metadata is saved automatically when the dialog is closed.
        ///
        /// If the item is null or is <see cref="NullItem"/>, an exception is thrown.
        /// </summary>
        public static void Show ( this IItemTagsManagementComponentPresenterService service, IBaseItem item )
        {
            // The single item is wrapped in a one-element array, so a null item reaches the
            // collection overload as an array holding null, not as a null array.
            service.Show( new[] { item } );
        }
    }
}
