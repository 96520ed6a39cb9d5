/*
 * Holds the outcome of asking for a workspace's active users. It is either one shared failure
 * instance with an empty list, or a success that wraps the given user infos. The private
 * constructor leaves the two factory methods as the only way to build one.
 */
using System.Collections.Immutable;

namespace Connecter
{
    public sealed class ActiveUsersResult
    {
        /// <summary>
        /// Every call reports an inaccessible workspace with this same object, since the failure
        /// carries no data specific to the call.
        /// </summary>
        private static readonly ActiveUsersResult msWorkspaceNotAccesible = new ActiveUsersResult(false, ImmutableArray<HostedTeamworkWorkspaceUserInfo>.Empty);

        public static ActiveUsersResult WorkspaceNotAccesible() => msWorkspaceNotAccesible;

        public static ActiveUsersResult Successful(ImmutableArray<HostedTeamworkWorkspaceUserInfo> userInfos) => new ActiveUsersResult(true, userInfos);

        public bool IsWorkspaceAccessible { get; private set; }

        public ImmutableArray<HostedTeamworkWorkspaceUserInfo> UserInfos { get; private set; }

        private ActiveUsersResult(bool isWorkspaceAccessible, ImmutableArray<HostedTeamworkWorkspaceUserInfo> userInfos)
        {
            IsWorkspaceAccessible = isWorkspaceAccessible;
            UserInfos = userInfos;
        }
    }
}
