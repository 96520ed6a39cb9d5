/*
 * Turns the HDR pixel data carried by the settings into a six-face cube-map texture. Load first
 * allocates an empty Rgb16F cube map sized to the settings' viewport, then uploads the HDR bytes
 * as a temporary 2D texture. It then renders a cube six times through an
 * equirectangular-to-cube-map shader, each time with the next view matrix and with the framebuffer
 * target switched to the matching face, and finally generates mipmaps. The temporary texture,
 * framebuffer and shader are disposed after projection. Only the cube map is returned, and the
 * caller owns it.
 */
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using Sybelio.OpenGL.Shapes;
using OpenTK.Graphics.OpenGL;
using System;
using System.Drawing;

namespace Connecter.Model.ModelsVisualizer
{
    class PBREnvironmentMapLoader
    {
        readonly PBREnvironmentMapGenerationSettings mSettings;

        public PBREnvironmentMapLoader(PBREnvironmentMapGenerationSettings settings)
        {
            mSettings = settings;
        }

        public GLTextureCubeMap Load()
        {
            // Creates a cube with size 2 just for this call and disposes it once the cube map is
            // built.
            using (var cube = new GLCube(2))
            {
                return Load(cube);
            }
        }

        public GLTextureCubeMap Load(GLCube cube)
        {
            GLTextureCubeMap cubeMap = null;
            try
            {
                cubeMap = CreateCubeMap();
                ProjectEquirectengularHDRToCubeMap(mSettings.HDRData, cube, cubeMap);
                cubeMap.GenerateMipmaps();
            }
            catch (Exception)
            {
                // Releases the partly built cube map before rethrowing, so a failed projection
                // does not leave a texture behind.
                if (cubeMap != null)
                {
                    cubeMap.Dispose();
                }
                throw;
            }

            return cubeMap;
        }

        GLTextureCubeMap CreateCubeMap()
        {
            var cubeParameters = new GLTextureCubeMapParameters(
                TextureWrapMode.ClampToEdge,
                TextureWrapMode.ClampToEdge,
                TextureWrapMode.ClampToEdge,
                TextureMinFilter.LinearMipmapLinear,
                TextureMagFilter.Linear,
                false);

            // The min filter samples mipmaps, which Load generates only after the faces have been
            // rendered.
            var cubeMap = GLTextureCubeMapFactory.Create(cubeParameters);
            // Reserves storage for each of the six faces with no initial data; rendering fills
            // them later.
            for (var i = 0; i < 6; i++)
            {
                cubeMap.UploadFace(i, mSettings.ViewportSize, GLTexturePixelSettings.Rgb16F, IntPtr.Zero);
            }
            return cubeMap;
        }

        GlTexture2D LoadHDR(HDRData readResult)
        {
            var parameters = new GLTexture2DParameters(
                TextureWrapMode.Repeat,
                TextureWrapMode.Repeat,
                TextureMinFilter.Linear,
                TextureMagFilter.Linear,
                false);

            var texture = GLTexture2DFactory.Create(parameters);
            texture.Upload(new Size(readResult.Width, readResult.Height), GLTexturePixelSettings.Rgb16F, readResult.Pixels);

            return texture;
        }

        void ProjectEquirectengularHDRToCubeMap(HDRData hdrData, GLCube cube, GLTextureCubeMap cubeMap)
        {
            using (var hdrTexture = LoadHDR(hdrData))
            {
                using (var frameBuffer = new GLFrameBuffer(mSettings.ViewportSize))
                {
                    using (var shaderProgram = GLEquirectangularMapToCubeMapShaderProgram.Create())
                    {
                        // The viewport is set to the face size so each draw covers exactly one
                        // face.
                        GL.DepthFunc(DepthFunction.Lequal);
                        GL.Viewport(0, 0, mSettings.ViewportSize.Width, mSettings.ViewportSize.Height);
                        shaderProgram.SetProjectionMatrix(mSettings.ProjectionMatrix);
                        // The shader samples unit 0, which must match the unit the HDR texture is
                        // activated on below.
                        shaderProgram.SetEquirectangularMapPosition(0);
                        hdrTexture.Activate(TextureUnit.Texture0);
                        // View matrix i is paired with face i, so CubeMapViewMatrices needs at
                        // least six entries in face order.
                        for (int i = 0; i < 6; i++)
                        {
                            shaderProgram.SetViewMatrix(mSettings.CubeMapViewMatrices[i]);
                            frameBuffer.ChangeRenderTarget(cubeMap, i, 0);
                            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                            cube.Render();
                        }
                    }
                }
            }
        }
    }
}
