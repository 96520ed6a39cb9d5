using System;
using System.IO;
using System.Linq;
using System.Threading;
using Connecter.Components.GeneratePreviewsWithStudios;
using Connecter.IO;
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
