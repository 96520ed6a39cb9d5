/*
 * Shared ElementType values for the tag context-menu groups. VersionControl's second argument, 15,
 * lies between Group1's 10 and Group2's 20.
 */
namespace Connecter.Model.Tags
{
    public static class TagsContxtMenuCommandTypes
    {
        public static readonly ElementType Group1 = new ElementType(1, 10);
        public static readonly ElementType VersionControl = new ElementType(3, 15);
        public static readonly ElementType Group2 = new ElementType(2, 20);
    }
}
