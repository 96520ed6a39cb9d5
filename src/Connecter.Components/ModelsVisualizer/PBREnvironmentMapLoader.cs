/*
 * Builds a cube-map texture from the equirectangular image held in the generation settings. It
 * allocates six empty Rgb16F faces at the viewport size and uploads the source pixels as a 2D
 * texture. It then renders a cube once per face through a projection shader into a framebuffer
 * retargeted to that face, and finally generates mipmaps. The parameterless Load creates and
 * disposes its own cube, while the other overload draws with a cube the caller owns. On any
 * failure the partly built map is disposed and the exception rethrown; on success the caller owns
 * the returned texture.
 */
using System;
using System.Drawing;
using OpenTK.Graphics.OpenGL;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using Sybelio.OpenGL.Shapes;

namespace Connecter.Components.ModelsVisualizer
{
    internal class PBREnvironmentMapLoader
    {
        private readonly PBREnvironmentMapGenerationSettings mSettings;

        public PBREnvironmentMapLoader(PBREnvironmentMapGenerationSettings settings)
        {
            mSettings = settings;
        }

        public GLTextureCubeMap Load()
        {
            // The temporary cube is disposed as soon as the inner Load returns, which is after all
            // six faces have been rendered.
            using (var cube = GLCube.WithVertexBuffer(2f, 0, 1, 2))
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
            catch(Exception )
            {
                // cubeMap is still null when CreateCubeMap itself threw, so there is nothing to
                // release in that case.
                if(cubeMap != null)
                    cubeMap.Dispose();
                throw;
            }
            return cubeMap;
        }

        private GLTextureCubeMap CreateCubeMap()
        {
            // Clamping on all three axes keeps sampling from wrapping across face seams. The
            // LinearMipmapLinear min filter only gives correct results once Load has generated the
            // mipmaps.
            var parameters = new GLTextureCubeMapParameters(TextureWrapMode.ClampToEdge,
                                                            TextureWrapMode.ClampToEdge,
                                                            TextureWrapMode.ClampToEdge,
                                                            TextureMinFilter.LinearMipmapLinear,
                                                            TextureMagFilter.Linear,
                                                            false);
            GLTextureCubeMap cubeMap = GLTextureCubeMapFactory.Create(parameters);
            // Each of the six faces is allocated at the viewport size with no data; the projection
            // pass fills them later.
            for (int i = 0; i < 6; ++i)
            {
                cubeMap.UploadFace(i, mSettings.ViewportSize, GLTexturePixelSettings.Rgb16F);
            }
            return cubeMap;
        }

        private GlTexture2D LoadHDR(HDRData readResult)
        {
            // Repeat wrapping lets the horizontal edges of the equirectangular image join without
            // a seam. Mipmaps are not generated because only the base level is sampled here.
            var parameters = new GLTexture2DParameters(TextureWrapMode.Repeat,
                                                       TextureWrapMode.Repeat,
                                                       TextureMinFilter.Linear,
                                                       TextureMagFilter.Linear,
                                                       generateMipmapsLazilly:false);
            GlTexture2D texture = GLTexture2DFactory.Create(parameters);
            texture.Upload(new Size(readResult.Width, readResult.Height), GLTexturePixelSettings.Rgb16F, readResult.Pixels);
            return texture;
        }

        private void ProjectEquirectengularHDRToCubeMap(HDRData hdrData, 
                                                        GLCube cube,
                                                        GLTextureCubeMap cubeMap)
        {
            using (GlTexture2D hdrTexture = LoadHDR(hdrData))
            using (GLFrameBuffer frameBuffer = new GLFrameBuffer(mSettings.ViewportSize))
            using (GLEquirectangularMapToCubeMapShaderProgram cubeMapShader = GLEquirectangularMapToCubeMapShaderProgram.Create())
            {
                GL.DepthFunc(DepthFunction.Lequal); // change depth comparison function, since we are rendering inside the cube
                // The viewport must match the framebuffer size, or only part of each face gets
                // written. Neither this setting nor the depth function is restored afterwards.
                GL.Viewport(0, 0, mSettings.ViewportSize.Width, mSettings.ViewportSize.Height);
                cubeMapShader.SetProjectionMatrix(mSettings.ProjectionMatrix);
                // The sampler is bound to unit 0, matching the Texture0 activation on the next
                // line.
                cubeMapShader.SetEquirectangularMapPosition(0);
                hdrTexture.Activate(TextureUnit.Texture0);
                // Index i selects both the view matrix and the target face, so CubeMapViewMatrices
                // must hold at least six entries ordered like the cube-map faces.
                for (int i = 0; i < 6; i++)
                {
                    cubeMapShader.SetViewMatrix(mSettings.CubeMapViewMatrices[i]);
                    frameBuffer.ChangeRenderTarget(cubeMap, i);
                    // Each face is cleared after the render target changes, so no earlier content
                    // survives beneath the projected image.
                    GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                    cube.VertexBuffer.Render();
                }
            }
        }
    }
}
