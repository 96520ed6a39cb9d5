/*
 * Holds the active personal workspace and the active web products workspace; both can be set.
 */
using Connecter.Model.Personal;

namespace Connecter.Personal
{
    public interface IPersonalModuleState
    {
        IPersonalWorkspace ActiveWorkspace { get; set; }

        IPersonalWebProductsWorkspace ActiveWebProductsWorkspace { get; set; }
    }
}
