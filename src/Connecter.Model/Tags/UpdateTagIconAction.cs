using System;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Tags
{
    /// <summary>
    /// Changes one tag's icon inside a notifying transaction, then either deletes the stored icon
    /// attribute or saves it, depending on the value and its ancestors.
    /// </summary>
    internal class UpdateTagIconAction : ITagsAction
    {
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly Tag mTag;
        private readonly TagIcon mIcon;
        private readonly bool mRemoveIconsFromChildren;
        
        public UpdateTagIconAction(
            ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            UpdateTagIconActionParams prms)
        {
            // Save params
            mTransactionManager         = transactionManager;
            mWorkspaceServiceProvider   = workspaceServiceProvider;
            mTag                        = prms.Tag;
            mIcon                       = prms.Icon;
            mRemoveIconsFromChildren    = prms.RemoveIconsFromChildren;
        }
        
        public Task ExecuteAsync()
        {
            // Calls the UpdateTagIconAsync method, outlined below
            return mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit,
                async tx => await UpdateTagIconAsync(tx).ConfigureAwait(false));
        }
        
        // ====================================================================
        // Helper methods
        // ====================================================================
        
        private async Task UpdateTagIconAsync(ITransaction tx)
        {
            // Change tag icon
            mTag.ChangeIcon(tx, mIcon, mRemoveIconsFromChildren);
            
            // Determine if attribute can be deleted
            if (string.Equals(mIcon.IconID, "DefaultTagIconGeometry"))
            {
                // Deletion also requires that no ancestor pushes its setting down, otherwise an
                // inherited icon would replace the default after the attribute is removed.
                bool delAttr = await CanDeleteIconAttributeFromTagAsync().ConfigureAwait(false);
                
                if (delAttr)
                {
                    // Delete the tag attribute to speed things up
                    await TagAttributesHelper.DeleteAttributeAsync(mWorkspaceServiceProvider,
                        tx, mTag, TagAttributeKeys.Icon).ConfigureAwait(false);
                    // Returning here skips serialisation, so a deleted attribute is never written
                    // back in the same transaction.
                    return;
                }
            }
            
            // Serialise icon
            RepositoryAttributeUpdateOptions options = mRemoveIconsFromChildren ?
                RepositoryAttributeUpdateOptions.RemoveAttributeFromSubtree :
                RepositoryAttributeUpdateOptions.None;
            // The update option follows the caller's flag: children's icon attributes are cleared
            // when it is set, and the value is diffused otherwise.
            string value = TagAttributesSerializer.Serialize(mIcon);

            // Add or update the icon attribute of the tag
            await TagAttributesHelper.AddOrUpdateAttributeAsync(mWorkspaceServiceProvider,
                tx, mTag, TagAttributeKeys.Icon, value, options).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Returns a completed true for a root tag, since it has no ancestors to check and no query
        /// is started.
        /// </summary>
        private Task<bool> CanDeleteIconAttributeFromTagAsync()
        {
            // Returns true if the icon attribute can be deleted. Otherwise returns false
            // assuming that ohter icon attributes have changed and can't guarantee
            // the icon attribute is safe to delete
            return mTag.Parent != null ? mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx =>
            {
                // Verify that no ancestor applies its attribute on its children, which
                // would alter current icon again
                Tag current = (Tag)mTag.Parent;
                
                // Walks every ancestor up to the root, not just the direct parent.
                while (current != null)
                {
                    long tagID = current.ID;

                    // Check for icon attribute
                    TagAttribute attr = ctx.TagAttributesProvider().FindAttribute(tagID,
                        TagAttributeKeys.Icon);
                    if (attr != null)
                    {
                        TagIcon icon = TagAttributesSerializer.DeserializeIcon(attr.Value);
                        // A value that yields null, or that is not applied on children, does not
                        // block deletion.
                        if (icon != null && icon.ApplyOnChildren)
                            return false;
                    }

                    current = (Tag)current.Parent;
                }
                
                // Reached only when no ancestor's stored value was found applied on its children.
                return true;
            }) : Task.FromResult(true);
        }
    }
}
