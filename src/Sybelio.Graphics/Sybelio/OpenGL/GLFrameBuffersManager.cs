/*
 * Reads and resets the framebuffer bindings of the current OpenGL context. The ID properties each
 * query GL.GetInteger with the binding name that GetFrameBufferPName picks for their target, and
 * ActiveFrameBuffersInfo bundles all three into an ActiveBuffersInfo. RestoreDefaultBuffers binds
 * 0, the default framebuffer, to the generic, draw and read targets in turn.
 */
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    public static class GLFrameBuffersManager
    {
        public static int ActiveFrameBufferID
        {
            get { return GetActiveBufferID(FramebufferTarget.Framebuffer); }
        }
        public static int ActiveDrawFrameBufferID
        {
            get { return GetActiveBufferID(FramebufferTarget.DrawFramebuffer); }
        }
        public static int ActiveReadFrameBufferID
        {
            get { return GetActiveBufferID(FramebufferTarget.ReadFramebuffer); }
        }

        /// <summary>
        /// Each access makes three separate GL queries and builds a new object, so the result is a
        /// snapshot that later binding changes do not update.
        /// </summary>
        public static ActiveBuffersInfo ActiveFrameBuffersInfo
        {
            get
            {
                return new ActiveBuffersInfo()
                {
                    ActiveFrameBufferID = ActiveFrameBufferID,
                    ActiveDrawFrameBufferID = ActiveDrawFrameBufferID,
                    ActiveReadFrameBufferID = ActiveReadFrameBufferID
                };
            }
        }

        public static int GetActiveBufferID(FramebufferTarget framebufferTarget)
        {
            return GL.GetInteger(GetFrameBufferPName(framebufferTarget));
        }

        /// <summary>
        /// In OpenGL, binding the generic Framebuffer target already sets both draw and read, so
        /// the two later calls only repeat that binding for each target.
        /// </summary>
        public static void RestoreDefaultBuffers()
        {
            ActivateDefaultFrameBuffer();
            ActivateDefaultDrawFrameBuffer();
            ActivateDefaultReadFrameBuffer();
        }

        public static void ActivateDefaultFrameBuffer()
        {
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }
        public static void ActivateDefaultDrawFrameBuffer()
        {
            GL.BindFramebuffer(FramebufferTarget.DrawFramebuffer, 0);
        }
        public static void ActivateDefaultReadFrameBuffer()
        {
            GL.BindFramebuffer(FramebufferTarget.ReadFramebuffer, 0);
        }

        #region Utility
        /// <summary>
        /// Read and draw targets map to their own binding names. Any other value, Framebuffer
        /// included, falls through default to FramebufferBinding.
        /// </summary>
        private static GetPName GetFrameBufferPName(FramebufferTarget framebufferTarget)
        {
            switch (framebufferTarget)
            {
                case FramebufferTarget.ReadFramebuffer:
                    return GetPName.ReadFramebufferBinding;

                case FramebufferTarget.DrawFramebuffer:
                    return GetPName.DrawFramebufferBinding;

                default:
                case FramebufferTarget.Framebuffer:
                    return GetPName.FramebufferBinding;
            }
        }
        #endregion
    }

    public class ActiveBuffersInfo
    {
        public int ActiveFrameBufferID { get; set; }
        public int ActiveReadFrameBufferID { get; set; }
        public int ActiveDrawFrameBufferID { get; set; }
    }
}
