/*
 * Renders an Assimp-loaded scene with OpenGL into WPF bitmaps, either frame by frame into an
 * offscreen framebuffer or as a one-off preview at a chosen size. Initialize or InitializeAsync
 * must run first: it creates the framebuffer handler, grid, shader and material managers and
 * per-mesh renderers, all registered in one ObjectHolder that Dispose releases. Each frame
 * advances the skeleton and the active mesh renderers, clears and configures GL state, then draws
 * the scene and optional grid. Animation mode swaps every mesh between geometry-only and animation
 * renderers. A flip-YZ settings change rebuilds the grid.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Assimp;
using Connecter.IO;
using Connecter.Model;
using Sybelio.Graphics;
using sybelio.IO;
using Sybelio.OpenGL;
using Sybelio.OpenGL.Shapes;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
  internal class SceneRendererGL : IDisposable
  {
    /// <summary>
    /// Injected services. mRenderingSettings is read on every Render call, and its Parameters event
    /// is subscribed during initialization and unsubscribed in Dispose.
    /// </summary>
    private readonly IFileSystem mFileSystem;
    private readonly IActivityLogger mActivityLogger;
    private readonly IImagePreviewsGenerator mImagePreviesGenerator;
    private readonly IModelRenderingSettings mRenderingSettings;

    /// <summary>
    /// Owns every GL resource this class creates: the framebuffer handler, grid, managers and each
    /// lazily created mesh renderer. Disposing it in Dispose releases all of them.
    /// </summary>
    private readonly ObjectHolder mObjectsHolder;
    private GLGrid mGrid;
    private MVScene mScene;
    private Size mViewportSize;
    /// <summary>
    /// The scene's first animation, or null when it has none; EnterAnimationMode uses null to
    /// refuse switching.
    /// </summary>
    private Animation mAnimation;
    private MaterialManager mMaterialManager;
    private FrameBufferHandler mFramebufferHandler;
    private ShaderProgramsManager mShaderProgramsManager;

    /// <summary>
    /// Uses NullActivityLodder.Instance as the logger, so the Measure calls still run their
    /// actions.
    /// </summary>
    public SceneRendererGL(
      IFileSystem fileSystem,
      IImagePreviewsGenerator imagePreviesGenerator,
      IModelRenderingSettings modelRenderingSettings,
      MVScene scene)
      : this(fileSystem, NullActivityLodder.Instance, imagePreviesGenerator, modelRenderingSettings, scene)
    {
    }

    public SceneRendererGL(
      IFileSystem fileSystem,
      IActivityLogger activityLogger,
      IImagePreviewsGenerator imagePreviesGenerator,
      IModelRenderingSettings modelRenderingSettings,
      MVScene scene)
    {
      mFileSystem = fileSystem;
      mActivityLogger = activityLogger;
      mImagePreviesGenerator = imagePreviesGenerator;
      mRenderingSettings = modelRenderingSettings;
      mScene = scene;
      // The offscreen framebuffer is sized once from the camera viewport at construction time.
      mViewportSize = scene.Camera.Viewport.Size;
      mAnimation = mScene.Animations.FirstOrDefault();
      mObjectsHolder = new ObjectHolder(ObjectHolderDisposeSequenceMode.Reverse);
    }

    public RenderingSetupResult Initialize()
    {
      // Must precede material loading, because LoadMaterials reads mMaterialManager and
      // mShaderProgramsManager, and both are created here.
      InitializeObjects();
      MaterialsLoadResult materialsLoadResult = mActivityLogger.Measure("Load materials", () => LoadMaterials());
      mRenderingSettings.Parameters.ParamValueChanging += OnRenderingParametersParamValueChangingEventHandler;
      return new RenderingSetupResult(materialsLoadResult);
    }

    /// <summary>
    /// Same sequence as Initialize, but the materials are loaded through the manager's async path.
    /// </summary>
    public async Task<RenderingSetupResult> InitializeAsync()
    {
      InitializeObjects();
      MaterialsLoadResult materialsLoadResult = await mActivityLogger.MeasureAsync("Load materials", LoadMaterialsAsync);
      mRenderingSettings.Parameters.ParamValueChanging += OnRenderingParametersParamValueChangingEventHandler;
      return new RenderingSetupResult(materialsLoadResult);
    }

    /// <summary>
    /// The offscreen framebuffer is bound before updating and drawing, and the default buffers are
    /// restored afterwards. frame is passed by ref, so WriteTo can replace the caller's bitmap.
    /// </summary>
    public void RenderFrame(
      SceneContext context,
      int timeValue,
      ref WriteableBitmap frame)
    {
      mFramebufferHandler.Activate();
      Update(timeValue);
      Render(context, timeValue);
      mFramebufferHandler.WriteTo(ref frame);
      mFramebufferHandler.ActivateDefaultBuffers();
    }

    /// <summary>
    /// Draws into a temporary GLFrameBuffer of previewSize, disposed right after its pixels are
    /// copied into a new 96 dpi Bgra32 bitmap. Update is not called here, so the skeleton and mesh
    /// renderers keep the state from the last update.
    /// </summary>
    public BitmapSource RenderPreview(
      SceneContext context,
      int timeValue,
      Size previewSize)
    {
      var previewBitmap = new WriteableBitmap(
        previewSize.Width,
        previewSize.Height,
        96.0,
        96.0,
        System.Windows.Media.PixelFormats.Bgra32,
        null);
      using (var framebuffer = new GLFrameBuffer(previewSize))
      {
        var viewport = new Viewport(previewSize);
        // A copy of the context whose camera viewport matches the preview, so that Render sets
        // GL.Viewport to the preview size and not the main view size.
        SceneContext sceneContext = context.WithCamera(context.ActiveCamera.WithViewport(viewport));
        Render(sceneContext, timeValue);
        framebuffer.WriteTo(ref previewBitmap);
      }
      return previewBitmap;
    }

    /// <summary>
    /// Returns false and leaves all renderers unchanged when the scene has no animation.
    /// </summary>
    public bool EnterAnimationMode()
    {
      bool donAnimationEnter = mAnimation != null;
      if (donAnimationEnter)
        AssignAndActivteMeshRenderer(MeshRendererType.Animation);
      return donAnimationEnter;
    }

    public void ExitAnimationMode()
    {
      AssignAndActivteMeshRenderer(MeshRendererType.Geometry);
    }

    private MaterialsLoadResult LoadMaterials()
    {
      return mMaterialManager.LoadMaterials(mScene.SceneFilePath, new MaterialLoadOptions(mShaderProgramsManager.SupportedTextureSlots));
    }

    private Task<MaterialsLoadResult> LoadMaterialsAsync()
    {
      return mMaterialManager.LoadMaterialsAsync(mScene.SceneFilePath, new MaterialLoadOptions(mShaderProgramsManager.SupportedTextureSlots));
    }

    private void InitializeObjects()
    {
      mActivityLogger.Measure("Create rendering context", () =>
      {
        // The grid is built from the current flip-YZ setting. Later changes rebuild it through the
        // settings event handler.
        mFramebufferHandler = mObjectsHolder.Add(() => new FrameBufferHandler(mViewportSize, true, GLFrameBufferOptions.None));
        CreateGrid(ModelRenderingSettingsParams.FlipYZAxes(mRenderingSettings));
        mShaderProgramsManager = mObjectsHolder.Add(() => new ShaderProgramsManager());
        mMaterialManager = mObjectsHolder.Add(() => new MaterialManager(mFileSystem, mImagePreviesGenerator, mScene.RootGeometryNode));
      });
      // Starts every mesh on its geometry-only renderer.
      mActivityLogger.Measure("Load renderers", () => AssignAndActivteMeshRenderer(MeshRendererType.Geometry));
    }

    /// <summary>
    /// Replaces any existing grid. Example: a box 2 wide and 3 high with Min.Y = -1 gives a 24-unit
    /// grid with 0.48 spacing (50 cells per side), placed at y = -1 and shifted a further 0.1 down
    /// to y = -1.1.
    /// </summary>
    private void CreateGrid(bool flipYZAxes)
    {
      if (mGrid != null)
      {
        mObjectsHolder.Remove(mGrid, true);
        mGrid = null;
      }
      AxisAlignedBoundingBox box = mScene.BoundingBox;
      // Only width and height are used, whichever axis is up.
      float gridSize = Math.Max(box.Width, box.Height)*8.0f;
      Axis axis = Axis.Y;
      Vector3 axisVector = Vector3.UnitY;
      Vector3 translation = axisVector*box.Min.Y;
      if (flipYZAxes)
      {
        axis = Axis.Z;
        axisVector = Vector3.UnitZ;
        translation = axisVector*box.Min.Z;
      }

      mGrid = mObjectsHolder.Add(() => GLGridFactory.CreateUniformGridWithVertexBuffer(axis, gridSize, gridSize*0.02f, 0));
      mGrid.LocalToWorldMatrix *= Matrix4.CreateTranslation(translation) * Matrix4.CreateTranslation(axisVector*-0.1f);
    }

    /// <summary>
    /// For each mesh, reuses a renderer of the requested type if the mesh already has one.
    /// Otherwise it creates one, registers it for disposal, attaches it and initializes it.
    /// Repeated mode switches therefore create at most one renderer of each type per mesh.
    /// </summary>
    private void AssignAndActivteMeshRenderer(MeshRendererType type)
    {
      foreach (ActorMesh mesh in mScene.RootGeometryNode.EnumerateMeshes())
      {
        IMeshRenderer renderer = mesh.Renderers.FirstOrDefault(r => r.Type == type);
        if (renderer == null)
        {
          renderer = CreateRenderer(mesh, type);
          mObjectsHolder.Add(renderer);
          mesh.AddRenderer(renderer);
          renderer.Initialize();
        }
        mesh.SetActiveRenderer(renderer);
      }
    }

    /// <summary>
    /// Every type other than Geometry gets an animation renderer bound to mAnimation.
    /// </summary>
    private IMeshRenderer CreateRenderer(ActorMesh mesh, MeshRendererType type)
    {
      switch (type)
      {
        case MeshRendererType.Geometry:
          return new GeometryOnlyMeshRenderer(mShaderProgramsManager, mRenderingSettings, mesh);
        default:
          return new AnimationMeshRenderer(mShaderProgramsManager, mRenderingSettings, mesh, mAnimation);
      }
    }

    private void Update(int timeValue)
    {
      UpdateSkeleton(timeValue);
      UpdateMeshRenderers(timeValue);
    }

    /// <summary>
    /// Skipped when the scene has no skeletal root node.
    /// </summary>
    private void UpdateSkeleton(int timeValue)
    {
      if (mScene.RootSkeletalNode != null)
        mScene.RootSkeletalNode.Update(mAnimation, timeValue);
    }

    /// <summary>
    /// Relies on every mesh having an active renderer, which InitializeObjects guarantees.
    /// </summary>
    private void UpdateMeshRenderers(int timeValue)
    {
      foreach (ActorMesh mesh in mScene.RootGeometryNode.EnumerateMeshes())
      {
        mesh.ActiveRenderer.Update(timeValue);
      }
    }

    /// <summary>
    /// Sets the viewport, the clear colour from the settings, depth testing with Less, the
    /// wireframe or fill polygon mode and counter-clockwise front faces before drawing. The grid is
    /// drawn after the scene with depth testing still on, so geometry in front hides grid lines.
    /// </summary>
    private void Render(SceneContext sceneContext, int timeValue)
    {
      Viewport viewport = sceneContext.ActiveCamera.Viewport;
      GL.Viewport(0, 0, viewport.Size.Width, viewport.Size.Height);
      var backgroundColor = ModelRenderingSettingsParams.BackgroundColor(mRenderingSettings).ToOpenTKColor();
      GL.ClearColor(backgroundColor.R, backgroundColor.G, backgroundColor.B, backgroundColor.A);
      GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
      GL.Enable(EnableCap.DepthTest);
      GL.DepthFunc(DepthFunction.Less);
      if (ModelRenderingSettingsParams.ShadingMode(mRenderingSettings) == ShadingMode.Wireframe)
        GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
      else
        GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
      GL.FrontFace(FrontFaceDirection.Ccw);
      mScene.Render(sceneContext, timeValue, SceneRenderOptions.None);
      RenderGrid(sceneContext, timeValue);
    }

    /// <summary>
    /// Drawn in solid black with the grid's own local-to-world matrix, only when the ShowGrid
    /// setting is on.
    /// </summary>
    private void RenderGrid(SceneContext context, int timeValue)
    {
      if (ModelRenderingSettingsParams.ShowGrid(mRenderingSettings))
      {
        GL.Enable(EnableCap.LineSmooth);
        mShaderProgramsManager.RenderWithSolidColorShader(
          context,
          mGrid.VertexBuffer,
          Color4.Black,
          mGrid.LocalToWorldMatrix);
      }
    }

    /// <summary>
    /// Uses the incoming value from the event arguments, because during a changing notification the
    /// stored setting may still hold the old value.
    /// </summary>
    private void OnRenderingParametersParamValueChangingEventHandler(object sender, ParamValueChangingEventArgs e)
    {
      if (ModelRenderingSettingsParams.IsFlipYZAxes(e.ParamDescriptor))
      {
        CreateGrid(e.NewValueAs<bool>());
      }
    }

    /// <summary>
    /// Detaches from settings events first so a later change cannot rebuild a grid, then releases
    /// every owned GL object through the holder.
    /// </summary>
    public void Dispose()
    {
      mRenderingSettings.Parameters.ParamValueChanging -= OnRenderingParametersParamValueChangingEventHandler;
      mGrid = null;
      mScene = null;
      mMaterialManager = null;
      mFramebufferHandler = null;
      mObjectsHolder.Dispose();
      GC.SuppressFinalize(this);
    }
  }
}
