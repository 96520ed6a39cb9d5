
/*
 * Distinguishes the two targets a new version may be added to.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
    enum AddNewVersionTargetType
    {
        Item,
        Version
    }
}
