/*
 * Builds cube map textures either from six image sources or empty with chosen settings. File paths
 * are opened as read-only streams, each stream is decoded into a Bitmap, and the six bitmaps are
 * uploaded face by face to a new GLTextureCubeMap. Each layer passes the same upload options down.
 * Nested using blocks keep every stream and bitmap alive until the layer below returns, then
 * dispose them in reverse order. The Create overloads construct an empty cube map, filling in a
 * null texture unit or ClampToEdge wrapping with Linear filtering where these are not given.
 */
using System.Drawing;
using System.IO;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    public static class GLTextureCubeMapFactory
    {
        /// <summary>
        /// Files are opened with FileShare.Read, so other readers may open them meanwhile. If any
        /// open throws, the streams already opened are closed by their using blocks.
        /// </summary>
        public static GLTextureCubeMap FromFiles(string leftImageFilePath, string rightImageFilePath, string topImageFilePath, string bottomImageFilePath, string frontImageFilePath, string backImageFilePath, GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {
            using (var fsLeft = new FileStream(leftImageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var fsRight = new FileStream(rightImageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var fsTop = new FileStream(topImageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (var fsBottom = new FileStream(bottomImageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            using (var fsFront = new FileStream(frontImageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                using (var fsBack = new FileStream(backImageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                                {
                                    // Returning from inside the usings computes the result first;
                                    // only then are all six streams disposed.
                                    return
                                        FromImageStreams(
                                            fsLeft, fsRight, fsTop, fsBottom, fsFront, fsBack, uploadOptions);
                                }
                            }
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// A System.Drawing Bitmap built from a stream needs that stream open for its lifetime,
        /// which is why the streams outlive the bitmaps here. Each stream must hold an image that
        /// Bitmap can decode.
        /// </summary>
        public static GLTextureCubeMap FromImageStreams(Stream leftImageStream, Stream rightImageStream,
            Stream topImageStream, Stream bottomImageStream, Stream frontImageStream, Stream backImageStream, GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {
            using (var bmpLeft = new Bitmap(leftImageStream))
            {
                using (var bmpRight = new Bitmap(rightImageStream))
                {
                    using (var bmpTop = new Bitmap(topImageStream))
                    {
                        using (var bmpBottom = new Bitmap(bottomImageStream))
                        {
                            using (var bmpFront = new Bitmap(frontImageStream))
                            {
                                using (var bmpBack = new Bitmap(backImageStream))
                                {
                                    // The bitmaps are disposed only after FromImages has returned
                                    // the cube map.
                                    return
                                        FromImages(
                                            bmpLeft, bmpRight, bmpTop, bmpBottom, bmpFront, bmpBack,
                                            uploadOptions);
                                }
                            }
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Uses the parameterless GLTextureCubeMap constructor rather than Create's defaults, then
        /// uploads the faces in the order left, right, top, bottom, front, back.
        /// </summary>
        public static GLTextureCubeMap FromImages(Bitmap leftBitmap, Bitmap rightImage, Bitmap topImage, Bitmap bottomImage, Bitmap frontImage, Bitmap backImage, GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {
            var textureCubeMap = new GLTextureCubeMap();
            textureCubeMap.UploadFaceFromImage(GLTextureCubeMapFace.Left, leftBitmap, uploadOptions);
            textureCubeMap.UploadFaceFromImage(GLTextureCubeMapFace.Right, rightImage, uploadOptions);
            textureCubeMap.UploadFaceFromImage(GLTextureCubeMapFace.Top, topImage, uploadOptions);
            textureCubeMap.UploadFaceFromImage(GLTextureCubeMapFace.Bottom, bottomImage, uploadOptions);
            textureCubeMap.UploadFaceFromImage(GLTextureCubeMapFace.Front, frontImage, uploadOptions);
            textureCubeMap.UploadFaceFromImage(GLTextureCubeMapFace.Back, backImage, uploadOptions);
            return textureCubeMap;
        }

        /// <summary>
        /// Defaults are no texture unit, ClampToEdge on all three wrap axes, Linear filtering and
        /// false for the final flag.
        /// </summary>
        public static GLTextureCubeMap Create()
        {            
            return Create(null, new GLTextureCubeMapParameters(TextureWrapMode.ClampToEdge, TextureWrapMode.ClampToEdge,
                       TextureWrapMode.ClampToEdge, TextureMinFilter.Linear, TextureMagFilter.Linear, false));
        }

        /// <summary>
        /// The unit is converted to TextureUnit? for the overload that does the construction.
        /// </summary>
        public static GLTextureCubeMap Create(TextureUnit textureUnit)
        {
            return Create(textureUnit, new GLTextureCubeMapParameters(TextureWrapMode.ClampToEdge, TextureWrapMode.ClampToEdge,
                       TextureWrapMode.ClampToEdge, TextureMinFilter.Linear, TextureMagFilter.Linear, false));
        }

        public static GLTextureCubeMap Create(GLTextureCubeMapParameters textureParameters)
        {
            return Create(null, textureParameters);
        }

        /// <summary>
        /// Every Create overload ends here, and a null unit is passed unchanged to the
        /// GLTextureCubeMap constructor.
        /// </summary>
        public static GLTextureCubeMap Create(TextureUnit? textureUnit, GLTextureCubeMapParameters textureParameters)
        {
            return new GLTextureCubeMap(textureUnit, textureParameters);
        }
    }    
}
