/*
 * Wraps an off-screen OpenGL framebuffer that has a 24-bit depth renderbuffer and an owned color
 * texture, and copies its pixels into a WPF bitmap. Construction generates and binds the
 * framebuffer and the renderbuffer, attaches the texture, then attaches depth storage through the
 * core entry points, falling back to the Ext ones when the core calls throw. The path taken is
 * kept in mIsUsingGlExtensions and reused by Resize and SetRenderTarget. Activate and Deactivate
 * switch between this buffer and the default one and set sRGB writes to match the options.
 * ChangeRenderTarget redirects color output to other textures or cube faces until
 * RestoreDefaultRenderTarget reattaches the owned texture.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace Sybelio.OpenGL
{
    public class GLFrameBuffer : System.IDisposable
    {
        bool mIsDisposed;
        public Size Size { get; private set; }

        /// <summary>
        /// Color texture created in InitializeTexture. It is attached at level 0 by default and
        /// disposed together with the GL buffers.
        /// </summary>
        GlTexture2D mTexture;

        /// <summary>
        /// Both ids start at -1 so that DeleteAllocatedBuffers skips names that were never
        /// generated.
        /// </summary>
        int mDepthbufferId = -1;
        int mFramebufferId = -1;

        /// <summary>
        /// Set only when the core setup threw and the Ext setup then ran. It selects the entry
        /// points in Resize and SetRenderTarget.
        /// </summary>
        bool mIsUsingGlExtensions;

        GLFrameBufferOptions mOptions;

        bool IsUsingsRGB
        {
            get
            {
                // The options are compared for equality, so only the exact sRGB or sRGBA values
                // turn sRGB handling on.
                return
                    mOptions == GLFrameBufferOptions.sRGB ||
                    mOptions == GLFrameBufferOptions.sRGBA;
            }
        }

        public GLFrameBuffer(Size size) : this(size, GLFrameBufferOptions.None)
        {

        }
	
        public GLFrameBuffer(Size size, GLFrameBufferOptions options)
	    {
            this.Size = size;
            mOptions = options;
            // Needs a current GL context. Initialize throws if the framebuffer is not complete.
            Initialize();
	    }

        #region Dispose
        public void Dispose()
        {
            // The flag makes repeated Dispose calls harmless, so the GL objects and the texture
            // are released once.
            if (mIsDisposed)
            {
                return;
            }

            mIsDisposed = true;

            DeleteAllocatedBuffers();

            mTexture.Dispose();
        }
        #endregion

        #region Resize
        public void Resize(Size size)
        {
            this.Size = size;

            // Uses the same entry-point family that succeeded during Initialize. Storage is
            // re-specified on whichever renderbuffer is currently bound.
            if (mIsUsingGlExtensions)
            {
                OpenTK.Graphics.OpenGL.GL.Ext.RenderbufferStorage(
                    OpenTK.Graphics.OpenGL.RenderbufferTarget.Renderbuffer,
                    OpenTK.Graphics.OpenGL.RenderbufferStorage.DepthComponent24,
                    Size.Width,
                    Size.Height);
            }
            else
            {
                OpenTK.Graphics.OpenGL.GL.RenderbufferStorage(
                    OpenTK.Graphics.OpenGL.RenderbufferTarget.Renderbuffer,
                    OpenTK.Graphics.OpenGL.RenderbufferStorage.DepthComponent24,
                    Size.Width,
                    Size.Height);
            }
        }

        public void Resize(int width, int height)
        {
            Resize(new Size(width, height));
        }
        #endregion

        #region Activate/Deactivate
        public void Activate()
        {
            // GL.ReadPixels, draw calls and texture attachment all act on the bound framebuffer,
            // so this call must come before them.
            OpenTK.Graphics.OpenGL.GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, mFramebufferId);

            if (IsUsingsRGB)
            {
                OpenTK.Graphics.OpenGL.GL.Enable(OpenTK.Graphics.OpenGL.EnableCap.FramebufferSrgb);
            }
            else
            {
                OpenTK.Graphics.OpenGL.GL.Disable(OpenTK.Graphics.OpenGL.EnableCap.FramebufferSrgb);
            }
        }

        public void Deactivate()
        {
            OpenTK.Graphics.OpenGL.GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, 0);

            // sRGB writes are disabled only when this buffer enabled them. Otherwise the global
            // state is left as it was.
            if (IsUsingsRGB)
            {
                OpenTK.Graphics.OpenGL.GL.Disable(OpenTK.Graphics.OpenGL.EnableCap.FramebufferSrgb);
            }
        }
        #endregion

        #region ChangeRenderTarget
        public void ChangeRenderTarget(GlTexture2D texture, int mipmapLevel = 0)
        {
            SetRenderTarget(texture.TextureID, texture.TextureTarget, mipmapLevel);
        }

        public void ChangeRenderTarget(GLTextureCubeMap texture, GLTextureCubeMapFace face, int mipmapLevel = 0)
        {
            SetRenderTarget(texture.TextureID, face, mipmapLevel);
        }

        public void ChangeRenderTarget(GLTextureCubeMap texture, int faceIndex, int mipmapLevel = 0)
        {
            // The face index is turned into a face by the cube map itself, then handled by the
            // face overload.
            ChangeRenderTarget(texture, texture.GetFaceFromIndex(faceIndex), mipmapLevel);
        }
        #endregion

        #region RestoreDefaultRenderTarget
        public void RestoreDefaultRenderTarget()
        {
            // Reattaches the owned texture at mipmap level 0, undoing any ChangeRenderTarget call.
            SetRenderTarget(mTexture.TextureID, mTexture.TextureTarget, 0);
        }
        #endregion

        #region WriteTo
        public void WriteTo(ref WriteableBitmap image)
        {
            // The bitmap passed by ref is replaced when it is null or its size differs. For
            // example, a 640x480 bitmap paired with an 800x600 buffer is swapped for a new 800x600
            // one at 96 DPI, where width in device-independent units equals pixels.
            if (image == null ||
                image.Width != Size.Width ||
                image.Height != Size.Height)
            {
                image = new WriteableBitmap(
                    Size.Width,
                    Size.Height,
                    96,
                    96,
                    PixelFormats.Pbgra32,
                   BitmapPalettes.WebPalette);
            }

            // Four bytes per pixel in BGRA order. For example, 800x600 needs 1,920,000 bytes.
            var pixels = new byte[Size.Width * Size.Height * 4];
            // Reads from the framebuffer currently bound for reading, so the content is this
            // buffer's only while it is active.
            OpenTK.Graphics.OpenGL.GL.ReadPixels(0, 0, Size.Width, Size.Height, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, OpenTK.Graphics.OpenGL.PixelType.UnsignedByte, pixels);
            image.Lock();

            //Probably too expensive to be used for real time stuff
            //http://stackoverflow.com/questions/619126/wpf-writing-byte-to-a-writeablebitmap-unwanted-results
            System.Windows.Int32Rect rowRect = new System.Windows.Int32Rect(0, 0, (int)image.Width, 1);
            for (var i = 0; i < image.Height; ++i)
            {
                // GL returns rows bottom-up. Source row height-i-1 is written to destination row
                // i, which flips the image vertically. For example, with a height of 600, source
                // row 599 lands in row 0.
                rowRect.Y = (int)image.Height - i - 1;
                image.WritePixels(
                    rowRect,
                    pixels,
                    image.BackBufferStride,
                    0,
                    i);
            }
            // Marks the whole bitmap as changed so WPF redraws it after Unlock.
            image.AddDirtyRect(new System.Windows.Int32Rect(0, 0, (int)image.Width, (int)image.Height));
            image.Unlock();
        }
        #endregion

        #region Private
        void Initialize()
        {
            // The framebuffer and renderbuffer are bound first, so the texture attachment and the
            // depth setup that follow apply to them.
            AllocateBuffers();
            InitializeTexture();

            bool result = false;
            try
            {
                // Only an exception switches to the Ext path. An incomplete framebuffer instead
                // returns false and ends in the exception below.
                result = Initalize_WithoutGLExtensions();
            }
            catch (Exception) 
            {
                result = Initalize_WithGLExtentions();

                // Set only after the Ext setup returns. If that setup also throws, the exception
                // propagates and the flag stays false.
                mIsUsingGlExtensions = true;
            }

            if (!result)
            {
                throw new Exception("Frame buffer initialization failed");
            }
        }

        void InitializeTexture()
        {
            mTexture = GLTexture2DFactory.Create(
                OpenTK.Graphics.OpenGL.TextureWrapMode.Repeat,
                OpenTK.Graphics.OpenGL.TextureWrapMode.Repeat,
                OpenTK.Graphics.OpenGL.TextureMinFilter.Nearest,
                OpenTK.Graphics.OpenGL.TextureMagFilter.Nearest);

            // The internal format is Rgb8 by default, Srgb8 for the sRGB option and Srgb8Alpha8
            // for the sRGBA option.
            var internalFormat = OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgb8;

            if (IsUsingsRGB)
            {
                OpenTK.Graphics.OpenGL.GL.Enable(OpenTK.Graphics.OpenGL.EnableCap.FramebufferSrgb);
                internalFormat = mOptions == GLFrameBufferOptions.sRGB ?
                    OpenTK.Graphics.OpenGL.PixelInternalFormat.Srgb8 :
                    OpenTK.Graphics.OpenGL.PixelInternalFormat.Srgb8Alpha8;
            }

            mTexture.Upload(Size,
                    OpenTK.Graphics.OpenGL.PixelFormat.Bgra,
                    internalFormat,
                    OpenTK.Graphics.OpenGL.PixelType.UnsignedByte);

            // At this point mIsUsingGlExtensions is still false, because the depth setup that
            // decides it runs afterwards.
            SetRenderTarget(mTexture.TextureID, mTexture.TextureTarget, 0);
        }

        bool Initalize_WithoutGLExtensions()
        {
            OpenTK.Graphics.OpenGL.GL.RenderbufferStorage(   OpenTK.Graphics.OpenGL.RenderbufferTarget.Renderbuffer,
                                                             OpenTK.Graphics.OpenGL.RenderbufferStorage.DepthComponent24,
                                                             Size.Width,
                                                             Size.Height);

            OpenTK.Graphics.OpenGL.GL.FramebufferRenderbuffer(   OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer,
                                                                 OpenTK.Graphics.OpenGL.FramebufferAttachment.DepthAttachment,
                                                                 OpenTK.Graphics.OpenGL.RenderbufferTarget.Renderbuffer,
                                                                 mDepthbufferId);

            // The completeness check comes after both the color attachment and the depth
            // attachment, so it covers both of them.
            if (OpenTK.Graphics.OpenGL.GL.CheckFramebufferStatus(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer) != OpenTK.Graphics.OpenGL.FramebufferErrorCode.FramebufferComplete)
            {
                return false;
            }

            return true;
        }

        bool Initalize_WithGLExtentions()
        {
            OpenTK.Graphics.OpenGL.GL.Ext.RenderbufferStorage(   OpenTK.Graphics.OpenGL.RenderbufferTarget.Renderbuffer,
                                                                 OpenTK.Graphics.OpenGL.RenderbufferStorage.DepthComponent24,
                                                                 Size.Width,
                                                                 Size.Height);

            OpenTK.Graphics.OpenGL.GL.Ext.FramebufferRenderbuffer(   OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer,
                                                                     OpenTK.Graphics.OpenGL.FramebufferAttachment.DepthAttachment,
                                                                     OpenTK.Graphics.OpenGL.RenderbufferTarget.Renderbuffer,
                                                                     mDepthbufferId);

            if (OpenTK.Graphics.OpenGL.GL.Ext.CheckFramebufferStatus(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer) != OpenTK.Graphics.OpenGL.FramebufferErrorCode.FramebufferComplete)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Attaches the given texture level as color attachment 0 of the currently bound
        /// framebuffer. It picks the core or the Ext entry point according to mIsUsingGlExtensions.
        /// </summary>
        void SetRenderTarget(int textureID, OpenTK.Graphics.OpenGL.TextureTarget target, int mipmapLevel)
        {
            if (mIsUsingGlExtensions)
            {
                OpenTK.Graphics.OpenGL.GL.FramebufferTexture2D(   OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer,
                                                                  OpenTK.Graphics.OpenGL.FramebufferAttachment.ColorAttachment0,
                                                                  target,
                                                                  textureID,
                                                                  mipmapLevel);
            }
            else
            {
                OpenTK.Graphics.OpenGL.GL.Ext.FramebufferTexture2D(   OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer,
                                                                      OpenTK.Graphics.OpenGL.FramebufferAttachment.ColorAttachment0,
                                                                      target,
                                                                      textureID,
                                                                      mipmapLevel);
            }
        }

        void AllocateBuffers()
        {
            mFramebufferId = OpenTK.Graphics.OpenGL.GL.GenFramebuffer();
            mDepthbufferId = OpenTK.Graphics.OpenGL.GL.GenRenderbuffer();

            OpenTK.Graphics.OpenGL.GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, mFramebufferId);
            OpenTK.Graphics.OpenGL.GL.BindRenderbuffer(OpenTK.Graphics.OpenGL.RenderbufferTarget.Renderbuffer, mDepthbufferId);
        }

        void DeleteAllocatedBuffers()
        {
            // Whether this framebuffer is the current binding is recorded before deletion, so that
            // the default framebuffer can be bound afterwards when it was.
            var isBinding = OpenTK.Graphics.OpenGL.GL.GetInteger(OpenTK.Graphics.OpenGL.GetPName.FramebufferBinding) == mFramebufferId;

            // A positive id means a name was generated. After deletion the id is reset to -1, so
            // the deletion does not repeat.
            if (mFramebufferId > 0)
            {
                OpenTK.Graphics.OpenGL.GL.DeleteFramebuffer(mFramebufferId);
                mFramebufferId = -1;
            }

            if (mDepthbufferId > 0)
            {
                OpenTK.Graphics.OpenGL.GL.DeleteRenderbuffer(mDepthbufferId);
                mDepthbufferId = -1;
            }

            if (isBinding)
            {
                OpenTK.Graphics.OpenGL.GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer,
                                                          0);
            }
        }
        #endregion
    }
}
