using System;
using System.IO;
using System.Xml.Linq;
using Connecter.IO;
using Connecter.Model;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// Slips mended in the Model.
    /// </summary>
    public class SlipsTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "ModelSlips_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(mDirectory))
                Directory.Delete(mDirectory, true);
        }

        [Fact]
        public void FreshComponentSettingsFile_CarriesTheComponentName()
        {
            var settingsManager = new Mock<ISettingsManager>();
            settingsManager.Setup(m => m.ComponentsDataDirectory).Returns(DirectoryPath.Create(mDirectory));

            new ComponentSettingsProvider(new FileSystem(), settingsManager.Object).Initialize("Lightbox");

            var document = XDocument.Load(Path.Combine(mDirectory, "Lightbox", "LightboxSettings.xml"));
            Assert.Equal("Lightbox", (string)document.Root.Element("component").Attribute("name"));
        }
    }
}
