/*
 * Groups gallery items into stacks by file name. Each name is split into a title and an optional
 * trailing number, and titles are compared either fuzzily or exactly without case, depending on
 * StackingSettings. TryStackItem adds an item to the first existing stack that holds a matching
 * item. CreateStack starts a new ItemName stack from an item.
 */
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;

namespace Connecter.ViewModels.Gallery
{
    class ByNameItemsStacker : IItemsStacker
    {
        const string _ID = "841b2d34-fcc1-4319-b5ed-7bd1420a410a";

        readonly IItemNameExtractor mNameExtractor;
        readonly Func<string, string, bool> mNameComparer;

        public string ID { get { return _ID; } }

        public ItemsStackType StackType { get { return ItemsStackType.ItemName; } }

        public ByNameItemsStacker(StackingSettings stackingSettings)
        {
            mNameExtractor = GetNameExtractor();
            mNameComparer = GetNameComparer(stackingSettings);
        }

        public ItemsStack CreateStack(ItemSupplyResult supplyResult)
        {
            return new ItemsStack(StackType, supplyResult);
        }

        /// <summary>
        /// Stacks are scanned in order, and the item joins the first stack containing any matching
        /// item. The result is false when nothing matches, including when no stacks are given.
        /// </summary>
        public bool TryStackItem(ItemSupplyResult supplyResult, IEnumerable<ItemsStack> stacks)
        {
            var baseItem = supplyResult.Result;
            var itemNameInfo = mNameExtractor.Extract(baseItem.FileName);
            foreach (var stack in stacks)
            {
                for (int i = 0; i < stack.Items.Count; i++)
                {
                    var currentStackedItem = stack.Items[i].Result;
                    if (ItemMatchesStackedItem(baseItem, itemNameInfo, currentStackedItem))
                    {
                        stack.AddItem(supplyResult);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Titles must match first. If either name carries a number, the items also need the same
        /// number or the same extension. For example, Beach_1.jpg and Beach_1.raw stack,
        /// Beach_1.jpg and Beach_2.jpg stack, but Beach_1.jpg and Beach_2.raw do not.
        /// </summary>
        bool ItemMatchesStackedItem(IBaseItem item, FileNameInfo itemNameInfo, IBaseItem currentStackedItem)
        {
            var referenceItemNameInfo = mNameExtractor.Extract(currentStackedItem.FileName);
            if (mNameComparer(itemNameInfo.Title, referenceItemNameInfo.Title))
            {
                if (itemNameInfo.IsNumbered || referenceItemNameInfo.IsNumbered)
                {
                    if (itemNameInfo.HasSameNumberAs(referenceItemNameInfo) || item.HasSameExtensionAs(currentStackedItem))
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        IItemNameExtractor GetNameExtractor()
        {
            return ItemNameExtractors.WithoutSuffixesExtractor;
        }

        Func<string, string, bool> GetNameComparer(StackingSettings stackingSettings)
        {
            // The choice is fixed at construction, so changing the settings later does not affect
            // this stacker.
            return stackingSettings.EnableFuzzyMatching ? new Func<string, string, bool>(StringMatcher.FuzzyMatch) : new Func<string, string, bool>(StringMatcher.ExactMatchNoCase);
        }
    }
}
