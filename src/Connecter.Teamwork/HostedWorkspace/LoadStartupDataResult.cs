/*
 * Result of trying to load startup data: the signed-in user, an optional workspace, the
 * permissions and the account limit. The static NotAvailable instance is shared and leaves every
 * member at its default, with a null user and workspace, MaxAccounts 0 and HasStartupData false.
 * Successful always sets HasStartupData to true. Because all setters are private, a result cannot
 * change after it is built.
 */
using System.Collections.Generic;

namespace Connecter.Teamwork.HostedWorkspace
{
    internal class LoadStartupDataResult
    {
        #region Fields

        /// <summary>
        /// Built through the private constructor, so callers can compare against this single
        /// instance or check HasStartupData.
        /// </summary>
        public static readonly LoadStartupDataResult NotAvailable = new LoadStartupDataResult();

        #endregion

        #region Public static methods

        public static LoadStartupDataResult Successful(HostedTeamworkWorkspaceUser user, HostedTeamworkWorkspace workspace, Permissions permissions, IEnumerable<CustomPermissionsInfo> customPermissions, int maxAccounts)
        {
            return new LoadStartupDataResult(user, workspace, permissions, customPermissions, maxAccounts, true);
        }

        #endregion

        #region Properties

        public HostedTeamworkWorkspaceUser User { get; private set; }

        public HostedTeamworkWorkspace Workspace { get; private set; }

        public Permissions Permissions { get; private set; }

        public IEnumerable<CustomPermissionsInfo> CustomPermissions { get; private set; }

        public int MaxAccounts { get; private set; }

        public bool HasStartupData { get; private set; }

        #endregion

        #region Constructor

        LoadStartupDataResult() {}

        /// <summary>
        /// Unlike Successful, this lets the caller choose the HasStartupData flag.
        /// </summary>
        public LoadStartupDataResult(HostedTeamworkWorkspaceUser user, HostedTeamworkWorkspace workspace, Permissions permissions, IEnumerable<CustomPermissionsInfo> customPermissions, int maxAccounts, bool hasStartupData)
        {
            Workspace = workspace;
            User = user;
            Permissions = permissions;
            CustomPermissions = customPermissions;
            MaxAccounts = maxAccounts;
            HasStartupData = hasStartupData;
        }

        #endregion
    }
}
