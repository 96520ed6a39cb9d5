/*
 * Holds the two shown names of the auto-assign preview tools.
 */
namespace Connecter.Components.AutoAssignPreviews
{
    public static class AutoAssignToolNames
    {
        public const string AutoAssign = "Auto-assign Previews";
        public const string Legacy = "Auto-assign Previews (Legacy)";
    }
}
