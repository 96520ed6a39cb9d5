/*
 * Carries the personal workspace that ValidatePersonalWorkspaceAction validates; it is set only in
 * the constructor.
 */
using Connecter.Model.Personal;

namespace Connecter.Components.WorkspaceValidation
{
    class ValidatePersonalWorkspaceActionParams
    {
        public IPersonalWorkspace Workspace { get; private set; }

        public ValidatePersonalWorkspaceActionParams(IPersonalWorkspace personalWorkspace)
        {
            Workspace = personalWorkspace;          
        }
    }
}
