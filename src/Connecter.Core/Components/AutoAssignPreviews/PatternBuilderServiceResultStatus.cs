/*
 * Outcome of a pattern-builder run: OK or Failed.
 */
namespace Connecter.Components.AutoAssignPreviews
{
    public enum PatternBuilderServiceResultStatus
    {
        OK,
        Failed
    }
}
