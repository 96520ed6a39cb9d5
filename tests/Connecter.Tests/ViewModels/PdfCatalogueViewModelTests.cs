using System.Collections.Generic;
using Connecter.ViewModels.PDFCatalogueGnerator;
using Moq;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The "Export catalog" window's options are stored under the tool's settings keys when the
    /// window disposes its view model, and the next window opened reads them back.
    /// </summary>
    public class PdfCatalogueViewModelTests
    {
        private static IComponentSettingsProvider CreateProvider(Dictionary<ushort, bool> store)
        {
            var provider = new Mock<IComponentSettingsProvider>();
            provider.Setup(p => p.TryGetBoolValue(It.IsAny<ushort>(), It.IsAny<bool>()))
                    .Returns((ushort key, bool defaultIfNotFound) => store.TryGetValue(key, out var value) ? value : defaultIfNotFound);
            provider.Setup(p => p.SetBoolValue(It.IsAny<ushort>(), It.IsAny<bool>()))
                    .Callback((ushort key, bool value) => store[key] = value);
            return provider.Object;
        }

        [Fact]
        public void Options_SavedOnDispose_AreReadBackByTheNextWindow()
        {
            var store = new Dictionary<ushort, bool>();
            var first = new PDFCatalogueGeneratorViewModel(CreateProvider(store), null, null, null, null, null);
            Assert.True(first.ShowFileNames);
            Assert.True(first.ShowCatalogueName);
            Assert.False(first.ReplaceFileNamesWithNumbers);
            Assert.False(first.ExportSelectedFilesOnly);

            first.ShowFileNames = false;
            first.ReplaceFileNamesWithNumbers = true;
            first.ExportSelectedFilesOnly = true;
            first.Dispose();

            Assert.False(store[PDFCatalogueGeneratorSettingsKeys.ShowFileNames]);
            Assert.True(store[PDFCatalogueGeneratorSettingsKeys.ReplaceFileNamesWithNumbers]);
            Assert.True(store[PDFCatalogueGeneratorSettingsKeys.ExportSelectedFilesOnly]);
            Assert.True(store[PDFCatalogueGeneratorSettingsKeys.ShowCatalogueName]);

            var next = new PDFCatalogueGeneratorViewModel(CreateProvider(store), null, null, null, null, null);
            Assert.False(next.ShowFileNames);
            Assert.True(next.ReplaceFileNamesWithNumbers);
            Assert.True(next.ExportSelectedFilesOnly);
            Assert.True(next.ShowCatalogueName);
        }
    }
}
