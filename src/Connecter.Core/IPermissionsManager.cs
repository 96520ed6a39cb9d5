/*
 * Answers whether full or specific permissions are held, verifies them, and signals permission
 * changes.
 */
using System;

namespace Connecter
{
    public interface IPermissionsManager
    {
        bool HasFullPermissions
        {
            get;
        }

        event EventHandler PermissionsChanged;

        bool HasPermissionsFor(string permissions);

        void VerifyPermissions(string permissions);
    }
}
