using System;
using System.Collections.Generic;
using System.IO;
using Connecter.IO;
using Connecter.Model;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// Settings kept in an xml file through the Model's CommonSettingsProvider, on a folder the
    /// test makes.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "ModelSettings_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(mDirectory))
                Directory.Delete(mDirectory, true);
        }

        private CommonSettingsProvider Open()
        {
            var provider = new CommonSettingsProvider(new FileSystem());
            provider.Initialize(DirectoryPath.Create(mDirectory), "user");
            return provider;
        }

        [Fact]
        public void SavedValues_AreReadBackByANewProvider()
        {
            var provider = Open();
            provider.SetStringValue(1, "left panel");
            provider.SetIntValue(2, 42);
            provider.SetDoubleValue(3, 0.25);
            provider.SetBoolValue(4, true);

            Assert.True(File.Exists(Path.Combine(mDirectory, "user.xml")));

            var reopened = Open();
            Assert.Equal("left panel", reopened.GetStringValue(1));
            Assert.Equal(42, reopened.GetIntValue(2));
            Assert.Equal(0.25, reopened.GetDoubleValue(3));
            Assert.True(reopened.GetBoolValue(4));
            Assert.Equal(7, reopened.TryGetIntValue(5, 7));
        }

        [Fact]
        public void SettingChanged_IsRaisedOnlyForARealChange()
        {
            var provider = Open();
            var changed = new List<ushort>();
            provider.SettingChanged += (s, e) => changed.Add(e.Value);

            provider.SetIntValue(2, 5);
            provider.SetIntValue(2, 5);
            provider.SetIntValue(2, 6);

            Assert.Equal(new ushort[] { 2, 2 }, changed);
        }

        [Fact]
        public void DeletedSetting_IsGoneAfterReload()
        {
            var provider = Open();
            provider.SetStringValue(1, "x");
            provider.DeleteSetting(1);

            Assert.False(Open().Exists(1));
        }

        [Fact]
        public void UnreadableFile_IsReplacedByTheDefaults()
        {
            Directory.CreateDirectory(mDirectory);
            File.WriteAllText(Path.Combine(mDirectory, "user.xml"), "<connecter><settings>");

            var provider = Open();

            Assert.False(provider.Exists(1));
            provider.SetStringValue(1, "after recovery");
            Assert.Equal("after recovery", Open().GetStringValue(1));
        }
    }
}
