using System.Linq;
using Connecter.Components.FilenameAnalizer;
using Xunit;

namespace Connecter.Tests.Components
{
    // The filename analyzer as auto-assign previews and the material commands call it: a name
    // without extension split on '_', '-' and ' ' and each part classified.
    public class FilenameAnalizerTests
    {
        private static string Describe(string fileName)
        {
            var tokens = new FilenameAnalizer().Analize(fileName, null);
            return string.Join(" | ", tokens.Select(t => t.Name + ":" + t.ClassifierType.Type));
        }

        [Theory]
        // Renderer aliases give the renderer's name; a numbered preview and a "k" resolution.
        [InlineData("Chair_VRay_preview_2_4k", "Chair:Unclassified | V-Ray:Renderer | preview2:Preview | 4k:Resolution")]
        // Neighbouring unclassified parts join; a texture map name from the PBR registry.
        [InlineData("brick_wall_diffuse", "brickwall:Unclassified | diffuse:Texture")]
        // A date split by '-' becomes one date token.
        [InlineData("sofa_12-05-2019", "sofa:Unclassified | 12052019:Date")]
        // A version with a variant letter.
        [InlineData("lamp_v3a", "lamp:Unclassified | v3a:VariantOfVersion")]
        public void Parts_of_a_name_get_their_classifiers(string fileName, string expected)
        {
            Assert.Equal(expected, Describe(fileName));
        }

        [Fact]
        public void No_name_or_only_delimiters_gives_no_tokens()
        {
            var analizer = new FilenameAnalizer();

            Assert.Empty(analizer.Analize(null, null));
            Assert.Empty(analizer.Analize("__", null));
        }

        [Fact]
        public void A_part_with_brackets_is_found_in_the_name_as_written()
        {
            var token = new Token("(2)");

            Assert.Equal("(2)", token.GetValueInText("sofa_(2)"));
        }
    }
}
