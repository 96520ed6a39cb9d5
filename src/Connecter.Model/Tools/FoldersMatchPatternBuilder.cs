/*
 * Builds folder match patterns from every known entry descriptor except Extension, ItemSize and
 * LastModified, and exposes the built pattern through the folder pattern interface.
 */
using Connecter.Tools;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Model.Tools
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IMatchPatternBuilder<IFoldersMatchPattern>))]
    class FoldersMatchPatternBuilder : MatchPatternBuilderBase, IMatchPatternBuilder<IFoldersMatchPattern>
    {
        public override IEnumerable<IMatchPatternEntryDescriptor> ItemDescriptors
        {
            // This filter also limits which types the base class's lookup and its new patterns
            // accept.
            get { return PatternEntryDescriptors.Descriptors.Where(desc => desc.EntryType != PatternEntryType.Extension && desc.EntryType != PatternEntryType.ItemSize && desc.EntryType != PatternEntryType.LastModified); }
        }

        public IFoldersMatchPattern Pattern => MatchPattern;
    }
}
