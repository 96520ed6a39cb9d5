using System;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Tags
{
    /// <summary>
    /// Changes one tag's colour inside a notifying transaction, then either deletes the stored
    /// colour attribute or saves it, depending on the value and its ancestors.
    /// </summary>
    internal class UpdateTagColorAction : ITagsAction
    {
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly Tag mTag;
        private readonly TagColor mColor;
        private readonly bool mRemoveColorsFromChildren;
        
        public UpdateTagColorAction(
            ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            UpdateTagColorActionParams prms)
        {
            // Save params
            mTransactionManager         = transactionManager;
            mWorkspaceServiceProvider   = workspaceServiceProvider;
            mTag                        = prms.Tag;
            mColor                      = prms.Color;
            mRemoveColorsFromChildren   = prms.RemoveColorsFromChildren;
        }
        
        public Task ExecuteAsync()
        {
            // Calls the UpdateTagColorAsync method, outlined below
            return mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit,
                async tx => await UpdateTagColorAsync(tx).ConfigureAwait(false));
        }
        
        // ====================================================================
        // Helper methods
        // ====================================================================
        
        private async Task UpdateTagColorAsync(ITransaction tx)
        {
            // Change tag color
            mTag.ChangeColor(tx, mColor, mRemoveColorsFromChildren);

            // Only a colour equal to the default may have its attribute removed; any other colour
            // is always stored.
            if (mColor.Color.Equals(TagsSettings.DefaultTagColor))
            {
                // Deletion also requires that no ancestor pushes its colour down, otherwise
                // removing the attribute would let an inherited colour replace the default.
                bool delAttr = await CanDeleteColorAttributeFromTagAsync().ConfigureAwait(false);

                if (delAttr)
                {
                    // Delete the color attribute to speed things up
                    await TagAttributesHelper.DeleteAttributeAsync(mWorkspaceServiceProvider,
                        tx, mTag, TagAttributeKeys.Color).ConfigureAwait(false);
                    // Returning here skips serialisation, so a deleted attribute is never written
                    // back in the same transaction.
                    return;
                }
            }
            
            // Serialise color
            RepositoryAttributeUpdateOptions options = mRemoveColorsFromChildren ?
                RepositoryAttributeUpdateOptions.RemoveAttributeFromSubtree :
                RepositoryAttributeUpdateOptions.None;
            // The update option follows the caller's flag: children's colour attributes are
            // cleared when it is set, and the value is diffused otherwise.
            string value = TagAttributesSerializer.Serialize(mColor);

            // Add or update the color attribute of the tag
            await TagAttributesHelper.AddOrUpdateAttributeAsync(mWorkspaceServiceProvider,
                tx, mTag, TagAttributeKeys.Color, value, options).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Returns a completed true for a root tag, since it has no ancestors to check and no query
        /// is started.
        /// </summary>
        private Task<bool> CanDeleteColorAttributeFromTagAsync()
        {
            // Returns true if the color attribute can be deleted. Otherwise returns false
            // assuming that ohter color attributes have changed and can't guarantee
            // the color attribute is safe to delete
            return mTag.Parent != null ? mWorkspaceServiceProvider .StartWorkspaceQueryAsync(ctx =>
            {
                // Verify that no ancestor applies its color on its children, which
                // would alter current color again
                Tag current = (Tag)mTag.Parent;
                
                // Walks up to the root, so every ancestor is checked, not just the direct parent.
                while (current != null)
                {
                    long tagID = current.ID;

                    // Check for color attribute
                    TagAttribute attr = ctx.TagAttributesProvider().FindAttribute(tagID,
                        TagAttributeKeys.Color);
                    if (attr != null)
                    {
                        TagColor clr = TagAttributesSerializer.DeserializeColor(attr.Value);
                        // A stored colour that fails to deserialise, or one not applied on
                        // children, does not block deletion.
                        if (clr != null && clr.ApplyOnChildren)
                            return false;
                    }

                    current = (Tag)current.Parent;
                }
                
                // Reached only when no ancestor has a colour applied on its children.
                return true;
            }) : Task.FromResult(true);
        }
    }
}
