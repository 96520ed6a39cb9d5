/*
 * Status of a pattern build; OK is first, so it is the default.
 */
using Connecter.IO;

namespace Connecter.Components.FilenameAnalizer
{
    internal enum PatternBuilderResultStatus
    {
        OK,
        Processing,
        PatternNotFound
    }
}
