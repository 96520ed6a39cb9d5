/*
 * Tells whether a common tool acts on an item or a file.
 */
namespace Connecter
{
    public enum CommonToolContextType
    {
        Item,
        File
    }
}
