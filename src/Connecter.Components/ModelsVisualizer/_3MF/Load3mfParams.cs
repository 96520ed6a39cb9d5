/*
 * Bundles the inputs for one 3MF scene load: the file path to open, the viewport used to fit the
 * camera, and the cancellation token that the loader checks between its steps.
 */
using Connecter.IO;
using Sybelio.Graphics;
using System.Threading;

namespace Connecter.Components.ModelsVisualizer._3MF;

internal class Load3mfParams
{
	#region Properties   ------------------------------------------------------

	public FilePath FilePath { get; private set; }

	/// <summary>
	/// _3mfSceneLoader passes this to CameraInitializer together with the scene bounding box.
	/// </summary>
	public Viewport Viewport { get; private set; }

	public CancellationToken Cancellation { get; private set; }

	#endregion	////////////////////////////////////////////////////////////
	#region Constructor   -----------------------------------------------------

	public Load3mfParams(FilePath filePath, Viewport viewport, CancellationToken cancellation)
	{
		FilePath = filePath;
		Viewport = viewport;
		Cancellation = cancellation;
	}

	#endregion	////////////////////////////////////////////////////////////
}
