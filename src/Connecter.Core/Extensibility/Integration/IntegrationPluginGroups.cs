/*
 * Defines one fixed group description for each supported external application. The first and third
 * arguments increase together in the listed order (1 with 10.0 up to 6 with 60.0), and every group
 * is created as NotCollapsable.
 */
namespace Connecter.Extensibility.Integration
{
    public static class IntegrationPluginGroups
    {
        public static readonly GroupDescription Max = new GroupDescription(1, "3ds Max", 10.0, GroupCollapseOptions.NotCollapsable);
        public static readonly GroupDescription Cinema4D = new GroupDescription(2, "Cinema 4D", 20.0, GroupCollapseOptions.NotCollapsable);
        public static readonly GroupDescription Blender = new GroupDescription(3, "Blender", 30.0, GroupCollapseOptions.NotCollapsable);
        public static readonly GroupDescription Rhino = new GroupDescription(4, "Rhino", 40.0, GroupCollapseOptions.NotCollapsable);
        public static readonly GroupDescription Revit = new GroupDescription(5, "Revit", 50.0, GroupCollapseOptions.NotCollapsable);
        public static readonly GroupDescription UnrealEngine = new GroupDescription(6, "Unreal Engine", 60.0, GroupCollapseOptions.NotCollapsable);
    }
}
