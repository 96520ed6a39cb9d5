using System;

namespace Connecter
{
    /// <summary>
    /// New identifiers. A trimmed string guid has no dashes (32 hex digits), which suits file and
    /// folder names; otherwise the usual dashed form is given. Both are lower case.
    /// </summary>
    public static class GuidGenerator
    {
        public static Guid NewGuid()
        {
            return Guid.NewGuid();
        }

        public static string NewStringGuid(bool isTrimmed = false)
        {
            return Guid.NewGuid().ToString(isTrimmed ? "N" : "D");
        }
    }
}
