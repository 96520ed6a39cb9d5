using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.ItemsFilters;
using Connecter.Services;
using Moq;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// The tracker that turns a container's changes into the filters' background passes.
    /// </summary>
    public class ItemsContainerTrackerTests
    {
        [Fact]
        public async Task AReplace_IsProcessedAsTheOldItemsRemovedAndTheNewOnesAdded()
        {
            var container = new Mock<IItemsContainer>();
            container.Setup(c => c.GetEnumerator()).Returns(() => Enumerable.Empty<ItemSupplyResult>().GetEnumerator());
            var seen = new BlockingCollection<string>();
            var tracker = new ItemsContainerTracker<object>(new Mock<IDispatcherService>().Object, container.Object,
                ctx => { ctx.CancelUpdate = true; seen.Add(ctx.Action + ":" + ctx.Items.Single()); }, ctx => { }, false, false);
            var oldItem = new Mock<IBaseItem>();
            oldItem.Setup(i => i.ToString()).Returns("old");
            var newItem = new Mock<IBaseItem>();
            newItem.Setup(i => i.ToString()).Returns("new");

            container.Raise(c => c.CollectionChanged += null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                new ItemSupplyResult(newItem.Object), new ItemSupplyResult(oldItem.Object)));

            var processed = await Task.Run(() => new List<string> { Take(seen), Take(seen) });
            Assert.Equal(new[] { "Remove:old", "Add:new" }, processed);
            tracker.Dispose();
        }

        private class Numbers : ObjectsContainerBase<int> { }

        [Fact]
        public void AnEnumerationWaitingForAWriter_SeesTheCollectionAsTheWriterLeftIt()
        {
            var numbers = new Numbers();
            numbers.Add(1);
            var lck = (ReaderWriterLockSlim)typeof(ObjectsContainerBase<int>)
                .GetField("mLock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(numbers);
            lck.EnterWriteLock();
            var reader = Task.Run(() => numbers.ToList());
            while (lck.WaitingReadCount == 0) Thread.Sleep(1);
            numbers.Add(2);
            lck.ExitWriteLock();

            Assert.Equal(new[] { 1, 2 }, reader.Result);
        }

        private static string Take(BlockingCollection<string> seen)
        {
            string value;
            return seen.TryTake(out value, 5000) ? value : null;
        }
    }
}
