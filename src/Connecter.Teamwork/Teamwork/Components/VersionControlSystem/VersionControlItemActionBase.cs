/*
 * Supplies default results and status messages for version control actions. Subclasses need to
 * implement only the action itself.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Items;
    using System;

    internal abstract class VersionControlItemActionBase : VersionControlItemAction
    {
        public VersionControlItemActionBase(IBaseItem item)
            : base(item)
        {
        }

        /// <summary>
        /// Cancellation always maps to the shared Cancelled value.
        /// </summary>
        protected override IVersionControlActionResult GetCancelledResult()
        {
            return VersionControlActionResult.Cancelled;
        }

        /// <summary>
        /// The exception is not carried into the result, which is always the shared Failed value.
        /// </summary>
        protected override IVersionControlActionResult GetFailedResult(Exception ex)
        {
            return VersionControlActionResult.Failed;
        }

        /// <summary>
        /// Failure is checked first, so a result that reports both failure and cancellation gets
        /// the error message.
        /// </summary>
        protected override string GetStatusMessage(IVersionControlActionResult result)
        {
            if (result.HasFailed)
                return "Unexpected error occured";

            if (result.IsCancelled)
                return "The task was cancelled";

            return null; // if we don't have anything special to say, we'll just say nothing
        }
    }
}
