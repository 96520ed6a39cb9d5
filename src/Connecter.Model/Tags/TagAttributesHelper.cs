/*
 * Saves tag attribute changes through a workspace command and then copies the saved result onto
 * the in-memory tag objects. Each method does its data-provider work inside the command callback
 * and saves there. After the awaited command returns, it updates the Tag, and in the add path also
 * the Tag's descendants, from the attributes the store returned.
 */
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Tags
{
    internal static class TagAttributesHelper
    {
        public static async Task AddOrUpdateAttributeAsync(IWorkspaceServiceProvider wsServiceProvider, ITransaction tx,
            Tag tag, int attributeKey, string value, RepositoryAttributeUpdateOptions options)
        {
            // The anonymous result carries both the written attribute and any deleted child
            // overrides out of the command, so the in-memory update happens after the await.
            var res = await wsServiceProvider.StartWorkspaceCommandAsync(commandContext =>
            {
                var tagAttributesDataProvider = commandContext.GetDataProvider<ITagAttributesDataProvider>();
                var editSharedAttribute = tagAttributesDataProvider.AddOrUpdateAttribute(tag, attributeKey, value);
                var overriddenInChildren = Enumerable.Empty<TagAttribute>();

                // Descendant overrides of the same key are deleted only when this flag is set;
                // otherwise the empty sequence leaves the children untouched.
                if (options.HasFlag(RepositoryAttributeUpdateOptions.RemoveAttributeFromSubtree))
                {
                    overriddenInChildren =
                        tagAttributesDataProvider.DeleteAttributesFromChildren(tag, attributeKey);
                }

                // Saving inside the callback persists the add/update and the child deletions
                // together before the result is returned.
                commandContext.SaveChanges();
                return new { TagAttribute = editSharedAttribute, OverriddenAttributes = overriddenInChildren };
            }).ConfigureAwait(false);

            res.TagAttribute.UpdateTag(tag);
            if (res.OverriddenAttributes.Any())
            {
                // Overrides deleted in the store are also dropped from every descendant tag in
                // memory.
                res.OverriddenAttributes.RemoveFrom(tag.Descendants().Cast<Tag>());
            }
        }

        public static async Task DeleteAttributeAsync(IWorkspaceServiceProvider workspaceServiceProvider,
            ITransaction tx, Tag tag, int attributeKey)
        {
            var removedAttributes = await workspaceServiceProvider.StartWorkspaceCommandAsync(commandContext =>
            {
                var tagAttributesDataProvider = commandContext.GetDataProvider<ITagAttributesDataProvider>();
                var removedAttribs = tagAttributesDataProvider.DeleteAttributes(tag, attributeKey);
                // Saving is skipped when no attribute matched the key.
                if (removedAttribs.Any()) {
                    commandContext.SaveChanges();
                }
                return removedAttribs;
            }).ConfigureAwait(false);

            // The in-memory tag is changed only when the store reported removals.
            if (removedAttributes.Any()) {
                removedAttributes.RemoveFrom(tag);
            }
        }
    }
}
