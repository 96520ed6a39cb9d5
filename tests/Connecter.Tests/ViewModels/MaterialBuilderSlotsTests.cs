using System;
using System.Linq;
using Connecter.ViewModels.MaterialBuilder;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The material builder lists one slot per Connecter.PbrTextureSlotType but Unknown, ordered
    /// by TextureSlotOrderingPriorities and named by TextureSlotNameProvider.
    /// </summary>
    public class MaterialBuilderSlotsTests
    {
        [Fact]
        public void SlotsAreOrderedByPriorityAndAmbientOcclusionIsShortened()
        {
            var ordered = Enum.GetValues(typeof(PbrTextureSlotType)).Cast<PbrTextureSlotType>()
                              .Where(s => s != PbrTextureSlotType.Unknown)
                              .OrderBy(TextureSlotOrderingPriorities.Get)
                              .Select(TextureSlotNameProvider.GetSlotName)
                              .Take(9);

            Assert.Equal(new[] { "BaseColor", "Roughness", "Normal", "Metallic", "Specular", "Opacity", "Emissive", "A.Occlusion", "Height" },
                         ordered);
        }
    }
}
