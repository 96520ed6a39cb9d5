/*
 * Builds the textures for image-based lighting by rendering on the GPU through OpenGL, so a
 * current GL context is needed. Execute runs the steps in a fixed order. The environment cube map
 * is loaded first because the irradiance and prefiltered cube maps are both rendered by sampling
 * it, and the BRDF lookup texture is drawn last with a full-screen quad. Each texture is recorded
 * in one list as soon as it is created. If any step throws, every recorded texture is disposed and
 * the exception is rethrown; otherwise the textures stay alive and are exposed through the
 * properties and Textures.
 */
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using Sybelio.OpenGL.Shapes;
using OpenTK.Graphics.OpenGL;
using System;
using Connecter.IO;
using System.Collections.Generic;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    class IBLLightingSetupAction
    {
        #region Fields

        private readonly PBREnvironmentMapGenerationSettings mSettings;
        /// <summary>
        /// Every texture created so far, in creation order. Execute uses this list to release them
        /// all if it fails.
        /// </summary>
        private readonly List<IGLTexture> mTextures = new List<IGLTexture>();

        #endregion

        #region Properties and Methods

        public GlTexture2D BrdfIntegrationTexture { get; private set; }
        public GLTextureCubeMap IrradianceTexture { get; private set; }
        public GLTextureCubeMap PrefilteredTexture { get; private set; }
        public GLTextureCubeMap EnvironmentTexture { get; private set; }
        public IEnumerable<IGLTexture> Textures => mTextures;

        public void Execute()
        {
            try
            {
                // One cube is shared by the three cube-map passes and disposed once they finish.
                // The BRDF pass draws its own quad instead.
                using (var cube = GLCube.WithVertexBuffer(2f, 0, 1, 2))
                {
                    CreateEnvironmentMap(cube);
                    CreateIrradianceMap(cube);
                    CreatePrefilterMap(cube);
                    CreateBrdfIntegrationMap();
                }
            }
            catch (Exception)
            {
                // Disposes the partly built set of textures so a failed run does not leave GL
                // textures behind. The bare throw keeps the original exception and its stack
                // trace.
                DisposeLoadedTextures();
                throw;
            }
        }

        #endregion

        #region Constructor

        public IBLLightingSetupAction(PBREnvironmentMapGenerationSettings settings)
        {
            mSettings = settings;
        }

        #endregion

        #region Methods

        private void CreateEnvironmentMap(GLCube cube)
        {
            var environmentMapLoader = new PBREnvironmentMapLoader(mSettings);
            EnvironmentTexture = environmentMapLoader.Load(cube);
            mTextures.Add(EnvironmentTexture);
        }

        private void CreateIrradianceMap(GLCube cube)
        {
            // The texture is added to the list before its faces are allocated, so a failure during
            // upload still disposes it.
            IrradianceTexture = GLTextureCubeMapFactory.Create();
            mTextures.Add(IrradianceTexture);
            // Allocates storage for all six faces in 16-bit float RGB without pixel data
            // (IntPtr.Zero). The render pass below fills them.
            for (var i = 0; i < 6; i++)
                IrradianceTexture.UploadFace(i, mSettings.IrradianceMapSize, GLTexturePixelSettings.Rgb16F, IntPtr.Zero);

            using (var irradianceConvolutionShaderProgram = GLIrradianceConvolutionShaderProgram.Create())
            using (var frameBuffer = new GLFrameBuffer(mSettings.IrradianceMapSize))
            {
                // The environment map is bound to texture unit 0 and the shader sampler is set to
                // read unit 0; these two must match.
                EnvironmentTexture.Activate(TextureUnit.Texture0);
                irradianceConvolutionShaderProgram.Activate();

                irradianceConvolutionShaderProgram.SetEnvironmentMapPosition(0);
                irradianceConvolutionShaderProgram.SetProjectionMatrix(mSettings.ProjectionMatrix);
                // Lequal also passes fragments whose depth equals the stored value, such as
                // fragments at the far plane.
                GL.DepthFunc(DepthFunction.Lequal);
                // The viewport must match the irradiance face size, or each face would be drawn at
                // the wrong size.
                GL.Viewport(0, 0, mSettings.IrradianceMapSize.Width, mSettings.IrradianceMapSize.Height);

                for (var i = 0; i < 6; i++)
                {
                    // View matrix i must correspond to cube face i; the same loop counter indexes
                    // both.
                    irradianceConvolutionShaderProgram.SetViewMatrix(mSettings.CubeMapViewMatrices[i]);
                    frameBuffer.ChangeRenderTarget(IrradianceTexture, i);

                    GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                    cube.VertexBuffer.Render();
                }
            }
        }

        private void CreatePrefilterMap(GLCube cube)
        {
            // The LinearMipmapLinear minification filter samples between mip levels, so mipmaps
            // are generated right after the faces are allocated.
            var cubeMapTextureParameters = new GLTextureCubeMapParameters(
                TextureWrapMode.ClampToEdge,
                TextureWrapMode.ClampToEdge,
                TextureWrapMode.ClampToEdge,
                TextureMinFilter.LinearMipmapLinear,
                TextureMagFilter.Linear,
                false);

            PrefilteredTexture = GLTextureCubeMapFactory.Create(cubeMapTextureParameters);
            mTextures.Add(PrefilteredTexture);
            for (var i = 0; i < 6; i++)
                PrefilteredTexture.UploadFace(i, mSettings.PrefilterMapSize, GLTexturePixelSettings.Rgb16F, IntPtr.Zero);

            // Allocates the mip levels that the loop below renders into one by one.
            PrefilteredTexture.GenerateMipmaps();

            // The frame buffer starts at ViewportSize and is resized for each mip level before
            // drawing.
            using (var frameBuffer = new GLFrameBuffer(mSettings.ViewportSize))
            using (var prefilteredMapShaderProgram = GLPrefilteredMapShaderProgram.Create())
            {
                EnvironmentTexture.Activate(TextureUnit.Texture0);
                prefilteredMapShaderProgram.Activate();

                prefilteredMapShaderProgram.SetProjectionMatrix(mSettings.ProjectionMatrix);

                const int kMaximumMipmapLevel = 5;
                for (var mipmapLevel = 0; mipmapLevel < kMaximumMipmapLevel; mipmapLevel++)
                {
                    // Each level halves the size, truncated. For a 128 prefilter map, levels 0 to
                    // 4 are 128, 64, 32, 16 and 8; a width of 100 gives 100, 50, 25, 12 and 6.
                    var mipmapWidth = (int)(mSettings.PrefilterMapSize.Width * Math.Pow(0.5, mipmapLevel));
                    var mipmapHeight = (int)(mSettings.PrefilterMapSize.Height * Math.Pow(0.5, mipmapLevel));

                    frameBuffer.Resize(mipmapWidth, mipmapHeight);
                    GL.Viewport(0, 0, mipmapWidth, mipmapHeight);

                    // Roughness rises linearly across the five levels: 0, 0.25, 0.5, 0.75 and 1.
                    var roughness = mipmapLevel / (float)(kMaximumMipmapLevel - 1);
                    prefilteredMapShaderProgram.SetRoughness(roughness);
                    for (var i = 0; i < 6; i++)
                    {
                        prefilteredMapShaderProgram.SetViewMatrix(mSettings.CubeMapViewMatrices[i]);
                        // Renders into face i at the current mip level, so each level stores the
                        // environment convolved for its roughness.
                        frameBuffer.ChangeRenderTarget(PrefilteredTexture, i, mipmapLevel);

                        GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                        cube.VertexBuffer.Render();
                    }
                }
            }
        }

        private void CreateBrdfIntegrationMap()
        {
            // A two-channel 16-bit float texture of ViewportSize. It is allocated without data and
            // filled by one full-screen draw.
            BrdfIntegrationTexture = GLTexture2DFactory.Create(
                TextureWrapMode.ClampToEdge,
                TextureWrapMode.ClampToEdge,
                TextureMinFilter.Linear,
                TextureMagFilter.Linear);
            mTextures.Add(BrdfIntegrationTexture);

            BrdfIntegrationTexture.Upload(
                mSettings.ViewportSize,
                new GLTexturePixelSettings(PixelType.Float, PixelFormat.Rg, PixelInternalFormat.Rg16f),
                IntPtr.Zero);

            using (var frameBuffer = new GLFrameBuffer(mSettings.ViewportSize))
            using (var brdfIntegrationMapShaderProgram = GLBrdfIntegrationMapShaderProgram.Create())
            {
                // There is a single render target, so no per-face loop is needed. The viewport is
                // set to the full texture size before clearing and drawing.
                frameBuffer.ChangeRenderTarget(BrdfIntegrationTexture);
                GL.Viewport(0, 0, mSettings.ViewportSize.Width, mSettings.ViewportSize.Height);

                GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                RenderQuad();
            }
        }

        /// <summary>
        /// Draws a quad covering clip space from -1 to 1, with texture coordinates from 0 to 1. The
        /// vertex array and buffer exist only for this call.
        /// </summary>
        private void RenderQuad()
        {
            var vertexArray = GL.GenVertexArray();
            var vertexBuffer = GL.GenBuffer();

            try
            {
                // Four vertices of five floats each (x, y, z, u, v) make 20 floats. The order top
                // left, bottom left, top right, bottom right forms two triangles as a triangle
                // strip.
                float[] quadVertices =
                {
                // Top left
                -1.0f, 1.0f, 0.0f, // Position
                0.0f, 1.0f, // Texture Coordinates
				// Bottom left
				-1.0f, -1.0f, 0.0f,
                0.0f, 0.0f,
                // Top right
                1.0f, 1.0f, 0.0f,
                1.0f, 1.0f,
                // Bottom right
                1.0f, -1.0f, 0.0f,
                1.0f, 0.0f
            };

                GL.BindVertexArray(vertexArray);
                GL.BindBuffer(BufferTarget.ArrayBuffer, vertexBuffer);
                GL.BufferData(BufferTarget.ArrayBuffer, sizeof(float) * 20, quadVertices, BufferUsageHint.StaticDraw);

                GL.EnableVertexAttribArray(0);
                // The stride is 5 floats (20 bytes). Attribute 0 reads the three position floats
                // at offset 0, and attribute 1 reads the two texture coordinates at offset 12
                // bytes.
                GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, 5 * sizeof(float), 0);

                GL.EnableVertexAttribArray(1);
                GL.VertexAttribPointer(1, 2, VertexAttribPointerType.Float, false, 5 * sizeof(float), 3 * sizeof(float));

                GL.BindVertexArray(vertexArray);
                GL.DrawArrays(PrimitiveType.TriangleStrip, 0, 4);
                GL.BindVertexArray(0);
            }
            finally
            {
                // Runs even if drawing throws, so the temporary buffer and vertex array are always
                // deleted.
                GL.DeleteBuffer(vertexBuffer);
                GL.DeleteVertexArray(vertexArray);
            }
        }

        private void DisposeLoadedTextures()
        {
            foreach (var item in mTextures)
            {
                item.Dispose();
            }
            // Clearing after disposal leaves Textures empty, so disposed textures are not exposed
            // and a later call does not dispose them twice.
            mTextures.Clear();
        }

        #endregion
    }
}
