/*
 * Contracts for a 3D scene visualizer and its factory, plus display enums whose Description
 * attributes hold user-facing labels. The factory checks formats, lists supported modes per format
 * and creates visualizers. A visualizer is initialized with a viewport size, dispatcher and frame
 * mode, loads a scene from a file with options and prior scene state, and exposes frames,
 * navigation state, settings and activity history through properties and events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Input;
using sybelio;


namespace Connecter.Components.ModelsVisualizer
{
	public enum EnvironmentLightingMode
	{
		/// <summary>
		/// Auto is 0 and so the default; Description labels are separate from member names, so
		/// renaming a member leaves its label unchanged.
		/// </summary>
		[System.ComponentModel.Description("Automatic")]
		Auto,
		
		[System.ComponentModel.Description("Enable HDR Lighting")]
		UseHDRLighting,

		[System.ComponentModel.Description("Disable HDR Lighting")]
		DisableHDRLighting
	}

	public enum HdrLoadMode
	{
		[System.ComponentModel.Description("High Resolution")]
		HighResolution,

		[System.ComponentModel.Description("Low Resolution")]
		LowResolution
	}

	public enum CameraMode
	{
		[System.ComponentModel.Description("3ds Max Orbit")]
		MaxOrbit,

		[System.ComponentModel.Description("Orbit")]
		Orbit
	}


	public interface IModelVisualizer : IDisposable, IInputHandler
	{
		bool IsSceneLoaded { get; }
		bool HasSceneLoadingFailed { get; }

		Size ViewportSize { get; }
		WriteableBitmap CurrentFrame { get; }

		IModelRenderingSettings RenderingSettings { get; }
		IModelsVisualizerActivityHistory ActivityHistory { get; }

		ModelVisualizerMode Mode { get; }
		
		event SingleValueArgsEventHandler<BitmapSource> CurrentFrameChanged;
		event EventHandler<ShowNotificationEventArgs> ShowNotification;
		event EventHandler HideNotification;
		event EventHandler LongRunningOperationStarted;
		event EventHandler LongRunningOperationFinished;
		event EventHandler SceneLoaded;
		event EventHandler SceneLoadingFailed;

		bool CanPlayAnimation { get; }

		/// <summary>
		/// frameMode defaults to OverwriteFrame, a value C# compiles into each caller.
		/// </summary>
		void Initialize(Size viewportSize, Services.IDispatcher dispatcher, ModelVisualizerFrameGenerationMode frameMode = ModelVisualizerFrameGenerationMode.OverwriteFrame);
		/// <summary>
		/// The synchronous and asynchronous loaders take the same parameters, including an
		/// ISceneState and a CancellationToken.
		/// </summary>
		LoadSceneVisualizerResult LoadScene(FilePath filePath, LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation);
		System.Threading.Tasks.Task<LoadSceneVisualizerResult> LoadSceneAsync(FilePath filePath, LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation);
		
		ISceneState SceneState { get; }
		SceneNavigationState NavigationState { get; }

		void ResetNavigationState();
		void SetNavigationState(SceneNavigationState state);

		Task SetRenderingSettingAsync(DataSet renderingSettings);

		void Start();
		/// <summary>
		/// Both parameters are null when omitted; they use the same types GeneratePreviewAsync
		/// takes.
		/// </summary>
		void Stop(SceneNavigationState navigationState = null, DataSet renderingParameters = null);

		Task PlayAnimationAsync();
		void StopAnimation();

		/// <summary>
		/// Takes only a size, while GeneratePreviewAsync also takes a navigation state and
		/// rendering parameters.
		/// </summary>
		BitmapSource GeneratePreview(Size previewSize);
		Task<BitmapSource> GeneratePreviewAsync(Size previewSize, SceneNavigationState navigationState, DataSet renderingParameters);
	}

	public interface IModelVisualizerFactory
	{
		bool CanVisualize(FileExtension format);
		IEnumerable<ModelVisualizerMode> GetSupportedModes(FileExtension format);

		IModelVisualizer Create();
	}
}
