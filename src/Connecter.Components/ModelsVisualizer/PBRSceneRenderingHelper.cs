/*
 * Owns the GPU objects used to render a PBR sphere scene into a WriteableBitmap. The constructor
 * creates a framebuffer handler and the scene; the material, shader program and environment
 * textures are registered later in an ObjectHolder that disposes them in reverse order of
 * addition. Environment setup runs only from the ShaderProgram setter and only when a material is
 * already set, so Material must be assigned before ShaderProgram. That setup clears the stored HDR
 * data. The two Render overloads differ only in their target: the persistent framebuffer handler,
 * or a temporary multisampled framebuffer sized to a given viewport. Both go through RenderCore,
 * which sets fixed GL state and then draws the environment followed by the lit sphere.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Media.Imaging;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using Sybelio.Graphics;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using Sybelio.OpenGL.Shapes;

namespace Connecter.Components.ModelsVisualizer
{
    internal class PBRSceneRenderingHelper : IDisposable
    {
        public PBRScene             Scene { get; private set; }
        public IGLPbrMaterial       Material
        {
            get { return mMaterial; }
            // The old material is taken out of the holder before the new one is added, so only the
            // current material is held. If a shader already exists, it receives the material
            // immediately.
            set {
                if (mMaterial != null)
                    mObjectHolder.Remove(mMaterial, true);

                mMaterial = value;
                if (mMaterial != null)
                {
                    mObjectHolder.Add(mMaterial);
                    if(ShaderProgram != null)
                        ShaderProgram.SetMaterial(mMaterial);
                }
            }
        }
        public GLPbrShaderProgram   ShaderProgram
        {
            get { return mShaderProgram; }
            set
            {
                // With a material already present, assigning a shader program also runs the whole
                // environment map setup.
                mShaderProgram = value;
                if (mShaderProgram != null)
                {
                    mObjectHolder.Add(mShaderProgram);
                    if (mMaterial != null)
                    {
                        mShaderProgram.SetMaterial(mMaterial);
                        SetupEnvironmentMaps();
                    }
                }
            }
        }

        /// <summary>
        /// Reverse disposal releases later-added objects first, such as the environment renderer
        /// built on top of Scene, before the objects they were created from.
        /// </summary>
        private readonly ObjectHolder       mObjectHolder = new ObjectHolder(ObjectHolderDisposeSequenceMode.Reverse);
        private HDRData                     mHdrData;
        private FrameBufferHandler          mFrameBufferHandler;
        private PBREnvironmentRenderer      mEnvironmentRenderer;
        private bool                        mIsDisposed;

        private IGLPbrMaterial       mMaterial;
        private GLPbrShaderProgram   mShaderProgram;

        public PBRSceneRenderingHelper(Viewport viewport, HDRData hdrData, PBRSceneSettings settings)
        {
            mHdrData = hdrData;
            // The handler is added first, so the holder disposes it after the scene.
            mFrameBufferHandler = mObjectHolder.Add(() => new FrameBufferHandler(viewport.Size, false, GLFrameBufferOptions.DepthBuffer));
            Scene = mObjectHolder.Add(() => PBRScene.Create(CreateSphere(settings), settings, viewport));
        }

        public void Render(ref WriteableBitmap image, 
                           System.Drawing.Color backgroundColor, 
                           OpenTK.Matrix4 environmentRotation, 
                           bool renderEnvironment)
        {
            // The image is read back while the handler is active. Default buffers are restored
            // afterwards so that later GL drawing targets the window again.
            mFrameBufferHandler.Activate();
            {
                RenderCore(Scene.Camera, backgroundColor, environmentRotation, renderEnvironment);
                mFrameBufferHandler.WriteTo(ref image);
            }
            mFrameBufferHandler.ActivateDefaultBuffers();
        }

        public void Render(ref WriteableBitmap image, 
                           Viewport viewport, 
                           Color backgroundColor, 
                           Matrix4 environmentRotation, 
                           bool renderEnvironment)
        {
            // A temporary multisampled framebuffer is used for this one render and disposed once
            // the image has been written.
            using (var frameBuffer = new GLFrameBuffer(viewport.Size, GLFrameBufferOptions.Multisampling))
            {
                var camera = Scene.Camera.WithViewport(viewport);
                RenderCore(camera, backgroundColor, environmentRotation, renderEnvironment);
                frameBuffer.WriteTo(ref image);
            }
        }

        private void RenderCore(ICamera camera,
                                System.Drawing.Color backgroundColor,
                                OpenTK.Matrix4 environmentRotation,
                                bool renderEnvironment)
        {
            // The viewport comes from the camera, so each overload sizes its output to its own
            // target.
            GL.Viewport(0, 0, camera.Viewport.Size.Width, camera.Viewport.Size.Height);
            // The background is converted from sRGB to linear before the clear.
            GL.ClearColor(backgroundColor.sRGBToLinear());
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            GL.Disable(EnableCap.AlphaTest);
            GL.Enable(EnableCap.Blend);
            // Standard alpha blending: source weighted by its alpha, destination by one minus that
            // alpha.
            GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
            GL.Enable(EnableCap.CullFace);
            GL.CullFace(CullFaceMode.Back);
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.Texture2D);
            GL.Enable(EnableCap.DepthTest);
            GL.DepthFunc(DepthFunction.Lequal);
            GL.Enable(EnableCap.Normalize);
            GL.ShadeModel(ShadingModel.Smooth);
            RenderScene(camera, environmentRotation, renderEnvironment);
        }

        private GLSphere CreateSphere(PBRSceneSettings settings)
        {
            float sphereRadius = settings.SphereRadius;
            int sphereSegmentsCount = settings.SphereSegmentsCount;
            // The call takes these locations in a different order from their declaration, with the
            // normal location passed last.
            int positionLocation = 0;
            int normalLocation = 1;
            int texCoordLocation = 2;
            int tangentLocation = 3;
            int bitangentLocation = 4;
            return GLSphere.WithVertexBuffer(sphereRadius, 
                                             sphereSegmentsCount, 
                                             positionLocation, 
                                             texCoordLocation, 
                                             tangentLocation,
                                             bitangentLocation,
                                             normalLocation);
        }
        
        #region Setup methods

        /// <summary>
        /// This builds either the full image-based lighting set or a single environment cube map.
        /// The choice depends on GPU memory, and each path then binds its textures to the shader
        /// and turns the main light.
        /// </summary>
        private void SetupEnvironmentMaps()
        {
            // should we be using HDR
            bool isHDREnabled = CanUseHDRLighting(); 

            ShaderProgram.Activate();
            ShaderProgram.SetUseIBL(isHDREnabled);

            var generationSettings = new PBREnvironmentMapGenerationSettings(mHdrData);
            // Only the generation settings keep the HDR data from here on; a later call would find
            // this field null.
            mHdrData = null; // relase hdr data from memory

            if (isHDREnabled)
            {
                var lightingSetupAction = new IBLLightingSetupAction(generationSettings);
                lightingSetupAction.Execute();
                // The textures are registered so they are disposed with the helper. The renderer
                // is added after them, so it is released before them.
                mObjectHolder.AddRange(lightingSetupAction.Textures);
                mEnvironmentRenderer = mObjectHolder.Add(() => new PBREnvironmentRenderer(Scene, lightingSetupAction.EnvironmentTexture));

                // change lighting setup
                Scene.DisableAdditionaLights();
                Scene.MainLight.Rotate(Axis.X, Angle.InRadianceFromDegrees(30));
                Scene.MainLight.Rotate(Axis.Y, Angle.InRadianceFromDegrees(-60));

                // The handler's framebuffer and the shader are activated before the maps are
                // bound, so the bindings apply to that context.
                mFrameBufferHandler.Activate();
                ShaderProgram.Activate();
                ShaderProgram.SetBrdfIntegrationMap(lightingSetupAction.BrdfIntegrationTexture);
                ShaderProgram.SetPrefilterMap(lightingSetupAction.PrefilteredTexture);
                ShaderProgram.SetIrradianceMap(lightingSetupAction.IrradianceTexture);
                return;
            }
            else
            {
                // load single environment map
                var loader = new PBREnvironmentMapLoader(generationSettings);
                GLTextureCubeMap environmentMap = loader.Load();
                // The map is registered after the renderer so the helper releases it on dispose.
                mEnvironmentRenderer = mObjectHolder.Add(() => new PBREnvironmentRenderer(Scene, environmentMap));
                mObjectHolder.Add(environmentMap);

                mFrameBufferHandler.Activate();
                ShaderProgram.Activate();
                ShaderProgram.SetEnvironmentMap(environmentMap);
            }

            // setting light up
            Scene.MainLight.Rotate(OpenTK.Axis.X, Angle.InRadianceFromDegrees(20));
            Scene.MainLight.Rotate(OpenTK.Axis.Y, Angle.InRadianceFromDegrees(-10));
        }

        /// <summary>
        /// Any exception from the GPU query counts as missing information. The result is true only
        /// for more than 512 MB of RAM, so exactly 512 gives false.
        /// </summary>
        private bool CanUseHDRLighting()
        {
            GPUInfo gpuInfo = null;
            try
            {
                gpuInfo = EnvironmentService.GetGPUInfo();
            }
            catch (Exception) { }
            return gpuInfo != null && gpuInfo.GetRAMInMB() > 512;
        }

        #endregion

        #region Render methods

        private void RenderScene(ICamera camera, OpenTK.Matrix4 environmentRotation, bool renderEnvironment)
        {
            // Every exception from drawing is swallowed, so a failed frame keeps whatever was
            // already drawn, such as the cleared background.
            try
            {
                // render environment only if we are using environment texture
                if (renderEnvironment)
                    RenderEnvironment(environmentRotation);

                // render scene shapes using PBR shader
                RenderShapes(camera, environmentRotation);
            }
            catch (Exception) { }
        }

        private void RenderEnvironment(OpenTK.Matrix4 environmentRotation)
        {
            // This stays null until a shader program has been set while a material was present.
            if (mEnvironmentRenderer != null)
                mEnvironmentRenderer.Render(environmentRotation);
        }

        private void RenderShapes(ICamera camera, OpenTK.Matrix4 environmentRotation)
        {
            ShaderProgram.Activate();
            ShaderProgram.SetEnvironmentRotation(environmentRotation);
            ShaderProgram.SetCamera(camera);

            // Each light is moved to world space through its own local-to-world matrix and then
            // into camera space, so the shader receives view-space positions for all five lights,
            // or for one after IBL setup.
            var lights = Scene.Lights
                              .Select(l => new GLPbrLight
                              {
                                  Attenuation = l.Attenuation,
                                  DiffuseColor = l.ColorDiffuse,
                                  Position = camera.WorldToCameraMatrix
                                              .TransformRightHandedNotation(l.LocalToWorldMatrix.Transform(l.Position))
                              })
                              .ToArray();
            // The material is reapplied on every frame, even though the setters already push it.
            ShaderProgram.SetMaterial(mMaterial);
            ShaderProgram.SetLights(lights);
            ShaderProgram.SetModelToWorldMatrix(Scene.Sphere.LocalToWorldMatrix);            
            Scene.Render();
        }

        #endregion
        
        #region IDisposable implementation

        /// <summary>
        /// The fields are nulled first; the holder then disposes everything it was given in reverse
        /// order. The flag turns repeated calls into no-ops.
        /// </summary>
        public void Dispose()
        {
            if (mIsDisposed)
                return;

            Scene = null;
            mMaterial = null;
            mFrameBufferHandler = null;
            mShaderProgram = null;
            mEnvironmentRenderer = null;

            mObjectHolder.Dispose();
            mIsDisposed = true;
        }

        #endregion
    }
}
