/*
 * Renders a PBR scene into a WriteableBitmap and keeps the GPU resources involved in one
 * ObjectHolder. Callers set ShaderProgram and Scene, call StartSetup to create the off-screen
 * frame buffer handler, then call FinalizeSetup to build either image-based lighting textures or a
 * single environment map from HDR data. Each frame, RenderCore resets the GL state and RenderScene
 * optionally draws the backdrop and the model with the current material and scene lights.
 * ChangeEnvironmentMap swaps the environment resources later, and Dispose hands cleanup to the
 * holder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Media.Imaging;
using Sybelio.Graphics;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using Sybelio.OpenGL.Shapes;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Platform.Windows;
using Connecter.Common;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    /// <summary>
    /// Provides rendering services for physically based rendering scenes.
    /// </summary>
    internal class PBRSceneRenderingHelper : IDisposable
    {
        /// <summary>
        /// Every owned resource is added here, in reverse dispose sequence mode; Dispose releases
        /// them by disposing the holder rather than each field.
        /// </summary>
        private readonly ObjectHolder mObjectHolder = new ObjectHolder(ObjectHolderDisposeSequenceMode.Reverse);
        private readonly Viewport mViewport;

        private FrameBufferHandler mFrameBufferHandler;
        private PBREnvironmentRenderer mEnvironmentRenderer;
        /// <summary>
        /// Kept so that ChangeEnvironmentMap can remove exactly the textures the last setup added.
        /// </summary>
        private IEnumerable<IGLTexture> mEnvironmentTextures;
        private bool mIsDisposed;

        private IScene mScene;
        public IScene Scene
        {
            get
            {
                return mScene;
            }
            // The previous scene is removed from the holder before the new one is added.
            // SceneChanged is raised on every assignment, including null.
            set
            {
                if (mScene != null)
                    mObjectHolder.Remove(mScene, true);

                mScene = value;
                if (mScene != null)
                    mObjectHolder.Add(mScene);
                RaiseSceneChanged();
            }
        }

        private IGLPbrMaterial mMaterial;
        public IGLPbrMaterial Material
        {
            get { return mMaterial; }
            set
            {
                if (mMaterial != null)
                    mObjectHolder.Remove(mMaterial, true);

                mMaterial = value;
                if (mMaterial != null)
                    mObjectHolder.Add(mMaterial);
                RaiseMaterialChanged();
            }
        }

        private IGLPbrShaderProgram mShaderProgram;
        public IGLPbrShaderProgram ShaderProgram
        {
            get
            {
                return mShaderProgram;
            }
            set
            {
                mShaderProgram = value;
                if (mShaderProgram != null)
                    mObjectHolder.Add(mShaderProgram);
            }
        }

        public PBRSceneRenderingHelper(Viewport viewport)
        {
            mViewport = viewport;
        }

        public void StartSetup()
        {
            // The handler is sized from the constructor's viewport, and Render uses it, so
            // StartSetup must come before Render.
            mFrameBufferHandler = mObjectHolder.Add(() => new FrameBufferHandler(mViewport.Size, false, GLFrameBufferOptions.None));
        }

        /// <summary>
        /// ShaderProgram and Scene must already be set, because setup activates the shader, reads
        /// the scene's camera and bounding box, and rotates its main light.
        /// </summary>
        public void FinalizeSetup(HDRData hdrData)
        {
            SetupEnvironmentMaps(hdrData);
        }

        public void Render(ref WriteableBitmap image, SceneContext sceneContext, Color backgroundColor, bool renderEnvironment, bool renderModel, Angle environmentRotation)
        {
            // Drawing goes into the handler. After the copy into image, the default buffers are
            // bound again for later GL calls.
            mFrameBufferHandler.Activate();
            RenderCore(sceneContext, backgroundColor, renderEnvironment, renderModel, environmentRotation);
            mFrameBufferHandler.WriteTo(ref image);
            mFrameBufferHandler.ActivateDefaultBuffers();
        }

        public void RenderOnCustomFrameBuffer(ref WriteableBitmap image, SceneContext sceneContext, Color backgroundColor, bool renderEnvironment, bool renderModel, Angle environmentRotation)
        {
            // A temporary frame buffer sized to the scene context's viewport is used instead of
            // the handler; it is disposed once the image is written.
            using (var frameBuffer = new GLFrameBuffer(sceneContext.Viewport.Size))
            {
                RenderCore(sceneContext, backgroundColor, renderEnvironment, renderModel, environmentRotation);
                frameBuffer.WriteTo(ref image);
            }
        }

        /// <summary>
        /// This relies on UseIBL having been set by FinalizeSetup and takes the same branch. Unlike
        /// the first setup, it neither rotates the main light nor disables extra lights.
        /// </summary>
        public void ChangeEnvironmentMap(HDRData hdrData)
        {
            mObjectHolder.Remove(mEnvironmentRenderer, true);
            mObjectHolder.RemoveRange(mEnvironmentTextures, true);

            // Blending and culling are switched off while the maps are generated; RenderCore
            // enables both again on every frame.
            GL.Disable(EnableCap.Blend);
            GL.Disable(EnableCap.CullFace);

            var environmentMapSettings = new PBREnvironmentMapGenerationSettings(hdrData, mViewport.Size.Width, 32);      
            if (ShaderProgram.UseIBL)
            {
                var setupIBLAction = new IBLLightingSetupAction(environmentMapSettings);
                setupIBLAction.Execute();

                mEnvironmentTextures = setupIBLAction.Textures;
                mObjectHolder.AddRange(setupIBLAction.Textures);
                // The lambda reads Scene.Camera and the scene's bounding box, so a Scene must be
                // set.
                mEnvironmentRenderer = mObjectHolder.Add(() => new PBREnvironmentRenderer(Scene.Camera, CalculateEnvironmentSize(), setupIBLAction.EnvironmentTexture));
                ShaderProgram.BrdfIntegrationMap = setupIBLAction.BrdfIntegrationTexture;
                ShaderProgram.PrefilterMap = setupIBLAction.PrefilteredTexture;
                ShaderProgram.IrradianceMap = setupIBLAction.IrradianceTexture;
            }
            else
            {
                var loader = new PBREnvironmentMapLoader(environmentMapSettings);
                var envMap = loader.Load();

                mEnvironmentRenderer = mObjectHolder.Add(() => new PBREnvironmentRenderer(Scene.Camera, CalculateEnvironmentSize(), envMap));
                mObjectHolder.Add(envMap);
                mEnvironmentTextures = new[] { envMap };

                ShaderProgram.EnvironmentMap = envMap;
            }
        }

        private void RenderCore(SceneContext sceneContext, Color backgroundColor, bool renderEnvironment, bool renderModel, Angle environmentRotation)
        {
            // The GL viewport follows the active camera's viewport, not the one given to the
            // constructor.
            var viewport = sceneContext.ActiveCamera.Viewport;
            GL.Viewport(0, 0, viewport.Size.Width, viewport.Size.Height);

            GL.ClearColor(backgroundColor.sRGBToLinear());
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            GL.Disable(EnableCap.AlphaTest);

            // Standard alpha blending: an alpha of 0.25 gives a quarter of the new color over
            // three quarters of the old one.
            GL.Enable(EnableCap.Blend);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);

            GL.Enable(EnableCap.CullFace);
            GL.CullFace(CullFaceMode.Back);
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.Texture2D);
            GL.Enable(EnableCap.DepthTest);
            GL.DepthFunc(DepthFunction.Lequal);
            GL.Enable(EnableCap.Normalize);

            GL.ShadeModel(ShadingModel.Smooth);

            RenderScene(sceneContext, renderEnvironment, renderModel, environmentRotation);
        }

        /// <summary>
        /// Returns the largest bounding-box extent; a box 2 deep, 5 wide and 3 high gives 5.
        /// </summary>
        private float CalculateEnvironmentSize()
        {
            var sceneBounding = Scene.BoundingBox;
            return Math.Max(sceneBounding.Depth, Math.Max(Scene.BoundingBox.Width, Scene.BoundingBox.Height));
        }

        private void SetupEnvironmentMaps(HDRData hdrData)
        {
            // The policy result is stored on the shader, which is how ChangeEnvironmentMap later
            // picks the same branch.
            var useIBL = EnvironmentLightingPolicy.CanUseHDRLighting();
            ShaderProgram.Activate();
            ShaderProgram.UseIBL = useIBL;

            var environmentMapSettings = new PBREnvironmentMapGenerationSettings(hdrData, mViewport.Size.Width, 32);
            if (useIBL)
            {
                var setupIBLAction = new IBLLightingSetupAction(environmentMapSettings);
                setupIBLAction.Execute();

                mEnvironmentTextures = setupIBLAction.Textures;
                mObjectHolder.AddRange(setupIBLAction.Textures);
                mEnvironmentRenderer = mObjectHolder.Add(() => new PBREnvironmentRenderer(Scene.Camera, CalculateEnvironmentSize(), setupIBLAction.EnvironmentTexture));

                // With IBL, extra lights are disabled and the main light is turned 30° about X and
                // -60° about Y. The non-IBL path uses 20° and -10° instead.
                Scene.DisableAdditionaLights();
                Scene.MainLight.Rotate(Axis.X, Angle.InRadianceFromDegrees(30));
                Scene.MainLight.Rotate(Axis.Y, Angle.InRadianceFromDegrees(-60));

                ShaderProgram.Activate();
                ShaderProgram.BrdfIntegrationMap = setupIBLAction.BrdfIntegrationTexture;
                ShaderProgram.PrefilterMap = setupIBLAction.PrefilteredTexture;
                ShaderProgram.IrradianceMap = setupIBLAction.IrradianceTexture;
                return;
            }

            var loader = new PBREnvironmentMapLoader(environmentMapSettings);
            var envMap = loader.Load();

            mEnvironmentRenderer = mObjectHolder.Add(() => new PBREnvironmentRenderer(Scene.Camera, CalculateEnvironmentSize(), envMap));
            mObjectHolder.Add(envMap);
            mEnvironmentTextures = new[] { envMap };

            ShaderProgram.Activate();
            ShaderProgram.EnvironmentMap = envMap;
            Scene.MainLight.Rotate(Axis.X, Angle.InRadianceFromDegrees(20));
            Scene.MainLight.Rotate(Axis.Y, Angle.InRadianceFromDegrees(-10));
        }

        private void RenderScene(SceneContext sceneContext, bool renderEnvironment, bool renderModel, Angle environmentRotation)
        {
            // One rotation matrix is shared by the backdrop and the shaded model, so both turn
            // together.
            var environmentRotationMatrix = Matrix4.CreateRotationY((float)environmentRotation);

            // Any exception while drawing is caught and discarded, so Render still copies out
            // whatever reached the frame buffer.
            try
            {
                if (renderEnvironment)
                    RenderEnvironment(environmentRotationMatrix);

                if (renderModel)
                    RenderShapes(sceneContext, environmentRotationMatrix);
            }
            catch (Exception)
            {
            }
        }

        private void RenderEnvironment(Matrix4 environmentRotation)
        {
            if (mEnvironmentRenderer != null)
                mEnvironmentRenderer.Render(environmentRotation);
        }

        private void RenderShapes(SceneContext sceneContext, Matrix4 environmentRotation)
        {
            ShaderProgram.Activate();

            ShaderProgram.SetEnvironmentRotation(environmentRotation);
            ShaderProgram.SetCamera(sceneContext.ActiveCamera);
            // Each light position goes to world space through its local-to-world matrix, then to
            // camera space through the active camera, so the shader receives camera-space
            // positions.
            var lights = Scene.Lights
                .Select(l => new PbrLight
                {
                    Attenuation = l.Attenuation,
                    DiffuseColor = l.ColorDiffuse,
                    Intensity = l.Intensity,
                    Position = sceneContext.ActiveCamera.WorldToCameraMatrix.TransformRightHandedNotation(l.LocalToWorldMatrix.Transform(l.Position))
                })
                .ToArray();

            ShaderProgram.SetMaterial(mMaterial);
            ShaderProgram.SetLights(lights);
            Scene.Render(sceneContext, 0);
        }

        private void RaiseSceneChanged()
        {
            // The handler is copied to a local, so an unsubscribe between the null check and the
            // call cannot cause a null invocation.
            var handler = SceneChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public event EventHandler SceneChanged;

        private void RaiseMaterialChanged()
        {
            var handler = MaterialChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public event EventHandler MaterialChanged;

        public void Dispose()
        {
            // Repeated calls stop here. Scene is cleared through its setter, which removes it from
            // the holder and raises SceneChanged. The other fields are only nulled, and their
            // objects are released when the holder is disposed.
            if (mIsDisposed) return;

            Scene = null;
            mMaterial = null;
            mFrameBufferHandler = null;
            mShaderProgram = null;
            mEnvironmentRenderer = null;

            mObjectHolder.Dispose();

            mIsDisposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
