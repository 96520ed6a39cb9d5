/*
 * Two-state marker telling whether content is compressed or not.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
    enum ContentMode
    {
        Compressed,
        NotCompressed
    }
}
