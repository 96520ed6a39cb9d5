/*
 * Maps the external-files permission name to a fixed identifier string.
 */
namespace Connecter
{
    public static class ComponentPermissions
    {
        public const string ManageExternalFiles = "f3f8038c-57ae-4cf0-b013-f9a977b08293";
    }
}
