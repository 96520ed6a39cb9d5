/*
 * A shared MEF export holding the active personal workspace and web products workspace, so
 * importers see one common instance.
 */
using System.ComponentModel.Composition;

namespace Connecter.Personal
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IPersonalModuleState))]
    internal class PersonalModuleState : IPersonalModuleState
    {
        public Model.Personal.IPersonalWorkspace ActiveWorkspace { get; set; }

        public IPersonalWebProductsWorkspace ActiveWebProductsWorkspace { get; set; }
    }
}
