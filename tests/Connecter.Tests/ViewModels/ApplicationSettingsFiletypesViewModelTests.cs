using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The file-types settings page saves a custom extension into its type's list and turns it on
    /// in the active extensions (the calls ApplicationSettingsFiletypesViewModel.ApplyAction makes);
    /// the item type system then resolves files of that extension to the type, and keeps it.
    /// </summary>
    public class ApplicationSettingsFiletypesViewModelTests
    {
        internal static IComponentSettingsProvider CreateProvider(Dictionary<ushort, string> store)
        {
            var provider = new Mock<IComponentSettingsProvider>();
            provider.Setup(p => p.Exists(It.IsAny<ushort>())).Returns((ushort key) => store.ContainsKey(key));
            // As the component settings file does, a missing string reads as empty.
            provider.Setup(p => p.TryGetStringValue(It.IsAny<ushort>()))
                    .Returns((ushort key) => store.TryGetValue(key, out var value) ? value : string.Empty);
            provider.Setup(p => p.GetStringValue(It.IsAny<ushort>()))
                    .Returns((ushort key) => store.TryGetValue(key, out var value) ? value : null);
            provider.Setup(p => p.SetStringValue(It.IsAny<ushort>(), It.IsAny<string>()))
                    .Callback((ushort key, string value) => store[key] = value);
            return provider.Object;
        }

        [Fact]
        public void CustomModelExtension_IsRecognizedAsModelAndKept()
        {
            var store = new Dictionary<ushort, string>();
            IItemTypeSystem types = new Connecter.Model.ItemsTypeSystem.ItemsTypeSystem(CreateProvider(store));
            Assert.Equal(ItemTypeID.Unknown, types.CreateTypeResolver().ResolveTypeID(FileExtension.Create(".qqz")));

            // Apply: the custom model list, then the enabled extensions plus the new one.
            types.SetCustomExtensions(types.ModelItemType, new[] { ".qqz" }.ToFileExtensions());
            var filter = FilesFilter.AddExtensionsToFilter(new FilesFilter(), types.ActiveExtensions.Select(e => e.Value));
            filter = FilesFilter.AddExtensionsToFilter(filter, new[] { ".qqz" });
            types.SetActiveExtensions(filter.Extensions.ToFileExtensions());

            Assert.Equal(ItemTypeID.Model, types.CreateTypeResolver().ResolveTypeID(FileExtension.Create(".qqz")));
            Assert.Contains("*.qqz;", types.GlobalFileTypesList);

            IItemTypeSystem reloaded = new Connecter.Model.ItemsTypeSystem.ItemsTypeSystem(CreateProvider(store));
            Assert.Contains(".qqz", reloaded.ModelItemType.CustomExtensions.Select(e => e.Value));
            Assert.Contains("*.qqz;", reloaded.GlobalFileTypesList);
        }
    }
}
