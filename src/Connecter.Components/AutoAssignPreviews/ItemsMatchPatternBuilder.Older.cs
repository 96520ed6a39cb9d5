using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Components.AutoAssignPreviews
{
    [Export(typeof(IMatchPatternBuilder<IItemsMatchPattern>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class ItemsMatchPatternBuilder : MatchPatternBuilderBase, IMatchPatternBuilder<IItemsMatchPattern>
    {        
        /// <summary>
        /// 3D file patterns exclude the 3D file's own name and the image folder name. Unlike folder
        /// patterns, they keep the 3D file folder name.
        /// </summary>
        public override IEnumerable<IMatchPatternEntryDescriptor> ItemDescriptors
        {
            get { return PatternEntryDescriptors.Descriptors.Where
                                                       (desc => desc.EntryType != PatternEntryType.ItemName &&
                                                                desc.EntryType != PatternEntryType.ImageFolderName); }
        }

        public IItemsMatchPattern Pattern
        {
            get { return MatchPattern; }
        }
    }
}
