using System.IO;
using Connecter.Components.AutoAssignPreviews;
using Connecter.IO;
using Connecter.ViewModels;
using Connecter.ViewModels.AutoAssignPreviews_v2;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// One slot of the v2 auto-assign window's pattern pair: the asset, preview 1 or preview 2,
    /// all three reading and writing one shared FileWithImagesPair.
    /// </summary>
    public class PatternPairEntryViewModelTests
    {
        [Fact]
        public void A_preview_slot_of_a_pair_without_that_preview_shows_no_file()
        {
            var pair = new FileWithImagesPair(Path.Combine(Path.GetTempPath(), "models", "chair.obj").ToFilePath(), null, null);

            var slot = new PatternPairEntryViewModel(null, null, null, PatternPairMode.New, pair, PatternPairEntryType.Preview1, null);

            Assert.Null(slot.Filename);
            Assert.False(slot.IsFileSelected);
        }

        [Fact]
        public void An_existing_pattern_pair_hides_its_empty_preview_slots_from_the_start()
        {
            var pair = new FileWithImagesPair(Path.Combine(Path.GetTempPath(), "models", "chair.obj").ToFilePath(), null, null);

            var pairViewModel = new PatternPairViewModel(null, null, null, PatternPairMode.Existing, pair, null);

            Assert.True(pairViewModel.PatternPairEntryItemViewModel.IsVisible);
            Assert.False(pairViewModel.PatternPairEntryPreview1ViewModel.IsVisible);
            Assert.False(pairViewModel.PatternPairEntryPreview2ViewModel.IsVisible);
        }
    }
}
