/*
 * Exposes the shared pattern-building logic as an image-name pattern builder through MEF, offering
 * every descriptor in PatternEntryDescriptors; the NonShared policy gives each importer its own
 * builder and therefore its own pattern.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Connecter.Components.AutoAssignPreviews
{
    /// <summary>
    /// Builds pattern that describes name of image file.    
    /// </summary>        
    [Export(typeof(IMatchPatternBuilder<IImagesMatchPattern>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class ImagesMatchPatternBuilder : MatchPatternBuilderBase, IMatchPatternBuilder<IImagesMatchPattern>
    {
        public override IEnumerable<IMatchPatternEntryDescriptor> ItemDescriptors
        {
            get { return PatternEntryDescriptors.Descriptors; }
        }

        public IImagesMatchPattern Pattern
        {
            get { return MatchPattern; }
        }
    }
}
