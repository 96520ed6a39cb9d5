using Connecter.IO;
using Connecter.ViewModels.Gallery;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The gallery stacks items whose names give the same title; the extractors split a file name
    /// into that title and a trailing number.
    /// </summary>
    public class ItemNameExtractorsTests
    {
        [Theory]
        [InlineData("logo_3.png", "logo", 3)]
        [InlineData("0042.jpg", null, 42)]
        [InlineData("logo.png", "logo", -1)]
        public void WithoutSuffixes_SplitsTitleAndTrailingNumber(string fileName, string title, int number)
        {
            FileNameInfo info = ItemNameExtractors.WithoutSuffixesExtractor.Extract(FileName.Create(fileName));

            Assert.Equal(title, info.Title);
            Assert.Equal(number, info.Number);
            Assert.Equal(number > -1, info.IsNumbered);
        }

        [Fact]
        public void WithSuffixes_MapsTheMapsOfOneMaterialToOneTitle()
        {
            var extractor = ItemNameExtractors.WithSuffixesExtrator;

            FileNameInfo diffuse = extractor.Extract(FileName.Create("Chair_diffuse_02.jpg"));
            FileNameInfo roughness = extractor.Extract(FileName.Create("Chair roughness.jpg"));

            Assert.Equal("Chair", diffuse.Title);
            Assert.Equal(2, diffuse.Number);
            Assert.Equal("Chair", roughness.Title);
            Assert.False(roughness.IsNumbered);
        }

        [Fact]
        public void WithSuffixes_KeepsASuffixThatIsTheWholeNameOrNotSeparated()
        {
            var extractor = ItemNameExtractors.WithSuffixesExtrator;

            Assert.Equal("diffuse", extractor.Extract(FileName.Create("diffuse.png")).Title);
            Assert.Equal("Chairdiffuse", extractor.Extract(FileName.Create("Chairdiffuse.png")).Title);
        }
    }
}
