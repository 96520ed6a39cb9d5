/*
 * Two status enums: whether a pattern pair shares a number, lacks numbers, or differs, and whether
 * the pair is valid.
 */
namespace Connecter.Components.AutoAssignPreviews
{
    internal enum PatternsNumberedStatus
    {
        PatternsHaveSameNumber,
        PatternsHaveDifferentNumbers,
        PatternsDoNotContainNumbers
    }

    internal enum PatternPairResultStatus
    {
        Valid,
        Invalid
    }
}
