/*
 * Builds GlTexture2D objects that are empty, loaded from an image file, stream or Bitmap, or
 * filled with a single colour. Every path goes through Create, which builds the texture from an
 * optional texture unit and a GLTexture2DParameters instance. The image paths then call Upload
 * with the Bitmap, keeping the file stream and Bitmap alive until the upload returns and disposing
 * them afterwards. Overloads without a parameters instance default to Repeat wrapping and Nearest
 * filtering. The solid-colour helpers fill an RGBA byte buffer on the CPU and upload it in one
 * call.
 */
using System.Drawing;
using System.IO;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    public static class GLTexture2DFactory
    {

        // ----------- Create from file without creating parameter instance -----------

        public static GlTexture2D FromFile(string filePath,
            TextureWrapMode wrapS = TextureWrapMode.Repeat,
            TextureWrapMode wrapT = TextureWrapMode.Repeat,
            TextureMinFilter minFilter = TextureMinFilter.Nearest,
            TextureMagFilter magFilter = TextureMagFilter.Nearest,
            TextureUnit? textureUnit = null, 
            bool generateMipmaps = false,
            GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {

            // The file is opened read-only and others may keep reading it; the using block closes
            // it only after the texture has been uploaded.
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return FromStream(stream, wrapS, wrapT, minFilter, magFilter, textureUnit, generateMipmaps, uploadOptions);
            }
            
        }

        public static GlTexture2D FromStream(Stream stream,
            TextureWrapMode wrapS = TextureWrapMode.Repeat,
            TextureWrapMode wrapT = TextureWrapMode.Repeat,
            TextureMinFilter minFilter = TextureMinFilter.Nearest,
            TextureMagFilter magFilter = TextureMagFilter.Nearest,
            TextureUnit? textureUnit = null, 
            bool generateMipmaps = false,
            GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {
            // GDI+ needs the source stream to stay open for the Bitmap's whole lifetime, so the
            // upload happens inside both using blocks.
            using (Bitmap bmp = new Bitmap(stream))
            {
                return FromImage(bmp, wrapS,wrapT,minFilter,magFilter, textureUnit, generateMipmaps, uploadOptions);
            }
        }

        public static GlTexture2D FromImage(Bitmap bmp,
            TextureWrapMode wrapS = TextureWrapMode.Repeat,
            TextureWrapMode wrapT = TextureWrapMode.Repeat,
            TextureMinFilter minFilter = TextureMinFilter.Nearest,
            TextureMagFilter magFilter = TextureMagFilter.Nearest,
            TextureUnit? textureUnit = null,
            bool generateMipmaps = false,
            GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {

            // The texture object is created before any pixel data exists; uploadOptions reach only
            // Upload, not the sampler parameters.
            GlTexture2D tex = GLTexture2DFactory.Create(wrapS, wrapT, minFilter, magFilter, textureUnit, generateMipmaps);
            tex.Upload(bmp, uploadOptions);
            return tex;
        }

        // ----------- Create with out image data -----------

        public static GlTexture2D Create(TextureWrapMode wrapS = TextureWrapMode.Repeat,
            TextureWrapMode wrapT = TextureWrapMode.Repeat,
            TextureMinFilter minFilter = TextureMinFilter.Nearest,
            TextureMagFilter magFilter = TextureMagFilter.Nearest,
            TextureUnit? textureUnit = null,            
            bool generateMipmaps = false)
        {
            // A null unit is passed on unchanged; the wrap, filter and mipmap settings are bundled
            // into one parameters object.
            return new GlTexture2D(textureUnit == null ? null : textureUnit, new GLTexture2DParameters(wrapS, wrapT, minFilter, magFilter, generateMipmaps));
        }

        public static GlTexture2D Create(TextureUnit textureUnit)
        {
            // Repeat wrapping and Nearest filtering; the mipmap setting is left to the default of
            // the GLTexture2DParameters constructor.
            return Create(textureUnit, 
                new GLTexture2DParameters(TextureWrapMode.Repeat,
            TextureWrapMode.Repeat,
            TextureMinFilter.Nearest,
            TextureMagFilter.Nearest));
        }

        public static GlTexture2D Create(GLTexture2DParameters textureParameters)
        {
            // With no texture unit, GlTexture2D receives null.
            return Create(null, textureParameters);
        }

        public static GlTexture2D Create(TextureUnit? textureUnit, GLTexture2DParameters textureParameters)
        {
            // The parameterless Create() call in CreateTextureWithColor resolves to the
            // optional-argument overload, not this one.
            return new GlTexture2D(textureUnit, textureParameters);
        }
            // ----------- Create with texture unit or parameter instance -----------

            public static GlTexture2D FromFile(string filePath,
            TextureUnit textureUnit, GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {
           // Uses the same Repeat and Nearest defaults as the optional-argument overloads, then
           // goes through the TextureUnit? overload.
           return FromFile(filePath, textureUnit, new GLTexture2DParameters(TextureWrapMode.Repeat,
            TextureWrapMode.Repeat,
            TextureMinFilter.Nearest,
            TextureMagFilter.Nearest), uploadOptions);
        }

        public static GlTexture2D FromFile(string filePath,
            GLTexture2DParameters textureParameters, GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {
            // Passing null selects the TextureUnit? overload below, which both other
            // parameter-object file overloads reach.
            return FromFile(filePath, null, textureParameters, uploadOptions);
        }

        public static GlTexture2D FromFile(string filePath, TextureUnit? textureUnit,
            GLTexture2DParameters textureParameters, GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {

            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The stream stays open here until FromStream has built, uploaded and disposed the
                // Bitmap.
                return FromStream(stream, textureUnit, textureParameters,uploadOptions);
            }

        }


        public static GlTexture2D FromStream(Stream stream,
            TextureUnit? textureUnit,
            GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {
            // Fills in Repeat wrapping and Nearest filtering before going through the full stream
            // overload.
            return FromStream(stream, textureUnit, new GLTexture2DParameters(TextureWrapMode.Repeat,
            TextureWrapMode.Repeat,
            TextureMinFilter.Nearest,
            TextureMagFilter.Nearest),
            uploadOptions);
        }

        public static GlTexture2D FromStream(Stream stream,
           GLTexture2DParameters textureParameters,
           GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {
            return FromStream(stream, null, textureParameters,
            uploadOptions);
        }

        public static GlTexture2D FromStream(Stream stream,
            TextureUnit? textureUnit,
            GLTexture2DParameters textureParameters,
            GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {
            // As above, the Bitmap must outlive its stream use, so the upload runs inside this
            // using block.
            using (Bitmap bmp = new Bitmap(stream))
            {
                return FromImage(bmp, textureUnit, textureParameters, uploadOptions);
            }
        }

        public static GlTexture2D FromImage(Bitmap bmp,
            TextureUnit textureUnit,
            GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {
            // Fills in Repeat wrapping and Nearest filtering before going through the full image
            // overload.
            return FromImage(bmp, textureUnit, new GLTexture2DParameters(TextureWrapMode.Repeat,
            TextureWrapMode.Repeat,
            TextureMinFilter.Nearest,
            TextureMagFilter.Nearest),
            uploadOptions);
        }

        public static GlTexture2D FromImage(Bitmap bmp,
           GLTexture2DParameters textureParameters,
           GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {
            return FromImage(bmp, null, textureParameters,
            uploadOptions);
        }

        public static GlTexture2D FromImage(Bitmap bmp,
            TextureUnit? textureUnit,
            GLTexture2DParameters textureParameters,
            GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {
            // All parameter-object overloads end here: the texture is created first, then the
            // Bitmap is uploaded with the given options.
            GlTexture2D tex = GLTexture2DFactory.Create(textureUnit, textureParameters);
            tex.Upload(bmp, uploadOptions);
            return tex;
        }



        // ----------- Create from color -----------

        public static GlTexture2D CreateWhiteTexture(Size size)
        {
            // Opaque white, with all four channels at 255.
            return CreateTextureWithColor(size, (byte)255, (byte)255, (byte)255, (byte)255);
        }


        public static GlTexture2D CreateWhiteTexture(int width, int height)
        {
            return CreateWhiteTexture(new Size(width, height));
        }


        public static GlTexture2D CreateGrayTexture(Size size)
        {
            // Mid grey, 128 in each colour channel, fully opaque.
            return CreateTextureWithColor(size, (byte)128, (byte)128, (byte)128, (byte)255);
        }


        public static GlTexture2D CreateGrayTexture(int width, int height)
        {
            return CreateGrayTexture(new Size(width, height));
        }


        public static GlTexture2D CreateBlackTexture(Size size)
        {
            // Black colour channels with alpha 255, so the texture is opaque rather than
            // transparent.
            return CreateTextureWithColor(size, (byte)0, (byte)0, (byte)0, (byte)255);
        }


        public static GlTexture2D CreateBlackTexture(int width, int height)
        {
            return CreateBlackTexture(new Size(width, height));
        }


        public static GlTexture2D CreateTextureWithColor(Size size, Color4 color)
        {
            // Each float channel of the Color4 is converted with
            // ColorSpaceConverter.ToByteColorValue before the byte overload builds the buffer.
            return CreateTextureWithColor(size, ColorSpaceConverter.ToByteColorValue(color.R), ColorSpaceConverter.ToByteColorValue(color.G), ColorSpaceConverter.ToByteColorValue(color.B), ColorSpaceConverter.ToByteColorValue(color.A));
        }


        public static GlTexture2D CreateTextureWithColor(int width, int height, Color4 color)
        {
            return CreateTextureWithColor(new Size(width, height), color);
        }

        /// <summary>
        /// Builds a square texture; for example, size 4 gives 4 × 4 pixels.
        /// </summary>
        public static GlTexture2D CreateTextureWithColor(int size, Color4 color)
        {
            return CreateTextureWithColor(new Size(size, size), color);
        }


        public static GlTexture2D CreateTextureWithColor(Size size, float r, float g, float b, float a)
        {
            // Converts each float channel the same way as the Color4 overload, so both paths
            // produce the same bytes.
            return CreateTextureWithColor(size, ColorSpaceConverter.ToByteColorValue(r), ColorSpaceConverter.ToByteColorValue(g), ColorSpaceConverter.ToByteColorValue(b), ColorSpaceConverter.ToByteColorValue(a));
        }


        public static GlTexture2D CreateTextureWithColor(Size size, byte r, byte g, byte b, byte a)
        {
            // Uses the default parameters: Repeat wrapping, Nearest filtering, no mipmaps and no
            // texture unit.
            GlTexture2D tex = GLTexture2DFactory.Create();
           
            // For example, a 2 × 3 size gives 6 pixels and a 24-byte buffer.
            long pixenlCount = size.Width * size.Height;
            byte[] data = new byte[pixenlCount * 4];
            // A zero width or height gives an empty buffer, and the loop body never runs.
            for (long i = 0; i < pixenlCount; i++)
            {
                // Pixel i starts at byte 4i; for example, pixel 5 fills bytes 20 to 23 in R, G, B,
                // A order.
                long j = i * 4;
                data[j] = r;
                data[j + 1] = g;
                data[j + 2] = b;
                data[j + 3] = a;
            }
            // Described as RGBA unsigned bytes, which matches the four-bytes-per-pixel layout
            // built above.
            tex.Upload(size, PixelFormat.Rgba, PixelInternalFormat.Rgba, PixelType.UnsignedByte, data);
            return tex;
        }


        public static GlTexture2D CreateTextureWithColor(int width, int height, byte r, byte g, byte b, byte a)
        {
            // Wraps width and height into a Size and fills the texture with the same RGBA buffer.
            return CreateTextureWithColor(new Size(width, height), r, g, b, a);
        }


        public static GlTexture2D CreateTextureWithColor(int width, int height, float r, float g, float b, float a)
        {
            // Converts each float channel to a byte, then builds the texture through the
            // width-and-height byte overload.
            return CreateTextureWithColor(width, height, ColorSpaceConverter.ToByteColorValue(r), ColorSpaceConverter.ToByteColorValue(g), ColorSpaceConverter.ToByteColorValue(b), ColorSpaceConverter.ToByteColorValue(a));
        }
    }
}
