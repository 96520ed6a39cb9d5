using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Components.ModelsVisualizer;
using Connecter.Components.ModelsVisualizer.PBR;
using Connecter.Extensibility;
using Connecter.IO;
using Moq;
using Sybelio.OpenGL.PBR;
using Xunit;

namespace Connecter.Tests.Components
{
    /// <summary>
    /// The material viewer's UI-free cores: the missing maps a failed material load reports, and the
    /// viewer settings kept per parameter-set Guid.
    /// </summary>
    public class ModelsVisualizerMaterialTests
    {
        [Fact]
        public void MissingMapsOfAFailedLoadAreReportedAsTheSameSlots()
        {
            var source = MaterialSource.FromFilePath("/tmp/rock.zip".ToFilePath());
            var loadResult = PbrMaterialLoadResult.WithMissingMaps(new[] { GLPbrTextureSlotType.Height, GLPbrTextureSlotType.Roughness });

            var result = loadResult.CreateFailedLoadMaterialResult(source);

            // The viewer's slot set lists Bump and Displacement before Height: a value carried by
            // its number would come out as another slot.
            Assert.Equal(new[] { Connecter.Components.ModelsVisualizer.PbrTextureSlotType.Height, Connecter.Components.ModelsVisualizer.PbrTextureSlotType.Roughness }, result.MissingMaps.ToArray());
        }

        [Fact]
        public void ParameterSetsAreStoredPerGuidAndAViewerOfAGuidAlreadyShowingTakesItsValues()
        {
            var provider = new ModelVisualizerSettingsProvider(InMemorySettings().Object);
            var guid = ModelRenderingSettingsParams.AssimpRendererParamSetGuid;
            var first = new ParameterSet();
            first.Add(ModelRenderingSettingsParams.FlipYZAxesDescriptor, true);

            // Reading a stored set back parses its values through WPF types (not here under Mono).
            provider.SaveParameterSet(guid, first);
            Assert.True(provider.ExistParameterSet(guid));
            Assert.False(provider.ExistParameterSet(Guid.NewGuid()));

            // A viewer opened while another of the same Guid is showing takes its values.
            provider.RegisterOrSyncActiveParamSet(guid, first);
            var second = new ParameterSet();
            second.Add(ModelRenderingSettingsParams.FlipYZAxesDescriptor, false);
            provider.RegisterOrSyncActiveParamSet(guid, second);
            Assert.Equal(true, second.GetValue(ModelRenderingSettingsParams.FlipYZAxesDescriptor));
        }

        [Fact]
        public void HdrLoadModeIsStoredAndOnlyAChangeIsAnnounced()
        {
            var provider = new ModelVisualizerSettingsProvider(InMemorySettings().Object);
            var changes = 0;
            provider.HdrLoadModeChanged += (s, e) => changes++;

            provider.HdrLoadMode = HdrLoadMode.LowResolution;
            provider.HdrLoadMode = HdrLoadMode.LowResolution;

            Assert.Equal(HdrLoadMode.LowResolution, provider.HdrLoadMode);
            Assert.Equal(1, changes);
        }

        /// <summary>
        /// Strings kept by key; enums read back by name, as the store does.
        /// </summary>
        private static Mock<IPluginSettingsProvider> InMemorySettings()
        {
            var store = new Dictionary<ushort, string>();
            var settings = new Mock<IPluginSettingsProvider>();
            settings.Setup(p => p.Exists(It.IsAny<ushort>())).Returns((ushort k) => store.ContainsKey(k));
            settings.Setup(p => p.SetStringValue(It.IsAny<ushort>(), It.IsAny<string>())).Callback((ushort k, string v) => store[k] = v);
            settings.Setup(p => p.TryGetStringValue(It.IsAny<ushort>())).Returns((ushort k) => store.TryGetValue(k, out var v) ? v : null);
            settings.Setup(p => p.TryGetEnumValue(It.IsAny<ushort>(), It.IsAny<HdrLoadMode>()))
                .Returns((ushort k, HdrLoadMode d) => store.TryGetValue(k, out var v) ? (HdrLoadMode)Enum.Parse(typeof(HdrLoadMode), v) : d);
            return settings;
        }
    }
}
