/*
 * Sets up a PBR scene that shows a built-in sphere under an environment map loaded from the HDR
 * file path passed to the constructor. The material uses 256x256 single-color textures: white for
 * base color and metallic, and a gray level for roughness taken from the current rendering
 * settings. The default parameters turn geometry on, choose the sphere and start roughness at 0.
 * When the roughness parameter changes, only the roughness slot gets a new texture. After a PBR
 * scene loads, its camera is pushed back and its far plane is extended.
 */
using Connecter.Components.ModelsVisualizer.PBR;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using sybelio.IO;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using OpenTK;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.ModelsVisualizer.Hdr
{
    internal class HDRSceneRenderer : PBRSceneRendererBase
    {
        private const int TextureSize = 256;

        private readonly FilePath mHdrFilePath;
        /// <summary>
        /// Follows the ShowGeometry setting, which GetAddionalParameters sets to true by default.
        /// </summary>
        public override bool RenderModel => ModelRenderingSettingsParams.ShowGeometry(mModelRenderingSettings);

        public HDRSceneRenderer(IFileSystem fileSystem,
            IDispatcher dispatcher,
            IActivityLogger modelsVisualizerLogger,
            IImagePreviewsGenerator imagePreviewsGenerator,
            IPopupNotificationsQueue popupNotificationsQueue,
            IModelVisualizerSettingsProvider modelVisualizerSettingsProvider,
            FilePath hrdFilePath)
            : base(fileSystem,
                  dispatcher,
                  modelsVisualizerLogger,
                  imagePreviewsGenerator,
                  popupNotificationsQueue,
                  modelVisualizerSettingsProvider,
                  ModelRenderingSettingsParams.HDRRendererParamSetGuid,
                  true)
        {
            // GetHDRFilePath returns this path, and ReloadEnvironmentMap loads from it.
            mHdrFilePath = hrdFilePath;
        }

        protected override PbrMaterialLoadResult LoadMaterial(LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation)
        {
            var materialBuilder = new GLPbrMetallicRoughnessMaterialBuilder(false);
            // Every texel of the base color and metallic maps is white.
            materialBuilder.WithBaseColorMap(GLTexture2DFactory.CreateWhiteTexture(TextureSize, TextureSize));
            materialBuilder.WithMetallicMap(GLTexture2DFactory.CreateWhiteTexture(TextureSize, TextureSize));
            // Uses the roughness value held in the settings when the material is built.
            materialBuilder.WithRoughnessMap(CreateRoughtnessTexture());
            return PbrMaterialLoadResult.Successful(materialBuilder.Build());
        }

        protected override async Task<PbrMaterialLoadResult> LoadMaterialAsync(LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation)
        {
            // The synchronous build runs on the calling thread before the task is returned, so the
            // task is already complete.
            return LoadMaterial(options, sceneState, cancellation);
        }

        protected override FilePath GetHDRFilePath() => mHdrFilePath;

        protected override void ReloadEnvironmentMap() => LoadEnvironmentMap(GetHDRFilePath());

        protected override IEnumerable<KeyValuePair<ParameterDescriptor, object>> GetAddionalParameters()
        {
            // Roughness 0 means the first roughness texture is black (0,0,0,1) until the user
            // changes the value.
            return new[]
            {
                new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.ShowGeometryParamDescriptor, true),
                new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.GeometrySourceTypeDescriptor, GeometrySourceType.BuildIn),
                new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.CustomGeometryFilePathDescriptor, null),
                new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.BuildInGeometryTypeDescriptor, BuildInGeometryType.Sphere),
                new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.MaterialRoughnessDescriptor, 0f)
            };
        }

        protected override void OnSceneLoaded(ISceneState sceneState)
        {
            base.OnSceneLoaded(sceneState);
            // The name check also catches scenes called "PBRScene" that are not of the PBRScene
            // type.
            if (Scene is PBRScene || Scene.HasName("PBRScene"))
            {
                // Example: PBRScene creates its far plane at radius*20, so radius 1 gives 20, and
                // this doubles it to 40.
                Scene.Camera.ClipPlaneFar *= 2;
                // Example: a bounding box depth of 2 puts the camera at z = 24.
                Scene.Camera.Position = new Vector3(0, 0, Scene.BoundingBox.Depth * 12);
            }
        }

        protected override void OnSceneContextInitialized()
        {
        }

        protected override void OnParameterValueChanged(object sender, ParamValueChangedEventArgs e)
        {
            base.OnParameterValueChanged(sender, e);
            // Only the roughness slot is replaced; the base color and metallic maps stay as they
            // are.
            if (ModelRenderingSettingsParams.IsMaterialRoughness(e.ParamDescriptor))
            {
                Material.FillTextureSlot(GLPbrTextureSlotType.Roughness, CreateRoughtnessTexture());
            }
        }

        private GlTexture2D CreateRoughtnessTexture()
        {            
            float roughness = ModelRenderingSettingsParams.MaterialRoughness(mModelRenderingSettings);
            // Example: roughness 0.5 gives every texel RGB (0.5, 0.5, 0.5) with alpha 1.
            return GLTexture2DFactory.CreateTextureWithColor(TextureSize, TextureSize, roughness, roughness, roughness, 1f);
        }
    }
}
