using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Connecter.Input;
using Connecter.IO;
using Connecter.Threading;
using sybelio;
using sybelio.Diagnostics;

namespace Connecter.Components.ModelsVisualizer.MaterialVisualizer
	{
	/// <summary>
	/// NonShared, so every import gets its own renderer, manipulators and frame.
	/// </summary>
	[PartCreationPolicy( CreationPolicy.NonShared )]
	[Export( typeof ( IMaterialVisualizer ) )]
	///////////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>	A model visualizer. </summary>
	///////////////////////////////////////////////////////////////////////////////////////////////////
	internal class MaterialVisualizer : IMaterialVisualizer, IInputHandler, IDisposable
		{
		#region Fields

		private readonly MaterialBuilderSceneRenderer mSceneRenderer;
		private readonly IModelVisualizerSettingsProvider mSettingsProvider;
		/// <summary>
		/// Each input is offered to these manipulators in this order: light, environment, camera.
		/// </summary>
		private readonly ISceneManipulator[] mSceneManipulators;
		private readonly ModelRenderingSettings mModelRenderingSettings;
		private WriteableBitmap mCurrentFrame;
		/// <summary>
		/// Stays New unless Initialize passes another mode, and in New mode each render allocates a
		/// fresh frozen bitmap.
		/// </summary>
		private ModelVisualizerFrameGenerationMode mFrameGenerationMode = ModelVisualizerFrameGenerationMode.New;

		#endregion Fields

		#region Constructor

		[ImportingConstructor]
		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Constructor. </summary>
		///
		/// <param name="settingsProvider">	   The settings provider. </param>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			MaterialVisualizer( IModelVisualizerSettingsProvider settingsProvider )
			{
			this.mSettingsProvider = settingsProvider;
			this.mSceneManipulators = new ISceneManipulator[]
			{
				new LightController(),
				new EnvironmentController(),
				new CameraController()
			};
			// These settings are handed to PrepareRendering in Initialize.
			this.mModelRenderingSettings = new ModelRenderingSettings();
			// Rendering quality is fixed at High. The renderer is disposed in UnloadScene.
			this.mSceneRenderer = new MaterialBuilderSceneRenderer( settingsProvider, PbrRenderingQuality.High );
			// Refreshes requested by the renderer render synchronously. The handler is removed in
			// UnloadScene.
			this.mSceneRenderer.RequiresRefresh += this.OnSceneRendererRequiresRefreshEventHandler;
			}

		#endregion Constructor

		#region Properties

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Gets a value indicating whether this object is scene loaded. </summary>
		///
		/// <value>	true if this object is scene loaded, false if not. </value>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			bool
			IsSceneLoaded
			{
			get;
			private set;
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Gets the size of the viewport. </summary>
		///
		/// <value>	The size of the viewport. </value>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			Size
			ViewportSize
			{
			get;
			private set;
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Gets a list of texture slots. </summary>
		///
		/// <value>	A list of texture slots. </value>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			IEnumerable<IPbrMaterialSlot>
			TextureSlots
			{
			get { return this.mSceneRenderer.TextureSlots; }
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Gets the current frame. </summary>
		///
		/// <value>	The current frame. </value>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			WriteableBitmap
			CurrentFrame
			{
			get { return this.mCurrentFrame; }
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Gets the type of the workflow. </summary>
		///
		/// <value>	The type of the workflow. </value>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			PbrWorkflowType
			WorkflowType
			{
			get { return this.mSceneRenderer.WorkflowType; }
			}

		#endregion Properties

		#region Events

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Event queue for all listeners interested in WorkflowChanged events. </summary>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			event EventHandler
			WorkflowChanged;

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Event queue for all listeners interested in CurrentFrameChanged events. </summary>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			event SingleValueArgsEventHandler<BitmapSource>
			CurrentFrameChanged;

		#endregion Events

		#region Methods

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Initializes this object. </summary>
		///
		/// <param name="viewportSize">	Size of the viewport. </param>
		/// <param name="frameMode">   The frame mode. </param>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			void
			Initialize( Size viewportSize, ModelVisualizerFrameGenerationMode frameMode )
			{
			// The frame mode is stored before any render, since RenderFrame branches on it.
			this.mFrameGenerationMode = frameMode;

			// Init settings.
			this.mSettingsProvider.Initialize();

			// Create new frame.
			this.ViewportSize = viewportSize;
			// ViewportSize must be assigned before this call because CreateFrameBitmap reads it.
			this.mCurrentFrame = this.CreateFrameBitmap();

			// Initialize and start the scene renderer.
			this.mSceneRenderer.PrepareRendering( viewportSize, this.mModelRenderingSettings );
			// Loading starts with no cancellation token, so it cannot be cancelled from here.
			this.mSceneRenderer.LoadScene( System.Threading.CancellationToken.None );

			// Initialize manipulators.
			foreach ( ISceneManipulator manipulator in this.mSceneManipulators )
				{
				// Manipulators are initialized from the context of the loaded scene, and all of
				// them are initialized before any of them starts.
				manipulator.Initialize( this.mSceneRenderer.SceneContext );
				}

			// Start
			foreach ( ISceneManipulator manipulator in this.mSceneManipulators )
				{
				manipulator.Start();
				}

			// Is loaded.
			this.IsSceneLoaded = true;
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Starts this object's visualizer. </summary>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			void
			Start()
			{
			// Renders the first frame at time value 0.
			this.OnRefreshFrameRequired();
			}

		/// <summary>	Change workflow type. </summary>
		/// <param name="workflowType">	Type of the workflow. </param>
		public
			void
			ChangeWorkflowType( PbrWorkflowType workflowType )
			{
			// Returns early for the current workflow, so WorkflowChanged fires only on a real
			// change.
			if ( this.WorkflowType == workflowType )
				{
				return;
				}

			// The renderer switches before the event is raised, so handlers reading WorkflowType
			// see the new value.
			this.mSceneRenderer.ChangeWorkflowType( workflowType );
			this.RaiseWorkflowChanged();
			}

		public
			void
			ChangeTexture( PbrTextureSlotType slotType, FilePath mapFilePath )
			{
			this.mSceneRenderer.ChangeTexture( slotType, mapFilePath );
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Releases unmanaged and - optionally - managed resources. </summary>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			void
			Dispose()
			{
			this.UnloadScene();
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Applies the given key down operation. </summary>
		///
		/// <param name="key">	The key. </param>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			void
			KeyDown( Key key )
			{
			// Input that arrives before Initialize or after Dispose is ignored.
			if ( !this.IsSceneLoaded )
				{
				return;
				}

			var refreshFrame = false;
			foreach ( ISceneManipulator manipulator in this.mSceneManipulators )
				{
				// Uses |= rather than ||, so every manipulator sees the input even after an
				// earlier one asked for a refresh. At most one frame is rendered per input.
				refreshFrame |= manipulator.KeyDown( key );
				}

			if ( refreshFrame )
				{
				this.OnRefreshFrameRequired();
				}
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Applies the given key up operation. </summary>
		///
		/// <param name="key">	The key. </param>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			void
			KeyUp( Key key )
			{
			if ( !this.IsSceneLoaded )
				{
				return;
				}

			var refreshFrame = false;
			foreach ( ISceneManipulator manipulator in this.mSceneManipulators )
				{
				refreshFrame |= manipulator.KeyUp( key );
				}

			if ( refreshFrame )
				{
				this.OnRefreshFrameRequired();
				}
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Applies the given mouse wheel operation. </summary>
		///
		/// <param name="delta">	The delta. </param>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			void
			MouseWheel( int delta )
			{
			if ( !this.IsSceneLoaded )
				{
				return;
				}

			var refreshFrame = false;
			foreach ( ISceneManipulator manipulator in this.mSceneManipulators )
				{
				refreshFrame |= manipulator.MouseWheel( delta );
				}

			if ( refreshFrame )
				{
				this.OnRefreshFrameRequired();
				}
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Applies the given mouse move operation. </summary>
		///
		/// <param name="x">	The x coordinate. </param>
		/// <param name="y">	The y coordinate. </param>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			void
			MouseMove( double x, double y )
			{
			if ( !this.IsSceneLoaded )
				{
				return;
				}

			var refreshFrame = false;
			foreach ( ISceneManipulator manipulator in this.mSceneManipulators )
				{
				refreshFrame |= manipulator.MouseMove( x, y );
				}

			if ( refreshFrame )
				{
				this.OnRefreshFrameRequired();
				}
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Applies the given mouse button down operation. </summary>
		///
		/// <param name="mouseButton">	The mouse button. </param>
		/// <param name="x">		  	The x coordinate. </param>
		/// <param name="y">		  	The y coordinate. </param>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			void
			MouseButtonDown( MouseButton mouseButton, double x, double y )
			{
			if ( !this.IsSceneLoaded )
				{
				return;
				}

			var refreshFrame = false;
			foreach ( ISceneManipulator manipulator in this.mSceneManipulators )
				{
				refreshFrame |= manipulator.MouseButtonDown( mouseButton, x, y );
				}

			if ( refreshFrame )
				{
				this.OnRefreshFrameRequired();
				}
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Applies the given mouse button up operation. </summary>
		///
		/// <param name="mouseButton">	The mouse button. </param>
		/// <param name="x">		  	The x coordinate. </param>
		/// <param name="y">		  	The y coordinate. </param>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			void
			MouseButtonUp( MouseButton mouseButton, double x, double y )
			{
			if ( !this.IsSceneLoaded )
				{
				return;
				}

			var refreshFrame = false;
			foreach ( ISceneManipulator manipulator in this.mSceneManipulators )
				{
				refreshFrame |= manipulator.MouseButtonUp( mouseButton, x, y );
				}

			if ( refreshFrame )
				{
				this.OnRefreshFrameRequired();
				}
			}

		#endregion Methods

		#region Private Functions

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Unload scene. </summary>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		private
			void
			UnloadScene()
			{
			// IsSceneLoaded is false after the first unload, so repeated Dispose calls do nothing.
			// A visualizer that was never initialized does not touch the renderer here.
			if ( !this.IsSceneLoaded )
				{
				return;
				}

			// Unload scene.
			this.IsSceneLoaded = false;

			if ( this.mSceneRenderer != null )
				{
				// The handler is removed before disposal, so a late RequiresRefresh cannot render
				// through a disposed renderer.
				this.mSceneRenderer.RequiresRefresh -= this.OnSceneRendererRequiresRefreshEventHandler;
				this.mSceneRenderer.Dispose();
				}
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Creates a frame bitmap of the viewport size. </summary>
		///
		/// <returns>	The frame bitmap. </returns>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		private
			WriteableBitmap
			CreateFrameBitmap()
			{
			var size = this.ViewportSize;
			// Bgra32 at 96 DPI uses four bytes per pixel, so a 512 by 512 viewport needs 1,048,576
			// bytes.
			return new WriteableBitmap( size.Width, this.ViewportSize.Height, 96d, 96d, System.Windows.Media.PixelFormats.Bgra32, null );
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Render frame. </summary>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		private
			void
			RenderFrame( int timeValue )
			{
			try
				{
				// In Reusable mode the same bitmap is rendered into again and left unfrozen so it
				// stays writable. Subscribers receive the same instance every frame. The ref
				// parameter lets the renderer replace the bitmap.
				if ( this.mFrameGenerationMode == ModelVisualizerFrameGenerationMode.Reusable )
					{
					this.mSceneRenderer.Render( timeValue, ref this.mCurrentFrame );
					}
				else
					{
					// In New mode each frame gets a fresh bitmap that is frozen after rendering,
					// so listeners may keep it and read it from other threads. The IsFrozen check
					// covers a renderer that returns an already frozen bitmap through ref.
					this.mCurrentFrame = this.CreateFrameBitmap();
					this.mSceneRenderer.Render( timeValue, ref this.mCurrentFrame );

					if ( !this.mCurrentFrame.IsFrozen )
						{
						this.mCurrentFrame.Freeze();
						}
					}

				this.RaiseCurrentFrameChanged( this.mCurrentFrame );
				}
			catch ( Exception ex )
				{
				// A failed render is logged and swallowed, and CurrentFrameChanged is not raised
				// for it.
				Log.Error( ex, "Error while rendering frame" );
				}
			}

		private
			void
			OnRefreshFrameRequired()
			{
			// Every refresh renders at time value 0.
			this.RenderFrame( 0 );
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Raises the workflow changed event. </summary>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		private
			void
			RaiseWorkflowChanged()
			{
			// A local copy is used so an unsubscription between the check and the call cannot
			// cause a null invocation.
			var domainEvent = this.WorkflowChanged;
			domainEvent?.Invoke( this, System.EventArgs.Empty );
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Raises the current frame changed event. </summary>
		///
		/// <param name="frame">	The frame. </param>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		private
			void
			RaiseCurrentFrameChanged( WriteableBitmap frame )
			{
			var domainEvent = this.CurrentFrameChanged;
			domainEvent?.Invoke( this, new SingleValueEventArgs< BitmapSource >( frame ) );
			}

		private
			void
			OnSceneRendererRequiresRefreshEventHandler( object sender, System.EventArgs e )
			{
			this.OnRefreshFrameRequired();
			}

		#endregion Private Functions
		}
	}
