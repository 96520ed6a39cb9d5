/*
 * Renders the PBRScene sphere offscreen with a PBR shader and material, then copies the pixels
 * into a WriteableBitmap. The constructor creates a hidden GLControl, makes its context current,
 * and builds the main framebuffer and the scene. Assigning ShaderProgram while a material is
 * already set uploads the material and builds the environment maps once from the HDR bytes. These
 * are full image-based lighting maps when the GPU reports more than 512 MB, otherwise a single
 * projected cube map. Each Render resets GL state, optionally draws the environment, then draws
 * the sphere with its lights moved into camera space.
 */
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Media.Imaging;

namespace Connecter.Model.ModelsVisualizer
{
    class PBRSceneRenderingHelper : IDisposable
    {
        GLControl mGlControl;
        GLFrameBuffer mFrameBuffer;
        PBREnvironmentRenderer mEnvironmentRenderer;
        /// <summary>
        /// Kept only until SetupEnvironmentMaps builds the maps, then set to null.
        /// </summary>
        HDRData mHdrData;
        bool mIsDisposed;

        GLPbrShaderProgram mShaderProgram;
        IGLPbrMaterial mMaterial;

        public Viewport Viewport { get; private set; }
        public PBRScene Scene { get; private set; }
        /// <summary>
        /// The helper owns the material: setting a new one disposes the previous one. The new
        /// material is passed to the shader if one exists, but this does not build the environment
        /// maps.
        /// </summary>
        public IGLPbrMaterial Material
        {
            get
            {
                return mMaterial;
            }
            set
            {
                if (mMaterial != null)
                {
                    mMaterial.Dispose();
                }
                mMaterial = value;
                if (mMaterial != null && ShaderProgram != null)
                {
                    ShaderProgram.SetMaterial(mMaterial);
                }
            }
        }

        /// <summary>
        /// The previous program is not disposed here. The environment maps are built only when a
        /// material is already present, so Material must be assigned before ShaderProgram.
        /// </summary>
        public GLPbrShaderProgram ShaderProgram
        {
            get
            {
                return mShaderProgram;
            }
            set
            {
                mShaderProgram = value;
                if (mMaterial != null && mShaderProgram != null)
                {
                    mShaderProgram.SetMaterial(mMaterial);
                    SetupEnvironmentMaps();
                }
            }
        }

        /// <summary>
        /// Textures made during environment setup, kept so Dispose can release them.
        /// </summary>
        readonly List<IGLTexture> mLoadedTextures = new List<IGLTexture>();

        /// <summary>
        /// The GL context is made current before the scene is created, because the sphere is a GL
        /// object.
        /// </summary>
        public PBRSceneRenderingHelper(Viewport viewport, HDRData hdrData, PBRRenderingSettings settings, float cameraFOV)
        {
            mHdrData = hdrData;
            Viewport = viewport;
            SetupGlControlAndFramebuffer();
            Scene = PBRScene.Create(settings);
            Scene.Camera.FieldOfview = cameraFOV;
        }

        /// <summary>
        /// Draws into the persistent framebuffer, which is sized to Viewport.
        /// </summary>
        public void Render(ref WriteableBitmap image,
                           System.Drawing.Color backgroundColor,
                           OpenTK.Matrix4 environmentRotation,
                           bool renderEnvironment)
        {
            RenderCore(Viewport, backgroundColor, environmentRotation, renderEnvironment);
            mFrameBuffer.WriteTo(ref image);
        }

        /// <summary>
        /// Renders at another size through a temporary framebuffer with no depth attachment. It
        /// then reactivates mFrameBuffer so later calls to the other overload draw into it again.
        /// </summary>
        public void Render(ref WriteableBitmap image,
                           Viewport viewport,
                           System.Drawing.Color backgroundColor,
                           OpenTK.Matrix4 environmentRotation,
                           bool renderEnvironment)
        {
            using (var frameBuffer = new GLFrameBuffer(viewport.Size, GLFrameBufferOptions.NoDepth))
            {
                RenderCore(viewport, backgroundColor, environmentRotation, renderEnvironment);
                frameBuffer.WriteTo(ref image);
            }
            mFrameBuffer.Activate();
        }

        void RenderCore(Viewport viewport, System.Drawing.Color backgroundColor, OpenTK.Matrix4 environmentRotation, bool renderEnvironment)
        {
            GL.Viewport(0, 0, viewport.Size.Width, viewport.Size.Height);
            // The background colour is converted from sRGB to linear before it clears the buffer.
            GL.ClearColor(backgroundColor.sRGBToLinear());
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            GL.Disable(EnableCap.AlphaTest);
            GL.Enable(EnableCap.Blend);
            GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);

            GL.Enable(EnableCap.CullFace);
            GL.CullFace(CullFaceMode.Back);

            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.Texture2D);

            GL.Enable(EnableCap.DepthTest);
            GL.DepthFunc(DepthFunction.Lequal);
            GL.Enable(EnableCap.Normalize);
            GL.ShadeModel(ShadingModel.Smooth);

