/*
 * Name of the no-permission value, held as a string constant.
 */
namespace Connecter
{
    public static class Permissions
    {
        public const string None = "None";
    }
}
