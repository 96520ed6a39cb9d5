/*
 * Include builder for folder patterns. It narrows the descriptor list to the types a folder
 * pattern may use and exposes the base builder's pattern as an IFoldersMatchPattern.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;

namespace Connecter.Components.AutoAssignPreviews
{
    [Export(typeof(IMatchPatternBuilder<IFoldersMatchPattern>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class FoldersMatchPatternBuilder: MatchPatternBuilderBase, IMatchPatternBuilder<IFoldersMatchPattern>
    {
        public override IEnumerable<IMatchPatternEntryDescriptor> ItemDescriptors
        {
            get 
            { 
                // Leaves out ItemName, ImageFolderName and ItemFolderName, so folder patterns use
                // only the other descriptor types. The filter runs again on each enumeration.
                return PatternEntryDescriptors.Descriptors.Where(desc => 
                    desc.EntryType != PatternEntryType.ItemName 
                    && desc.EntryType != PatternEntryType.ImageFolderName 
                    && desc.EntryType != PatternEntryType.ItemFolderName);
            }
        }

        public IFoldersMatchPattern Pattern
        {
            get { return this.MatchPattern; }
        }
    }
}
