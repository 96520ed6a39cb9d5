/*
 * Exposes the built pattern as its concrete type T.
 */
namespace Connecter.Components.AutoAssignPreviews
{
    public interface IMatchPatternBuilder<T> : IMatchPatternBuilder where T : class
    {
        T Pattern
        {
            get;
        }
    }
}
