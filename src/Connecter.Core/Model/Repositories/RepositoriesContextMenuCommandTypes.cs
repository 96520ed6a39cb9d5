/*
 * Shared ElementType values for the repository context-menu groups. The fields are listed by
 * ascending second argument. VersionControl's 35 sits between Group3 and Group4, while its first
 * argument, 7, follows Group7's 6.
 */
namespace Connecter.Model.Repositories
{
    public static class RepositoriesContextMenuCommandTypes
    {
        public static readonly ElementType Group1 = new ElementType(0, 10);
        public static readonly ElementType Group2 = new ElementType(1, 20);
        public static readonly ElementType Group3 = new ElementType(2, 30);
        public static readonly ElementType VersionControl = new ElementType(7, 35);
        public static readonly ElementType Group4 = new ElementType(3, 40);
        public static readonly ElementType Group5 = new ElementType(4, 50);
        public static readonly ElementType Group6 = new ElementType(5, 60);
        public static readonly ElementType Group7 = new ElementType(6, 70);
    }
}
