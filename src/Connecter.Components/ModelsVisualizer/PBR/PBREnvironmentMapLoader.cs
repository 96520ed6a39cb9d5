/*
 * Builds an environment cube map from an equirectangular HDR image by drawing one cube face at a
 * time through an off-screen framebuffer. Load first allocates six empty RGB16F faces sized to the
 * settings' viewport. It then uploads the HDR data as a 2D texture, and for each face i renders
 * the cube with view matrix i into face i. Mipmaps are then generated to suit the cube map's
 * mipmapped minification filter. On success the caller owns the returned cube map, and on any
 * failure it is disposed and the exception rethrown.
 */
using System;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using Sybelio.OpenGL.Shapes;
using OpenTK.Graphics.OpenGL;
using PixelFormatData = Sybelio.OpenGL.PixelFormatData;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    class PBREnvironmentMapLoader
    {
        private readonly PBREnvironmentMapGenerationSettings mSettings;

        public PBREnvironmentMapLoader(PBREnvironmentMapGenerationSettings settings)
        {
            mSettings = settings;
        }

        /// <summary>
        /// Creates a temporary cube of size 2 and disposes it after the cube map is rendered. The
        /// overload below lets a caller reuse its own cube, which it keeps owning.
        /// </summary>
        public GLTextureCubeMap Load()
        {            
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
            catch (Exception)
            {
                // The null check covers a failure inside CreateCubeMap, before any texture exists.
                cubeMap?.Dispose();
                throw;
            }
            return cubeMap;
        }

        /// <summary>
        /// Uploads with a zero pointer, so each face only gets storage of ViewportSize in RGB16F
        /// and no pixel data; the projection fills it.
        /// </summary>
        private GLTextureCubeMap CreateCubeMap()
        {
            var parameters = new GLTextureCubeMapParameters(
                OpenTK.Graphics.OpenGL.TextureWrapMode.ClampToEdge, 
                OpenTK.Graphics.OpenGL.TextureWrapMode.ClampToEdge,
                OpenTK.Graphics.OpenGL.TextureWrapMode.ClampToEdge,
                OpenTK.Graphics.OpenGL.TextureMinFilter.LinearMipmapLinear,
                OpenTK.Graphics.OpenGL.TextureMagFilter.Linear,
                false);
            var cubeMap = GLTextureCubeMapFactory.Create(parameters);
            // Cube maps have exactly six faces, indexed 0 to 5, and the projection writes the same
            // indices.
            for (var i = 0; i < 6; i++)
            {
                cubeMap.UploadFace(i, mSettings.ViewportSize, GLTexturePixelSettings.Rgb16F, System.IntPtr.Zero);
            }
            return cubeMap;
        }

        /// <summary>
        /// The texture is sampled by the projection shader and is disposed as soon as the six faces
        /// are drawn.
        /// </summary>
        private GlTexture2D CreateHDRTexture(HDRData hdrData)
        {
            var parameters = new GLTexture2DParameters(
                TextureWrapMode.Repeat,
                TextureWrapMode.Repeat,
                TextureMinFilter.Linear,
                TextureMagFilter.Linear,
                false);
            var texture = GLTexture2DFactory.Create(parameters);
            texture.Upload(new System.Drawing.Size(hdrData.Width, hdrData.Height), GetPixelFormatSettings(hdrData), GetPixels(hdrData));
            return texture;
        }

        /// <summary>
        /// A raw Pixels array takes priority over PixelData; GetPixelFormatSettings checks the same
        /// field so data and format always agree.
        /// </summary>
        private byte[] GetPixels(HDRData hdrData)
        {
            if (hdrData.Pixels != null)
            {
                return hdrData.Pixels;
            }
            return hdrData.PixelData.Pixels;
        }

        private GLTexturePixelSettings GetPixelFormatSettings(HDRData hdrData)
        {
            if(hdrData.Pixels != null)
            {
                // Raw pixels are uploaded as RGB16F; otherwise type, format and internal format
                // all come from the PixelData.
                return GLTexturePixelSettings.Rgb16F;
            }
            var pixelData = hdrData.PixelData;
            var pixelFormat = pixelData.GetPixelFormatData();
            return new GLTexturePixelSettings(pixelFormat.PixelType, pixelFormat.PixelFormat, pixelFormat.PixelInternalFormat);
        }
        
        // Projects the HDR equirectangular map onto a cube map
        private void ProjectEquirectengularHDRToCubeMap(HDRData hdrData, GLCube cube, GLTextureCubeMap cubeMap)
        {
            // The texture, framebuffer and shader program exist only for the six draws and are all
            // disposed in reverse order afterwards.
            using (var equirectengularTexture = CreateHDRTexture(hdrData))
            {
                using (var frameBuffer = new GLFrameBuffer(mSettings.ViewportSize))
                {
                    using (var shaderProgram = GLEquirectangularMapToCubeMapShaderProgram.Create())
                    {
                        GL.DepthFunc(DepthFunction.Lequal);
                        // The viewport must match the face size, or the draws would cover only
                        // part of each face or spill past it.
                        GL.Viewport(0, 0, mSettings.ViewportSize.Width, mSettings.ViewportSize.Height);
                        shaderProgram.SetProjectionMatrix(mSettings.ProjectionMatrix);
                        // The sampler is bound to unit 0, which matches the unit the HDR texture
                        // is activated on next.
                        shaderProgram.SetEquirectangularMapPosition(0);
                        equirectengularTexture.Activate(OpenTK.Graphics.OpenGL.TextureUnit.Texture0);                
                        // CubeMapViewMatrices needs at least six entries, ordered like the face
                        // indices, or the faces would be swapped.
                        for (int i = 0; i < 6; i++)
                        {
                            shaderProgram.SetViewMatrix(mSettings.CubeMapViewMatrices[i]);
                            frameBuffer.ChangeRenderTarget(cubeMap, i);                
                            // Clearing per face is needed because the framebuffer target changes
                            // to a new face each pass.
                            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                            cube.VertexBuffer.Render();
                         }
                    }
                }   
            }                    
        }       
    }
}
