using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Components.GeneratePreviewsWithStudios;
using Connecter.IO;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Components
{
    // The render-with-studio templates kept as JSON files in the studios library's Templates
    // folder, as the previews-with-studios window lists, saves and removes them.
    public class PreviewStudioTemplatesTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "ctools-studios-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(mRoot))
            {
                Directory.Delete(mRoot, true);
            }
        }

        [Fact]
        public void Saved_templates_are_listed_updated_in_place_and_removed()
        {
            var service = new StudiosInFileSystemService(new FileSystem()) { StudiosLibraryRootDirectoryPath = DirectoryPath.Create(mRoot) };
            Assert.Empty(service.GetTemplates(CancellationToken.None));

            var template = new RenderWithStudioTemplate(Guid.NewGuid(), "Turntable", DateTime.Now, new Guid[0]);
            service.AddOrUpdateTemplate(template);
            template.Name = "Turntable 4k";
            service.AddOrUpdateTemplate(template);

            var listed = service.GetTemplates(CancellationToken.None).Single();
            Assert.Equal(template.Guid, listed.Guid);
            Assert.Equal("Turntable 4k", listed.Name);

            service.RemoveTemplate(listed);
            Assert.Empty(service.GetTemplates(CancellationToken.None));
        }

        // "Add new template" in the window (StudioTemplatesViewModel.AddNewTemplateCommand) hands
        // the manager the selected studios; the template it lists back names those studios, which
        // is what the Templates drop-down's filter (PassesFilter) matches the studios against.
        // The services the template calls never reach stay null (several name WPF types, which
        // Moq can't proxy under Mono).
        [Fact]
        public async Task A_template_added_from_the_selected_studios_is_listed_with_those_studios()
        {
            Directory.CreateDirectory(mRoot);
            var settingsManager = new Mock<Connecter.ISettingsManager>();
            settingsManager.Setup(m => m.ComponentsDataDirectory).Returns(DirectoryPath.Create(Path.Combine(mRoot, "data")));
            var settingsProvider = new Mock<IItemPreviewWithStudioGenerationSettingsProvider>();
            settingsProvider.Setup(p => p.StudiosDirectoryPath).Returns(DirectoryPath.Create(mRoot));
            var manager = new ItemPreviewWithStudioGenerationManager(
                new Mock<Connecter.Web.IWebClient>().Object, new Mock<Connecter.DataAccess.ISQLiteUtil>().Object, new FileSystem(),
                null, settingsManager.Object, null, null, null, null, null, new Mock<Connecter.IPermissionsManager>().Object, null,
                settingsProvider.Object, new IItemPreviewWithStudioGenerator[0]);
            var studios = new[] { Guid.NewGuid(), Guid.NewGuid() }.Select(g => Mock.Of<IPreviewRenderingStudio>(s => s.Guid == g)).ToArray();

            await manager.AddTemplateAsync("Turntable", studios);
            var result = await manager.GetTemplatesAsync(CancellationToken.None);

            var template = Assert.Single(result.Templates);
            Assert.Equal("Turntable", template.Name);
            Assert.Equal(studios.Select(s => s.Guid), template.StudioGuids);
        }

        [Fact]
        public void An_unreadable_template_file_is_skipped()
        {
            var service = new StudiosInFileSystemService(new FileSystem()) { StudiosLibraryRootDirectoryPath = DirectoryPath.Create(mRoot) };
            var template = new RenderWithStudioTemplate(Guid.NewGuid(), "Closeup", DateTime.Now, new Guid[0]);
            service.AddOrUpdateTemplate(template);
            File.WriteAllText(Path.Combine(mRoot, "Templates", "broken.json"), "{ not json");

            Assert.Equal(new[] { "Closeup" }, service.GetTemplates(CancellationToken.None).Select(t => t.Name));
        }
    }
}
