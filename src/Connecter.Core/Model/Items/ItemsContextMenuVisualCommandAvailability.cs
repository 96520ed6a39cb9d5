/*
 * Three states for an item command's menu entry: active, inactive or not available.
 */
namespace Connecter.Model.Items
{
    public enum ItemsContextMenuVisualCommandAvailability
    {
        Active,
        Inactive,
        NotAvailable
    }
}
