/*
 * Builds the image-based lighting textures for PBR rendering. It loads an environment cube map
 * from the settings and renders an irradiance cube map and a mip-mapped prefiltered cube map from
 * it. It also draws a two-channel BRDF integration texture on a full-screen quad. Execute runs the
 * four steps in a fixed order on one shared cube vertex buffer, because the irradiance and
 * prefilter passes sample the environment map on texture unit 0. Each texture joins mTextures as
 * soon as it is created, so a failure at any step disposes those made so far and rethrows; on
 * success the textures stay alive and are exposed through the properties and Textures.
 */
using System;
using System.Collections.Generic;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using Sybelio.OpenGL.Shapes;
using OpenTK.Graphics.OpenGL;
using System.Drawing;

namespace Connecter.Components.ModelsVisualizer
{
    internal class IBLLightingSetupAction
    {
        public GlTexture2D BrdfIntegrationTexture { get; private set; }
        public GLTextureCubeMap IrradianceTexture { get; private set; }
        public GLTextureCubeMap PrefilteredTexture { get; private set; }
        public GLTextureCubeMap EnvironmentTexture { get; private set; }
        /// <summary>
        /// Textures created so far, in creation order; nothing in this class disposes them after a
        /// successful Execute.
        /// </summary>
        public IEnumerable<IGLTexture> Textures { get { return mTextures; } }

        private readonly List<IGLTexture> mTextures = new List<IGLTexture>();
        private readonly PBREnvironmentMapGenerationSettings mSettings;

        public IBLLightingSetupAction(PBREnvironmentMapGenerationSettings settings)
        {
            mSettings = settings;
        }

        public void Execute()
        {
            try
            {
                // One cube drawn by both cube-map passes; the using block releases it after the
                // four steps, whether or not they succeed.
                using (var glCube = GLCube.WithVertexBuffer(2, 0, 1, 2))
                {
                    CreateEnvironmentMap(glCube);
                    CreateIrradianceMap(glCube);
                    CreatePrefilterMap(glCube);
                    CreateBrdfIntegrationMap();
                }
            }
            catch (Exception)
            {
                // Releases the textures already registered in mTextures before the exception
                // propagates to the caller.
                DisposeLoadedTextures();
                throw;
            }
        }
        
        private void CreateEnvironmentMap(GLCube cube)
        {
            var envLoaderSettings = new PBREnvironmentMapLoader(mSettings);
            EnvironmentTexture = envLoaderSettings.Load(cube);
            mTextures.Add(EnvironmentTexture);
        }

        private void CreateIrradianceMap(GLCube cube)
        {
            //Create Irradiance map
            IrradianceTexture = GLTextureCubeMapFactory.Create();
            // Registered before the faces are uploaded, so a failure in the upload or render below
            // still disposes it.
            mTextures.Add(IrradianceTexture);
            for (int i = 0; i < 6; ++i)
            {
                // Allocates each 32x32 half-float RGB face with no initial data (IntPtr.Zero); the
                // render loop below fills them.
                IrradianceTexture.UploadFace(i, new Size(32, 32), GLTexturePixelSettings.Rgb16F, IntPtr.Zero);
            }

            using (var irradianceProgram = GLIrradianceConvolutionShaderProgram.Create())
            {
                //irradiance convolution shader program
                using (var glFramebuffer = new GLFrameBuffer(new Size(32, 32)))
                {
                    // The shader's environment sampler is pointed at unit 0 on the next lines, so
                    // the source map must be bound there.
                    EnvironmentTexture.Activate(TextureUnit.Texture0);

                    irradianceProgram.Activate();
                    irradianceProgram.SetEnvironmentMapPosition(0);
                    irradianceProgram.SetProjectionMatrix(mSettings.ProjectionMatrix);

                    // Lequal is global GL state and stays set after this method returns, including
                    // for the prefilter and BRDF passes.
                    GL.DepthFunc(DepthFunction.Lequal);

                    //Render maps
                    GL.Viewport(0, 0, 32, 32);
                    // One pass per face: view matrix i is paired with face i, so
                    // CubeMapViewMatrices needs at least six entries in face order.
                    for (int i = 0; i < 6; ++i)
                    {
                        irradianceProgram.SetViewMatrix(mSettings.CubeMapViewMatrices[i]);
                        glFramebuffer.ChangeRenderTarget(IrradianceTexture, i, 0);
                        GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                        cube.VertexBuffer.Render();
                    }
                }
            }
        }

