/*
 * Supplies the personal-session tags manager under a contract name, so MEF gives it only to an
 * import that asks for that name. All behavior comes from TagsManagerBase; the constructor passes
 * its six imported services straight through.
 */
using System.ComponentModel.Composition;
using Connecter.Model;
using Connecter.Model.Tags;

namespace Connecter.Personal.Tags {
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export("PersonalTagsManager", typeof(ITagsManager))] // taken by ActiveWorkspaceTagsManager (the one ITagsManager export) in a personal session
    class TagsManager : TagsManagerBase {
        [ImportingConstructor]
        public TagsManager(ITagsTree tagsTree, ITagFactory tagFactory, IConcurrencyManager concurrencyManager, IPermissionsManager permissionsManager, ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider)
            : base(tagsTree, tagFactory, concurrencyManager, permissionsManager, transactionManager, workspaceServiceProvider) {
        }
    }
}
