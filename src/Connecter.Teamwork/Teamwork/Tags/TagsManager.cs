/*
 * Keeps each tag's ordering priority in step with its stored tag attributes. Loading applies the
 * stored attributes to the loaded tags and their descendants. Tags with no stored priority get one
 * generated from their siblings, then those values are written back in a background workspace
 * command. New tags and priority changes are written through UpdateOrderingPriority, which creates
 * missing attribute rows, stores the priority as text and saves once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Tags;
using sybelio.Diagnostics;

namespace Connecter.Teamwork.Tags
{
    [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(TagsManager))] // taken by ActiveWorkspaceTagsManager (the one ITagsManager export) in a team session
    internal class TagsManager : TagsManagerBase
    {
        [ImportingConstructor]
        public TagsManager(ITagsTree tagsTree, ITagFactory tagFactory, ISettingsManager settingsManager, IConcurrencyManager concurrencyManager, IPermissionsManager permissionsManager
            , IWorkspaceServiceProvider workspaceServiceProvider, ITransactionManager transactionManager)
            : base(tagsTree, tagFactory, concurrencyManager, permissionsManager, transactionManager, workspaceServiceProvider)
        {
        }

        /// <summary>
        /// The priority is saved in a separate workspace command, not in the given transaction, and
        /// the returned task is not awaited here.
        /// </summary>
        protected override void OnNewTagAdded(ITransaction transaction, Tag tag)
        {
            mWorkspaceServiceProvider.StartWorkspaceCommandAsync(cmdCtx => UpdateOrderingPriority(cmdCtx, new[] { tag }));
        }

        protected override void OnTagsOrderingPrioritiesChanged(IWorkspaceCommandContext commandContext, IEnumerable<ITag> affectedTags)
        {
            UpdateOrderingPriority(commandContext, affectedTags);
        }
        
        protected override void OnTagsLoadedFromDatabase(IWorkspaceQueryContext queryContext, IEnumerable<ITag> tags)
        {
            SetTagAttributes(queryContext, tags);
        }

        private void GetOrGenerateOrderingPriority(IWorkspaceQueryContext queryContext, Tag tag)
        {
            // Only a zero or negative priority is replaced; any positive value is kept as is.
            if (tag.OrderingPriority <= 0)
            {
                if (tag.IsRoot)
                {
                    var rootTags = mTagsTree.GetRootTags();
                    // Stays 1.0 when the tree has no root tags and no stored root priority is
                    // found.
                    var max = 1.0;

                    if (rootTags.Any())
                    {
                        // Root priorities 1, 2 and 5 give 6, placing the tag after every existing
                        // root.
                        max = rootTags.Max(r => r.OrderingPriority) + 1;
                    }
                    else
                    {
                        // With no root tags in the tree, the maximum comes from the stored
                        // attributes of the root tags instead.
                        var ids = queryContext.TagsProvider().GetRootTagsGuids();
                        var attributes = queryContext.TagAttributesProvider().FindAttributesByTagGuids(ids).Where(a => a.Attribute == TagAttributeKeys.OrderingPriority).ToArray();

                        if (attributes.Any())
                        {
                            //custom code for migration of V3 version to V4
                            var currentMaxOrderingPriority = 1.0;

                            // Values "2", "7.5" and "x" give 7.5 and log "x". Unlike the tree
                            // branch, no 1 is added, and the result never drops below 1.0.
                            foreach (var attribute in attributes)
                            {
                                var priority = 0.0;
                                if (double.TryParse(attribute.Value, out priority))
                                {
                                    if (priority > currentMaxOrderingPriority)
                                        currentMaxOrderingPriority = priority;
                                }
                                else
                                {
                                    Log.Error("Error while parsing ordering priority attr value {0}", attribute.Value);
                                }
                            }

                            max = currentMaxOrderingPriority;
                        }
                        //end of migration code
                    }

                    tag.ChangeOrderingPriority(null, max);
                }
                else
                {
                    var parent = tag.Parent;
                    // Children with priorities 1 and 3 give 4; a parent with no children gives 1.
                    tag.ChangeOrderingPriority(null, parent.Children.Any() ? parent.Children.Max(c => c.OrderingPriority) + 1d : 1d); // as Model's internal GetNextChildOrderingPriority
                }
            }
        }

        /// <summary>
        /// Works as an upsert: a tag with no priority attribute gets one added, and then every
        /// tag's value is overwritten.
        /// </summary>
        private void UpdateOrderingPriority(IWorkspaceCommandContext commandContext, IEnumerable<ITag> tags)
        {
            var attributesProvider = commandContext.TagAttributesProvider();
            
            foreach (var tag in tags)
            {
                var attribute = attributesProvider.FindAttribute(tag.ID, TagAttributeKeys.OrderingPriority);
                if (attribute == null)
                {
                    attribute = TagAttribute.Create(tag, TagAttributeKeys.OrderingPriority);
                    attributesProvider.Add(attribute);;
                }

                // Written with the current culture, matching the culture-dependent double.TryParse
                // used when reading it back.
                attribute.Value = tag.OrderingPriority.ToString();
            }

            // A single save covers all the tags, so the whole batch is persisted together.
            commandContext.SaveChanges();
        }

        private void SetTagAttributes(IWorkspaceQueryContext queryContext, IEnumerable<ITag> tags)
        {
            // A lookup returns an empty sequence for an unknown key, so a tag with no attributes
            // reports that no priority was found.
            var attributes = queryContext.TagAttributesProvider().GetAll().ToLookup(a => a.TagID);
            var tagsWithoutPriority = new List<Tag>();

            // The explicit cast in the foreach throws for any ITag that is not a Tag.
            foreach (Tag tag in tags.DescendantsAndSelf())
            {
                SetTagAttributes(tag, attributes[tag.ID], out var priorityFound);
                if (!priorityFound)
                {
                    
                    // A tag is queued for saving even when it already had a positive priority and
                    // nothing was generated.
                    GetOrGenerateOrderingPriority(queryContext, tag);
                    tagsWithoutPriority.Add(tag);
                }
            }

            //a migration process has been done and we need to store the new tags' priorities
            if (tagsWithoutPriority.Any())
            {
                // The command is fire-and-forget; a failure is only logged, through a callback on
                // TaskScheduler.Default, and does not reach the loader.
                mWorkspaceServiceProvider.StartWorkspaceCommandAsync(commandContext => UpdateOrderingPriority(commandContext, tagsWithoutPriority)).OnError(ex => { Log.Error(ex, "Error while generating ordering priority"); }, TaskScheduler.Default);
            }
        }


        /// <summary>
        /// The flag is set as soon as the key is present, even if its value does not parse. In that
        /// case the tag keeps its current priority and no new one is generated. Every other
        /// attribute is applied through UpdateTag.
        /// </summary>
        private void SetTagAttributes(ITag tag, IEnumerable<TagAttribute> attributes, out bool hasOrderingPriority)
        {
            var t = (Tag)tag;
            hasOrderingPriority = false;
            foreach (var attributeg in attributes)
            {
                if (attributeg.Attribute == TagAttributeKeys.OrderingPriority)
                {
                    hasOrderingPriority = true;
                    var priority = 0.0;
                    if (double.TryParse(attributeg.Value, out priority))
                        t.ChangeOrderingPriority(null, priority);
                }
                else
                {
                    attributeg.UpdateTag(t);
                }
            }
        }
    }
}
