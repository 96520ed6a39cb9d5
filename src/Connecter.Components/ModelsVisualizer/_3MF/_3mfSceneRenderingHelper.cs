using System;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Sybelio.Graphics;
using Sybelio.OpenGL;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Connecter.Components.ModelsVisualizer._3MF
{
    
    /// <summary>
    /// A class handling a scene and associated assets (shaders, meshes, textures and more).
    /// The scene rendering is accessed with the Render and RenderPreview functions.
    /// The rendering use a phong shader.
    /// </summary>
    internal class _3mfSceneRenderingHelper : IDisposable
    {
        /// <summary>
        /// Both fields stay null until InitializeRenderingEnvironment runs; ObjectsHolder owns
        /// them.
        /// </summary>
        private PhongShaderProgram mShaderProgram;
        private FrameBufferHandler mFramebufferHandler;

        #region Properties

        /// <summary>
        /// Gets the scene rendered by this rendering helper
        /// </summary>
        public IScene Scene { get; private set; }

        /// <summary>
        /// Gets the current viewport size
        /// </summary>
        public Viewport Viewport { get; private set; }

        /// <summary>
        /// Gets the scene rendering settings.
        /// </summary>
        public ModelRenderingSettings RenderingSettings { get; private set; }

      

        public ObjectHolder ObjectsHolder { get; private set; }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="_3mfSceneRenderingHelper" /> class.
        /// </summary>
        public _3mfSceneRenderingHelper()
        {
          
            // Objects are disposed in reverse order of addition. The scene, added in SetScene, is
            // therefore released before the shader program and framebuffer it is drawn with.
            ObjectsHolder = new ObjectHolder(ObjectHolderDisposeSequenceMode.Reverse);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Initializes the rendering environment with the specified viewport and camera.
        /// </summary>
        /// <param name="viewportSize">The size of the viewport.</param>
        /// <param name="modelRenderingSettings">The model rendering settings.</param>
        public void InitializeRenderingEnvironment(Size viewportSize, ModelRenderingSettings modelRenderingSettings)
        {
            Viewport = new Viewport(viewportSize);
            RenderingSettings = modelRenderingSettings; 
            // The framebuffer takes the viewport size at this moment; a later viewport change does
            // not resize it here.
            mFramebufferHandler = ObjectsHolder.Add(() => new FrameBufferHandler(Viewport.Size, true, GLFrameBufferOptions.None));
            // This must run before SetScene, because each node renderer captures mShaderProgram
            // when it is created.
            mShaderProgram = ObjectsHolder.Add(() => new PhongShaderProgram());
        }
       
        /// <summary>
        /// Sets the scene and creates a renderer for each node of this scene.
        /// </summary>
        /// <param name="scene">The scene.</param>
        public void SetScene(IScene scene)
        {
            Scene = scene;
            // The helper takes ownership of the scene; it is disposed together with ObjectsHolder.
            ObjectsHolder.Add(Scene);
            // Every node is cast to _3mfNode, so a node of any other type throws
            // InvalidCastException. Nodes without an object get no renderer.
            foreach (_3mfNode colladaNode in Scene.EnumerateNodes())
            {
                if (colladaNode.Object!=null)
                    colladaNode.ActiveRenderer =
                        new _3mfNodeRenderer("", colladaNode, mShaderProgram);
            }
        }

        /// <summary>
        /// Renders the loaded scene with the specified shader.
        /// </summary>
        /// <param name="sceneContext">The scene context to use for rendering.</param>
        /// <param name="timeValue">The animation time  value</param>
        public void Render(SceneContext sceneContext, Int32 timeValue)
        {
            // The viewport is read from the camera, not from the Viewport property. This lets
            // RenderPreview draw at the preview size by passing a camera with a different
            // viewport.
            Viewport viewport = sceneContext.ActiveCamera.Viewport;
            // We need to restore the viewport since something else may have changed it in between...
            GL.Viewport(0, 0, viewport.Size.Width, viewport.Size.Height);

            Color4 clearColor = RenderingSettings.BackgroundColor().ToOpenTKColor();
            GL.ClearColor(clearColor.R, clearColor.G, clearColor.B, clearColor.A);
            // Depth is cleared with colour, so depth values left from the previous frame cannot
            // hide new fragments.
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            // Activate Z-Buffer
            GL.Enable(EnableCap.DepthTest);
            // Less discards fragments at equal depth, so where faces coincide, the one drawn first
            // stays visible.
            GL.DepthFunc(DepthFunction.Less);

            // Enable or disable shading mode = GPU per vertex normal or GPU per fragment normal
            GL.ShadeModel(ShadingModel.Smooth);

      
       
            
            // Render the model
            if (RenderingSettings.ShadingMode() == ShadingMode.Wireframe)
            {
                // Polygon mode persists in GL state, so it is set on every frame. Only
                // Wireframe draws lines; every other mode fills.
                GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
            }
            else
            {
                GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
            }
            // Counter-clockwise winding marks front faces.
            GL.FrontFace(FrontFaceDirection.Ccw);
            Scene.Render(sceneContext, timeValue, SceneRenderOptions.None);
        }

        /// <summary>
        /// This overload draws into the offscreen framebuffer and copies the pixels into frame. It
        /// then binds the default buffers again, so later GL calls outside this method do not land
        /// in the offscreen target.
        /// </summary>
        public void Render(SceneContext sceneContext, Int32 timeValue, ref WriteableBitmap frame)
        {
            mFramebufferHandler.Activate();
            Render(sceneContext, timeValue);
            mFramebufferHandler.WriteTo(ref frame);

            mFramebufferHandler.ActivateDefaultBuffers();// I'm doing this since we don't really know what's happening once this function is done...
        }

        /// <summary>
        /// Renders a preview of the loaded scene with the specified shader.
        /// </summary>
        /// <param name="sceneContext">The scene context.</param>
        /// <param name="timeValue">The animation time  value</param>
        /// <param name="previewSize">Size of the preview.</param>
        /// <returns>the preview baked in a bitmap source</returns>
        public BitmapSource RenderPreview(SceneContext sceneContext, Int32 timeValue, Size previewSize)
        {
            // The bitmap is Bgra32 at 96 DPI, sized to the preview rather than to the viewport.
            WriteableBitmap frame = new WriteableBitmap(previewSize.Width, previewSize.Height, 96, 96, PixelFormats.Bgra32, null);
            // The GLFrameBuffer is disposed when the using block ends, after its pixels are copied
            // into frame.
            using (GLFrameBuffer frameBuffer = new GLFrameBuffer(previewSize))
            {
                Viewport previewViewport = new Viewport(previewSize);
                // The camera carries the preview viewport, which Render reads to set GL.Viewport
                // to the preview size.
                SceneContext previewContext = sceneContext
                    .WithCamera(sceneContext.ActiveCamera.WithViewport(previewViewport));
                Render(previewContext, timeValue);
                frameBuffer.WriteTo(ref frame);
            }
            return frame;
        }

        public void Dispose()
        {
            // Releases everything added to ObjectsHolder, in reverse order of addition.
            ObjectsHolder.Dispose();
            GC.SuppressFinalize(this);
        }

        #endregion Methods
    }
}
