/*
 * Contracts for a PBR material visualizer and its factory, which creates one for a given workflow
 * type. Besides synchronous and asynchronous Initialize calls taking a dispatcher, viewport size,
 * scene options and frame mode, and a Start call, a visualizer loads materials, edits texture
 * slots, geometry and environment map, and manages navigation state. Frames are exposed as a
 * WriteableBitmap and announced through CurrentFrameChanged, next to loading, workflow, texture
 * and long-running operation events.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Connecter.IO;
using Connecter.Input;
using sybelio;

namespace Connecter.Components.ModelsVisualizer
{
	public interface IMaterialVisualizerFactory
	{
		IMaterialVisualizer Create(PbrWorkflowType workflowType);
	}

	public interface IMaterialVisualizer : IInputHandler, IDisposable
	{
		WriteableBitmap CurrentFrame { get; }

		PbrWorkflowType WorkflowType { get; }
		IReadOnlyList<IPbrTextureSlot> TextureSlots { get; }

		IReadOnlyList<FileExtension> SupportedGeometryFormats { get; }
		IReadOnlyList<FileExtension> SupportededImageFormats { get; }
		IReadOnlyList<FileExtension> SupportedMaterialFormats { get; }
		IReadOnlyList<FileExtension> SupportedEnvironmentMapFormats { get; }

		SceneNavigationState NavigationState { get; }
		IModelRenderingSettings RenderingSettings { get; }

		event EventHandler LoadingMaterial;
		event SingleValueArgsEventHandler<LoadPbrMaterialFromSourceResult> LoadingMaterialFinished;

		event EventHandler LongRunningOperationStarted;
		event EventHandler LongRunningOperationFinished;

		event SingleValueArgsEventHandler<BitmapSource> CurrentFrameChanged;
		event SingleValueArgsEventHandler<WorkflowChangeReason> WorkflowChanged;
		event SingleValueArgsEventHandler<IPbrTextureSlot> TextureSourceChanged;

		void Initialize(Services.IDispatcher dispatcher, System.Drawing.Size viewportSize, LoadSceneOptions options, ModelVisualizerFrameGenerationMode frameMode);
		System.Threading.Tasks.Task InitializeAsync(Services.IDispatcher dispatcher, System.Drawing.Size viewportSize, LoadSceneOptions options, ModelVisualizerFrameGenerationMode frameMode);
		void Start();

		/// <summary>
		/// Synchronous, returning the same result type that LoadingMaterialFinished carries.
		/// </summary>
		LoadPbrMaterialFromSourceResult LoadMaterial(MaterialSource materialSource, RenderingQuality renderingQuality);

		void EnterTextureInspectionMode(IPbrTextureSlot slot);
		void ExitTextureInspectionMode();

		/// <summary>
		/// WorkflowChanged carries a WorkflowChangeReason rather than the new type; WorkflowType
		/// holds the current value.
		/// </summary>
		void ChangeWorkflowType(PbrWorkflowType workflowType);

		/// <summary>
		/// Texture edits address slots by PbrTextureSlotType, while inspection mode takes an
		/// IPbrTextureSlot, the element type of TextureSlots.
		/// </summary>
		void RemoveTexture(PbrTextureSlotType slotType);
		void ChangeTexture(PbrTextureSlotType slotType, TextureSource textureSource);
		void ChangeTextureStatus(PbrTextureSlotType slotType, bool isActive);

		void ChangeGeometry(FilePath filePath);
		void ChangeEnvironmentMap(FilePath filePath);

		void ResetNavigationState();
		void SetNavigationState(SceneNavigationState state);
	}
}
