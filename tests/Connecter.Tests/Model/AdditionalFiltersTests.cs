using System.Linq;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.ItemsFilters;
using Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup;
using Moq;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// The additional filters group's pass rule over the hidden, missing and starred filters.
    /// (The group itself imports services whose interfaces name WPF types, so its filters sit in a
    /// plain plugins group here.)
    /// </summary>
    public class AdditionalFiltersTests
    {
        private class Group : ItemsFiltersPluginGroupBase
        {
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

        private static IBaseItem Item(bool hidden, bool missing, bool starred)
        {
            var item = new Mock<IBaseItem>();
            item.Setup(i => i.IsHidden).Returns(hidden);
            item.Setup(i => i.IsFileMissingInFS).Returns(missing);
            item.Setup(i => i.IsStarred).Returns(starred);
            return item.Object;
        }

        [Fact]
        public void HiddenAndMissingItems_AreLeftOutUnlessTheSettingsOrTheirFilterShowThem()
        {
            var group = new Group();
            var hiddenFilter = new HiddenItemsFilter(group, null);
            var starredFilter = new StarredItemsFilter(group, null);
            group.Add(hiddenFilter);
            group.Add(new MissingItemsFilter(group, null));
            group.Add(starredFilter);
            var settings = new AdditionalItemsFiltersSettings();
            System.Func<IItemsFilterGroup> build = () => AdditionalItemsFilterGroup.CreateFilterGroup(group,
                group.ActiveFilters.Cast<ItemsFilterPluginBase>().Select(f => f.CreateFilter()).ToArray(), settings.ToOptions());

            var plain = Item(false, false, false);
            var hidden = Item(true, false, false);
            var missing = Item(false, true, false);
            var starred = Item(false, false, true);

            var byDefault = build();
            Assert.True(byDefault.PassesGroup(plain));
            Assert.False(byDefault.PassesGroup(hidden));
            Assert.False(byDefault.PassesGroup(missing));

            settings.ShowHiddenItems = true;
            settings.ShowMissingItems = true;
            var shown = build();
            Assert.True(shown.PassesGroup(hidden));
            Assert.True(shown.PassesGroup(missing));

            // The active hidden filter shows hidden items whatever the settings; active filters
            // all have to pass.
            settings.ShowHiddenItems = false;
            hiddenFilter.Activate();
            var hiddenOnly = build();
            Assert.True(hiddenOnly.PassesGroup(hidden));
            Assert.False(hiddenOnly.PassesGroup(plain));

            hiddenFilter.Deactivate();
            starredFilter.Activate();
            var starredOnly = build();
            Assert.True(starredOnly.PassesGroup(starred));
            Assert.False(starredOnly.PassesGroup(plain));
        }
    }
}
