using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.ItemsFilters;
using Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup;
using Connecter.Services;
using Moq;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// The starred-assets filter of the additional filters, in a plugins group of its own, and the
    /// item counts of the max-version subfilter.
    /// </summary>
    public class FilterTests
    {
        private class Group : ItemsFiltersPluginGroupBase
        {
            public Group(params ItemsFilterPluginBase[] filters)
            {
                mAllFilters.AddRange(filters);
            }

            public override FilterPluginType FilterPluginType => FilterPluginType.Additional;

            public override IItemsFilterGroup CreateFilterGroup()
            {
                return null;
            }

            public void Add(ItemsFilterPluginBase filter)
            {
                mAllFilters.Add(filter);
            }
        }

        private static IBaseItem Item(bool starred)
        {
            var item = new Mock<IBaseItem>();
            item.Setup(i => i.IsStarred).Returns(starred);
            return item.Object;
        }

        private static StarredItemsFilter NewFilter(out Group group)
        {
            group = new Group();
            var filter = new StarredItemsFilter(group, null);
            group.Add(filter);
            return filter;
        }

        [Fact]
        public void StarredItemsPass_AndTheOthersWhenInverted()
        {
            Group group;
            var filter = NewFilter(out group);
            var starred = Item(true);
            var plain = Item(false);

            var itemsFilter = filter.CreateFilter();
            Assert.True(itemsFilter.PassesFilter(starred));
            Assert.False(itemsFilter.PassesFilter(plain));

            filter.IsInverted = true;
            var inverted = filter.CreateFilter();
            Assert.False(inverted.PassesFilter(starred));
            Assert.True(inverted.PassesFilter(plain));
            // Inversion changes which items pass, not which items the filter is about.
            Assert.True(inverted.TargetsItem(starred));
        }

        [Fact]
        public void ActiveState_IsKeptByTheGroup()
        {
            Group group;
            var filter = NewFilter(out group);

            Assert.True(filter.Activate());
            Assert.True(filter.IsActive);
            Assert.Equal(new[] { filter.ID }, group.ActiveFilters.Select(f => f.ID));

            Assert.True(filter.Deactivate());
            Assert.False(filter.IsActive);
            Assert.Empty(group.ActiveFilters);
        }

        [Fact]
        public void ActivationAskedWhileDisabled_AppliesWhenEnabledAgain()
        {
            Group group;
            var filter = NewFilter(out group);

            filter.IsEnabled = false;
            Assert.False(filter.Activate());
            Assert.False(filter.IsActive);

            filter.IsEnabled = true;
            Assert.True(filter.IsActive);
        }

        [Fact]
        public void DisablingAnActiveFilter_DeactivatesItUntilEnabled()
        {
            Group group;
            var filter = NewFilter(out group);
            filter.Activate();

            filter.IsEnabled = false;
            Assert.False(filter.IsActive);

            filter.IsEnabled = true;
            Assert.True(filter.IsActive);
        }

        [Fact]
        public void AnItemWhoseMaxVersionChangesIsCountedUnderItsNewVersionOnly()
        {
            // The dispatcher's work is run here, on the test thread, once the filter's worker posted it.
            var posted = new BlockingCollection<Action>();
            var dispatcher = new Mock<IDispatcherService>();
            dispatcher.Setup(d => d.BeginInvoke(It.IsAny<Action>(), It.IsAny<CancellationToken>(), It.IsAny<DispatcherPriority>()))
                .Callback<Action, CancellationToken, DispatcherPriority>((action, token, priority) => posted.Add(action));
            var filter = new ByMaxVersionItemsFilter(new ModelItemsSubfilterFiltersGroup(dispatcher.Object), dispatcher.Object);
            var data = new MaxFileFormatData { MaxVersion = "2019" };
            var item = new Mock<IBaseItem>();
            item.Setup(i => i.FileFormatData).Returns(data);
            var container = new Mock<IItemsContainer>();
            container.Setup(c => c.GetEnumerator()).Returns(() => new List<ItemSupplyResult> { new ItemSupplyResult(item.Object) }.GetEnumerator());

            filter.AttachToContainer(container.Object);
            data.MaxVersion = "2021";
            container.Raise(c => c.FileFormatDataChanged += null, container.Object, ObjectChangeEventArgs.Create<FileFormatData>(data, MaxFileFormatDataProperties.MaxVersion, "2021"));
            Action next;
            while (posted.TryTake(out next, 1000))
                next();

            Assert.Equal(new[] { "2021: 1" }, filter.DynamicEntries.Select(e => e.DisplayName + ": " + e.ItemsCount));
        }
    }
}
