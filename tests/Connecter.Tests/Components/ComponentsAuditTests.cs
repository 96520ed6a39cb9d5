using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Components.GeneratePreviewsWithStudios;
using Connecter.Components.ImageItemsCatalogger;
using Connecter.Components.ModelsVisualizer.Gltf;
using Connecter.Components.ModelsVisualizer.PBR;
using Connecter.Components.FilenameAnalizer;
using Connecter.Components.Integration.Cinema4D;
using Connecter.Components.Integration.Revit.ItemContextMenuCommands;
using Connecter.Components.Integration.UnrealEngine;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.Extensibility;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Moq;
using Sybelio.FileFormats.Images.HDR;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Components
{
    /// <summary>
    /// Faults found following the components' jobs.
    /// </summary>
    public class ComponentsAuditTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "components-audit-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(mRoot, true); } catch (IOException) { }
        }

        [Fact]
        public async Task The_studios_queue_history_database_is_created_with_the_table_it_reads()
        {
            var settings = new Mock<ISettingsManager>();
            settings.Setup(s => s.ComponentsDataDirectory).Returns(DirectoryPath.Create(mRoot));
            var sqlite = new SQLiteUtil();
            var storage = new FinishedActionsStorage(new FileSystem(), sqlite, settings.Object);

            storage.Initialize();

            var guid = Guid.NewGuid();
            var dbPath = Path.Combine(mRoot, "GeneratePreviewsWithStudios", "FinishedActionsStore.dcdb");
            SQLiteUtil.Insert(dbPath, "Actions", SqlFieldValuePair.Guid("Guid", guid), SqlFieldValuePair.String("WorkspaceID", "w"),
                SqlFieldValuePair.String("Action", "{}"), SqlFieldValuePair.Date("Date", DateTime.Today));
            Assert.Equal(guid, (await storage.GetGuidsAsync()).Single());
        }

        [Fact]
        public void The_rendering_resources_extracted_at_start_hold_every_file_named_and_the_studio_map_reads()
        {
            using (var archive = new ZipArchive(new MemoryStream(Connecter.Components.Properties.Resources.rendering_resources)))
            {
                foreach (var name in new[] { "studio.hdr", "ballroom_xs.exr", "greenwich_park_02_xs.exr", "modern_buildings_night_xs.exr",
                    "piazza_san_marco_xs.exr", "connecter_shaderball.obj" })
                    Assert.NotNull(archive.GetEntry(name));

                var data = new MemoryStream();
                using (var entry = archive.GetEntry("studio.hdr").Open())
                    entry.CopyTo(data);
                data.Position = 0;
                var studio = new HDRFileReader().ReadPixels(data);
                Assert.Equal(16, studio.Width);
                Assert.Equal(8, studio.Height);
            }
        }

        [Theory]
        [InlineData("Dog", "Animals/Cat")]
        [InlineData("Animals/Cat", "Dog")]
        public void A_keyword_path_on_the_ignore_list_is_ignored_whatever_entry_comes_first(string first, string second)
        {
            var options = new ImageItemsCatalogueOptions(false, false, false, '/', ImmutableArray<FileExtension>.Empty, ImmutableArray.Create(first, second));
            var action = new CatalogueImageItemsAction(null, null, null, null, null, null, null,
                new CatalogueImageItemsActionParams(ImmutableArray<DirectoryPath>.Empty, null, CancellationToken.None, options));
            var isTagIgnored = typeof(CatalogueImageItemsAction).GetMethod("IsTagIgnored", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(TagPath) }, null);

            Assert.True((bool)isTagIgnored.Invoke(action, new object[] { new TagPath(new[] { "Imported keywords", "Animals", "Cat" }) }));
            Assert.False((bool)isTagIgnored.Invoke(action, new object[] { new TagPath(new[] { "Imported keywords", "Animals" }) }));
        }

        [Fact]
        public void The_Unreal_Engine_integration_installer_is_offered_like_the_other_installers()
        {
            var installer = new UnrealEngineIntegrationComponent(null, null, null, null, null, null, null, null, null);

            Assert.Equal(PluginAvailability.Enabled, installer.Availability);
        }

        /// <summary>
        /// The items context menu holds the commands composed into its manager and those the
        /// integration components register with it when they are initialized.
        /// </summary>
        [Fact]
        public void The_items_context_menu_offers_Revit_Create_Material_and_Unreal_Locate_Asset()
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(ItemsContextMenuCommandsManager), typeof(CreateMaterialContextMenuCommand)));
            var batch = new CompositionBatch();
            batch.AddExportedValue<IDispatcherService>(null);
            batch.AddExportedValue<IFileSystem>(null);
            batch.AddExportedValue<ISettingsDialog>(null);
            batch.AddExportedValue<ITextInputDialog>(null);
            batch.AddExportedValue<IFilenameAnalizer>(null);
            batch.AddExportedValue<IRevitFamiliesManager>(null);
            batch.AddExportedValue<IPopupNotificationsQueue>(null);
            container.Compose(batch);
            var menu = container.GetExportedValue<IItemsContextMenuCommandsManager>();

            new UnrealEngineIntegrationComponent(null, null, null, container.GetExportedValue<IItemsContextMenuService>(), null, null, null, null, null).Initialize();

            Assert.Contains(menu.AllCommands, c => c is CreateMaterialContextMenuCommand);
            Assert.Contains(menu.AllCommands, c => c.ID == LocateAssetInUnrealItemsContextMenuCommand.CommandID);
        }

        /// <summary>
        /// The feedback tools suite opens a session in the tools registered with it. The 3D viewer's
        /// presenter is created by the preview tools manager (which imports every preview tool) and
        /// registers itself through the suite it imports. It can't be created under Mono (its base
        /// holds a WPF Window), so the join is read from the type.
        /// </summary>
        [Fact]
        public void The_3D_viewer_is_a_feedback_tool_that_registers_with_the_suite()
        {
            var presenter = Type.GetType("Connecter.Components.ModelsVisualizer.ModelsVisualizerPresenterService, Connecter.Views", true);

            Assert.Contains(typeof(Connecter.Components.Feedback.IFeedbackTool), presenter.GetInterfaces());
            Assert.Contains(presenter.GetCustomAttributes<ExportAttribute>(false), e => e.ContractType == typeof(IPreviewToolPresenterService));
            var constructor = presenter.GetConstructors().Single(c => c.IsDefined(typeof(ImportingConstructorAttribute), false));
            Assert.Contains(constructor.GetParameters(), p => p.ParameterType == typeof(Connecter.Components.Feedback.IFeedbackToolsSuite));
        }

        [Fact]
        public void The_studios_manager_is_handed_the_Cinema_4D_preview_generator()
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(C4DItemPreviewWithStudioGenerator)));
            var batch = new CompositionBatch();
            batch.AddExportedValue<ICinema4DMessageSender>(null);
            container.Compose(batch);

            Assert.IsType<C4DItemPreviewWithStudioGenerator>(Assert.Single(container.GetExportedValues<IItemPreviewWithStudioGenerator>()));
        }

        [Fact]
        public void The_PBR_program_sources_declare_every_uniform_the_program_sets()
        {
            var source = Encoding.ASCII.GetString(Connecter.Components.Properties.Resources.VertextShader) +
                Encoding.ASCII.GetString(Connecter.Components.Properties.Resources.FragmentShader);

            foreach (var field in typeof(PbrShaderProgramParameters).GetFields())
                Assert.Matches(@"uniform \w+ " + (string)field.GetValue(null) + @"\b", source);
        }

        [Fact]
        public void The_glTF_PBR_program_sources_declare_every_uniform_the_program_sets_and_read_the_attributes_where_the_glTF_loader_lays_them()
        {
            var source = Encoding.ASCII.GetString(Connecter.Components.Properties.Resources.GltVertextShader) +
                Encoding.ASCII.GetString(Connecter.Components.Properties.Resources.GltfFragmentShader);
            var shared = new[] { PbrShaderProgramParameters.AlbedoMap, PbrShaderProgramParameters.NormalMap, PbrShaderProgramParameters.AmbientOcclussion,
                PbrShaderProgramParameters.IrradianceMap, PbrShaderProgramParameters.PrefilterMap, PbrShaderProgramParameters.BrdfIntegrationMap,
                PbrShaderProgramParameters.MetallicWorkflow, PbrShaderProgramParameters.UseIBL, PbrShaderProgramParameters.LightsCount,
                PbrShaderProgramParameters.LightPositions, PbrShaderProgramParameters.LightAttenuations, PbrShaderProgramParameters.LightColors,
                PbrShaderProgramParameters.lightIntensities, PbrShaderProgramParameters.EnvRotation, PbrShaderProgramParameters.ModelToWorld,
                PbrShaderProgramParameters.WorldToView, PbrShaderProgramParameters.Projection, PbrShaderProgramParameters.NormalModelToWorld,
                PbrShaderProgramParameters.CameraPosition };

            foreach (var name in typeof(GLtfPbrShaderProgramParameter).GetFields().Select(f => (string)f.GetValue(null)).Concat(shared))
                Assert.Matches(@"uniform \w+ " + name + @"\b", source);

            var slots = GltfPbrShaderAttributeLocations.SlotsConfiguration;
            var locations = AttributeLocations(Connecter.Components.Properties.Resources.GltVertextShader);
            Assert.Equal(new[] { slots.Position, slots.Normal, slots.Colors, slots.TexCoords0, slots.TexCoords1 },
                new[] { locations["position"], locations["normal"], locations["color"], locations["texCoords0"], locations["texCoords1"] });
        }

        [Fact]
        public void The_glTF_single_texture_program_reads_the_texture_coordinates_where_the_glTF_loader_lays_them()
        {
            var slots = GltfPbrShaderAttributeLocations.SlotsConfiguration;
            var locations = AttributeLocations(Connecter.Components.Properties.Resources.GltfSingleTextureVertexShader);

            Assert.Equal(new[] { slots.Position, slots.TexCoords0 }, new[] { locations["position"], locations["texCoords0"] });
        }

        private static Dictionary<string, int> AttributeLocations(byte[] vertexShader)
        {
            return Regex.Matches(Encoding.ASCII.GetString(vertexShader), @"layout \(location = (\d+)\) in \w+ (\w+);").Cast<System.Text.RegularExpressions.Match>()
                .ToDictionary(m => m.Groups[2].Value, m => int.Parse(m.Groups[1].Value));
        }
    }
}
