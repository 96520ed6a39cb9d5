/*
 * Generic counterpart that handles cancellation here and hands every other result, cast to
 * TResult, to a subclass for its message.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
    using Connecter.Model.Items;
    using Connecter.Model.BusinessObjects;

    internal abstract class VersionControlItemActionBase<TResult> : VersionControlItemAction
    {
        public VersionControlItemActionBase(IBaseItem item)
            : base(item)
        {
        }

        protected override string GetStatusMessage(IVersionControlActionResult result)
        {
            // Checked before the cast, so a cancelled result never reaches the typed overload.
            if (result.IsCancelled)
                return "The task was cancelled";

            // Throws InvalidCastException if the result is not a TResult.
            return GetStatusMessage((TResult)result);
        }

        protected abstract string GetStatusMessage(TResult result);
    }
}