        private void CreatePrefilterMap(GLCube cube)
        {
            var cubeMapParameters = new GLTextureCubeMapParameters(wrapR: TextureWrapMode.ClampToEdge,
                wrapS: TextureWrapMode.ClampToEdge,
                wrapT: TextureWrapMode.ClampToEdge,
                magFilter: TextureMagFilter.Linear,
                minFilter: TextureMinFilter.LinearMipmapLinear,
                anisotropicFilter: false);

            PrefilteredTexture = GLTextureCubeMapFactory.Create(cubeMapParameters);
            mTextures.Add(PrefilteredTexture);
            for (int i = 0; i < 6; ++i)
            {
                // The base level is 128x128; GenerateMipmaps on the still-empty faces allocates
                // the smaller levels so the mip loop can attach them as render targets.
                PrefilteredTexture.UploadFace(i, new Size(128, 128), GLTexturePixelSettings.Rgb16F, IntPtr.Zero);
            }

            PrefilteredTexture.GenerateMipmaps();
            // Created at ViewportSize but resized on every mip iteration before it is drawn into.
            using (var glFramebuffer = new GLFrameBuffer(mSettings.ViewportSize))
            {
                using (var prefilteredShaderProgram = GLPrefilteredMapShaderProgram.Create())
                {
                    EnvironmentTexture.Activate(TextureUnit.Texture0);
                    prefilteredShaderProgram.Activate();
                    prefilteredShaderProgram.SetProjectionMatrix(mSettings.ProjectionMatrix);
                    // Five levels, with sides of 128, 64, 32, 16 and 8 pixels.
                    int maxMipLevels = 5;
                    for (int mip = 0; mip < maxMipLevels; ++mip)
                    {
                        // reisze framebuffer according to mip-level size.
                        int mipWidth = (int)(128.0 * Math.Pow(0.5, mip));
                        int mipHeight = (int)(128.0 * Math.Pow(0.5, mip));
                        glFramebuffer.Resize(mipWidth, mipHeight);
                        GL.Viewport(0, 0, mipWidth, mipHeight);

                        // Spreads roughness evenly over the levels: mip 0 gives 0, mip 1 gives
                        // 0.25 and mip 4 gives 1, so the sharpest reflection sits in the base
                        // level.
                        float roughness = (float)mip / (float)(maxMipLevels - 1);
                        prefilteredShaderProgram.SetRoughness(roughness);
                        for (int i = 0; i < 6; ++i)
                        {
                            prefilteredShaderProgram.SetViewMatrix(mSettings.CubeMapViewMatrices[i]);
                            // Attaches face i at level mip, matching the viewport size set for
                            // this level.
                            glFramebuffer.ChangeRenderTarget(PrefilteredTexture, i, mip);
                            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                            cube.VertexBuffer.Render();
                        }
                    }
                }
            }
        }

        private void CreateBrdfIntegrationMap()
        {
            //2d texture
            BrdfIntegrationTexture = GLTexture2DFactory.Create(TextureWrapMode.ClampToEdge,
                TextureWrapMode.ClampToEdge,
                TextureMinFilter.Linear,
                TextureMagFilter.Linear,
                null,
                false);
            mTextures.Add(BrdfIntegrationTexture);
            // Allocates a two-channel half-float texture at ViewportSize with no data; the quad
            // render below fills its red and green channels.
            BrdfIntegrationTexture.Upload(mSettings.ViewportSize,
                new GLTexturePixelSettings(PixelType.Float, PixelFormat.Rg, PixelInternalFormat.Rg16f),
                IntPtr.Zero);

            using (var glFramebuffer = new GLFrameBuffer(mSettings.ViewportSize))
            {
                using (var brdfShaderProgram = GLBrdfIntegrationMapShaderProgram.Create())
                {
                    brdfShaderProgram.Activate();
                    glFramebuffer.ChangeRenderTarget(BrdfIntegrationTexture, 0);
                    GL.Viewport(0, 0, mSettings.ViewportSize.Width, mSettings.ViewportSize.Height);
                    GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                    // The quad covers the whole viewport, so every texel of the target is written.
                    RenderQuad();
                }
            }
        }
        
        private void RenderQuad()
        {
            // The VAO and buffer exist only for this one draw and are deleted in the finally block
            // even if a GL call throws.
            var quadVAO = GL.GenVertexArray();
            var vbo = GL.GenBuffer();
            try
            {
                // Four vertices of five floats each, clip-space x, y, z then u, v; positions span
                // -1..1 so the strip fills the viewport, with uv running 0..1 across it.
                float[] quadVertices = {
                -1.0f,  1.0f, 0.0f, 0.0f, 1.0f,
                -1.0f, -1.0f, 0.0f, 0.0f, 0.0f,
                1.0f,  1.0f, 0.0f, 1.0f, 1.0f,
                1.0f, -1.0f, 0.0f, 1.0f, 0.0f,
            };
                GL.BindVertexArray(quadVAO);
                GL.BindBuffer(BufferTarget.ArrayBuffer, vbo);
                // 20 floats, or 80 bytes, matching the array above.
                GL.BufferData(BufferTarget.ArrayBuffer, sizeof(float) * 20, quadVertices, BufferUsageHint.StaticDraw);
                GL.EnableVertexAttribArray(0);
                // Attribute 0 is position, 3 floats at offset 0 with a 20-byte stride; attribute 1
                // below is uv, 2 floats at offset 12 bytes.
                GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, 5 * sizeof(float), 0);
                GL.EnableVertexAttribArray(1);
                GL.VertexAttribPointer(1, 2, VertexAttribPointerType.Float, false, 5 * sizeof(float), 3 * sizeof(float));
                GL.BindVertexArray(quadVAO);
                GL.DrawArrays(PrimitiveType.TriangleStrip, 0, 4);
                // Unbinds the VAO before the finally block deletes it.
                GL.BindVertexArray(0);
            }
            finally
            {
                GL.DeleteBuffer(vbo);
                GL.DeleteVertexArray(quadVAO);
            }
        }

        private void DisposeLoadedTextures()
        {
            foreach (var texture in mTextures)
            {
                texture.Dispose();
            }
            // Empties the list so a later call does not dispose the same textures twice.
            mTextures.Clear();
        }
    }
}
