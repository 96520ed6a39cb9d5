/*
 * Grants every permission for a personal session: full permissions is always true, every command
 * name is allowed, and verification does nothing.
 */
using System;
using System.ComponentModel.Composition;

namespace Connecter.Model.Personal
{
    [Export("PersonalPermissionsManager", typeof(IPermissionsManager))] // taken by ActiveWorkspacePermissionsManager (the one IPermissionsManager export) in a personal session
    [PartCreationPolicy(CreationPolicy.Shared)]
    class PermissionsManager : IPermissionsManager
    {
        public bool HasFullPermissions
        {
            get { return true; }
        }

        /// <summary>
        /// Never raised here, since these permissions cannot change.
        /// </summary>
        public event EventHandler PermissionsChanged;

        public bool HasPermissionsFor(string commandName)
        {
            return true;
        }

        public void VerifyPermissions(string commandName)
        {

        }
    }
}
