/*
 * Sets or removes one keyed attribute across a batch of items. Each item's existing attribute is
 * looked up by file path through the attributes container, and the changes are applied inside a
 * workspace command started with SaveChanges. The add-or-update path edits attributes it finds and
 * creates the missing ones. The delete path collects existing attributes before any command
 * starts, and starts none when nothing is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;

namespace Connecter.Model.Items
{
    internal class ItemAttributesHelper
    {
        private readonly IItemAttributesContainer mItemAttributesContainer;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        public ItemAttributesHelper(IItemAttributesContainer itemAttributesContainer, IWorkspaceServiceProvider workspaceServiceProvider)
        {
            mItemAttributesContainer = itemAttributesContainer;
            mWorkspaceServiceProvider = workspaceServiceProvider;
        }

        public Task AddOrUpdateAttributesAsync(IEnumerable<BusinessObjects.IBaseItem> items, int attributeKey, string attributeValue)
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(
                WorkspaceCommandOptions.SaveChanges,
                cmdCtx =>
                {
                    var attributesDataProvider = cmdCtx.GetDataProvider<DataAccess.IItemAttributesDataProvider>();

                    // Items are enumerated inside the command callback, so a lazy sequence is
                    // evaluated when the command runs, not when this method is called.
                    foreach (var item in items)
                    {
                        var attribute = mItemAttributesContainer.GetAttributeFor(item.FilePath, attributeKey);

                        if (attribute != null)
                        {
                            // An attribute already in the container is attached to this command's
                            // provider before its Value changes. An item without one gets a new
                            // attribute built from the item, key and value, which is then added.
                            attributesDataProvider.Attach(attribute);
                            attribute.Value = attributeValue;
                        }
                        else
                        {
                            attribute = BusinessObjects.ItemAttribute.Create(item, attributeKey, attributeValue);
                            attributesDataProvider.Add(attribute);
                        }
                    }
                });
        }

        public async Task DeleteAttributesAsync(IEnumerable<BusinessObjects.IBaseItem> items, int attributeKey)
        {
            // Lookups run before the command, and items lacking an attribute for the key drop out;
            // for example, three items where only one has the attribute give a one-element array.
            var attributesToDelete = items
                .Select(i => mItemAttributesContainer.GetAttributeFor(i.FilePath, attributeKey))
                .Where(a => a != null)
                .ToArray();

            // With nothing to delete, the method returns without starting a workspace command.
            if (attributesToDelete.IsEmpty()) return;

            await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(
                WorkspaceCommandOptions.SaveChanges,
                cmdCtx =>
                {
                    var attributesDataProvider = cmdCtx.GetDataProvider<DataAccess.IItemAttributesDataProvider>();

                    foreach (var attribute in attributesToDelete)
                    {
                        // Each collected attribute is attached to this command's provider before
                        // Delete is called on it.
                        attributesDataProvider.Attach(attribute);
                        attributesDataProvider.Delete(attribute);
                    }
                })
                .ConfigureAwait(false);
        }
    }
}
