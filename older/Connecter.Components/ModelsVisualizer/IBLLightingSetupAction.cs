/*
 * Builds the image-based lighting textures for physically based rendering on the current OpenGL
 * context. These are an environment cube map from the settings' source, a 32-pixel irradiance cube
 * map convolved from it, a 128-pixel prefiltered cube map with five roughness mip levels, and a 2D
 * BRDF lookup table. Execute runs the steps in that order because the irradiance and prefilter
 * passes sample the environment map bound to texture unit 0. Every texture created is recorded in
 * one list. On failure all of them are disposed and the exception rethrown; on success they stay
 * alive and are exposed through Textures.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK.Graphics.OpenGL;
using Sybelio.OpenGL;
using Sybelio.OpenGL.Shapes;
using Sybelio.OpenGL.PBR;

namespace Connecter.Model.ModelsVisualizer
{
    internal class IBLLightingSetupAction
    {
        private readonly PBREnvironmentMapGenerationSettings mSettings;
        /// <summary>
        /// Every texture created so far, in creation order; failure cleanup disposes exactly these.
        /// </summary>
        private readonly List<IGLTexture> mTextures = new List<IGLTexture>();

        public GlTexture2D BrdfIntegrationTexture { get; private set; }

        public GLTextureCubeMap IrradianceTexture { get; private set; }

        public GLTextureCubeMap PrefilteredTexture { get; private set; }

        public GLTextureCubeMap EnvironmentTexture { get; private set; }

        public IEnumerable<IGLTexture> Textures { get { return mTextures; } }

        public IBLLightingSetupAction(PBREnvironmentMapGenerationSettings settings)
        {
            mSettings = settings;
        }

        public void Execute()
        {
            try
            {
                // One cube mesh is rendered for every face of each cube-map pass and disposed
                // after all passes finish.
                using (var Cube = new GLCube(2.0f))
                {
                    CreateEnvironmentMap(Cube);
                    CreateIrradianceMap(Cube);
                    CreatePrefilterMap(Cube);
                    CreateBrdfIntegrationMap();
                }
            }
            catch (Exception)
            {
                // Textures created before the failure are released, then the original exception
                // propagates unchanged.
                DisposeLoadedTextures();
                throw;
            }
        }

        private void CreateEnvironmentMap(GLCube cube)
        {
            // load and setup environment map
            var EnvironmentLoader = new PBREnvironmentMapLoader(mSettings);
            EnvironmentTexture = EnvironmentLoader.Load(cube);
            // Recorded right after creation so that a later failure still disposes it.
            mTextures.Add(EnvironmentTexture);
        }

        private void CreateIrradianceMap(GLCube cube)
        {
            IrradianceTexture = GLTextureCubeMapFactory.Create();
            // Added to the list before any upload, so failure cleanup covers it even if the
            // uploads throw.
            mTextures.Add(IrradianceTexture);
            // upload face data
            for (int i = 0; i < 6; i++)
            {
                // note: setting the face data one single time outside of the rendering loop gives a 
                // major performance improvement.
                IrradianceTexture.UploadFace(i, new Size(32, 32), GLTexturePixelSettings.Rgb16F, IntPtr.Zero);
            }
            // create an irradiance cubemap, and re-scale capture FBO to irradiance scale.
            using (var IrradianceConvolutionProgram = GLIrradianceConvolutionShaderProgram.Create())
            using (var FrameBuffer = new GLFrameBuffer(new Size(32, 32)))
            {
                EnvironmentTexture.Activate(TextureUnit.Texture0);
                IrradianceConvolutionProgram.Activate();
                // Sampler index 0 matches the texture unit the environment map was just bound to.
                IrradianceConvolutionProgram.SetEnvironmentMapPosition(0);
                IrradianceConvolutionProgram.SetProjectionMatrix(mSettings.ProjectionMatrix);
                GL.DepthFunc(DepthFunction.Lequal);
                // The viewport is set to the face size so each pass covers the whole 32 x 32
                // target.
                GL.Viewport(0, 0, 32, 32);
                for (int i = 0; i < 6; i++)
                {
                    IrradianceConvolutionProgram.SetViewMatrix(mSettings.CubeMapViewMatrices[i]);
                    // Each iteration renders the cube with one face's view matrix into that face
                    // of the irradiance map at mip level 0.
                    FrameBuffer.ChangeRenderTarget(IrradianceTexture, i, 0);
                    GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                    cube.Render();
                }
            }
        }

        private void CreatePrefilterMap(GLCube cube)
        {
            var PrefilterTextureParameters =
                new GLTextureCubeMapParameters(
                    TextureWrapMode.ClampToEdge, TextureWrapMode.ClampToEdge, TextureWrapMode.ClampToEdge, 
                    TextureMinFilter.LinearMipmapLinear, TextureMagFilter.Linear, false);
            PrefilteredTexture = GLTextureCubeMapFactory.Create(PrefilterTextureParameters);
            mTextures.Add(PrefilteredTexture);
            // upload face data
            for (int i = 0; i < 6; i++)
            {
                PrefilteredTexture.UploadFace(i, new Size(128, 128), GLTexturePixelSettings.Rgb16F, IntPtr.Zero);
            }
            // Generating mipmaps here allocates storage for the lower levels that the loop below
            // renders into.
            PrefilteredTexture.GenerateMipmaps();
            // pbr: run a quasi monte-carlo simulation on the environment lighting to create a prefilter (cube)map.
            using (var FrameBuffer = new GLFrameBuffer(mSettings.ViewportSize))
            using (var PrefilterShader = GLPrefilteredMapShaderProgram.Create())
            {
                EnvironmentTexture.Activate(TextureUnit.Texture0);
                PrefilterShader.Activate();
                PrefilterShader.SetProjectionMatrix(mSettings.ProjectionMatrix);
                const int MipLevels = 5;
                for (int MipLevel = 0; MipLevel < MipLevels; MipLevel++)
                {
                    // resize framebuffer according to mip-level size.
                    var MipWidth = (int)(128.0 * Math.Pow(0.5, MipLevel));
                    var MipHeight = (int)(128.0 * Math.Pow(0.5, MipLevel));
                    // The framebuffer starts at the settings' viewport size and is resized to each
                    // level before rendering.
                    FrameBuffer.Resize(MipWidth, MipHeight);
                    GL.Viewport(0, 0, MipWidth, MipHeight);
                    // Roughness spreads evenly over the levels: level 0 gives 0, level 2 gives 2 /
                    // 4 = 0.5, and level 4 gives 1.
                    float Roughness = (float)MipLevel / (MipLevels - 1);
                    PrefilterShader.SetRoughness(Roughness);
                    for (int i = 0; i < 6; i++)
                    {
                        PrefilterShader.SetViewMatrix(mSettings.CubeMapViewMatrices[i]);
                        // Targets one face at the current mip level, so all six faces of a level
                        // are written before the size changes.
                        FrameBuffer.ChangeRenderTarget(PrefilteredTexture, i, MipLevel);
                        GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                        cube.Render();
                    }
                }
            }
        }

        private void CreateBrdfIntegrationMap()
        {
            // pbr: generate a 2D LUT from the BRDF equations used.
            BrdfIntegrationTexture = GLTexture2DFactory.Create(
                TextureWrapMode.ClampToEdge, TextureWrapMode.ClampToEdge, 
                TextureMinFilter.Linear, TextureMagFilter.Linear, 
                null, false);
            mTextures.Add(BrdfIntegrationTexture);
            // Reserves two-channel 16-bit float storage at the settings' viewport size, which the
            // quad pass fills.
            BrdfIntegrationTexture.Upload(
                mSettings.ViewportSize,
                new GLTexturePixelSettings(
                    PixelType.Float, 
                    PixelFormat.Rg,
                    PixelInternalFormat.Rg16f),
                IntPtr.Zero);
            using (var FrameBuffer = new GLFrameBuffer(mSettings.ViewportSize))
            using (var BrdfIntegrationProgram = GLBrdfIntegrationMapShaderProgram.Create())
            {
                BrdfIntegrationProgram.Activate();
                FrameBuffer.ChangeRenderTarget(BrdfIntegrationTexture, 0);
                GL.Viewport(0, 0, mSettings.ViewportSize.Width, mSettings.ViewportSize.Height);
                GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                // A quad covering the viewport runs the BRDF shader for every texel of the lookup
                // table.
                RenderQuad();
            }
        }

        private void RenderQuad()
        {
            int VertexArrayName = GL.GenVertexArray();
            int VertexBufferName = GL.GenBuffer();
            try
            {
                // Four vertices of five floats each, x y z then u v; drawn as a triangle strip
                // they cover clip space from -1 to 1 with texture coordinates from 0 to 1.
                float[] QuadVertexData = {
                    // positions        // texture coords
                    -1.0f, 1.0f, 0.0f, 0.0f, 1.0f,
                    -1.0f, -1.0f, 0.0f, 0.0f, 0.0f,
                    1.0f, 1.0f, 0.0f, 1.0f, 1.0f,
                    1.0f, -1.0f, 0.0f, 1.0f, 0.0f
                };
                GL.BindVertexArray(VertexArrayName);
                GL.BindBuffer(BufferTarget.ArrayBuffer, VertexBufferName);
                // 5 * 4 floats is 80 bytes, the whole array.
                GL.BufferData(BufferTarget.ArrayBuffer, 5 * 4 * sizeof(float), QuadVertexData, BufferUsageHint.StaticDraw);
                GL.EnableVertexArrayAttrib(VertexArrayName, 0);
                // The stride is 20 bytes per vertex; attribute 0 reads three position floats at
                // offset 0, and attribute 1 reads two texture floats at offset 12.
                GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, sizeof(float) * 5, 0);
                GL.EnableVertexArrayAttrib(VertexArrayName, 1);
                GL.VertexAttribPointer(1, 2, VertexAttribPointerType.Float, false, sizeof(float) * 5, sizeof(float) * 3);
                GL.BindVertexArray(VertexArrayName);
                GL.DrawArrays(PrimitiveType.TriangleStrip, 0, 4);
                GL.BindVertexArray(0);
            }
            finally
            {
                // Both GL objects serve only this one draw and are deleted even if drawing throws.
                GL.DeleteBuffer(VertexBufferName);
                GL.DeleteVertexArray(VertexArrayName);
            }
        }

        private void DisposeLoadedTextures()
        {
            foreach (IGLTexture Texture in mTextures)
            {
                Texture.Dispose();
            }
            // Clearing the list stops a second call from disposing the same textures again.
            mTextures.Clear();
        }
    }
}