            RenderScene(viewport, environmentRotation, renderEnvironment);
        }

        void SetupGlControlAndFramebuffer()
        {
            // The control serves only to supply a GL context and is never shown.
            mGlControl = new GLControl(
                new OpenTK.Graphics.GraphicsMode(DisplayDevice.Default.BitsPerPixel,
                                 32,       //depth - important
                                 0,        // don't need this
                                 4));      // 4x AA - might as well

            mGlControl.MakeCurrent();

            // Created after MakeCurrent so it belongs to the new context.
            mFrameBuffer = new GLFrameBuffer(Viewport.Size, GLFrameBufferOptions.Linear);
        }

        void SetupEnvironmentMaps()
        {
            // The GPU check runs once here; its result decides which of the two setup paths below
            // is taken.
            var useHdrLightingMaps = CanUseHDRLighting();

            ShaderProgram.Activate();
            ShaderProgram.SetUseIBL(useHdrLightingMaps);

            // Built from the HDR bytes before the field is cleared.
            var settings = new PBREnvironmentMapGenerationSettings(mHdrData);
            //The bytes are no longer needed.
            mHdrData = null;

            // The IBL path keeps every texture it generates for disposal and turns off the four
            // extra lights. The main light is rotated 30° about Y, then -60° about X.
            if (useHdrLightingMaps)
            {
                var action = new IBLLightingSetupAction(settings);
                action.Execute();

                mLoadedTextures.AddRange(action.Textures);

                mEnvironmentRenderer = new PBREnvironmentRenderer(Scene, action.EnvironmentTexture);
                Scene.DisableAdditionaLights();

                Scene.MainLight.Rotate(OpenTK.Axis.Y, Angle.InRadianceFromDegrees(30));
                Scene.MainLight.Rotate(OpenTK.Axis.X, Angle.InRadianceFromDegrees(-60));

                // Map generation may bind other framebuffers and programs, so the main framebuffer
                // and the PBR shader are activated again before the maps are bound.
                mFrameBuffer.Activate();

                ShaderProgram.Activate();
                ShaderProgram.SetBrdfIntegrationMap(action.BrdfIntegrationTexture);
                ShaderProgram.SetPrefilterMap(action.PrefilteredTexture);
                ShaderProgram.SetIrradianceMap(action.IrradianceTexture);
            }
            else
            {
                // The fallback path keeps all five lights and projects only the environment cube
                // map. That map is also stored for disposal.
                var loader = new PBREnvironmentMapLoader(settings);
                var environmentTexture = loader.Load();
                mEnvironmentRenderer = new PBREnvironmentRenderer(Scene, environmentTexture);
                mLoadedTextures.Add(environmentTexture);

                // The loader rendered through its own framebuffer and shader, so both are
                // reactivated here.
                mFrameBuffer.Activate();

                ShaderProgram.Activate();
                ShaderProgram.SetEnvironmentMap(environmentTexture);

                Scene.MainLight.Rotate(OpenTK.Axis.Y, Angle.InRadianceFromDegrees(20));
                Scene.MainLight.Rotate(OpenTK.Axis.X, Angle.InRadianceFromDegrees(-10));
            }
        }

        /// <summary>
        /// Returns false when GetGPUInfo throws or returns null. Exactly 512 MB also gives false,
        /// because the test is strictly greater.
        /// </summary>
        bool CanUseHDRLighting()
        {
            GPUInfo gpuInfo = null;
            try
            {
                gpuInfo = EnvironmentService.GetGPUInfo();
            }
            catch (Exception)
            {
                //It's okay, we'll just use HDR lighting files.
            }

            return gpuInfo != null && gpuInfo.GetRAMInMB() > 512;
        }

        /// <summary>
        /// Any exception ends the frame quietly. Render still copies the framebuffer, which then
        /// holds whatever was drawn before the failure.
        /// </summary>
        void RenderScene(Viewport viewport, OpenTK.Matrix4 environmentRotation, bool renderEnvironment)
        {
            try
            {
                // Set on every call, because the two Render overloads can use viewports with
                // different shapes.
                Scene.Camera.AspectRatio = viewport.AspectRatio;

                if (renderEnvironment)
                {
                    RenderEnvironment(environmentRotation);
                }
                RenderShapes(environmentRotation);
            }
            catch (Exception)
            {
                // Nothing to do.
            }
        }

        void RenderShapes(OpenTK.Matrix4 environmentRotation)
        {
            ShaderProgram.Activate();

            ShaderProgram.SetEnvironmentRotation(environmentRotation);
            ShaderProgram.SetCamera(Scene.Camera);

            // Light positions are moved into camera space on each frame, so camera changes take
            // effect at once.
            var lights = Scene.Lights.Select(l => new GLPbrLight
            {
                Attenuation = l.AttenuationConstant,
                DiffuseColor = l.ColorDiffuse,
                Position = Scene.Camera.WorldToCameraMatrix.Transform(l.Position)
            }).ToArray();

            ShaderProgram.SetMaterial(mMaterial);
            ShaderProgram.SetLights(lights);
            ShaderProgram.SetModelToWorldMatrix(Scene.Sphere.Transform);

            Scene.Render();
        }

        void RenderEnvironment(OpenTK.Matrix4 environmentRotation)
        {
            if (mEnvironmentRenderer != null)
            {
                mEnvironmentRenderer.Render(environmentRotation);
            }
        }

        #region IDisposable

        /// <summary>
        /// The mIsDisposed flag makes repeat calls return at once. The GL control is disposed last,
        /// after every object created in its context.
        /// </summary>
        public void Dispose()
        {
            if (mIsDisposed) return;

            foreach (var texture in mLoadedTextures)
            {
                texture.Dispose();
            }

            mLoadedTextures.Clear();

            if (mMaterial != null)
            {
                mMaterial.Dispose();
                mMaterial = null;
            }
            if (Scene != null)
            {
                Scene.Dispose();
                Scene = null;
            }
            if (mShaderProgram != null)
            {
                mShaderProgram.Dispose();
                mShaderProgram = null;
            }
            if (mFrameBuffer != null)
            {
                mFrameBuffer.Dispose();
                mFrameBuffer = null;
            }
            if (mGlControl != null)
            {
                mGlControl.Dispose();
                mGlControl = null;
            }

            mIsDisposed = true;
        }

        #endregion
    }
}
