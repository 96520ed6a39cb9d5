/*
 * Include builder for image patterns. It offers every entry descriptor and exposes the base
 * builder's pattern as an IImagesMatchPattern.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Connecter.Components.AutoAssignPreviews
{
    [Export(typeof(IMatchPatternBuilder<IImagesMatchPattern>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class ImagesMatchPatternBuilder: MatchPatternBuilderBase, IMatchPatternBuilder<IImagesMatchPattern>
    {
        public override IEnumerable<IMatchPatternEntryDescriptor> ItemDescriptors
        {
            get 
            { 
                // No filter is applied. Image patterns may use every type, including ItemName and
                // both folder names, which IsMatch(image, item) fills in.
                return PatternEntryDescriptors.Descriptors;
            }
        }

        public IImagesMatchPattern Pattern
        {
            get 
            { 
                return this.MatchPattern; 
            }
        }
    }
}
