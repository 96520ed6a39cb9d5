/*
 * Fixed display names for three dedicated tool instances, each made of the word Dedicated and an
 * application name.
 */
namespace Connecter
{
    public static class DedicatedInstanceToolNames
    {
        public const string Max = "Dedicated 3ds Max";
        public const string Revit = "Dedicated Revit";
        public const string Cinema4D = "Dedicated Cinema4D";
    }
}
