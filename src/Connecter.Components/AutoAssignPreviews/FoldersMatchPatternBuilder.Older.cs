using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Components.AutoAssignPreviews
{
    /// <summary>
    /// Folder patterns offer every entry type except the 3D file's name, the image folder name and
    /// the 3D file's folder name. NonShared gives each import its own builder.
    /// </summary>
    [Export(typeof(IMatchPatternBuilder<IFoldersMatchPattern>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class FoldersMatchPatternBuilder : MatchPatternBuilderBase, IMatchPatternBuilder<IFoldersMatchPattern>
    {        
        public override IEnumerable<IMatchPatternEntryDescriptor> ItemDescriptors
        {
            get { return PatternEntryDescriptors.Descriptors.Where
                                                       (desc => desc.EntryType != PatternEntryType.ItemName    && 
                                                                desc.EntryType != PatternEntryType.ImageFolderName && 
                                                                desc.EntryType != PatternEntryType.ItemFolderName); }
        }

        public IFoldersMatchPattern Pattern
        {
            get { return MatchPattern; }
        }
    }
}
