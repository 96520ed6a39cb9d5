/*
 * Registers the personal workspace service provider for web products with MEF as one shared
 * instance, bound to whichever web-products workspace is active when it is created.
 */
using Connecter.Model;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;

namespace Connecter.Personal.DataAccess
{
    [Export(typeof(IWebProductsWorkspaceServiceProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class WebProductsWorkspaceServiceProvider: PersonalWorkspaceServiceProviderBase, IWebProductsWorkspaceServiceProvider
    {
        /// <summary>
        /// MEF calls this constructor; the active workspace is read once here, so later changes to
        /// ActiveWebProductsWorkspace do not reach this shared instance.
        /// </summary>
        [ImportingConstructor]
        public WebProductsWorkspaceServiceProvider (IPersonalModuleState moduleState) :
            this (moduleState.ActiveWebProductsWorkspace)
        {
        }

        public WebProductsWorkspaceServiceProvider (IPersonalWebProductsWorkspace workspace)
            : base (new DataProviderFromAssemblyFactory(workspace, new AssemblyCatalog(Assembly.GetExecutingAssembly())), "Personal WebProducts Workspace")
        {
        }
    }
}
