/*
 * Checks a list of permissions by calling the single-permission VerifyPermissions on each entry in
 * order.
 */
using Connecter.Security;
using System.Collections.Generic;

namespace Connecter
{
    public static class IPermissionsManagerExtensions
    {
        public static void VerifyPermissions(this IPermissionsManager permissionsManager, IEnumerable<string> permissionsList)
        {
            // An empty list checks nothing. If a per-permission call throws, the entries after it
            // are not checked.
            foreach (string permission in permissionsList)
            {
                permissionsManager.VerifyPermissions(permission);
            }
        }
    }
}
