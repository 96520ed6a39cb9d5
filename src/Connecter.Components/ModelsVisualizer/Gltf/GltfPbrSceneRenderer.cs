/*
 * Renders a glTF scene with a PBR shader into an offscreen framebuffer and copies the pixels into
 * a WPF WriteableBitmap. Calls must follow a fixed order: the constructor stores the file system,
 * the initial HDR data and the settings; InitializeRenderingEnvironment creates the framebuffer;
 * SetScene then creates the shader, gives every node a renderer and builds the environment maps,
 * whose size comes from the framebuffer width. Every GL object goes into one ObjectHolder created
 * with the Reverse dispose mode. LoadEnvironmentMap can later swap the maps, and each Render
 * clears the target, sets depth state, optionally draws the environment and then draws the shapes
 * lit by a single light.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Imaging;
using Connecter.Components.ModelsVisualizer.PBR;
using Sybelio.Graphics;
using Sybelio.OpenGL;
using Connecter.IO;
using sybelio.IO;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using Color4 = OpenTK.Graphics.Color4;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
    using PBREnvironmentMapGenerationSettings = Connecter.Components.ModelsVisualizer.PBR.PBREnvironmentMapGenerationSettings;
    internal class GltfPbrSceneRenderer : IDisposable
    {
        /// <summary>
        /// Holds the framebuffer, shader, environment renderer and environment textures; disposing
        /// it in Dispose releases everything registered here.
        /// </summary>
        private readonly ObjectHolder mObjectHolder;
        private readonly IFileSystem mFileSystem;
        private GLGltfPbrShaderProgram mShaderProgram;
        private FrameBufferHandler mFrameBufferHandler;
        private PBREnvironmentRenderer mEnvironmentRenderer;
        /// <summary>
        /// Used only once, by SetupEnvironmentMaps, which clears it after building its settings;
        /// later maps come from LoadEnvironmentMap instead.
        /// </summary>
        private HDRData mHdrData;

        private readonly ModelRenderingSettings mRenderingSettings;
        /// <summary>
        /// Tracks the textures registered for the current environment so ChangeEnvironmentMap can
        /// remove exactly those before adding new ones.
        /// </summary>
        private IEnumerable<IGLTexture> mEnvironmentTextures;

        private bool mIsDisposed;

        public GltfScene Scene { get; private set; }
        public SceneContext SceneContext { get; private set; }

        public GltfPbrSceneRenderer(IFileSystem fileSystem, HDRData hdrData, ModelRenderingSettings renderingSettings)
        {
            mFileSystem = fileSystem;
            mHdrData = hdrData;
            mRenderingSettings = renderingSettings;
            
            mObjectHolder = new ObjectHolder(ObjectHolderDisposeSequenceMode.Reverse);
        }

        public void InitializeRenderingEnvironment(Size viewportSize)
        {
            // This framebuffer's width later sets the environment map resolution, so it must exist
            // before SetScene.
            mFrameBufferHandler = mObjectHolder.Add(() => new FrameBufferHandler(viewportSize,true, GLFrameBufferOptions.None));
        }

        public void SetScene(GltfScene scene, SceneContext sceneContext)
        {
            Scene = scene;
            SceneContext = sceneContext;
            
            // The node renderers created next capture this program, so it has to be assigned
            // before AddSceneRenderers runs.
            mShaderProgram = mObjectHolder.Add(() => GLGltfPbrShaderProgram.Create(false));
            
            AddSceneRenderers();
            // Runs after Scene and SceneContext are set because it reads the active camera, the
            // active light and the scene bounding box.
            SetupEnvironmentMaps();
        }

        private void AddSceneRenderers()
        {
            foreach (var node in Scene.EnumerateNodes())
            {
                // Every node gets its own renderer, but all of them share the single shader
                // program.
                node.ActiveRenderer = new GltfNodeRenderer(null, node, mShaderProgram);
            }
        }

        /// <summary>
        /// Draws at the active camera's viewport into the persistent framebuffer, then switches
        /// back to the default buffers so later GL drawing is not captured.
        /// </summary>
        public void Render(int timeValue, ref WriteableBitmap image)
        {
            mFrameBufferHandler.Activate();
            
            RenderCore(timeValue, SceneContext.ActiveCamera);   
            
            mFrameBufferHandler.WriteTo(ref image);
            mFrameBufferHandler.ActivateDefaultBuffers();
        }
        
        /// <summary>
        /// Uses a temporary framebuffer sized to the given viewport, disposed once the pixels are
        /// copied; because the camera comes from WithViewport, RenderCore sets the GL viewport from
        /// that size.
        /// </summary>
        public void Render(int timeValue, ref WriteableBitmap image, Viewport viewport)
        {
            using (var frameBuffer = new GLFrameBuffer(viewport.Size, GLFrameBufferOptions.None))
            {
                var camera = SceneContext.ActiveCamera.WithViewport(viewport);
                
                RenderCore(timeValue, camera);   
                
                frameBuffer.WriteTo(ref image);
            }
        }

        public void LoadEnvironmentMap(FilePath filePath)
        {
            // A missing file or an unsupported extension returns without changes, so the current
            // environment stays in place.
            if (!mFileSystem.FileExists(filePath) || !HDRLoader.CanLoad(filePath.FileExtension)) return;
            
            var hdrData = HDRLoader.Load(mFileSystem,filePath);
            ChangeEnvironmentMap(hdrData);
        }

        private void ChangeEnvironmentMap(HDRData hdrData)
        {
            // The old renderer and textures are removed with the true flag before the replacements
            // are built and registered.
            mObjectHolder.Remove(mEnvironmentRenderer, true);
            mObjectHolder.RemoveRange(mEnvironmentTextures, true);
            
            // These disabled states persist after this method, since RenderCore never re-enables
            // blending or face culling.
            GL.Disable(EnableCap.Blend);
            GL.Disable(EnableCap.CullFace);
            
            var setting = 
                new PBREnvironmentMapGenerationSettings(hdrData, mFrameBufferHandler.Size.Width, 32);
            
            // The branch follows UseIBL, which SetupEnvironmentMaps fixed, so a new map keeps the
            // lighting mode chosen at scene setup: the IBL path binds three derived maps, and the
            // other path binds one environment map directly.
            if (mShaderProgram.UseIBL)
            {
                var iblSetupAction = new IBLLightingSetupAction(setting);
                iblSetupAction.Execute();
                mEnvironmentTextures = iblSetupAction.Textures;
                mObjectHolder.AddRange(iblSetupAction.Textures);
                mEnvironmentRenderer = mObjectHolder.Add(() => new PBREnvironmentRenderer(SceneContext.ActiveCamera, SceneContext.SceneBoundingBox.Width,
                    iblSetupAction.EnvironmentTexture));

                mShaderProgram.BrdfIntegrationMap = iblSetupAction.BrdfIntegrationTexture;
                mShaderProgram.PrefilterMap = iblSetupAction.PrefilteredTexture;
                mShaderProgram.IrradianceMap = iblSetupAction.IrradianceTexture;
            }
            else
            {
                var pbrEnvironmentMapLoader = new PBREnvironmentMapLoader(setting);

                var envMap = pbrEnvironmentMapLoader.Load();
                mEnvironmentRenderer = mObjectHolder.Add(() => new PBREnvironmentRenderer(SceneContext.ActiveCamera, SceneContext.SceneBoundingBox.Width,
                    envMap));
                mObjectHolder.Add(envMap);
                mEnvironmentTextures = new IGLTexture[] { envMap };
                                   
                mShaderProgram.EnvironmentMap = envMap;
            }
        }
        
        private void SetupEnvironmentMaps()
        {
            // The policy is asked once per SetScene, and its answer is stored in UseIBL so
            // ChangeEnvironmentMap can reuse it.
            var useHDRLighting = EnvironmentLightingPolicy.CanUseHDRLighting();
            
            mShaderProgram.Activate();
            mShaderProgram.UseIBL = useHDRLighting;
            
            var setting = new PBREnvironmentMapGenerationSettings(mHdrData, mFrameBufferHandler.Size.Width, 32);
            // The HDR data is dropped once the settings hold it.
            mHdrData = null;
            
            if (useHDRLighting)
            {
                var iblSetupAction = new IBLLightingSetupAction(setting);
                iblSetupAction.Execute();
                mEnvironmentTextures = iblSetupAction.Textures;
                mObjectHolder.AddRange(iblSetupAction.Textures);
                
                mEnvironmentRenderer = mObjectHolder.Add(() => new PBREnvironmentRenderer(SceneContext.ActiveCamera, SceneContext.SceneBoundingBox.Width,
                    iblSetupAction.EnvironmentTexture));

                // Only the IBL path turns the light, 30 degrees about X and then -60 degrees about
                // Y; the rotation is applied again to the same light on each SetScene call.
                SceneContext.ActiveLight.Rotate(Axis.X, Angle.InRadianceFromDegrees(30));
                SceneContext.ActiveLight.Rotate(Axis.Y, Angle.InRadianceFromDegrees(-60));

                // The offscreen target and the PBR program are made current again after map
                // generation, before the generated maps are assigned to the program.
                mFrameBufferHandler.Activate();
                mShaderProgram.Activate();
                
                mShaderProgram.BrdfIntegrationMap = iblSetupAction.BrdfIntegrationTexture;
                mShaderProgram.PrefilterMap = iblSetupAction.PrefilteredTexture;
                mShaderProgram.IrradianceMap = iblSetupAction.IrradianceTexture;
            }
            else
            {
                var pbrEnvironmentMapLoader = new PBREnvironmentMapLoader(setting);

                var envMap = pbrEnvironmentMapLoader.Load();
                mEnvironmentRenderer = mObjectHolder.Add(() => new PBREnvironmentRenderer(SceneContext.ActiveCamera, SceneContext.SceneBoundingBox.Width,
                    envMap));
                mObjectHolder.Add(envMap);
                mEnvironmentTextures = new IGLTexture[] { envMap };

                mFrameBufferHandler.Activate();
                mShaderProgram.Activate();
                mShaderProgram.EnvironmentMap = envMap;
            }
        }

        private void RenderCore(int timeValue, ICamera camera)
        {
            // The viewport always matches the camera's viewport, so the persistent and temporary
            // framebuffers are each filled from the origin.
            GL.Viewport(0,0, camera.Viewport.Size.Width, camera.Viewport.Size.Height);

            var color = mRenderingSettings.BackgroundColor().ToOpenTKColor();
            // The configured background colour is converted from sRGB to linear before clearing.
            GL.ClearColor(color.sRGBToLinear());
            
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            
            GL.Disable(EnableCap.AlphaTest);
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.Texture2D);
            
            GL.Enable(EnableCap.DepthTest);
            // Lequal lets fragments at a depth equal to the stored value pass, not only nearer
            // ones.
            GL.DepthFunc(DepthFunction.Lequal);

            GL.Enable(EnableCap.Normalize);
            GL.ShadeModel(ShadingModel.Smooth);
            
            RenderScene(timeValue, camera);
        }

        private void RenderScene(int timeValue, ICamera camera)
        {
            // The environment angle becomes a rotation about Y; the same matrix goes to the
            // environment renderer and to the shader, so the drawn background and the shading use
            // one orientation.
            var environmentRotation = Matrix4.CreateRotationY((float)mRenderingSettings.EnvironmentRotation());
            
            try
            {
                if (mRenderingSettings.Parameters.ShowEnvironment())
                {
                    RenderEnvironment(environmentRotation);
                }

                RenderShapes(timeValue, camera, environmentRotation);
            }
            catch (Exception)
            {
            }
        }

        private void RenderEnvironment(Matrix4 environmentRotation)
        {
            // Draws nothing while no environment renderer exists, for example after Dispose clears
            // it.
            mEnvironmentRenderer?.Render(environmentRotation);
        }
        
        private void RenderShapes(int timeValue, ICamera camera, Matrix4 environmentRotation)
        {
            mShaderProgram.Activate();
            mShaderProgram.SetEnvironmentRotation(environmentRotation);
            mShaderProgram.SetCamera(camera);
            // The shader always receives exactly one light, built from the scene's active light
            // for this camera.
            mShaderProgram.SetLights(new[] { CreatePbrLight(camera, SceneContext.ActiveLight) });

            Scene.Render(SceneContext, timeValue, SceneRenderOptions.None);
        }
        
        /// <summary>
        /// The light position is taken from local to world space with LocalToWorldMatrix and then
        /// into camera space with WorldToCameraMatrix, so the shader gets a camera-relative
        /// position; attenuation, colour and intensity are copied unchanged.
        /// </summary>
        private PbrLight CreatePbrLight(ICamera camera, ILight light)
        {
            return new PbrLight()
            {
                Attenuation = light.Attenuation,
                DiffuseColor = light.ColorDiffuse,
                Intensity = light.Intensity,
                Position = camera.WorldToCameraMatrix.TransformRightHandedNotation(light.LocalToWorldMatrix.Transform(light.Position))
            };

        }

        /// <summary>
        /// Repeated calls do nothing after the first; the holder disposes every registered GL
        /// object, including the shader, framebuffer and environment textures.
        /// </summary>
        public void Dispose()
        {
            if (mIsDisposed) return;

            Scene = null;
            mEnvironmentRenderer = null;

            mObjectHolder.Dispose();
            mIsDisposed = true;
            
            GC.SuppressFinalize(this);
        }
    }
}
