/*
 * A file's link to a web product: none, matched, or added by the user.
 */
namespace Connecter.Model.Web
{
    public enum ProductFileStatus
    {
        None,
        Matched,
        UserAdded
    }
}
