using Connecter.Components.FilenameAnalizer;
using Xunit;

namespace Connecter.Tests.Core
{
    public class TokenSequenceFilterTests
    {
        [Fact]
        public void A_pattern_without_a_free_asset_name_drops_sequences_that_carry_one()
        {
            var previewEntry = new MatchPatternEntry("preview", new PreviewClassifier(false), ExistenceMode.Required, ComparisonMode.Loose);
            var filter = new TokenSequenceFilter(ItemNameToPreviewNameMatch.None, new[] { previewEntry },
                TokenSequenceFilterDiscardOptions.DiscardSequencesWithAssetName);

            var withAssetName = new[] { new Token("chair", new UnclassifiedClassifier("chair")), new Token("preview", new PreviewClassifier(false)) };
            var classifiedOnly = new[] { new Token("preview", new PreviewClassifier(false)) };

            Assert.False(filter.PassesFilter(withAssetName));
            Assert.True(filter.PassesFilter(classifiedOnly));
        }
    }
}
