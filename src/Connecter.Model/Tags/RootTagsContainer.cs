/*
 * Keeps an in-memory set of root tags in step with domain events from the MessageBus, and offers
 * lookups and searches over those roots and their descendants. As a MEF shared part, there is one
 * exported instance per composition container. The constructor subscribes handlers for load, add,
 * remove and move events. Each handler calls LoadRootTags, AddRootTag or RemoveRootTag, which
 * change the collection inside DoWrite and then raise the matching .NET event. Loading succeeds
 * once, and AreRootTagsLoaded is true from then on.
 */
using Connecter.Model.BusinessObjects;
using sybelio;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model.Tags
{
    [Export(typeof(IRootTagsContainer))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class RootTagsContainer : ObjectsContainerBase<ITag>, IRootTagsContainer
    {
        public bool AreRootTagsLoaded
        {
            get;
            private set;
        }

        public event SingleValueArgsEventHandler<IEnumerable<ITag>> RootTagsLoaded;
        public event SingleValueArgsEventHandler<IEnumerable<ITag>> RootTagsAdded;
        public event SingleValueArgsEventHandler<IEnumerable<ITag>> RootTagsRemoved;

        public RootTagsContainer()
        {
            MessageBus.RegisterEventHandler<RootTagsLoaded>(OnRootTagsLoadedDomainEventHandler, EventRegistrationOptions.None);
            MessageBus.RegisterEventHandler<TagAdded>(OnTagAddedDomainEventHandler);
            MessageBus.RegisterEventHandler<TagRemoved>(OnTagRemovedDomainEventHandler);
            MessageBus.RegisterEventHandler<TagMovedToRoots>(OnTagMovedToRootsDomainEventHandler);
            MessageBus.RegisterEventHandler<TagMovedFromRoots>(OnTagMovedFromRootsDomainEventHandler);
        }

        /// <summary>
        /// Copies the current roots into a new array, so the caller can enumerate it without seeing
        /// later additions or removals.
        /// </summary>
        public IReadOnlyList<ITag> GetSnapshot()
        {
            return this.ToArray();
        }

        /// <summary>
        /// Walks the roots and all their descendants through DescendantsAndSelf, and returns null
        /// when no tag has the guid.
        /// </summary>
        public ITag GetByGuid(Guid guid)
        {
            return this.DescendantsAndSelf().FirstOrDefault(t => t.Guid == guid);
        }

        public Task<IEnumerable<ITag>> GetTagsByIDsAsync(IEnumerable<long> tagIDs)
        {
            // The whole walk, including enumerating tagIDs, runs on a thread-pool thread. The hash
            // set gives constant-time ID checks and merges duplicate IDs. ToArray builds the
            // result before the task completes.
            return Task.Run<IEnumerable<ITag>>(() =>
            {
                var idsHashSet = tagIDs.ToHashSet();
                return this.DescendantsAndSelf().Where(t => idsHashSet.Contains(t.ID)).ToArray();
            });
        }

        public Task<IEnumerable<SupplyResult<ITag>>> SearchTagsAsync(string searchString, CancellationToken cancellation)
        {
            return Task.Run<IEnumerable<SupplyResult<ITag>>>(() =>
            {
                var results = new List<SupplyResult<ITag>>();
                // The roots are copied first, so the descendant walk runs over a fixed list of
                // roots.
                var localRootTags = this.ToArray();

                foreach (var tag in localRootTags.DescendantsAndSelf())
                {
                    // Cancellation is checked once per tag. Passing the token to Task.Run also
                    // skips the work if it is cancelled before it starts.
                    cancellation.ThrowIfCancellationRequested();
                    // Uses an ordinal, case-insensitive substring match, so "tag" matches "MyTag".
                    // An empty search string matches every tag, and every hit gets score 0.
                    if(tag.Name.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        results.Add(new SupplyResult<ITag>(tag, 0));
                    }
                }

                return results;
            }, cancellation);
        }

        private void LoadRootTags(IEnumerable<ITag> tags)
        {
            DoWrite(() =>
            {
                // OnRootTagsLoadedDomainEventHandler checks this flag first, so repeated load
                // events return quietly instead of reaching this throw.
                if (this.AreRootTagsLoaded)
                {
                    throw new InvalidOperationException("TagsContainer is already initialized");
                }

                AddRange(tags);

                // The flag is set before the event is raised, so RootTagsLoaded handlers already
                // see the container as loaded. ToArray enumerates tags a second time to build the
                // payload.
                this.AreRootTagsLoaded = true;

                RaiseRootTagsLoaded(tags.ToArray());
            });
        }

        private void AddRootTag(ITag tag)
        {
            DoWrite(() =>
            {
                Add(tag);

                // The event is raised inside the DoWrite callback, after the collection has
                // changed, with a one-element array.
                RaiseTagsAdded(new[] { tag });
            });
        }

        private void RemoveRootTag(ITag tag)
        {
            DoWrite(() =>
            {
                Remove(tag);

                RaiseTagsRemoved(new[] { tag });
            });
        }

        private void RaiseRootTagsLoaded(IEnumerable<ITag> tags)
        {
            this.RootTagsLoaded?.Invoke(this, new SingleValueEventArgs<IEnumerable<ITag>>(tags));
        }

        private void RaiseTagsAdded(IEnumerable<ITag> tags)
        {
            this.RootTagsAdded?.Invoke(this, new SingleValueEventArgs<IEnumerable<ITag>>(tags));
        }

        private void RaiseTagsRemoved(IEnumerable<ITag> tags)
        {
            this.RootTagsRemoved?.Invoke(this, new SingleValueEventArgs<IEnumerable<ITag>>(tags));
        }


        private void OnRootTagsLoadedDomainEventHandler(RootTagsLoaded evnt)
        {
            if (this.AreRootTagsLoaded)
            {
                // RootTagsLoaded events can be triggered multiple times during a deserialization of connections (once for every root tag)
                // We must ignore subsequent events
                return;
            }

            LoadRootTags(evnt.RootTags);
        }

        private void OnTagAddedDomainEventHandler(TagAdded evnt)
        {
            var tag = evnt.Tag;
            // Non-root tags are ignored here; the lookups reach below the roots only through
            // DescendantsAndSelf.
            if (!tag.IsRoot)
            {
                return;
            }

            AddRootTag(tag);
        }

        private void OnTagRemovedDomainEventHandler(TagRemoved evnt)
        {
            var tag = evnt.Tag;

            if (!tag.IsRoot)
            {
                return;
            }

            RemoveRootTag(evnt.Tag);
        }

        private void OnTagMovedToRootsDomainEventHandler(TagMovedToRoots evnt)
        {
            // Move events have no IsRoot check; the event type alone decides whether the tag is
            // added or removed.
            AddRootTag(evnt.Tag);
        }

        private void OnTagMovedFromRootsDomainEventHandler(TagMovedFromRoots evnt)
        {
            RemoveRootTag(evnt.Tag);
        }
    }
}
