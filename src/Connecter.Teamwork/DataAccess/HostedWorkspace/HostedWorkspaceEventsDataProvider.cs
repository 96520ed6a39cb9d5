/*
 * Stores and reads workspace events for a hosted workspace, with the current hosted user as the
 * originator. MEF exports it under both the read-write and the read-only events provider
 * interfaces. NonShared creation gives every import its own instance.
 */
using System.ComponentModel.Composition;

using Connecter.Teamwork.DataAccess;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IWorkspaceEventsDataProvider))]
    [Export(typeof(IReadOnlyWorkspaceEventsDataProvider))]
    internal class HostedWorkspaceEventsDataProvider
        : WorkspaceEventsDataProviderBase
    {
        #region Overrides of WorkspaceEventsDataProviderBase

        /// <summary>
        /// double.MaxValue puts this provider at the very end of any ordering by this priority.
        /// </summary>
        public override double SavingChangesOrderingPriority
        {
            get
            {
                return double.MaxValue;
            }
        }

        protected override string GetOriginatorID()
        {
            // Written as a string, and CreateOriginator parses it back with StringUtil.ToLong, so
            // the two must keep the same numeric form.
            return User.ID.ToString();
        }

        protected override string GetOriginatorName()
        {
            return User.Name;
        }

        protected override WorkspaceEventOriginator CreateOriginator(WorkspaceEventEntryEntity entry)
        {
            return WorkspaceEventOriginator.User(StringUtil.ToLong(entry.OriginatorID), entry.OriginatorName);
        }

        #endregion

        #region Properties

        private IHostedTeamworkWorkspaceUser User
        {
            get
            {
                // The cast throws InvalidCastException if the active user is not a hosted
                // workspace user.
                return (IHostedTeamworkWorkspaceUser)TeamworkAccessData.User;
            }
        }

        #endregion
    }
}
