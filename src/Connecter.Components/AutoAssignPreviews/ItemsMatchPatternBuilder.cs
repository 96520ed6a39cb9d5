/*
 * Include builder for item patterns. It limits the descriptors an item pattern may use and exposes
 * the base builder's pattern as an IItemsMatchPattern.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;

namespace Connecter.Components.AutoAssignPreviews
{
    [Export(typeof(IMatchPatternBuilder<IItemsMatchPattern>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class ItemsMatchPatternBuilder: MatchPatternBuilderBase, IMatchPatternBuilder<IItemsMatchPattern>
    {
        public override IEnumerable<IMatchPatternEntryDescriptor> ItemDescriptors
        {
            get 
            { 
                // ItemFolderName stays allowed: when an item is matched on its own, it is replaced
                // by the item's directory name. ItemName and ImageFolderName are left out.
                return PatternEntryDescriptors.Descriptors.Where(desc => 
                    (desc.EntryType != PatternEntryType.ImageFolderName)
                    && (desc.EntryType != PatternEntryType.ItemName));
            }
        }

        public IItemsMatchPattern Pattern
        {
            get 
            { 
                return this.MatchPattern; 
            }
        }
    }
}
