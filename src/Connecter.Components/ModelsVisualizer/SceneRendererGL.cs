using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Assimp;
using Sybelio.Graphics;
using Sybelio.OpenGL;
using Sybelio.OpenGL.Shapes;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// This object takes care of rendering an mv scene using the OpenGL pipeline
    /// </summary>
    internal class SceneRendererGL : IDisposable
    {
        /// <summary>
        /// Mesh holder
        /// </summary>
        private readonly ObjectHolder mObjectsHolder;
        /// <summary>
        /// Rendering mode
        /// </summary>
        private readonly ModelVisualizerMode mMode;
        /// <summary>
        /// Rendering render settings
        /// </summary>
        private readonly IModelRenderingSettings mRenderingSettings;
        /// <summary>
        /// Rendering grid
        /// </summary>
        private GLGrid mGrid;
        /// <summary>
        /// Mv scene to render
        /// </summary>
        private MVScene mScene;
        /// <summary>
        /// Render viewport size
        /// </summary>
        private Size mViewportSize;
        /// <summary>
        /// Animation to render
        /// </summary>
        private Animation mAnimation;
        /// <summary>
        /// Material manager
        /// </summary>
        private MaterialManager mMaterialManager;
        /// <summary>
        /// Frame buffer handler
        /// </summary>
        private FrameBufferHandler mFramebufferHandler;
        /// <summary>
        /// Shader programs manager
        /// </summary>
        private ShaderProgramsManager mShaderProgramsManager;

        /// <summary>
        /// Gets or sets a value indicating whether [show grid].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show grid]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowGrid
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SceneRendererGL"/> class.
        /// </summary>
        /// <param name="modelRenderingSettings">The model rendering settings.</param>
        /// <param name="scene">The scene.</param>
        /// <param name="mode">The mode.</param>
        public SceneRendererGL(IModelRenderingSettings modelRenderingSettings, MVScene scene, ModelVisualizerMode mode)
        {
            mMode = mode;
            mScene = scene;
            // The offscreen framebuffer is sized from this value only, so later viewport changes
            // do not resize it.
            mViewportSize = scene.Camera.Viewport.Size;
            // A scene without animations leaves mAnimation null. That null is then passed to every
            // AnimationMeshRenderer and to the skeleton update.
            mAnimation = mScene.Animations.FirstOrDefault();
            mRenderingSettings = modelRenderingSettings;
            mObjectsHolder = new ObjectHolder(ObjectHolderDisposeSequenceMode.Reverse);
        }

        /// <summary>
        /// Initializes the rendering environment. This function must called on the main thread.
        /// This is becaused the initalization uses opengl functionalities that have to be running on the main thread.
        /// </summary>
        /// <returns>the rendering environment result</returns>
        public RenderingEnvironmentSetupResult Initialize()
        {
            // Objects must exist before materials load, because LoadMaterials runs on the
            // MaterialManager created in InitializeObjects.
            InitializeObjects();
            var textureLoadResult = mMaterialManager.LoadMaterials(mScene.SceneFilePath);
            // Subscribed only after the grid exists, since a FlipYZAxes change rebuilds it through
            // CreateGrid.
            mRenderingSettings.PropertyChanged += OnRenderingSettingsPropertyChangedEventHandler;
            return new RenderingEnvironmentSetupResult(textureLoadResult);
        }

        /// <summary>
        /// Initializes the rendering environment.
        /// </summary>
        /// <returns>the rendering environment result</returns>
        public async Task<RenderingEnvironmentSetupResult> InitializeAsync()
        {
            InitializeObjects();
            var textureLoadResult = await mMaterialManager.LoadMaterialsAsync(mScene.SceneFilePath);
            mRenderingSettings.PropertyChanged += OnRenderingSettingsPropertyChangedEventHandler;
            return new RenderingEnvironmentSetupResult(textureLoadResult);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribe first. Otherwise a FlipYZAxes change after mScene is set to null would
            // run CreateGrid against a null scene.
            mRenderingSettings.PropertyChanged -= OnRenderingSettingsPropertyChangedEventHandler;
            mGrid = null;
            mScene = null;
            mMaterialManager = null;
            mFramebufferHandler = null;
            mObjectsHolder.Dispose();
        }

        /// <summary>
        /// Renders the next frame.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="timeValue">The time value.</param>
        /// <param name="frame">The frame.</param>
        public void RenderFrame(SceneContext context, Int32 timeValue, ref WriteableBitmap frame)
        {
            // Order matters: bind the offscreen buffer, advance skeleton and meshes to timeValue,
            // draw, copy the pixels into the bitmap, then restore the default buffers for later
            // drawing.
            mFramebufferHandler.Activate();
            Update(timeValue);
            Render(context, timeValue);
            mFramebufferHandler.WriteTo(ref frame);
            mFramebufferHandler.ActivateDefaultBuffers();
        }

        /// <summary>
        /// Renders a preview image of the scene.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="timeValue">The time value.</param>
        /// <param name="previewSize">Size of the preview.</param>
        /// <returns>the rendered image</returns>
        public BitmapSource RenderPreview(SceneContext context, Int32 timeValue, Size previewSize)
        {
            var previewBitmap = new WriteableBitmap(previewSize.Width, previewSize.Height, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null);
            using (var buffer = new Sybelio.OpenGL.GLFrameBuffer(previewSize))
            {
                // The camera gets a viewport of the preview size so that GL.Viewport in Render
                // covers the whole preview buffer.
                var viewport = new Viewport(previewSize);
                var localContext = context.WithCamera(context.ActiveCamera.WithViewport(viewport));
                // Update is not called here, so skeleton and mesh renderers are not advanced to
                // timeValue before drawing.
                Render(localContext, timeValue);
                buffer.WriteTo(ref previewBitmap);
            }

            return previewBitmap;
        }

        /// <summary>
        /// Initializes the objects.
        /// </summary>
        private void InitializeObjects()
        {
            // Order matters: the shader manager must exist before AssignMeshRenderers, because
            // each renderer is initialised with it.
            mFramebufferHandler = mObjectsHolder.Add(() => new FrameBufferHandler(mViewportSize, true, GLFrameBufferOptions.Linear));
            CreateGrid();
            mShaderProgramsManager = this.mObjectsHolder.Add(() => new ShaderProgramsManager());
            mMaterialManager = this.mObjectsHolder.Add(() => new MaterialManager(mScene.RootGeometryNode));
            AssignMeshRenderers();
        }

        /// <summary>
        /// Creates the grid.
        /// </summary>
        private void CreateGrid()
        {
            if (mGrid != null)
            {
                // The old grid leaves the holder before a replacement is added, so only one grid
                // is held at a time.
                mObjectsHolder.Remove(mGrid, true);
                mGrid = null;
            }

            var boundingBox = mScene.BoundingBox;
            // The grid spans eight times the larger of box width and height, with cells at 2% of
            // that. A 2 x 1.5 box gives a 16-unit grid with 0.32-unit cells, 50 per side.
            var gridSize = Math.Max(boundingBox.Width, boundingBox.Height) * 8;
            var primaryAxis = OpenTK.Axis.Y;
            var primaryDirection = Vector3.UnitY;
            var primaryOffset = primaryDirection * boundingBox.Min.Y;
            // With FlipYZAxes the up axis is Z instead of Y, so the grid is placed at the box's
            // lowest Z.
            if (mRenderingSettings.FlipYZAxes)
            {
                primaryAxis = OpenTK.Axis.Z;
                primaryDirection = Vector3.UnitZ;
                primaryOffset = primaryDirection * boundingBox.Min.Z;
            }
            mGrid = this.mObjectsHolder.Add(() => GLGridFactory.CreateUniformGridWithVertexBuffer(primaryAxis, gridSize, gridSize * 0.02f, 0));
            // Moves the grid to the model's lowest point along the up axis, then 0.1 units further
            // down so it does not share a plane with faces on that bottom.
            mGrid.LocalToWorldMatrix *= Matrix4.CreateTranslation(primaryOffset) * Matrix4.CreateTranslation(primaryDirection * -0.1f);
        }

        /// <summary>
        /// Assigns the mesh renderers.
        /// </summary>
        private void AssignMeshRenderers()
        {
            IMeshRenderer renderer;
            foreach (var mesh in mScene.RootGeometryNode.EnumerateMeshes())
            {
                renderer = this.CreateRenderer(mesh);
                this.mObjectsHolder.Add(renderer);
                mesh.AssignRenderer(renderer);
                renderer.Initialize(this.mShaderProgramsManager);
            }
        }

        /// <summary>
        /// Creates the renderer.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <returns>mesh renderer</returns>
        private IMeshRenderer CreateRenderer(ActorMesh mesh)
        {
            // Every mode other than Mesh gets an animation renderer, even when mAnimation is null.
            if (mMode != ModelVisualizerMode.Mesh)
            {
                IMeshRenderer renderer = new AnimationMeshRenderer(mesh, this.mAnimation);
                return renderer;
            }

            return new GeometryOnlyMeshRenderer(mesh);
        }

        /// <summary>
        /// Updates the context.
        /// </summary>
        /// <param name="timeValue">The time value.</param>
        private void Update(Int32 timeValue)
        {
            this.UpdateSkeleton(timeValue);
            this.UpdateMeshRenderers(timeValue);
        }

        /// <summary>
        /// Updates the skeleton.
        /// </summary>
        /// <param name="timeValue">The time value.</param>
        private void UpdateSkeleton(Int32 timeValue)
        {
            if (this.mScene.RootSkeletalNode != null)
            {
                mScene.RootSkeletalNode.Update(this.mAnimation, timeValue);
            }
        }

        /// <summary>
        /// Updates the mesh renderers.
        /// </summary>
        /// <param name="timeValue">The time value.</param>
        private void UpdateMeshRenderers(Int32 timeValue)
        {
            foreach (var mesh in mScene.RootGeometryNode.EnumerateMeshes())
            {
                mesh.MeshRenderer.Update(timeValue);
            }
        }

        /// <summary>
        /// Renders the scene.
        /// </summary>
        /// <param name="context">The rendering context.</param>
        /// <param name="timeValue">The time value</param>
        private void Render(SceneContext context, Int32 timeValue)
        {
            // The size comes from the context camera, not mViewportSize, so previews of another
            // size fill their own buffer.
            GL.Viewport(0, 0, context.ActiveCamera.Viewport.Size.Width, context.ActiveCamera.Viewport.Size.Height);
            var openTKColor = mRenderingSettings.BackgroundColor.ToOpenTKColor();
            GL.ClearColor(openTKColor.R, openTKColor.G, openTKColor.B, openTKColor.A);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            GL.Enable(EnableCap.DepthTest);
            // Polygon mode is GL state that persists between frames, so both branches set it on
            // every render.
            if (mRenderingSettings.ShadingMode == ShadingMode.Wireframe)
            {
                GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
            }
            else
            {
                GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
            }

            GL.FrontFace(FrontFaceDirection.Ccw);
            this.RecursiveRender(mScene.RootGeometryNode, context, timeValue);
            // The grid is drawn after the meshes with depth testing still on, so geometry hides
            // the grid behind it.
            RenderGrid(context, timeValue);
        }

        /// <summary>
        /// Renders the the grid.
        /// </summary>
        /// <param name="context">The rendering context.</param>
        /// <param name="timeValue">The time value.</param>
        private void RenderGrid(SceneContext context, Int32 timeValue)
        {
            if (ShowGrid)
            {
                // LineSmooth is enabled here and not disabled, so it stays on for later draws.
                GL.Enable(EnableCap.LineSmooth);
                this.mShaderProgramsManager.RenderWithSolidColorShader(context, this.mGrid.VertexBuffer, Color4.Black, this.mGrid.LocalToWorldMatrix);
            }
        }

        /// <summary>
        /// Recursives the animation render.
        /// </summary>
        /// <param name="geometryNode">The geometry node.</param>
        /// <param name="sceneContext">The scene context.</param>
        /// <param name="timeValue">The time value.</param>
        private void RecursiveRender(GeometryNode geometryNode, SceneContext sceneContext, Int32 timeValue)
        {
            // Depth-first: a node's own meshes draw before its children's.
            foreach (var mesh in geometryNode.Meshes)
            {
                mesh.MeshRenderer.Render(mRenderingSettings, sceneContext, timeValue);
            }

            foreach (var child in geometryNode.Children)
            {
                this.RecursiveRender(child, sceneContext, timeValue);
            }
        }

        /// <summary>
        /// Called when [rendering settings property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnRenderingSettingsPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // Only FlipYZAxes needs new GL objects. Other settings are read on the next Render.
            if (e.PropertyName == "FlipYZAxes")
            {
                this.CreateGrid();
            }
        }
    }
}
