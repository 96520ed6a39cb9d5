using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Sybelio.FileFormats.Core;
using Sybelio.FileFormats.Ies;
using Xunit;

namespace Connecter.Tests.FileFormats
{
    public class IesPreviewTests
    {
        private class Context : IApplicationContext
        {
            public string TemporaryDataDirectory { get; set; }
            public string PluginsDataDirectory { get; set; }
        }

        private static Context NewContext()
        {
            var root = Path.Combine(Path.GetTempPath(), "ies-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return new Context { TemporaryDataDirectory = root, PluginsDataDirectory = Path.Combine(root, "plugins") };
        }

        [Fact]
        public void GeneratesPreviewsOfAnIesFileWithTheEmbeddedViewer()
        {
            var context = NewContext();
            var source = Path.Combine(context.TemporaryDataDirectory, "spot.ies");
            File.WriteAllText(source, "IESNA:LM-63-2002\nTILT=NONE\n");
            var generator = new IesAutoPreviewsGenerator();

            generator.Initialize(context);
            var previews = generator.GeneratePreviews(source, context.TemporaryDataDirectory).ToList();

            Assert.Equal(Path.Combine(context.PluginsDataDirectory, "IesViewer", "IESviewer350.exe"), generator.IesViewerFullPath);
            Assert.Equal(2, previews.Count);
            using (var image = new Bitmap(previews[0]))
                Assert.Equal(800, image.Width);
        }

        [Fact]
        public void AViewerLeftByAnotherVersionIsReplaced()
        {
            var context = NewContext();
            var viewerDirectory = Path.Combine(context.PluginsDataDirectory, "IesViewer");
            Directory.CreateDirectory(viewerDirectory);
            var oldViewer = Path.Combine(viewerDirectory, "IESviewer300.exe");
            File.WriteAllText(oldViewer, "old");

            var generator = new IesAutoPreviewsGenerator();
            generator.Initialize(context);

            Assert.False(File.Exists(oldViewer));
            Assert.True(new FileInfo(generator.IesViewerFullPath).Length > 3);
        }
    }
}
