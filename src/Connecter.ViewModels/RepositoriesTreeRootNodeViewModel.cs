/*
 * Represents the top-level repository node, built with a null parent, so it always reports itself
 * as a user root.
 */
using System;
using Connecter.ViewModels;
using Connecter.Model.BusinessObjects;

using sybelio.Collections;

namespace Connecter.ViewModels
{
    public class RepositoriesTreeRootNodeViewModel: RepositoriesTreeNodeViewModelBase
    {
        public override Boolean IsUserRoot
        {
            get { return true; }
        }
        public override Boolean IsCloudFolder
        {
            get
            {
                // Unlike non-root nodes, which always return false, this value comes from the
                // wrapped repository.
                return this.WrappedObject.IsCloudFolder;
            }
        }
		
#region Construction
		#region Initialisation

        internal RepositoriesTreeRootNodeViewModel(RepositoriesTreeViewModel containerTree, IRepository repo, ITreeAdapter<IRepository> wrappedObjectTreeAdapter) : base(containerTree, null, repo, wrappedObjectTreeAdapter)
        {

        }
		#endregion
#endregion
    }
}
